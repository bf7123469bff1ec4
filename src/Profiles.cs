/*
 * Keeps the signed-in player's profile, buddy list and recently met players, and passes server
 * events on to listeners through public delegate fields. Handlers are attached in SingletonAwake
 * and Start. Login builds the user profile, seeds the rate-menu threshold and the recently met
 * list, then connects with the user token. A profile item change is held in _profileUpdateObj
 * until the ProfileUpdated callback applies it and raises the matching event. A PlayerPrefs
 * integer decides when the rate menu may show.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Profiles : Singleton<Profiles>
{
	/// <summary>
	/// These keys are sent to the profile service and matched again in ProfileUpdated, so each must
	/// stay equal to its switch case.
	/// </summary>
	private const string AVATAR_ID 			= "AvatarUserItemId";
	private const string BOARDSTYLE_ID 		= "BoardId";
	private const string UNITSTYLE_ID 		= "UnitImageSetId";

	/// <summary>
	/// PlayerPrefs key for the match count at which the rate menu may appear; -1 hides it for good.
	/// </summary>
	private const string RATE_MINIMUM_MATCH_AMOUNT = "RateMinMatchAmount";

    public delegate void PlayerInfoUpdatedDelegate(UserProfileData playerInfo);
    public delegate void ProfileAvatarUpdateDelegate(string itemId);
	public delegate void IntDelegate(int itemId);
	public delegate void BuddyListDelegete(List<ProfileData> buddies);
	public delegate void BuddyOnlineStatusUpdateDelegate(ProfileData profile);
	public delegate void DisplayNamesDelegate(List<string> displayNames);

	private List<ProfileData> _buddies = new List<ProfileData>();
	private List<ProfileData> _recentlyMetList = new List<ProfileData>();
	private MultiplayerManager _multiplayerManager;
	/// <summary>
	/// BuddyListUpdate sets this and Update clears it, so the buddy list event fires at most once
	/// per frame, with the latest list, from the frame loop rather than inside the Smartfox
	/// callback.
	/// </summary>
	private bool _buddiesUpdated;
    private UserProfileData _userProfileData;
    /// <summary>
    /// Only the latest UpdateProfile request is kept here, so ProfileUpdated applies that one when
    /// a confirmation arrives.
    /// </summary>
    private Dictionary<string, string> _profileUpdateObj;

	public BuddyListDelegete OnBuddyListUpdate;
    public PlayerInfoUpdatedDelegate OnPlayerInfoUpdated;
	public BuddyOnlineStatusUpdateDelegate OnBuddyOnlineStatusUpdate;
	public ProfileAvatarUpdateDelegate OnAvatarUpdated;
	public IntDelegate OnBoardStyleUpdated;
	public IntDelegate OnUnitStyleUpdated;
	public DisplayNamesDelegate OnDisplayNamesReceived;

	public override void SingletonAwake()
	{
		_multiplayerManager = GetComponent<MultiplayerManager>();
		MultiplayerManager.Smartfox.OnBuddyListUpdate 		+= BuddyListUpdate;
		MultiplayerManager.Smartfox.OnBuddyOnlineStatusUpdate += BuddyOnlineStatusUpdate;
		MultiplayerManager.Smartfox.OnGameOver 				+= OnBattleFinished;
		MultiplayerManager.Service.OnPlayerDetails 			+= OnPlayerDetailsReceived;
        MultiplayerManager.Service.OnProfileUpdated        	+= ProfileUpdated;
        MultiplayerManager.Service.OnDisplayNamesReceived  	+= DisplayNamesReceived;
	}

	/// <summary>
	/// LoginCompleted is attached only here, so a login that completes before Start runs never
	/// builds the profile.
	/// </summary>
	private void Start()
	{
		MultiplayerManager.LoginHandler.OnLoginComplete += LoginCompleted;
        ApiManager.PurchaseAPI.OnRateCompleted +=  OnRateMenuClosed;
 	}

	private void BuddyOnlineStatusUpdate(ProfileData profile)
	{
		if (OnBuddyOnlineStatusUpdate != null) OnBuddyOnlineStatusUpdate(profile);
	}

	/// <summary>
	/// Passes the stored list itself rather than a copy; GetBuddyList gives copies.
	/// </summary>
	void Update()
	{
		if (_buddiesUpdated)
		{
			_buddiesUpdated = false;
			if (OnBuddyListUpdate != null)
			{
				OnBuddyListUpdate(_buddies);
			}
		}
	}

	public UserProfileData UserProfileData
    {
        get { return _userProfileData; }
        set { _userProfileData = value; }
    }
    public ProfileData OpponentProfileData { get { return MultiplayerManager.Smartfox.GetOponnentProfileData(); } }
	public List<ProfileData> RecentlyMetList { get { return _recentlyMetList; } }

	public bool IsFriend(int playerId)
	{
		if (_buddies == null || _buddies.Count == 0) return false;
		for (int i = 0; i < _buddies.Count; i++)
		{
			if (_buddies[i].playerId == playerId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Uses exact, case-sensitive string equality; AddFriend and RemoveFriend rely on it to decide
	/// whether to send a request.
	/// </summary>
	public bool IsFriendByName(string name)
	{
		if (_buddies == null || _buddies.Count == 0) return false;
		for (int i = 0; i < _buddies.Count; i++)
		{
			if (_buddies[i].displayName == name)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Updates the state of the current user
	/// </summary>
	public void SetState(string state)
	{
		MultiplayerManager.Smartfox.SetState(state);
	}

	public void LoadUserProfileData()
	{
        MultiplayerManager.Service.GetPlayerDetails(_userProfileData.userToken);
	}

	/// <summary>
	/// Builds a new list of new ProfileData objects from each buddy, so adding or removing entries
	/// leaves _buddies unchanged.
	/// </summary>
	public List<ProfileData> GetBuddyList()
	{
		int amount = _buddies.Count;
		List<ProfileData> buddies = new List<ProfileData>();
		for (int i = 0; i < amount; i++)
		{
			buddies.Add(new ProfileData(_buddies[i]));
		}
		return buddies;
	}

	public ProfileData GetBuddy(int playerId)
	{
		if (_buddies == null) return null;
		for (int i = 0; i < _buddies.Count; i++)
		{
		  if (playerId == _buddies[i].playerId)
		  {
			return _buddies[i];
		  }
		}
		return null;
	}

    /// <summary>
    /// A name already in the buddy list is reported through ExceptionHandler and nothing is sent.
    /// In this class the list changes only when a later BuddyListUpdate arrives.
    /// </summary>
    public void AddFriend(string username) {
		Debug.Log ("AddFriend " + username);
		if (IsFriendByName(username))
		{
			Singleton<ExceptionHandler>.Instance.HandleException(666, "AddFriend; User is already your friend: " + username);
			return;
		}
		Singleton<SmartfoxComponent>.Instance.AddFriend(username);
	}

	public void RemoveFriend(string username) {
		Debug.Log ("RemoveFriend " + username);
		if (IsFriendByName(username))
		{
			Singleton<SmartfoxComponent>.Instance.RemoveFriend(username);
			return;
		}
		Singleton<ExceptionHandler>.Instance.HandleException(666, "RemoveFriend; User is not your friend: " + username);
	}

	public void UpdateProfileAvatar(int avatarId) {
		Debug.Log ("UpdateProfileAvatar " + avatarId);
		UpdateProfile(AVATAR_ID, avatarId);
	}

	public void UpdateProfileBoardStyle(int boardStyleId) {
		Debug.Log ("UpdateProfileBoardStyle " + boardStyleId);
		UpdateProfile(BOARDSTYLE_ID, boardStyleId);
	}

	public void UpdateProfileUnitStyle(int unitStyleId) {
		Debug.Log ("UpdateProfileUnitStyle " + unitStyleId);
		UpdateProfile(UNITSTYLE_ID, unitStyleId);
	}

	/// <summary>
	/// Sends a fresh one-entry dictionary, for example AVATAR_ID mapped to "12" for avatar 12, with
	/// the user token. It needs a logged-in user, because _userProfileData is first set in
	/// LoginCompleted.
	/// </summary>
	private void UpdateProfile(string itemKey, int itemId)
	{
		_profileUpdateObj = new Dictionary<string, string>();
		_profileUpdateObj.Add(itemKey, itemId.ToString());
		Singleton<Services>.Instance.UpdateProfile(_profileUpdateObj, 1, _userProfileData.userToken);
	}

	public void GetDisplayNames(string firstPartName)
	{
		Singleton<Services>.Instance.GetDisplayNames(firstPartName);
	}

    // Event listeners

	private void LoginCompleted(JSONObject result)
	{
		// The profile must be built first, because SetRateSaveData reads its totalMatches and
		// Connect needs its token.
		JSONObject data = result["User"];
		_userProfileData = new UserProfileData(data);

		SetRateSaveData ();

		InitRecentlyMetList(result);

        MultiplayerManager.Smartfox.Connect(_userProfileData.userToken);
	}

	/// <summary>
	/// Orders players newest first by unixLastOnlineDate, inserting each one before the first
	/// stored entry it is newer than; a result without "UserList" leaves the list empty.
	/// </summary>
	private void InitRecentlyMetList(JSONObject result)
	{
		_recentlyMetList.Clear();
		if(!result.HasField("UserList")){
			return;
		}
		List<JSONObject> recentlyMetJsonArray = result["UserList"].list;
		for (int i = 0; i < recentlyMetJsonArray.Count; i++)
		{
			var playerData = new ProfileData(recentlyMetJsonArray[i]);
			if (_recentlyMetList.Count == 0)   
			{
				_recentlyMetList.Add(playerData);
			}
			else
			{
				for (int j = 0; j < _recentlyMetList.Count; j++)
				{
					if (playerData.unixLastOnlineDate > _recentlyMetList[j].unixLastOnlineDate)
					{
						_recentlyMetList.Insert(j, playerData);
						break;
					}
				}
			}

			// Each earlier pass added exactly one player, so the count still equals i only when
			// this player was not inserted above, and it then goes at the end. Example: times 5,
			// 9, 3 give [5], then [9,5], then [9,5,3].
			if (i == _recentlyMetList.Count)   
			{
				_recentlyMetList.Add(playerData);
			}
		}
	}

	/// <summary>
	/// Puts the opponent at the front as the most recently met player.
	/// </summary>
	private void OnBattleFinished(string reason, int playerWinId)
	{
		if(OpponentProfileData != null){
			_recentlyMetList.Insert(0, OpponentProfileData);
		}
	}

	void BuddyListUpdate(List<ProfileData> buddies)
	{
		this._buddies = buddies;
		_buddiesUpdated = true;
	}

	/// <summary>
	/// Replaces the stored user profile only when the token matches the current user; listeners are
	/// notified for any player's details.
	/// </summary>
	void OnPlayerDetailsReceived(JSONObject playerDetails)
	{
		if(playerDetails["UserToken"].str == UserProfileData.userToken){
			_userProfileData = new UserProfileData(playerDetails);	
		}
		if (OnPlayerInfoUpdated != null) OnPlayerInfoUpdated(new UserProfileData(playerDetails));
	}

    /// <summary>
    /// Runs after the service confirms a change. Parse reads back the id string that UpdateProfile
    /// stored. The event carries the value the profile now holds, for avatars avatarImageId rather
    /// than the raw id.
    /// </summary>
    void ProfileUpdated(){
		Debug.Log("ProfileUpdated");
        if(_profileUpdateObj == null || _profileUpdateObj.Count == 0)
        {
            return;
        }

        foreach(KeyValuePair<string, string> p in _profileUpdateObj){
            switch(p.Key){
                case AVATAR_ID:
                    UserProfileData.UpdateAvatarId(int.Parse(p.Value));
                    if(OnAvatarUpdated != null) OnAvatarUpdated(UserProfileData.avatarImageId);
                    break;
                
                case BOARDSTYLE_ID:
                    UserProfileData.UpdateBoardStyleId(int.Parse(p.Value));
					if(OnBoardStyleUpdated != null) OnBoardStyleUpdated(UserProfileData.boardStyleId);
                    break;
                
                case UNITSTYLE_ID:
                    UserProfileData.UpdateUnitStyleId(int.Parse(p.Value));
					if(OnUnitStyleUpdated != null) OnUnitStyleUpdated(UserProfileData.unitStyleId);
                    break;
            }
        }
    }

	void DisplayNamesReceived(JSONObject response)
	{
		List<JSONObject> displayNamesArray = response.list;
		List<string> displayNames = new List<string>();
		for (int i = 0; i < displayNamesArray.Count; i++)
		{
			displayNames.Add(displayNamesArray[i].str);
		}

		if (OnDisplayNamesReceived != null) OnDisplayNamesReceived(displayNames);
	}

    /// <summary>
    /// Returns true once totalMatches reaches the stored threshold; a missing key, -1 or 0 keeps
    /// the menu hidden. Example: a threshold of 2 allows it from the second match.
    /// </summary>
    public bool AllowedToShowRateMenu ()
    {
		Debug.Log ("Profiles; AllowedToShowRateMenu; PlayerPrefs.HasKey(RATE_MINIMUM_MATCH_AMOUNT) = " + PlayerPrefs.HasKey(RATE_MINIMUM_MATCH_AMOUNT));
        if( PlayerPrefs.HasKey(RATE_MINIMUM_MATCH_AMOUNT))
        {
            int rateMinimumMatchAmount = PlayerPrefs.GetInt(RATE_MINIMUM_MATCH_AMOUNT);
			Debug.Log ("Profiles; AllowedToShowRateMenu; rateMinimumMatchAmount = " + rateMinimumMatchAmount);
            if( rateMinimumMatchAmount > 0 && UserProfileData.totalMatches >= rateMinimumMatchAmount) {
                return true;   
            }
        }
        return false;   
    }

    /**
    * if rated or declined then save never value in player prefs
    * if remind then save match amount +4 value in player prefs
    */
    private void OnRateMenuClosed (string reason)
    {
		// Every close is tracked first. Any reason other than the three below leaves the threshold
		// unchanged, and "remind" with 10 matches played stores 14.
		Debug.Log("Profiles; OnRateMenuClosed; reason = " + reason);
		ApiManager.AnalyticsAPI.Track("RateUsPopupClosed", new Dictionary<string, object>{ { "Result", reason } });

        switch (reason)
        {
            case "rated":
            PlayerPrefs.SetInt (RATE_MINIMUM_MATCH_AMOUNT, -1);
                break;
            case "remind":
                PlayerPrefs.SetInt (RATE_MINIMUM_MATCH_AMOUNT, UserProfileData.totalMatches + 4);
                break;
            case "declined":
            PlayerPrefs.SetInt (RATE_MINIMUM_MATCH_AMOUNT, -1);
                break;
        }
    }

    /* Save the match amount in player prefs on first login */
    private void SetRateSaveData ()
    {
        // Only the first login without a stored key decides. Example: 5 matches stores -1, while 3
        // matches stores 2, so AllowedToShowRateMenu returns true at once.
        if (!PlayerPrefs.HasKey (RATE_MINIMUM_MATCH_AMOUNT))
        {
            if (UserProfileData.totalMatches > 4)
            {
				PlayerPrefs.SetInt(RATE_MINIMUM_MATCH_AMOUNT, -1);
            } else {
                PlayerPrefs.SetInt(RATE_MINIMUM_MATCH_AMOUNT, 2);
            }
        }
    }
}
