/*
 * Shows a buddy's profile panel, found by player id in the profile service, and lays it out for
 * the buddy's online state. Show fills the inherited profile data before HandleOnlineStatus and
 * Open. The challenge and unfriend handlers then read that data, pass the buddy's display name to
 * their listeners and close the panel. A buddy-list listener is registered in Start and removed in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class BuddyProfileMenu : ProfileMenu
{
	//PUBLIC MEMBERS
	public delegate void ChallengePressedDelegate(string playerName);
	public ChallengePressedDelegate OnChallengePressed;

	public delegate void FriendDelegate(string username);
	public FriendDelegate OnRemoveFriend;

	public Button challengeButton;
	public Button unfriendButton;

	public Image bottomLine;
	public RectTransform background;


	
	//UNITY FUNCTIONS--------------------------
	void OnDestroy()
	{
		MultiplayerManager.Profiles.OnBuddyListUpdate -= OnBuddyListUpdate;
	}

	void Start () 
	{
		MultiplayerManager.Profiles.OnBuddyListUpdate += OnBuddyListUpdate;

	}
		
	//PUBLIC FUNCTIONS------------------------
	public void Show(int playerId)
	{
		Debug.Log("BuddyProfileMenu; Show; playerId = "+playerId);

		// An id that is not in the buddy list yields null, and the panel closes instead of showing
		// old data.
		ProfileData profileData = MultiplayerManager.Profiles.GetBuddy(playerId);
		if(profileData == null)
		{
			Close();
			return;
		}

		InitButtonsForAnimation(true);
		Debug.Log(profileData.playerId);
		SetProfileData(profileData);

		HandleOnlineStatus(profileData);
		Open();
	}




	//PRIVATE FUNCTIONS-------------------------
	void OnBuddyListUpdate(List<ProfileData> buddies)
	{
		if(this.isActiveAndEnabled == false)
			return;

		if(this.ProfileData == null)
			return;

		for(var i = 0; i < buddies.Count; i++)
		{
			if(buddies[i].playerId == ProfileData.playerId) 
				break;
		}
	}

	/// <summary>
	/// Online buddies get the bottom line, the challenge button and a taller background (1245 high
	/// at y -85). Offline buddies hide both and use 1126 at y -26, so the panel is 119 units
	/// shorter.
	/// </summary>
	private void  HandleOnlineStatus(ProfileData profileData){
		
		if(profileData.isOnline)
		{	
			bottomLine.gameObject.SetActive(true);
			challengeButton.gameObject.SetActive(true);
			background.anchoredPosition = new Vector2(0f,-85);
			background.sizeDelta = new Vector2(1034f,1245f);

		}else{
			
			bottomLine.gameObject.SetActive(false);
			challengeButton.gameObject.SetActive(false);
			background.anchoredPosition = new Vector2(0f,-26);
			background.sizeDelta = new Vector2(1034f,1126f);
		}	

	}
	public void ChallengePressed()
	{
		Debug.Log("BuddyProfileMenu; ChallengePressed; ProfileData = "+ProfileData);

		OnChallengePressed(ProfileData.displayName);
		Close();
	}

	public void UnfriendPressed()
	{
		if(OnRemoveFriend != null)
			OnRemoveFriend(ProfileData.displayName);
		
		Close();
	}
}
