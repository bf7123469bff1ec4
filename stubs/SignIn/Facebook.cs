// Stand-in for the Facebook sign-in plug-in (SPFacebook, FBResult): signs in with the local test identity
// (see TestIdentity.cs) and answers through its events before the next frame, as the plug-in answers
// later. Login fails when no identity is set. No Facebook service is called.
using System;
using UnityEngine;

public class FBResult
{
	public string Text { get; private set; }
	public string Error { get; private set; }

	public FBResult(string text, string error) { Text = text; Error = error; }
}

/// <summary>The profile LoadUserData fetches.</summary>
public class FacebookUserInfo
{
	public string id;
	public string username;
	public string first_name;
	public string gender;
}

public class SPFacebook
{
	static readonly SPFacebook _instance = new SPFacebook();

	public static SPFacebook instance { get { return _instance; } }

	public event Action OnInitCompleteAction;
	public event Action<FBResult> OnAuthCompleteAction;
	public event Action<FBResult> OnUserDataRequestCompleteAction;
	public event Action<bool> OnFocusChangedAction;

	public bool IsInited { get; private set; }
	public bool IsLoggedIn { get; private set; }
	public string UserId { get; private set; }
	public string AccessToken { get; private set; }
	public FacebookUserInfo userInfo { get; private set; }

	public void Init()
	{
		IsInited = true;
		Engine.Post(() => { if (OnInitCompleteAction != null) OnInitCompleteAction(); });
	}

	public void Login()
	{
		FBResult result;
		if (TestIdentity.IsSet)
		{
			IsLoggedIn = true;
			UserId = TestIdentity.Id;
			AccessToken = "test-token-" + UserId;
			result = new FBResult("{\"user_id\":\"" + UserId + "\"}", null);
		}
		else
		{
			result = new FBResult(string.Empty, TestIdentity.Missing);
		}
		Engine.Post(() => { if (OnAuthCompleteAction != null) OnAuthCompleteAction(result); });
	}

	public void LoadUserData()
	{
		FBResult result = new FBResult(string.Empty, "not logged in");
		if (IsLoggedIn)
		{
			userInfo = new FacebookUserInfo { id = UserId, username = TestIdentity.Name, first_name = TestIdentity.Name, gender = string.Empty };
			result = new FBResult("{\"id\":\"" + UserId + "\"}", null);
		}
		Engine.Post(() => { if (OnUserDataRequestCompleteAction != null) OnUserDataRequestCompleteAction(result); });
	}

	/// <summary>Signs out; the user data LoadUserData fetched stays loaded, as the game's login relies on.</summary>
	public void Logout()
	{
		IsLoggedIn = false;
		UserId = null;
		AccessToken = null;
	}
}
