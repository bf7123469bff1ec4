/*
 * Builds and owns every in-game menu and routes events between them, the multiplayer handlers, the
 * shop, the ad system and the scene loader. Awake instantiates each menu prefab inactive under
 * menuHolder, then HandleListeners(true) wires menu events, MultiplayerManager sub-handlers and
 * singletons to private handlers, and OnDestroy removes the same set. Most handlers either open
 * another menu, build a DefaultMenuSettings popup for notificationMenu, or forward to
 * MultiplayerManager, ItemHandler or a public delegate for the scene controller. Graveyard display
 * depends on shared state: the static menu-open flag, _graveyardAllowed (set by InitBoard, cleared
 * by LoadLevel) and the screen aspect ratio.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Invitation;
using Sfs2X.Requests;
using Sfs2X.Util;
using System.Linq;
using UnityEngine.EventSystems;

/**
 * Manager for the user interface system
 */
public class InterfaceManager : MonoBehaviour
{
		
		//
		// Delegates

		public StartBattleDelegate OnStartBattle;
		public BattleClickedDelegate OnBattleClicked;
		public QuickBattleClickedDelegate OnQuickBattleClicked;
		public LoadLevelDelegate OnLoadLevel;
		public QuitDelegate OnQuit;
		public OnAttackMenuClosedDelegate OnAttackMenuClosed;
		public VoidDelegate OnSettingsApplied;
		public VoidDelegate OnSaveBoardSetupPressed;
		public StringDelegate OnMenuClosed;

		//
		// Menu's

		private VictoryDefeatMenu victoryDefeatMenu;
		private BattleFormationMenu battleFormationMenu;
		private GraveyardMenu graveyardMenu;
		private GraveyardLandscapeMenu graveyardLandscapeMenu;
		private AttackAnimationMenu attackAnimMenu;
		private GuideMenu guideMenu;
		/// <summary>
		/// Shared popup used by ShowDefaultMenuWithSettings and ShowNotification; closeGameMenu is
		/// a second instance so the exit prompt does not overwrite a popup already shown here.
		/// </summary>
		public NotificationMenu notificationMenu;
		public NotificationMenu closeGameMenu;
		private IngameMenu ingameMenu;
		private BuddyProfileMenu buddyProfileMenu;
		private UserProfileMenu userProfileMenu;
		private PlayerProfileMenu playerProfileMenu;
		private BuddyListMenu buddyListMenu;
		private ChallengeMenu challengeMenu;
		private ChallengeInvitationMenu challengeInvitationMenu;
		private ChatMenu chatMenu;
		private LeaderBoard leaderBoard;
		private UnitSelectMenu unitSelectMenu;
		private BoardSelectMenu boardSelectMenu;
		private AvatarMenu avatarMenu;
		private EmailMenu emailMenu;
		private BattlePausedMenu battlePausedMenu;
		private SearchMenu searchMenu;
		private OptionsMenuScript optionsMenu;
		private UsernameMenu usernameMenu;
		private MessagesMenu messageMenu;
		private RecentlyMetMenu recentlyMetMenu;
		private FindOpponentMenu findOpponentMenu;
		private LoadSaveSetupMenu loadSaveSetupMenu;
		private PurchaseSuccesMenu purchaseSuccesMenu;
		private ForgotPasswordMenu forgotPasswordMenu;
		private MainShopMenu mainShopMenu;
		private SetupSlotShopMenu setupSlotShopMenu;
		private BattlecoinsShopMenu battlecoinsShopMenu;
		private RemoveAdsShopMenu removeAdsShopMenu;
		private UnitShopMenu unitShopMenu;
		private BoardShopMenu boardShopMenu;
		private AvatarShopMenu avatarShopMenu;
		private RemoveAdsUpsellMenu removeAdsUpsellMenu;
		public GameObject menuHolder;
		public GameObject quitButton;

		//
		// Loading screens

		public Loader loader;
		public Loader shopLoader;
		public StartBattleLoader startBattleLoader;

		//
		// Top-bar

		public TopBar topbar;

		//
		// Bottom-bar

		public BottomBar bottomBar;

		//
		// Other

		MPPlayer humanPlayer = null;
		MPPlayer onlinePlayer = null;
		/// <summary>
		/// Static, so every instance and any caller of MenuIsOpen share one flag; it is a bool, not
		/// a count, so closing any single menu sets it false even if another menu is still visible.
		/// </summary>
		static bool _menuIsOpen = false;
		/// <summary>
		/// Gate for every graveyard update: true only between InitBoard and the next LoadLevel.
		/// </summary>
		bool _graveyardAllowed = false;
		/// <summary>
		/// Frame countdown set to 3 whenever a pointer is over UI and decremented once per Update,
		/// exposed through UIClickCount.
		/// </summary>
		static int _uiClickCount = 0;
		
		//
		// Lifecycle
		
		private void OnDestroy()
		{
			// Unsubscribes from the singletons and static events, which outlive this object and
			// would otherwise keep invoking handlers on a destroyed component.
			HandleListeners(false);
		}
		
		//
		// Getters / setters
		
		public static bool MenuIsOpen
		{
			get
			{
				return _menuIsOpen;
			}
		}
		
		//
		// Public methods
		
		/*
		 * Awake is called when the script instance is being loaded.
		 */
		private void Awake()
		{
			// Menus must exist before HandleListeners, which subscribes to events on each of them.
			InitMenus();
			quitButton.SetActive(false);
			HandleListeners(true);
			// Preloads graveyard resources so the graveyard menus have them when InitBoard runs
			// later.
			ResourcePool.Instance.LoadGraveyardLibrary();
		}

		private void Start()
		{
			// Shows the stored coin total at start-up; the second argument is 0 here while
			// UpdateBattleCoins passes 2f for later changes.
			bottomBar.ChangeCoinAmount(ItemHandler.Instance.BattleCoins, 0);
		}



		//
		// Private methods
		
		// Initialize the available menus
		private void InitMenus()
		{
			// Battle formation menu
			GameObject temp = (GameObject)Instantiate(Resources.Load("Menus/BattleFormationMenu"));
			battleFormationMenu = temp.GetComponent<BattleFormationMenu>();
			battleFormationMenu.transform.SetParent(menuHolder.transform, false);
			battleFormationMenu.gameObject.SetActive(false);
			
			// Attack animation menu
			temp = (GameObject)Instantiate(Resources.Load("Menus/AttackAnimation"));
			attackAnimMenu = temp.GetComponent<AttackAnimationMenu>();
			// Parented to this transform instead of menuHolder, so it sits outside the container
			// the other menus share.
			attackAnimMenu.transform.SetParent(transform, false);
			attackAnimMenu.gameObject.SetActive(false);

			// Graveyard menu
			temp = (GameObject)Instantiate(Resources.Load("Menus/GraveyardMenu"));
			graveyardMenu = temp.GetComponent<GraveyardMenu>();
			graveyardMenu.transform.SetParent(menuHolder.transform, false);
			graveyardMenu.gameObject.SetActive(false);
			
			// Graveyard landscape menu
			temp = (GameObject)Instantiate(Resources.Load("Menus/GraveyardLandscapeMenu"));
			graveyardLandscapeMenu = temp.GetComponent<GraveyardLandscapeMenu>();
			graveyardLandscapeMenu.transform.SetParent(menuHolder.transform, false);
			graveyardLandscapeMenu.gameObject.SetActive(false);

			// Victory defeat menu
			temp = (GameObject)Instantiate(Resources.Load("Menus/VictoryDefeatMenu"));
			victoryDefeatMenu = temp.GetComponent<VictoryDefeatMenu>();
			victoryDefeatMenu.transform.SetParent(menuHolder.transform, false);
			victoryDefeatMenu.gameObject.SetActive(false);

			// Guide menu
			temp = (GameObject)Instantiate(Resources.Load("Menus/GuideMenu"));
			guideMenu = temp.GetComponent<GuideMenu>();
			guideMenu.transform.SetParent(menuHolder.transform, false);
			guideMenu.gameObject.SetActive(false);

			removeAdsUpsellMenu = CreateMenu<RemoveAdsUpsellMenu>("Menus/RemoveAdsUpsellMenu");
			forgotPasswordMenu = CreateMenu<ForgotPasswordMenu>(@"Menus/ForgotPasswordMenu");

			// Ingame menu
			temp = (GameObject)Instantiate(Resources.Load("Menus/IngameMenu"));
			ingameMenu = temp.GetComponent<IngameMenu>();
			ingameMenu.transform.SetParent(menuHolder.transform, false);
			ingameMenu.gameObject.SetActive(false);
			
			buddyListMenu = CreateMenu<BuddyListMenu>("Menus/BuddyListMenu");
			buddyProfileMenu = CreateMenu<BuddyProfileMenu>("Menus/ProfileMenus/BuddyProfileMenu");
			userProfileMenu = CreateMenu<UserProfileMenu>("Menus/ProfileMenus/UserProfileMenu");
			playerProfileMenu = CreateMenu<PlayerProfileMenu>("Menus/ProfileMenus/PlayerProfileMenu");
			searchMenu = CreateMenu<SearchMenu>("Menus/SearchMenu");
			messageMenu = CreateMenu<MessagesMenu>("Menus/MessageMenu");

			mainShopMenu = CreateMenu<MainShopMenu>(@"Menus/ShopMenus/MainShopMenu");
			setupSlotShopMenu = CreateMenu<SetupSlotShopMenu>(@"Menus/ShopMenus/SetupSlotShopMenu");
			battlecoinsShopMenu = CreateMenu<BattlecoinsShopMenu>(@"Menus/ShopMenus/BattlecoinsShopMenu");
			avatarShopMenu = CreateMenu<AvatarShopMenu>(@"Menus/ShopMenus/AvatarShopMenu");
			removeAdsShopMenu = CreateMenu<RemoveAdsShopMenu>(@"Menus/ShopMenus/RemoveAdsShopMenu");
			unitShopMenu = CreateMenu<UnitShopMenu>(@"Menus/ShopMenus/UnitShopMenu");
			boardShopMenu = CreateMenu<BoardShopMenu>(@"Menus/ShopMenus/BoardShopMenu");

			challengeMenu = CreateMenu<ChallengeMenu>("Menus/ChallengeMenu");
			chatMenu = CreateMenu<ChatMenu>("Menus/ChatMenu");
			leaderBoard = CreateMenu<LeaderBoard>("Menus/LeaderBoard");
			avatarMenu = CreateMenu<AvatarMenu>("Menus/AvatarMenu");
			unitSelectMenu = CreateMenu<UnitSelectMenu>("Menus/UnitSelectMenu");
			boardSelectMenu = CreateMenu<BoardSelectMenu>("Menus/BoardSelectMenu");
			emailMenu = CreateMenu<EmailMenu>("Menus/EmailMenu");
			recentlyMetMenu = CreateMenu<RecentlyMetMenu>("Menus/RecentlyMetMenu");
			battlePausedMenu = CreateMenu<BattlePausedMenu>("Menus/BattlePausedMenu");
			optionsMenu = CreateMenu<OptionsMenuScript>("Menus/OptionsMenu");
			usernameMenu = CreateMenu<UsernameMenu>("Menus/UsernameMenu");
			findOpponentMenu = CreateMenu<FindOpponentMenu>("Menus/FindOpponentMenu");
			loadSaveSetupMenu = CreateMenu<LoadSaveSetupMenu>("Menus/Load-Save-SetupMenu");
			challengeInvitationMenu = CreateMenu<ChallengeInvitationMenu> ("Menus/ChallengeInvitationMenu");
			purchaseSuccesMenu = CreateMenu<PurchaseSuccesMenu>(@"Menus/PurchaseSuccesMenu");
		}

		/// <summary>
		/// Loads the prefab at path, takes its T component, parents it under menuHolder keeping
		/// local layout (worldPositionStays false) and leaves it inactive until its Show is called;
		/// a wrong path or missing component throws here during Awake.
		/// </summary>
		private T CreateMenu<T>(string path) where T : MenuBase
		{
			GameObject temp = Instantiate(Resources.Load(path)) as GameObject;
			T newMenu = temp.GetComponent<T>();
			newMenu.transform.SetParent(menuHolder.transform, false);
			newMenu.gameObject.SetActive(false);
			return newMenu;
		}

		private void RemoveAdsClicked()
		{
			ShowRemoveAdsUpsellMenu();
		}

		/// <summary>
		/// Leaves the multiplayer room before switching scene, then LoadLevel clears graveyard
		/// state and notifies OnLoadLevel.
		/// </summary>
		private void AbortSearch()
		{
			MultiplayerManager.Instance.LeaveRoom();
			LoadLevel("MPMainMenu");
		}

		/// <summary>
		/// Only a failed ad gets handling: AdManager.OnContinue is called so the flow waiting on
		/// the ad can proceed; a successful ad needs nothing here.
		/// </summary>
		void OnAdFinished(bool success)
		{
			if (success)
			{
			}
			else
			{
				AdManager.Instance.OnContinue();
			}
		}
		/*
		 * Update is called once per frame.
		 */
		private void Update()
		{
			// Runs first each frame so UIClickCount reflects this frame's pointer position before
			// any other input is handled.
			HandleUIClicks();
			// Escape (also the Android back button) always opens the close-game prompt, whatever
			// menu is open.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				ShowCloseGameMenu();
			}
			if (Input.GetKeyDown(KeyCode.W))
			{
			}
			if (Input.GetKeyDown(KeyCode.G))
			{
			}
		}

		private void HandleUIClicks()
		{
			// Countdown example: on a frame with the pointer over UI the count becomes 3; on the
			// next three frames without UI contact it drops to 2, 1 and then 0.
			if (_uiClickCount > 0)
			{
				_uiClickCount --;
			}
			// Loop variables start at j = -1 and run up to touch count minus one, so
			// IsPointerOverGameObject is asked for -1 and then for each touch index.
			for (int i = Input.touches.Length, j = -1; j < i; j++)
			{
				if (EventSystem.current.IsPointerOverGameObject(j) == true)
				{
					_uiClickCount = 3;
				}
			}
		}
		
		/*
		 * Handle the listeners of the current menu scripts (add/remove)
		 * 
		 * @param add If true, add the listeners. Else, remove them
		 */
		private void HandleListeners(bool add)
		{
			// Both branches must list the same subscriptions; adding an event to one branch
			// without the other leaves a handler attached after OnDestroy or detaches one that was
			// never added.
			if (add == true)
			{
				//Main menu
				AdManager.Instance.OnAdFinished += OnAdFinished;
				AdManager.Instance.OnLoadLevel += LoadLevel;

				victoryDefeatMenu.OnLoadLevel += LoadLevel;
				victoryDefeatMenu.OnMainMenuClicked += MainMenuClicked;

				findOpponentMenu.OnLoadLevel += LoadLevel;

				// Battle formation menu
				battleFormationMenu.OnStartBattle += StartBattle;
				battleFormationMenu.OnMainMenuClicked += MainMenuClicked;
				battleFormationMenu.OnSavePressed += SaveBoardSetupPressed;
				battleFormationMenu.OnLoadPressed += ShowLoadBoardSetupMenu;

				//Multiplayermanager
				MultiplayerManager.Exceptions.OnErrorNotification += ShowDefaultMenuWithSettings;

				MultiplayerManager.Connection.OnShowLoader 		+= ShowLoader;
				MultiplayerManager.Connection.OnHideLoader 		+= HideLoader;

				MultiplayerManager.Challenge.OnChallengeReceived 	+= ShowChallengeReceivedMenu;
				MultiplayerManager.Challenge.OnInvitationTimeout 	+= OnChallengeInvitationTimeout;
				MultiplayerManager.Challenge.OnChallengeSend 		+= ShowChallengeSendLoader;

				// Pause and draw requests both reuse ShowLoaderWithTimer, so the waiting loader
				// shows the request's countdown timer.
				MultiplayerManager.PauseHandler.OnRequestSend += ShowLoaderWithTimer;
				MultiplayerManager.PauseHandler.OnHideLoader += HideLoader;
				MultiplayerManager.PauseHandler.OnShowBattlePausedMenu += ShowBattlePausedMenu;
				MultiplayerManager.PauseHandler.OnResumeGame += OnResumeGame;
				MultiplayerManager.PauseHandler.OnOpponentResume += OnOpponentResume;
				MultiplayerManager.PauseHandler.OnOpponentRequestPause += OnOpponentRequestPause;
				MultiplayerManager.PauseHandler.OnPauseDeclined += OnPauseDeclined;
				MultiplayerManager.PauseHandler.OnOpponentRequestExpired += OnOpponentRequestExpired;

				MultiplayerManager.Battle.OnRequestSend += ShowLoaderWithTimer;
				MultiplayerManager.Battle.OpponentRequestDraw += OnOpponentRequestDraw;
				// An expired opponent draw request reuses the pause-expiry handler, which closes
				// notificationMenu holding the accept/decline popup.
				MultiplayerManager.Battle.OnOppDrawRequestTimeout += OnOpponentRequestExpired;
				MultiplayerManager.Battle.OnDrawRequestTimeout += HideLoader;
				MultiplayerManager.Battle.OnOpponentAcceptedDraw += OnOpponentAcceptedDraw;
				MultiplayerManager.Battle.OnOpponentDeclinedDraw += OnOpponentDeclinedDraw;
				MultiplayerManager.Battle.OnSetupTimerEnded += OnSetupTimerEnded;

				MultiplayerManager.LoginHandler.OnShowLoader 		+= ShowLoader;
				MultiplayerManager.LoginHandler.ShowNotificationPopup 	+= ShowDefaultMenuWithSettings;
				MultiplayerManager.LoginHandler.OnUsernameNeeded 	+= ShowUsernameMenu;
				MultiplayerManager.LoginHandler.HideLoader 			+= HideLoader;

				//Attack animation menu
				attackAnimMenu.OnMenuClosed += OnAttackMenuClose;

				ResizeManager.OnResize += OnScreenResize;

				// Static MenuBase events fire for every menu, which is how the open flag, top bar
				// and landscape graveyard follow any menu opening or closing.
				MenuBase.OnMenuOpen += OnMenuOpen;
				MenuBase.OnMenuClose += OnMenuClose;

				ingameMenu.OnPauseBattleClicked += OnPauseBattle;
				ingameMenu.OnOfferDrawClicked += OnOfferDrawClicked;
				ingameMenu.OnSurrenderClicked += OnSurrenderClicked;
				ingameMenu.OnOptionsClicked += OnOptionsClicked;
				ingameMenu.OnGuideClicked += OnGuideClicked;

				buddyListMenu.OnObjectPressed += OpenBuddyProfileMenu;
				leaderBoard.OnObjectPressed += OpenBuddyProfileMenu;

				buddyProfileMenu.OnChallengePressed += ShowChallengeMenu;

				topbar.OnLeftPlayerPressed += TopbarLeftPlayerPressed;
				topbar.OnRightPlayerPressed += TopbarRightPlayerPressed;
				bottomBar.OnCoinsPressed += ShowItemShop;


				challengeInvitationMenu.OnInvitationAccepted += ChallengeAccepted;
				challengeInvitationMenu.OnInvitationDeclined += ChallengeDeclined;

				userProfileMenu.OnUnitStylePressed += ShowUnitSelectMenu;
				userProfileMenu.OnBoardStylePressed += ShowBoardSelectMenu;
				userProfileMenu.OnAvatarPressed += ShowAvatarMenu;
				userProfileMenu.OnConnectWithFacebook += ConnectWithFacebook;
				optionsMenu.OnConnectWithFacebook += ConnectWithFacebook;
				userProfileMenu.OnLogoutPressed += LogoutPressed;

				buddyProfileMenu.OnRemoveFriend += RemoveFriend;
				playerProfileMenu.OnRemoveFriend += RemoveFriend;
				playerProfileMenu.OnAddFriend += AddFriend;

				buddyListMenu.OnEmailPressed += ShowEmailMenu;
				buddyListMenu.OnSearchPressed += OpenSearchMenu;
				buddyListMenu.OnRecentlyMetPressed += ShowRecentlyMetMenu;
				
				optionsMenu.OnLoadLevel += LoadLevel;
				optionsMenu.OnChangeUnitClicked += ShowUnitSelectMenu;
				optionsMenu.OnChangeBackgroundClicked += ShowBoardSelectMenu;

				usernameMenu.ValidateUsername += ValidateUsername;
				usernameMenu.OnUsernameMenuClose += OnUsernameMenuClosed;
				usernameMenu.RegisterUsername += RegisterUsername;
				MultiplayerManager.Service.OnDisplayNameAvailable += DisplayNameChecked;

				//Shop
				mainShopMenu.OnItemPressed += Shop_CategoryPressed;
				// Back from each sub-shop returns to the main shop, except the coin shop, which
				// first tells the bottom bar it closed.
				setupSlotShopMenu.OnBackPressed += ShowMainShopMenu;
				battlecoinsShopMenu.OnBackPressed += OnBattleCoinsShopBack;
				avatarShopMenu.OnBackPressed += ShowMainShopMenu;
				removeAdsShopMenu.OnBackPressed += ShowMainShopMenu;
				unitShopMenu.OnBackPressed += ShowMainShopMenu;
				boardShopMenu.OnBackPressed += ShowMainShopMenu;

				// All purchasable lists, including the avatar, unit, board select and setup slot
				// menus, funnel into ShopItemPressed and thus ItemHandler.BuyItem.
				setupSlotShopMenu.OnItemPressed += ShopItemPressed;
				battlecoinsShopMenu.OnItemPressed += ShopItemPressed;
				avatarShopMenu.OnItemPressed += ShopItemPressed;
				avatarMenu.OnItemPressed += ShopItemPressed;
				unitSelectMenu.OnItemPressed += ShopItemPressed;
				boardSelectMenu.OnItemPressed += ShopItemPressed;
				removeAdsShopMenu.OnItemPressed += ShopItemPressed;
				unitShopMenu.OnItemPressed += ShopItemPressed;
				boardShopMenu.OnItemPressed += ShopItemPressed;
				loadSaveSetupMenu.OnItemPressed += ShopItemPressed;
				removeAdsUpsellMenu.OnItemPressed += ShopItemPressed;

				loadSaveSetupMenu.OnLoadSaveMenuClose += OnLoadSaveSetupMenuClosed;

				mainShopMenu.OnClosePressed += OnShopClose;
				setupSlotShopMenu.OnClosePressed += OnShopClose;
				battlecoinsShopMenu.OnClosePressed += OnShopClose;
				avatarShopMenu.OnClosePressed += OnShopClose;
				removeAdsShopMenu.OnClosePressed += OnShopClose;
				unitShopMenu.OnClosePressed += OnShopClose;
				boardShopMenu.OnClosePressed += OnShopClose;
				removeAdsUpsellMenu.OnClosePressed += OnShopClose;
				// Select menus report closing through their own events but share OnShopClose so
				// the bottom bar tweens out the same way as for shops.
				avatarMenu.OnAvatarMenuClose += OnShopClose;
				unitSelectMenu.OnUnitMenuClose += OnShopClose;
				boardSelectMenu.OnBoardMenuClose += OnShopClose;

				unitSelectMenu.OnSelectMenuBack += OnSelectMenuBack;
				boardSelectMenu.OnSelectMenuBack += OnSelectMenuBack;
				avatarMenu.OnSelectMenuBack += OnSelectMenuBack;

				boardSelectMenu.BoardStyleUpdated += HandleSettingsApplied;
				unitSelectMenu.UnitStyleUpdated += HandleSettingsApplied;

				ItemHandler.Instance.OnItemBought += ItemBought;
				ItemHandler.Instance.OnBattleCoinsUpdated += UpdateBattleCoins;
				ItemHandler.Instance.OnNotEnoughCoins += OnNotEnoughCoins;

				startBattleLoader.OnAbortSearchClicked += AbortSearch;
				startBattleLoader.OnRemoveAdsClicked += RemoveAdsClicked;

				Profiles.Instance.OnUnitStyleUpdated += OnUnitStyleUpdated;
				Profiles.Instance.OnBoardStyleUpdated += OnBoardStyleUpdated;

				Singleton<Services>.Instance.OnResetPasswordEmailSend += OnResetPasswordEmailSend;
			}
			else
			{
				// Remove the listeners

				//Main menu
				AdManager.Instance.OnAdFinished -= OnAdFinished;
				AdManager.Instance.OnLoadLevel -= LoadLevel;

				victoryDefeatMenu.OnLoadLevel -= LoadLevel;
				victoryDefeatMenu.OnMainMenuClicked -= MainMenuClicked;

				findOpponentMenu.OnLoadLevel -= LoadLevel;
				
				// Battle formation menu
				battleFormationMenu.OnStartBattle -= StartBattle;
				battleFormationMenu.OnMainMenuClicked -= MainMenuClicked;
				battleFormationMenu.OnSavePressed -= SaveBoardSetupPressed;
				battleFormationMenu.OnLoadPressed -= ShowLoadBoardSetupMenu;
				
				//Multiplayermanager
				MultiplayerManager.Exceptions.OnErrorNotification -= ShowDefaultMenuWithSettings;

				MultiplayerManager.Connection.OnShowLoader 		-= ShowLoader;
				MultiplayerManager.Connection.OnHideLoader 		-= HideLoader;
				
				MultiplayerManager.Challenge.OnChallengeReceived 	-= ShowChallengeReceivedMenu;
				MultiplayerManager.Challenge.OnInvitationTimeout 	-= OnChallengeInvitationTimeout;
				MultiplayerManager.Challenge.OnChallengeSend 		-= ShowChallengeSendLoader;
				
				MultiplayerManager.PauseHandler.OnRequestSend -= ShowLoaderWithTimer;
				MultiplayerManager.PauseHandler.OnHideLoader -= HideLoader;
				MultiplayerManager.PauseHandler.OnShowBattlePausedMenu -= ShowBattlePausedMenu;
				MultiplayerManager.PauseHandler.OnResumeGame -= OnResumeGame;
				MultiplayerManager.PauseHandler.OnOpponentResume -= OnOpponentResume;
				MultiplayerManager.PauseHandler.OnOpponentRequestPause -= OnOpponentRequestPause;
				MultiplayerManager.PauseHandler.OnPauseDeclined -= OnPauseDeclined;
				MultiplayerManager.PauseHandler.OnOpponentRequestExpired -= OnOpponentRequestExpired;

				MultiplayerManager.Battle.OnRequestSend -= ShowLoaderWithTimer;
				MultiplayerManager.Battle.OpponentRequestDraw -= OnOpponentRequestDraw;
				MultiplayerManager.Battle.OnOppDrawRequestTimeout -= OnOpponentRequestExpired;
				MultiplayerManager.Battle.OnDrawRequestTimeout -= HideLoader;
				MultiplayerManager.Battle.OnOpponentAcceptedDraw -= OnOpponentAcceptedDraw;
				MultiplayerManager.Battle.OnOpponentDeclinedDraw -= OnOpponentDeclinedDraw;
				MultiplayerManager.Battle.OnSetupTimerEnded -= OnSetupTimerEnded;

				MultiplayerManager.LoginHandler.OnShowLoader 		-= ShowLoader;
				MultiplayerManager.LoginHandler.ShowNotificationPopup 	-= ShowDefaultMenuWithSettings;
				MultiplayerManager.LoginHandler.OnUsernameNeeded 	-= ShowUsernameMenu;
				MultiplayerManager.LoginHandler.HideLoader 			-= HideLoader;
				
				//Attack animation menu
				attackAnimMenu.OnMenuClosed -= OnAttackMenuClose;
				
				ResizeManager.OnResize -= OnScreenResize;
				
				MenuBase.OnMenuOpen -= OnMenuOpen;
				MenuBase.OnMenuClose -= OnMenuClose;
				
				ingameMenu.OnPauseBattleClicked -= OnPauseBattle;
				ingameMenu.OnOfferDrawClicked -= OnOfferDrawClicked;
				ingameMenu.OnSurrenderClicked -= OnSurrenderClicked;
				ingameMenu.OnOptionsClicked -= OnOptionsClicked;
				ingameMenu.OnGuideClicked -= OnGuideClicked;
				
				buddyListMenu.OnObjectPressed -= OpenBuddyProfileMenu;
				leaderBoard.OnObjectPressed -= OpenBuddyProfileMenu;
				
				buddyProfileMenu.OnChallengePressed -= ShowChallengeMenu;
				
				topbar.OnLeftPlayerPressed -= TopbarLeftPlayerPressed;
				topbar.OnRightPlayerPressed -= TopbarRightPlayerPressed;
				bottomBar.OnCoinsPressed -= ShowItemShop;
				
				
				challengeInvitationMenu.OnInvitationAccepted -= ChallengeAccepted;
				challengeInvitationMenu.OnInvitationDeclined -= ChallengeDeclined;
				
				userProfileMenu.OnUnitStylePressed -= ShowUnitSelectMenu;
				userProfileMenu.OnBoardStylePressed -= ShowBoardSelectMenu;
				userProfileMenu.OnAvatarPressed -= ShowAvatarMenu;
				userProfileMenu.OnConnectWithFacebook -= ConnectWithFacebook;
				optionsMenu.OnConnectWithFacebook -= ConnectWithFacebook;
				userProfileMenu.OnLogoutPressed -= LogoutPressed;
				
				buddyProfileMenu.OnRemoveFriend -= RemoveFriend;
				playerProfileMenu.OnRemoveFriend -= RemoveFriend;
				playerProfileMenu.OnAddFriend -= AddFriend;
				
				buddyListMenu.OnEmailPressed -= ShowEmailMenu;
				buddyListMenu.OnSearchPressed -= OpenSearchMenu;
				buddyListMenu.OnRecentlyMetPressed -= ShowRecentlyMetMenu;
				
				optionsMenu.OnLoadLevel -= LoadLevel;
				optionsMenu.OnChangeUnitClicked -= ShowUnitSelectMenu;
				optionsMenu.OnChangeBackgroundClicked -= ShowBoardSelectMenu;
				
				usernameMenu.ValidateUsername -= ValidateUsername;
				usernameMenu.OnUsernameMenuClose -= OnUsernameMenuClosed;
				usernameMenu.RegisterUsername -= RegisterUsername;
				MultiplayerManager.Service.OnDisplayNameAvailable -= DisplayNameChecked;
				
				//Shop
				mainShopMenu.OnItemPressed -= Shop_CategoryPressed;
				setupSlotShopMenu.OnBackPressed -= ShowMainShopMenu;
				battlecoinsShopMenu.OnBackPressed -= OnBattleCoinsShopBack;
				avatarShopMenu.OnBackPressed -= ShowMainShopMenu;
				removeAdsShopMenu.OnBackPressed -= ShowMainShopMenu;
				unitShopMenu.OnBackPressed -= ShowMainShopMenu;
				boardShopMenu.OnBackPressed -= ShowMainShopMenu;
				
				setupSlotShopMenu.OnItemPressed -= ShopItemPressed;
				battlecoinsShopMenu.OnItemPressed -= ShopItemPressed;
				avatarShopMenu.OnItemPressed -= ShopItemPressed;
				avatarMenu.OnItemPressed -= ShopItemPressed;
				unitSelectMenu.OnItemPressed -= ShopItemPressed;
				boardSelectMenu.OnItemPressed -= ShopItemPressed;
				removeAdsShopMenu.OnItemPressed -= ShopItemPressed;
				unitShopMenu.OnItemPressed -= ShopItemPressed;
				boardShopMenu.OnItemPressed -= ShopItemPressed;
				loadSaveSetupMenu.OnItemPressed -= ShopItemPressed;
				removeAdsUpsellMenu.OnItemPressed -= ShopItemPressed;

				loadSaveSetupMenu.OnLoadSaveMenuClose -= OnLoadSaveSetupMenuClosed;
				
				mainShopMenu.OnClosePressed -= OnShopClose;
				setupSlotShopMenu.OnClosePressed -= OnShopClose;
				battlecoinsShopMenu.OnClosePressed -= OnShopClose;
				avatarShopMenu.OnClosePressed -= OnShopClose;
				removeAdsShopMenu.OnClosePressed -= OnShopClose;
				unitShopMenu.OnClosePressed -= OnShopClose;
				boardShopMenu.OnClosePressed -= OnShopClose;
				removeAdsUpsellMenu.OnClosePressed -= OnShopClose;
				avatarMenu.OnAvatarMenuClose -= OnShopClose;
				unitSelectMenu.OnUnitMenuClose -= OnShopClose;
				boardSelectMenu.OnBoardMenuClose -= OnShopClose;
				
				unitSelectMenu.OnSelectMenuBack -= OnSelectMenuBack;
				boardSelectMenu.OnSelectMenuBack -= OnSelectMenuBack;
				avatarMenu.OnSelectMenuBack -= OnSelectMenuBack;
				
				boardSelectMenu.BoardStyleUpdated -= HandleSettingsApplied;
				unitSelectMenu.UnitStyleUpdated -= HandleSettingsApplied;
				
				ItemHandler.Instance.OnItemBought -= ItemBought;
				ItemHandler.Instance.OnBattleCoinsUpdated -= UpdateBattleCoins;
				ItemHandler.Instance.OnNotEnoughCoins -= OnNotEnoughCoins;
				
				startBattleLoader.OnAbortSearchClicked -= AbortSearch;
				startBattleLoader.OnRemoveAdsClicked -= RemoveAdsClicked;
				
				Profiles.Instance.OnUnitStyleUpdated -= OnUnitStyleUpdated;
				Profiles.Instance.OnBoardStyleUpdated -= OnBoardStyleUpdated;
				
				Singleton<Services>.Instance.OnResetPasswordEmailSend -= OnResetPasswordEmailSend;

			}
		}
		
		public void ShowForgotPasswordMenu()
		{
			// Public entry used from outside this class; no bottom bar change, unlike the shop
			// menus.
			forgotPasswordMenu.Show();
		}

		public void ShowRemoveAdsUpsellMenu()
		{
			// Slides the bottom bar in with the upsell; OnShopClose slides it out again when the
			// upsell reports closing.
			removeAdsUpsellMenu.Show();
			bottomBar.TweenIn();
		}

		private void ConnectWithFacebook()
		{
			LoginHandler.Instance.ConnectWithFacebookAccount();
		}

		/// <summary>
		/// Shop loader is shown with an empty text and the second argument true; hidden again by
		/// ItemBought or by any popup through ShowDefaultMenuWithSettings.
		/// </summary>
		private void ShowShopLoader(bool show)
		{
			if (show)
			{
				shopLoader.Show(string.Empty, true);
			}
			else
			{
				shopLoader.Hide();
			}
		}

		/// <summary>
		/// Success path of a purchase started in ShopItemPressed: stops the loader, shows the
		/// success menu, and closes the upsell when the bought item removes ads.
		/// </summary>
		private void ItemBought(Item item)
		{
			ShowShopLoader(false);
			purchaseSuccesMenu.Show(item);
			if (item.itemType == (int)ItemType.RemoveAds)
			{
				removeAdsUpsellMenu.ClosePressed();
			}
		}

		/// <summary>
		/// Category entries in the main shop carry the shop to open in itemId, so the id is passed
		/// on as an item type to ShowItemShop.
		/// </summary>
		private void Shop_CategoryPressed(Item item)
		{
			int itemType = item.itemId;
			ShowItemShop(itemType);
		}

		public void ShowMainShopMenu()
		{
			mainShopMenu.Show();
			bottomBar.TweenIn();
		}

		/// <summary>
		/// Battle coin entries are only logged and return, so no loader shows and BuyItem is not
		/// called for them; every other item type starts a purchase whose outcome arrives through
		/// ItemBought or OnNotEnoughCoins.
		/// </summary>
		private void ShopItemPressed(Item item)
		{
			if (item.itemType == (int)ItemType.BattleCoins)
			{
				Debug.Log("InterfaceManager; ShopItemPressed; BattleCoins; id= " + item.itemId);
				return;
			}
			else
			{
				Debug.Log("InterfaceManager; ShopItemPressed; id= " + item.itemId);
				ShowShopLoader(true);
				ItemHandler.Instance.BuyItem(item);
			}
		}

		/// <summary>
		/// Maps an item type to the shop that lists it; an unknown type is logged as an error yet
		/// the bottom bar still tweens in after the switch.
		/// </summary>
		private void ShowItemShop(int itemType)
		{
			Debug.Log("ShowItemShop " + itemType);
			switch (itemType)
			{
				case (int)ItemType.SetupSlot:
					setupSlotShopMenu.Show();
					break;
				case (int)ItemType.Avatar:
					avatarShopMenu.Show();
					break;
				case (int)ItemType.BattleCoins:
					battlecoinsShopMenu.Show();
					break;
				case (int)ItemType.RemoveAds:
					removeAdsShopMenu.Show();
					break;
				case 102:
					// Category items only carry the item type, so id 102 marks the start menu
					mainShopMenu.Show();
					break;
				case (int)ItemType.Unit:
					unitShopMenu.Show();
					break;
				case (int)ItemType.Board:
					boardShopMenu.Show();
					break;
				default:
					Debug.LogError("ShowItemShop was triggered with undefined itemType: " + itemType);
					break;
			}
			bottomBar.TweenIn();
		}

		/// <summary>
		/// _menuType is compared against menu names: the coin shop by exact match to its
		/// instantiated clone name, the ad upsell by substring, so AdManager learns only when the
		/// upsell closes.
		/// </summary>
		private void OnShopClose(string _menuType)
		{
			if (_menuType == "BattlecoinsShopMenu(Clone)")
			{
				bottomBar.OnCoinShopClosed();
			}
			bottomBar.TweenOut();
			if (_menuType.IndexOf("RemoveAdsUpsellMenu") != -1)
			{
				AdManager.Instance.OnShopClosed();
			}
		}

		/// <summary>
		/// Select menus remember which menu opened them; "OPTIONS" and "PROFILE" reopen that menu,
		/// any other value leaves nothing open.
		/// </summary>
		private void OnSelectMenuBack(string _previousMenu)
		{
			Debug.Log("InterfaceManager; OnSelectMenuBack; _previousMenu = " + _previousMenu);
			switch (_previousMenu)
			{
				case "OPTIONS":
					OnOptionsClicked();
					break;
				case "PROFILE":
					OpenUserProfileMenu();
					break;
				default:
					break;
			}
		}

		private void OnBattleCoinsShopBack()
		{
			bottomBar.OnCoinShopClosed();
			ShowMainShopMenu();
		}

		private void UpdateBattleCoins(int _battleCoins)
		{
			// Animated coin update (2f) for every change ItemHandler reports after start-up.
			bottomBar.ChangeCoinAmount(_battleCoins, 2f);
		}

		/// <summary>
		/// Blue button ("YES") jumps to the battle coin shop; red ("NO") has no action and only
		/// closes the popup.
		/// </summary>
		private void OnNotEnoughCoins(Item item)
		{
			DefaultMenuSettings settings = new DefaultMenuSettings();
			settings.useButtonRed = true;
			settings.buttonRedText = LanguageManager.Instance.GetText("NO");
			settings.useButtonBlue = true;
			settings.buttonBlueText = LanguageManager.Instance.GetText("YES");
			settings.titleText = LanguageManager.Instance.GetText("NOT_ENOUGH_COINS_TITLE");
			settings.messageText = LanguageManager.Instance.GetText("NOT_ENOUGH_COINS");
			settings.buttonBlueAction = ShowBattlecoinShop;
			ShowDefaultMenuWithSettings(settings);
		}

		private void ShowBattlecoinShop()
		{
			ShowItemShop((int)ItemType.BattleCoins);
		}

		private void ShowRemoveAdsShop()
		{
			ShowItemShop((int)ItemType.RemoveAds);
		}
		
		/// <summary>
		/// Board and unit style changes from the select menus are re-raised as OnSettingsApplied
		/// for the scene controller.
		/// </summary>
		private void HandleSettingsApplied()
		{
			if (OnSettingsApplied != null)
				OnSettingsApplied();
		}

		private void LogoutPressed()
		{
			// Here the red button is "YES" and carries the logout action; blue ("NO") only
			// dismisses.
			DefaultMenuSettings settings = new DefaultMenuSettings();
			settings.titleText = LanguageManager.Instance.GetText("LOGOUT").ToUpper();
			settings.messageText = LanguageManager.Instance.GetText("LOGOUT_MESSAGE");
			settings.useButtonBlue = true;
			settings.buttonBlueText = LanguageManager.Instance.GetText("NO");
			settings.useButtonRed = true;
			settings.buttonRedText = LanguageManager.Instance.GetText("YES");
			settings.buttonRedAction = MultiplayerManager.LoginHandler.Logout;
			ShowDefaultMenuWithSettings(settings);
		}

		private void SaveBoardSetupPressed()
		{
			if (OnSaveBoardSetupPressed != null)
			{
				OnSaveBoardSetupPressed();
			}
		}

		/// <summary>
		/// Availability result does not return here; it arrives through
		/// MultiplayerManager.Service.OnDisplayNameAvailable, which DisplayNameChecked forwards to
		/// usernameMenu.
		/// </summary>
		private void ValidateUsername(string username)
		{
			MultiplayerManager.Service.IsDisplayNameAvailable(username);
		}

		private void DisplayNameChecked(bool valid)
		{
			usernameMenu.OnUsernameChecked(valid);
		}

		private void OnUsernameMenuClosed()
		{
			// Closing the username menu sends the player to the main menu scene via LoadLevel.
			MainMenuClicked();
		}

		private void RegisterUsername(string username, LoginData data)
		{
			Debug.Log("InterfaceManager; RegisterUsername; username = " + username);
			// Registration uses the email, password and auth type captured in LoginData when
			// ShowUsernameMenu opened the menu.
			MultiplayerManager.LoginHandler.Register(username, data.email, data.password, data.authTypeId);
		}
		
		/*
		 * A menu has been opened. Toggle the visibility of certain items
		 * 
		 * @param menuName The name of the menu
		 */
		private void OnMenuOpen(string menuName)
		{
			// Landscape graveyard is hidden while a menu is open, but only in a battle scene with
			// a board set up, when the menu is not the attack animation, and only in landscape
			// aspect.
			_menuIsOpen = true;

			// Top bar stays usable only while the battle formation menu is open; every other menu
			// disables it.
			if (!menuName.Contains("BattleFormationMenu"))
			{
				topbar.Disable();
			}


			if (Application.loadedLevelName.Contains("MainMenu") || GameModel.Instance.IsTutorial || _graveyardAllowed == false)
			{
				return;
			}

			if (menuName.Contains("AttackAnimation"))
			{
				return;
			}


			if (GraveyardLandscapeMode == false)
			{
				return;
			}
			graveyardLandscapeMenu.Show(false);
		}
		
		/*
		 * A menu has been closed. Toggle the visibility of certain items
		 * 
		 * @param menuName The name of the menu
		 */
		private void OnMenuClose(string menuName)
		{
			// Mirror of OnMenuOpen: re-enables the top bar, forwards the name to OnMenuClosed,
			// then redisplays the landscape graveyard under the same four conditions.
			_menuIsOpen = false;
			topbar.Enable(false);

			if (OnMenuClosed != null)
			{
				OnMenuClosed(menuName);
			}

			if (Application.loadedLevelName.Contains("MainMenu") || GameModel.Instance.IsTutorial || _graveyardAllowed == false)
			{
				return;
			}
			if (menuName.Contains("AttackAnimation"))
			{
				return;
			}
			if (GraveyardLandscapeMode == false)
			{
				return;
			}
			graveyardLandscapeMenu.Show(true);
		}

		// The screen has been resized!
		private void OnScreenResize()
		{
			// Aspect ratio may have crossed the landscape threshold, so graveyard mode is
			// re-evaluated.
			HandleGraveyardVisuals();
		}

		private void OnUnitStyleUpdated(int itemId)
		{
			// Graveyard menus only show in battle scenes, so style changes in the main menu scene
			// are ignored.
			if (Application.loadedLevelName.Contains("MainMenu"))
				return;
			
			// The unit style has been changed
			graveyardLandscapeMenu.UpdateUnitStyle();
			graveyardMenu.UpdateUnitStyle();
		}

		private void OnBoardStyleUpdated(int itemId)
		{
			if (Application.loadedLevelName.Contains("MainMenu"))
				return;
			
			// The board style has been updated
			graveyardLandscapeMenu.UpdateBackground();
		}
		
		/*
		 * Visibility and portrait/landscape visuals of the graveyard have to be updated
		 */
		private void HandleGraveyardVisuals()
		{
			// Same battle-only gate as OnMenuOpen; skipped before InitBoard and after LoadLevel.
			if (Application.loadedLevelName.Contains("MainMenu") || GameModel.Instance.IsTutorial || _graveyardAllowed == false)
			{
				return;
			}
			
			if (GraveyardLandscapeMode == true)
			{
				// Screen format is landscape ==> close a potentially open portrait menu
				graveyardMenu.ClosePressed();
				ShowGraveyardButton(false);
			}
			else
			{
				// Screen format is portrait ==> show graveyard button (landscape is toggled when button is pressed)
				ShowGraveyardButton(true);
			}
			
			
			// Is another menu open?
			if (_menuIsOpen)
			{
				// Another menu is open ==> leave the graveyard as it is
				return;
			}
			
			if (GraveyardLandscapeMode == true)
			{
				// Show the graveyard landscape
				graveyardLandscapeMenu.Show(true);
			}
			else
			{
				graveyardLandscapeMenu.Show(false);
			}
		}
		
		/// <summary>
		/// Landscape when height/width is at most 0.8: 1920x1080 gives 0.5625 and 1280x1024 gives
		/// exactly 0.8, both landscape; a 1080x1920 phone gives 1.78, portrait.
		/// </summary>
		private bool GraveyardLandscapeMode
		{
			get
			{
				float ratio = (float)(Screen.height) / (float)(Screen.width);
				if (ratio > 0.8f)
				{
					return false;
				}
				return true;
			}
		}


		private void AddFriend(string username)
		{
			MultiplayerManager.Profiles.AddFriend(username);
		}

		private void RemoveFriend(string username)
		{
			MultiplayerManager.Profiles.RemoveFriend(username);
		}

		/// <summary>
		/// Both take a MessageObj and pass its messageId to MultiplayerManager.Messages.
		/// </summary>
		private void FriendInvitationDeclined(MessageObj messageObj)
		{
			MultiplayerManager.Messages.DeclineMessage(messageObj.messageId);
		}

		private void FriendInvitationAccepted(MessageObj messageObj)
		{
			MultiplayerManager.Messages.AcceptMessage(messageObj.messageId);
		}

		private void OnSetupTimerEnded()
		{
			// Setup time ran out: the formation menu starts the battle with the current placement
			// and any open load/save setup menu is closed so it does not stay over the battle.
			Debug.Log("InterfaceManager; OnSetupTimerEnded; forcing battle start!");
			battleFormationMenu.ForceBattleStart();
			loadSaveSetupMenu.Close();
		}

		// ------------------------------------------------------------------------------
		// NEW_FORGOT_PASS
		// ------------------------------------------------------------------------------
		public void OnResetPasswordEmailSend()
		{
			// Show an info popup that the reset e-mail was sent
			DefaultMenuSettings popupSettings = new DefaultMenuSettings();
			popupSettings.titleText = LanguageManager.Instance.GetText("EMAIL_SENT");
			popupSettings.messageText = LanguageManager.Instance.GetText("EMAIL_SENT_TEXT");
			popupSettings.useButtonBlue = true;
			popupSettings.buttonBlueText = LanguageManager.Instance.GetText("OK");
			popupSettings.useButtonRed = false;
			
			ShowDefaultMenuWithSettings(popupSettings);
		}
		
		public void ShowLoadSetupMenu(int loadedSlotId = -1)
		{
			// Load mode passes null for unit info; -1 is the default slot id when no slot is
			// known.
			loadSaveSetupMenu.Show(LoadSaveSetupMenu.Mode.Load, loadedSlotId, null);
			bottomBar.TweenIn();
		}
		
		public void ShowSaveSetupMenu(int loadedSlotId, List<UnitInfoObject> unitInfo)
		{
			// Save mode carries the current unit placement so the chosen slot can store it.
			loadSaveSetupMenu.Show(LoadSaveSetupMenu.Mode.Save, loadedSlotId, unitInfo);
			bottomBar.TweenIn();
		}
		
		public void OnLoadSaveSetupMenuClosed()
		{
			bottomBar.TweenOut ();
		}

		public void ShowLeaderboar()
		{
			leaderBoard.Show();
		}

		public void ChatButtonClicked()
		{
			chatMenu.Show();
		}

		//
		// Fire events
		//
		private void LoadLevel(string levelName)
		{
			// Graveyard is hidden and disabled before the scene change, so graveyard handlers do
			// nothing until InitBoard runs in the next battle.
			graveyardLandscapeMenu.gameObject.SetActive(false);
			_graveyardAllowed = false;
			if (OnLoadLevel != null)
			{
				OnLoadLevel(levelName);
			}
		}
		
		private void StartBattle(string battleFormationType)
		{
			// Analytics event with count 1 is tracked on each start; the formation type argument
			// is not passed on.
			ApiManager.AnalyticsAPI.Track("Battle:Start", 1);

			if (OnStartBattle != null)
			{
				OnStartBattle();
			}
		}
		
		private void ShowSurrenderMenu()
		{
			DefaultMenuSettings settings = new DefaultMenuSettings();
			settings.titleText = LanguageManager.Instance.GetText("SURRENDER");
			settings.messageText = LanguageManager.Instance.GetText("SURRENDER_QUESTION");
			settings.useButtonRed = true;
			settings.buttonRedText = LanguageManager.Instance.GetText("NO");
			settings.useButtonBlue = true;
			settings.buttonBlueText = LanguageManager.Instance.GetText("YES");
			settings.buttonRedAction = MultiplayerManager.Battle.Surrender;
			ShowDefaultMenuWithSettings(settings);
		}

		private void TopbarLeftPlayerPressed()
		{
			OpenUserProfileMenu();
		}

		private void TopbarRightPlayerPressed()
		{
			// Opponent profile may be null when no opponent data is loaded; OpenPlayerProfileMenu
			// then does nothing.
			OpenPlayerProfileMenu(MultiplayerManager.Profiles.OpponentProfileData);
		}
		
		public void MainMenuClicked()
		{
			LoadLevel("MPMainMenu");
		}

		public void QuitButtonClicked()
		{
			if (OnQuit != null)
			{
				OnQuit();
			}
		}

		public void ShowNotification(string titleText, string messageText, string buttonText, Action buttonAction = null)
		{
			// Hides the loader first so a pending network wait does not remain over the
			// notification.
			HideLoader();
			notificationMenu.Show(titleText, messageText, buttonText, buttonAction);
		}

		private void ShowEmailMenu()
		{
			emailMenu.Show();
		}

		public void ShowBattlePausedMenu(TimerComponent _timer)
		{
			Debug.Log("InterfaceManager; ShowBattlePausedMenu; _timer = " + _timer);
			// Timer must be assigned before Show so the paused menu can display the countdown from
			// its first frame.
			battlePausedMenu.timerComp = _timer;
			battlePausedMenu.Show();
		}

		private void OnPauseBattle()
		{
			Debug.Log("InterfaceManager; OnPauseBattle; clicked");
			
			// Pause may only be requested on the local player's turn; otherwise an OK-only popup
			// explains it is not their turn.
			if (humanPlayer.IsActive)
			{
				DefaultMenuSettings settings = new DefaultMenuSettings();
				settings.useButtonRed = true;
				settings.buttonRedText = LanguageManager.Instance.GetText("NO");
				settings.useButtonBlue = true;
				settings.buttonBlueText = LanguageManager.Instance.GetText("YES");
				settings.titleText = LanguageManager.Instance.GetText("PAUSE_REQUEST_TITLE");
				settings.messageText = LanguageManager.Instance.GetText("PAUSE_REQUEST_TEXT");
				settings.buttonBlueAction = RequestPause;
				ShowDefaultMenuWithSettings(settings);
			}
			else
			{
				DefaultMenuSettings settings = new DefaultMenuSettings();
				settings.useButtonBlue = true;
				settings.buttonBlueText = LanguageManager.Instance.GetText("OK");
				settings.useButtonRed = false;
				settings.titleText = LanguageManager.Instance.GetText("NOT_YOUR_TURN_TITLE");
				settings.messageText = LanguageManager.Instance.GetText("NOT_YOUR_TURN_TEXT");
				ShowDefaultMenuWithSettings(settings);
			}
		}

		private void OnResumeGame()
		{
			battlePausedMenu.Close();
		}

		private void OnOpponentResume()
		{
			Debug.Log("InterfaceManager; OnOpponentResume");
			battlePausedMenu.OnOpponentVotedToResume();
		}

		private void RequestPause()
		{
			Debug.Log("iiiiiiiiiiiiiiiii actually requesting pause");
			MultiplayerManager.PauseHandler.SendPauseRequest();
		}

		private void OnOpponentRequestPause()
		{
			DefaultMenuSettings settings = new DefaultMenuSettings();
			settings.useButtonRed = true;
			settings.buttonRedText = LanguageManager.Instance.GetText("DECLINE");
			settings.useButtonBlue = true;
			settings.buttonBlueText = LanguageManager.Instance.GetText("ACCEPT");
			settings.titleText = LanguageManager.Instance.GetText("PAUSE_REQUEST_TITLE");
			string playerName = LanguageManager.Instance.GetText("PAUSE_REQUEST_OPPONENT_TEXT");
			// Localized text contains the placeholder "[playerName]", replaced with the opponent's
			// name from InitTopbar.
			playerName = playerName.Replace("[playerName]", onlinePlayer.name);
			settings.messageText = playerName;
			settings.buttonRedAction = DeclinePause;
			settings.buttonBlueAction = AcceptPause;
			ShowDefaultMenuWithSettings(settings);
		}

		private void OnPauseDeclined()
		{
			DefaultMenuSettings settings = new DefaultMenuSettings();
			settings.useButtonBlue = true;
			settings.buttonBlueText = LanguageManager.Instance.GetText("OK");
			settings.useButtonRed = false;
			settings.titleText = LanguageManager.Instance.GetText("PAUSE_DECLINED_TITLE");
			string playerName = LanguageManager.Instance.GetText("PAUSE_DECLINED");
			playerName = playerName.Replace("[playerName]", onlinePlayer.name);
			settings.messageText = playerName;
			ShowDefaultMenuWithSettings(settings);
		}

		private void OnOpponentRequestExpired()
		{
			// Closes whatever notificationMenu shows, which after a request expiry is the
			// accept/decline popup.
			notificationMenu.Close();
		}

		private void AcceptPause()
		{
			Debug.Log("iiiiiiiiiiiiiiiii InterfaceManager; AcceptPause");
			MultiplayerManager.PauseHandler.AcceptPauseRequest();
		}

		private void DeclinePause()
		{
			Debug.Log("iiiiiiiiiiiiiiiii InterfaceManager; DeclinePause");
			MultiplayerManager.PauseHandler.DeclinePauseRequest();
		}

		private void OnOfferDrawClicked()
		{
			// Same turn gate as pausing: only the active player can offer a draw.
			if (humanPlayer.IsActive)
			{
				Debug.Log("InterfaceManager; OnOfferDrawClicked; clicked");
				
				DefaultMenuSettings settings = new DefaultMenuSettings();
				settings.useButtonRed = true;
				settings.buttonRedText = LanguageManager.Instance.GetText("NO");
				settings.useButtonBlue = true;
				settings.buttonBlueText = LanguageManager.Instance.GetText("YES");
				settings.titleText = LanguageManager.Instance.GetText("DRAW_REQUEST_TITLE");
				settings.messageText = LanguageManager.Instance.GetText("DRAW_REQUEST_TEXT");
				settings.buttonBlueAction = RequestDraw;
				ShowDefaultMenuWithSettings(settings);
			}
			else
			{
				DefaultMenuSettings settings = new DefaultMenuSettings();
				settings.useButtonBlue = true;
				settings.buttonBlueText = LanguageManager.Instance.GetText("OK");
				settings.useButtonRed = false;
				settings.titleText = LanguageManager.Instance.GetText("NOT_YOUR_TURN_DRAW_TITLE");
				settings.messageText = LanguageManager.Instance.GetText("NOT_YOUR_TURN_DRAW_TEXT");

				ShowDefaultMenuWithSettings(settings);
			}

		}

		private void OnOpponentRequestDraw()
		{
			Debug.Log("InterfaceManager; OnOpponentRequestDraw; called");

			DefaultMenuSettings settings = new DefaultMenuSettings();
			settings.useButtonRed = true;
			settings.buttonRedText = LanguageManager.Instance.GetText("NO");
			settings.useButtonBlue = true;
			settings.buttonBlueText = LanguageManager.Instance.GetText("YES");
			settings.titleText = LanguageManager.Instance.GetText("OPP_DRAW_REQUEST_TITLE");
			settings.messageText = LanguageManager.Instance.GetText("OPP_DRAW_REQUEST_TEXT");
			// Red "NO" declines and blue "YES" accepts; both reply to the server through
			// MultiplayerManager.Battle.
			settings.buttonRedAction = DeclineDraw;
			settings.buttonBlueAction = AcceptDraw;
			ShowDefaultMenuWithSettings(settings);
		}

		private void AcceptDraw()
		{
			MultiplayerManager.Battle.AcceptDraw();
		}

		private void DeclineDraw()
		{
			MultiplayerManager.Battle.DeclineDraw();
		}

		private void OnOpponentAcceptedDraw()
		{
			// Accepted draws need no UI action here; the battle end arrives through other
			// handlers.
			Debug.Log("InterfaceManager; OnOpponentAcceptedDraw; Do nothing? Game will end in a draw now");
		}

		private void OnOpponentDeclinedDraw()
		{
			Debug.Log("InterfaceManager; OnOpponentDeclinedDraw; show popup");
			DefaultMenuSettings settings = new DefaultMenuSettings();
			settings.useButtonBlue = true;
			settings.buttonBlueText = LanguageManager.Instance.GetText("OK");
			settings.useButtonRed = false;
			settings.titleText = LanguageManager.Instance.GetText("DRAW_DECLINED_TITLE");
			string playerName = LanguageManager.Instance.GetText("DRAW_DECLINED");
			playerName = playerName.Replace("[playerName]", onlinePlayer.name);
			settings.messageText = playerName;
			ShowDefaultMenuWithSettings(settings);
		}

		private void RequestDraw()
		{
			MultiplayerManager.Battle.OfferDraw();
		}

		private void OnSurrenderClicked()
		{
			Debug.Log("InterfaceManager; OnSurrenderClicked; clicked");

			DefaultMenuSettings settings = new DefaultMenuSettings();
			settings.useButtonRed = true;
			settings.buttonRedText = LanguageManager.Instance.GetText("NO");
			settings.useButtonBlue = true;
			settings.buttonBlueText = LanguageManager.Instance.GetText("YES");
			settings.titleText = LanguageManager.Instance.GetText("SURRENDER_TITLE");
			settings.messageText = LanguageManager.Instance.GetText("SURRENDER_TEXT");
			// Blue "YES" surrenders; red "NO" has no action and only closes the popup.
			settings.buttonBlueAction = Surrender;
			ShowDefaultMenuWithSettings(settings);
		}

		private void Surrender()
		{
			MultiplayerManager.Battle.Surrender();
		}

		public void OnOptionsClicked()
		{
			Debug.Log("InterfaceManager; OnOptionsClicked; clicked");
			optionsMenu.Show();		
		}

		private void OnGuideClicked()
		{
			guideMenu.Show();
		}

		private void OnAttackMenuClose(int[] result)
		{
			// Forwards the attack outcome array to the scene controller's OnAttackMenuClosed.
			OnAttackMenuClosed(result);
		}

		private void OpenBuddyProfileMenu(int playerId)
		{
			buddyProfileMenu.Show(playerId);
		}

		private void ShowChallengeMenu(string userName)
		{
			// Username must be set before Show so the challenge menu opens for that player.
			challengeMenu.ChallengedUsername = userName;
			challengeMenu.Show();
		}

		private void ShowAvatarMenu(string previousMenu)
		{
			// The previous menu name is kept by the select menu and returned through
			// OnSelectMenuBack.
			avatarMenu.Show(previousMenu);
			bottomBar.TweenIn();
		}

		private void ShowUnitSelectMenu(string previousMenu)
		{
			unitSelectMenu.Show(previousMenu);
			bottomBar.TweenIn();
		}

		private void ShowBoardSelectMenu(string previousMenu)
		{
			boardSelectMenu.Show(previousMenu);
			bottomBar.TweenIn();
		}

		public void OpenUserProfileMenu()
		{
			userProfileMenu.Show();
		}

		private void OpenPlayerProfileMenu(ProfileData profileData)
		{
			// No profile means nothing to show, so the request is dropped.
			if (profileData == null)
				return;

			playerProfileMenu.Show(profileData);
		}

		private void ShowChallengeReceivedMenu(Invitation invitation)
		{
			challengeInvitationMenu.Show(invitation);
		}

		private void OnChallengeInvitationTimeout()
		{
			challengeInvitationMenu.Close();
		}

		private void ShowChallengeSendLoader(string userName, TimerComponent timer)
		{
			// Buddy list closes before the loader appears and the challenge menu after, leaving
			// only the waiting loader with the challenge timer.
			buddyListMenu.Close();

			string text = LanguageManager.Instance.GetText("CHALLENGE_SEND_TEXT");
			text = text.Replace("[playerName]", userName);
			ShowLoader("CHALLENGE_SEND", false, timer, text, true);

			challengeMenu.Close();
		}

		private void ShowLoaderWithTimer(TimerComponent timer, string textIds, string text2Ids)
		{
			// textIds goes to the loader as an id, while the second line is resolved here with the
			// opponent's name and passed in already translated.
			string text = LanguageManager.Instance.GetText(text2Ids);
			text = text.Replace("[playerName]", onlinePlayer.name);
			ShowLoader(textIds, false, timer, text, true);
		}

		private void ChallengeAccepted(Invitation invitation)
		{
			// Accepts with false as the second argument to MultiplayerManager.Challenge.Accept.
			MultiplayerManager.Challenge.Accept(invitation, false);
		}

		private void ChallengeDeclined(Invitation invitation)
		{
			MultiplayerManager.Challenge.Decline(invitation);
		}

		private void CloseAllMenus()
		{
		}

		public void ShowGaveyardMenu()
		{
			// Graveyard cannot open over a running attack animation.
			if (attackAnimMenu.gameObject.activeSelf)
			{
				return;
			}
			graveyardMenu.Show();
		}

		public void ShowGraveyardLandscapeMenu()
		{
			if (attackAnimMenu.gameObject.activeSelf)
			{
				return;
			}
			
			graveyardMenu.Show();
		}
		
		public void ShowUsernameMenu(LoginData _data, string username)
		{
			// Extra analytics event when elapsed time since install is below 5 * 60 = 300 in the
			// units GetTimeElapsedAfterInstall returns; the general event is tracked every time.
			if (ApplicationManager.Instance.GetTimeElapsedAfterInstall() < 5 * 60)
			{
				ApiManager.AnalyticsAPI.Track("FIRST5MIN_ShowUsernameMenu");
			}
			ApiManager.AnalyticsAPI.Track("ShowUsernameMenu");

			// Name and login data are set before Show; RegisterUsername later reads the data back
			// as usernameMenu's argument.
			usernameMenu.SetUsername(username);
			usernameMenu.loginData = _data;
			usernameMenu.Show();
		}
		
		public void HideGraveyardLandscapeMenu()
		{
			if (attackAnimMenu.gameObject.activeSelf)
			{
				return;
			}
			graveyardMenu.Close();
		}
		
		public void ShowDefaultMenu(string titleIds, string textIds)
		{
			DefaultMenuSettings settings = new DefaultMenuSettings();
			settings.useButtonRed = false;
			settings.useButtonBlue = true;
			// Button text is passed as a literal, unlike the title and message which go through
			// LanguageManager.
			settings.buttonBlueText = "OK";
			settings.titleText = LanguageManager.Instance.GetText(titleIds);
			settings.messageText = LanguageManager.Instance.GetText(textIds);

			ShowDefaultMenuWithSettings(settings);
		}
		
		public void ShowDefaultMenuWithSettings(DefaultMenuSettings settings)
		{
			// Any popup ends a pending purchase or network wait, so both loaders are hidden before
			// it is shown.
			ShowShopLoader(false);
			HideLoader();
			notificationMenu.ShowWithSettings(settings);
		}

		public void ShowStartBattleLoader(StartBattleLoader.Fase fase)
		{
			// Top bar is enabled with true while the start-battle loader shows and with false when
			// it hides.
			topbar.Enable(true);
			startBattleLoader.Show(fase);
		}

		public void HideStartBattleLoader()
		{
			topbar.Enable(false);
			startBattleLoader.Hide();
		}

		
		// The loader will appear
		public void ShowLoader(string textIds = "", bool showIcon = true, TimerComponent timer = null, string text2Ids = "", bool enableTopbar = true)
		{
			// Callers waiting on the opponent pass enableTopbar; passing false disables the top
			// bar for the duration of the loader.
			if (enableTopbar)
				topbar.Enable(true);
			else
				topbar.Disable();

			loader.Show(textIds, showIcon, timer, text2Ids);
		}
		
		// Hide the loader
		public void HideLoader()
		{
			topbar.Enable(false);
			loader.Hide();
		}
		
		// Show the ingame menu
		public void ShowIngameMenu()
		{
			ingameMenu.Show();
		}
		
		// Show the attack animation
		public void ShowAttackAnimation(UnitScript initiatingUnit, UnitScript recievingUnit, int[] args, bool isTutorial = false)
		{
			attackAnimMenu.ShowAttackAnimation(initiatingUnit, recievingUnit, args, isTutorial);
		}

		public void InitTopbar(MPPlayer humanPlayer, MPPlayer onlinePlayer)
		{
			// Players are stored for later pause, draw and loader texts that read IsActive and
			// name.
			this.humanPlayer = humanPlayer;
			this.onlinePlayer = onlinePlayer;
			
			topbar.Show(humanPlayer, onlinePlayer);

		}

		public static int UIClickCount
		{
			get
			{
				return _uiClickCount;
			}
		}

		public void OpenSearchMenu()
		{
			searchMenu.Show();
		}

		public void ShowMessageMenu()
		{
			messageMenu.Show();
		}

		public void ShowRecentlyMetMenu()
		{
			recentlyMetMenu.Show();
		}
		
		public void ShowSaveBoardSetupMenu(int boardSetupId, List<UnitInfoObject> unitList)
		{
			Debug.Log("ShowSaveBoardSetupMenu!!!!");
			ShowSaveSetupMenu(boardSetupId, unitList);
		}

		public void ShowLoadBoardSetupMenu()
		{
			Debug.Log("ShowLoadBoardSetupMenu!!!!");
			ShowLoadSetupMenu();
		}
		
		public void ShowSetupPieceMenu()
		{
			battleFormationMenu.Show();
		}
		
		public void ShowBuddyList()
		{
			buddyListMenu.Show();
		}
		
		public void ShowVictoryDefeatMenu(string levelState, int totalTime, int totalMoves, int unitsCaptured, int bombsDefused, int highestRankKilled, string resultIds)
		{
			topbar.Hide();
			HideLoader();
			victoryDefeatMenu.Show(levelState, totalTime, totalMoves, unitsCaptured, bombsDefused, highestRankKilled, resultIds);
		}
		
		public void InitBoard(List<UnitInfoObject> oriUnitInfoListPlayer1, List<UnitInfoObject> oriUnitInfoListPlayer2, List<UnitInfoObject> currentUnitInfoListPlayer1, List<UnitInfoObject> currentUnitInfoListPlayer2)
		{
			// Enables graveyard handling, gives both graveyard views the same four unit lists,
			// then picks portrait or landscape display for the current screen.
			_graveyardAllowed = true;
			graveyardMenu.Init(oriUnitInfoListPlayer1, oriUnitInfoListPlayer2, currentUnitInfoListPlayer1, currentUnitInfoListPlayer2);
			graveyardLandscapeMenu.Init(oriUnitInfoListPlayer1, oriUnitInfoListPlayer2, currentUnitInfoListPlayer1, currentUnitInfoListPlayer2);
			HandleGraveyardVisuals();
		}

		public void OnUnitSwapped()
		{
			battleFormationMenu.OnUnitSwapped();
		}

		public void UnitDefeated(int player, int rank)
		{
			// Both graveyard views are updated with one unit each so portrait and landscape stay
			// in step.
			graveyardMenu.AddUnitAmount(player, rank, 1);
			graveyardLandscapeMenu.AddUnitAmount(player, rank, 1);
		}

		public void ShowGraveyardButton(bool show)
		{
			topbar.ShowGraveyardButton(show);
		}

		public void ShowPauseButton(bool show)
		{
		}

		public void ShowMainMenuButton(bool show)
		{
		}

		public void ShowQuitButton(bool show)
		{
			quitButton.gameObject.SetActive(show);
		}

		public void ShowCloseGameMenu()
		{
			DefaultMenuSettings settings = new DefaultMenuSettings();
			settings.titleText = LanguageManager.Instance.GetText("CLOSE_GAME_TITLE");
			// Battle state picks a different warning text; everything else gets the general close
			// text.
			if (GameState.State == "battleBusy")
			{
				settings.messageText = LanguageManager.Instance.GetText("CLOSE_GAME_TEXT_BATTLE");
			}
			else
			{
				settings.messageText = LanguageManager.Instance.GetText("CLOSE_GAME_TEXT");
			}
			settings.useButtonBlue = true;
			settings.buttonBlueText = LanguageManager.Instance.GetText("NO");
			settings.useButtonRed = true;
			settings.buttonRedText = LanguageManager.Instance.GetText("YES");
			// Red "YES" runs CloseGame; blue "NO" only dismisses.
			settings.buttonRedAction = CloseGame;
			closeGameMenu.ShowWithSettings(settings);
		}

		private void CloseGame()
		{
			Debug.Log("CloseGame");
			Application.Quit();
			SaveAndLoad.Instance.SaveAll();
		}

		public void BeforeDestroy()
		{
		}

		//
		// Delegate types

		public delegate void BattleClickedDelegate();
		/// <summary>
		/// Delegate types for the public event fields at the top of the class.
		/// </summary>
		public delegate void LoadLevelDelegate(string levelName);
		public delegate void OnAttackMenuClosedDelegate(int[] result);
		public delegate void QuickBattleClickedDelegate();
		public delegate void QuitDelegate();
		public delegate void StartBattleDelegate();
		public delegate void StringDelegate(string value);
		public delegate void VoidDelegate();
}
