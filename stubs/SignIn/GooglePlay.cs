// Stand-in for the Google Play services plug-in (GooglePlayConnection, GooglePlayConnectionResult,
// GooglePlayManager, GooglePlayerTemplate): connect signs in with the local test identity (see
// TestIdentity.cs) and reports before the next frame; without one the connection fails with
// SIGN_IN_REQUIRED. No Google service is called.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GooglePlayConnectionCode { SUCCESS, SIGN_IN_REQUIRED }

public class GooglePlayConnectionResult
{
	public GooglePlayConnectionCode code { get; private set; }
	public bool IsSuccess { get { return code == GooglePlayConnectionCode.SUCCESS; } }

	public GooglePlayConnectionResult(GooglePlayConnectionCode code) { this.code = code; }
}

public class GooglePlayerTemplate
{
	public string playerId { get; private set; }
	public string name { get; private set; }

	public GooglePlayerTemplate(string playerId, string name) { this.playerId = playerId; this.name = name; }
}

public class GooglePlayManager
{
	static readonly GooglePlayManager _instance = new GooglePlayManager();

	public static GooglePlayManager instance { get { return _instance; } }

	public GooglePlayerTemplate player { get; internal set; }
	public string currentAccount { get; internal set; }
}

public class GooglePlayConnection
{
	static readonly GooglePlayConnection _instance = new GooglePlayConnection();
	readonly Dictionary<string, Action> _listeners = new Dictionary<string, Action>();

	public static GooglePlayConnection instance { get { return _instance; } }

	public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

	/// <summary>Listens for "player_connected", raised once the player is signed in.</summary>
	public void addEventListener(string eventName, Action listener)
	{
		Action existing;
		_listeners.TryGetValue(eventName, out existing);
		_listeners[eventName] = existing + listener;
	}

	public void connect()
	{
		bool signedIn = TestIdentity.IsSet;
		if (signedIn)
		{
			GooglePlayManager.instance.player = new GooglePlayerTemplate(TestIdentity.Id, TestIdentity.Name);
			GooglePlayManager.instance.currentAccount = TestIdentity.Id;
		}
		Engine.Post(() =>
		{
			GooglePlayConnectionResult result = new GooglePlayConnectionResult(signedIn ? GooglePlayConnectionCode.SUCCESS : GooglePlayConnectionCode.SIGN_IN_REQUIRED);
			if (ActionConnectionResultReceived != null) ActionConnectionResultReceived(result);
			Action connected;
			if (signedIn && _listeners.TryGetValue("player_connected", out connected) && connected != null) connected();
		});
	}
}
