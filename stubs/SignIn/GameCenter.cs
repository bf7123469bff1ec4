// Stand-in for the Game Center plug-in (GameCenterManager, GK_Player, ISN_Result): Init signs in with the
// local test identity (see TestIdentity.cs) and reports before the next frame; without one the sign-in
// reports failure. No Game Center service is called.
using System;
using UnityEngine;

public class ISN_Result
{
	public bool IsSucceeded { get; private set; }

	public ISN_Result(bool succeeded) { IsSucceeded = succeeded; }
}

public class GK_Player
{
	public string Id { get; private set; }
	public string DisplayName { get; private set; }

	public GK_Player(string id, string displayName) { Id = id; DisplayName = displayName; }
}

public static class GameCenterManager
{
	public static event Action<ISN_Result> OnAuthFinished;
	public static event Action<ISN_Result> OnUserInfoLoaded;

	public static bool IsInitialized { get; private set; }
	public static GK_Player Player { get; private set; }

	/// <summary>Authenticates, then loads the player's info once that succeeded.</summary>
	public static void Init()
	{
		IsInitialized = true;
		bool signedIn = TestIdentity.IsSet;
		Player = signedIn ? new GK_Player(TestIdentity.Id, TestIdentity.Name) : null;
		if (!signedIn) Debug.Log("GameCenterManager; Init; " + TestIdentity.Missing);
		Engine.Post(() =>
		{
			if (OnAuthFinished != null) OnAuthFinished(new ISN_Result(signedIn));
			if (signedIn && OnUserInfoLoaded != null) OnUserInfoLoaded(new ISN_Result(true));
		});
	}
}
