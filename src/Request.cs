/*
 * Sends one HTTP request per GameObject. Make or Get creates the object and component, and the
 * caller subscribes to OnComplete or OnError before Start runs and sends it. Start waits for the
 * WWW transfer, raises one of the two events, then destroys the object, and OnDestroy clears all
 * subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Request : MonoBehaviour
{
	internal JSONObject jsonObject;
	internal WWW www;
	internal string url;

	public bool postRequest;
	public string method;

	public event Action<Request> OnComplete;
	public event Action<Request> OnError;

	#region statics

	/// <summary>
	/// Unlisted profiles fall to the default address; LOCAL can be overridden by the GAMESERVER_URL
	/// environment variable.
	/// </summary>
	public static string ApiUrl
	{
		get
		{
			switch (GameModel.Instance.PublishProfile)
			{
				default:
					return "https://dev.gameapi.example/Game.svc/";
				case PublishProfiles.ACCEPT:
					return "https://accept.gameapi.example/Game.svc/";
				case PublishProfiles.LIVE:
					return "https://gameapi.example/Game.svc/";
				case PublishProfiles.LOCAL:
					return Environment.GetEnvironmentVariable("GAMESERVER_URL") ?? "http://127.0.0.1:8090/";
			}
		}
	}

	#endregion

	private IEnumerator Start()
	{
		if (postRequest)
		{
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers["Content-Type"] = "application/json";
			byte[] inputBytes = Encoding.UTF8.GetBytes(jsonObject.ToString());
			www = new WWW(url, inputBytes, headers);
		}
		else
		{
			www = new WWW(url);
		}

		yield return www;

		// Either handler receives this Request while www still holds the response, since the
		// object is destroyed right after.
		if (!string.IsNullOrEmpty(www.error))
		{
			if (OnError != null) OnError(this);
		}
		else
		{
			if (OnComplete != null) OnComplete(this);
		}
		Destroy(gameObject);
	}

	void OnDestroy()
	{
		OnError = null;
		OnComplete = null;
	}

	/// <summary>
	/// Creates a new request to the game API
	/// </summary>
	public static Request Make(string method, JSONObject jsonObject, bool postRequest)
	{
		GameObject go = new GameObject("Request");
		Request request = go.AddComponent<Request>();

		request.url = ApiUrl + method;

		request.method = method;
		request.postRequest = postRequest;
		request.jsonObject = jsonObject;

		if (!postRequest)
		{
			// GET requests put the fields in the query string, so a field a with value "x y"
			// becomes ?a=x%20y; POST requests send the JSON as the body instead.
			request.url += ("?" + GetString(jsonObject));
		}

		return request;
	}

	/// <summary>
	/// Creates a new GET request for a url
	/// </summary>
	public static Request Get(string url)
	{
		GameObject go = new GameObject("Request");
		Request request = go.AddComponent<Request>();
		// Leaves jsonObject unset, which is fine because Start reads it only for POST requests.
		request.url = url;
		request.postRequest = false;
		return request;
	}

	private static string GetString(JSONObject jsonObject)
	{
		List<string> stringItems = new List<string>();
		Dictionary<string, string> items = jsonObject.ToDictionary();

		foreach (KeyValuePair<string, string> item in items)
		{
			stringItems.Add(item.Key + "=" + Uri.EscapeDataString(item.Value));
		}
		return string.Join("&", stringItems.ToArray());
	}
}
