/*
 * Runs the start menu. It shows the avatar and the online player count from multiplayer events and
 * plays an entry animation whenever it is shown. Each button handler logs an analytics event and
 * then invokes its delegate if one is assigned. Show activates the object, loads the current
 * avatar and starts the animation: the logo fades in over 0.3 s and the buttons are handed to
 * AnimateItem. 1.2 s later, the single-player upsell panel slides in on Google Play and iOS.
 */
using System;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StartMenu : MenuBase
{
	public delegate void BattleClickedDelegate();

	public delegate void QuickBattleClickedDelegate();

	public delegate void VoidDelegate();

	public UnityEngine.UI.Image logo;
	public UnityEngine.UI.Image flags;
	public UnityEngine.UI.Text subTitle;
	public UnityEngine.UI.Button battleButton;
	public UnityEngine.UI.Image quickBattleButton;
	public UnityEngine.UI.Button friendsButton;
	public UnityEngine.UI.Button profileButton;
	public UnityEngine.UI.Button leaderboardButton;
	public UnityEngine.UI.Button facebookButton;
	public UnityEngine.UI.Button messagesButton;
	public UnityEngine.UI.Image settingsButton;
	/// <summary>
	/// Hidden by Start until the first online count arrives.
	/// </summary>
	public MultiLanguageComponent playersOnlineText;

	public AvatarScript avatar;
	
	/// <summary>
	/// These are plain delegate fields rather than events, so an assignment replaces any earlier
	/// handler.
	/// </summary>
	public BattleClickedDelegate		OnBattleClicked;
	public QuickBattleClickedDelegate	OnQuickBattleClicked;


	public VoidDelegate					OnBuddyListPressed;
	public VoidDelegate					OnLeaderboardPressed;

	public LoadLevelDelegate            OnLoadLevel;
	public delegate void LoadLevelDelegate(string levelName);

	private InterfaceManager	interfaceManager;

	[SerializeField] private UITweenScript _upsellSingleplayer;
	
	

	void Start()
	{
		// The subscriptions are removed only in OnDestroy, so updates keep arriving while the menu
		// is inactive.
		MultiplayerManager.Profiles.OnAvatarUpdated      += UpdateAvatar;
		MultiplayerManager.Smartfox.OnOnlineUsersUpdated += OnlineUsersUpdated;
		playersOnlineText.gameObject.SetActive(false);
		_upsellSingleplayer.gameObject.SetActive(false);
		
	}

	void OnDestroy()
	{
		MultiplayerManager.Profiles.OnAvatarUpdated      -= UpdateAvatar;
		MultiplayerManager.Smartfox.OnOnlineUsersUpdated -= OnlineUsersUpdated;
	}
	
	void Update()
	{
	}



	private void UpdateAvatar(string avatarImageId)
	{
		avatar.SetImage(avatarImageId);
	}
	



	private void OnlineUsersUpdated(int _usersOnline)
	{
		playersOnlineText.gameObject.SetActive(true);
		// The shown count is one less than reported: 5 displays as 4, and a reported 2 becomes 1,
		// which switches to the singular text with no placeholder replaced.
		_usersOnline--;
		string wrongtext = LanguageManager.Instance.GetText("PLAYERS_ONLINE");
		wrongtext = wrongtext.Replace("[PlayersOnline]", _usersOnline.ToString());
		if(_usersOnline == 1)
			wrongtext = LanguageManager.Instance.GetText("PLAYER_ONLINE");
		playersOnlineText.ShowText(wrongtext);
	}


	public void Show()
	{
		ApiManager.AnalyticsAPI.Track("StartMenu:Show");
		if(Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300.0f)
		{
			ApiManager.AnalyticsAPI.Track("FIRST5MIN_StartMenuShow");
		}
		ApiManager.AnalyticsAPI.Track("StartMenuShow");
		gameObject.SetActive(true);
		// Loads the stored avatar, so it appears even if no update event has arrived.
		UpdateAvatar(MultiplayerManager.Profiles.UserProfileData.avatarImageId);
		ShowAppearAnimation();
	}

	private Color _logoColor = new Color(1,1,1,1);
	
	void ShowAppearAnimation()
	{
		// The logo starts fully transparent so the fade begins from invisible.
		_logoColor.a = 0;
		logo.color = _logoColor;
		
		iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", 0.3f, "onupdatetarget", gameObject, "onupdate", "tweenOnUpdateCallBack", "easetype", iTween.EaseType.linear));
		
		//animating items
		AnimateItem(0.1f, battleButton.gameObject, 0.2f);
		AnimateItem(0.3f, quickBattleButton.gameObject, 0.2f);
		AnimateItem(0.5f, friendsButton.gameObject, 0.2f);
		AnimateItem(0.8f, profileButton.gameObject, 0.2f);
		AnimateItem(0.9f, leaderboardButton.gameObject, 0.2f);
		AnimateItem(0.9f, messagesButton.gameObject, 0.2f);
		AnimateItem(1f, facebookButton.gameObject, 0.2f);
		AnimateItem(1f, settingsButton.gameObject, 0.2f);

		// The delay is passed as the coroutine argument.
		StartCoroutine("ShowUpsellSingleplayer", 1.2f);

	}

	IEnumerator ShowUpsellSingleplayer(float delay)
	{

		yield return new WaitForSeconds(delay);

		// On any other platform nothing happens, so the panel stays as Start left it.
		switch(GameModel.Instance.PlatformType)
		{
		case PlatformTypes.GOOGLE_PLAY:
			// Slides in from 620 units to the left to its resting position over 0.7 s.
			_upsellSingleplayer.Tween(new Vector2(-620, 0), new Vector2(0, 0), 0.7f);
			break;
		case PlatformTypes.IOS:
			_upsellSingleplayer.Tween(new Vector2(-620, 0), new Vector2(0, 0), 0.7f);
			break;
		}
	}
	
	/// <summary>
	/// Called by name from the ValueTo tween in ShowAppearAnimation, so renaming it stops the logo
	/// fade without any error.
	/// </summary>
	void tweenOnUpdateCallBack(float newValue)
	{
		_logoColor.a = newValue;
		logo.color = _logoColor;
	}
	
	public void BattleClicked()
	{
		// Each handler logs a Flow event with value 1 before invoking its delegate.
		ApiManager.AnalyticsAPI.Track("Flow:MainMenu:Battle", 1f);
		if (OnBattleClicked != null)
		{
			OnBattleClicked();
		}
	}

	public void QuickBattleClicked()
	{
		ApiManager.AnalyticsAPI.Track("Flow:MainMenu:QuickBattle", 1f);
		if (OnQuickBattleClicked != null)
		{
			OnQuickBattleClicked();
		}
	}

	public void BuddiesPressed()
	{
		ApiManager.AnalyticsAPI.Track("Flow:MainMenu:Friends", 1f);
		if (OnBuddyListPressed != null)
		{
			OnBuddyListPressed();
		}
	}

	public void LeaderboardPressed()
	{
		ApiManager.AnalyticsAPI.Track("Flow:MainMenu:Leaderboard", 1f);
		if (OnLeaderboardPressed != null)
		{
			OnLeaderboardPressed();
		}
	}

	
	
	
}
