/*
 * Shows the player's profile: avatar, board and unit style thumbnails, total matches, the
 * rank-numbering toggle and login-dependent Facebook controls. It keeps the thumbnails in step by
 * subscribing to profile update events for its whole lifetime. Most buttons close the menu before
 * raising their delegate, and pass "PROFILE" where the handler takes an origin. The numbering
 * toggle is the exception: it leaves the menu open, flips the GameModel setting and saves the
 * settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserProfileMenu : ProfileMenu {
	public UserProfileMenu.StringDelegate OnBoardStylePressed;
	public UserProfileMenu.StringDelegate OnUnitStylePressed;
	public UserProfileMenu.EmptyDelegate OnLogoutPressed;
	public UserProfileMenu.AvatarDelegate OnAvatarPressed;
	public UserProfileMenu.EmptyDelegate OnConnectWithFacebook;
	public UserProfileMenu.EmptyDelegate OnUnitNumberingPressed;

	public GameObject LogoutButton;

	public Text totalMatchesValue;

	[SerializeField]
	private Button _facebookConnectButton;

	[SerializeField]
	private Image _stripeBottom;

	[SerializeField]
	private GameObject _facebookConnected;

	[SerializeField]
	private RectTransform _background;

	public AvatarScript selectAvatarIcon;

	public DynamicImageScript unitStyleImage;
	public DynamicImageScript BoardStyleImage;

	public GameObject unitNumbering_10_1;
	public GameObject unitNumbering_1_10;

	private void Awake() {
		// Avatar updates arrive through MultiplayerManager.Profiles, while style updates arrive
		// through Singleton<Profiles>. Removing with a new delegate instance in OnDestroy works
		// because delegates compare equal when their target and method match.
		MultiplayerManager.Profiles.OnAvatarUpdated += new Profiles.ProfileAvatarUpdateDelegate(this.UpdateAvatar);
		Singleton<Profiles>.Instance.OnUnitStyleUpdated += UpdateUntiStyle;
		Singleton<Profiles>.Instance.OnBoardStyleUpdated += UpdateBoardStyle;
	}

	private void OnDestroy() {
		MultiplayerManager.Profiles.OnAvatarUpdated -= new Profiles.ProfileAvatarUpdateDelegate(this.UpdateAvatar);
		Singleton<Profiles>.Instance.OnUnitStyleUpdated -= UpdateUntiStyle;
		Singleton<Profiles>.Instance.OnBoardStyleUpdated -= UpdateBoardStyle;
	}

	protected override void UpdateAvatar(string avatarImageId) {
		selectAvatarIcon.SetImage(avatarImageId);
		base.UpdateAvatar(avatarImageId);
	}

	protected override void SetProfileData(ProfileData profileData) {
		// The thumbnails and the numbering objects are set before the base profile setup runs.
		UpdateBoardStyle(profileData.boardStyleId);
		UpdateUntiStyle(profileData.unitStyleId);
		// When TenIsHighestRank is true, the 1-10 object is shown and the 10-1 object hidden; when
		// false, the reverse. UnitNumberingPressed uses the same mapping.
		if(GameModel.Instance.TenIsHighestRank){
			unitNumbering_10_1.SetActive(false);
			unitNumbering_1_10.SetActive(true);
		}else{
			unitNumbering_10_1.SetActive(true);
			unitNumbering_1_10.SetActive(false);
		}
		base.SetProfileData(profileData);
	}

	public void Show() {
        this.Open();
		// The logout button is offered only while GameModel reports the main menu.
		if(!GameModel.Instance.IsMainMenu) {
            this.LogoutButton.SetActive(false);
		}
		else {
            this.LogoutButton.SetActive(true);
		}
		this.SetProfileData(MultiplayerManager.Profiles.UserProfileData);
		this.totalMatchesValue.text = this.ProfileData.totalMatches.ToString();
		// A Game Center login hides the Facebook controls and the bottom stripe, and fixes the
		// background height at 1257 while keeping its width. The next branch is reached only
		// without a Game Center login, so in effect it depends on the Facebook login alone.
		if(Singleton<LoginHandler>.Instance.IsLoggedInWithGameCenter){
			this._stripeBottom.gameObject.SetActive(false);
			this._facebookConnectButton.gameObject.SetActive(false);
			this._facebookConnected.SetActive(false);
			this._background.sizeDelta = new Vector2(this._background.rect.width, 1257f);
		}else if(Singleton<LoginHandler>.Instance.IsLoggedInWithFacebook || Singleton<LoginHandler>.Instance.IsLoggedInWithGameCenter) {
            this._facebookConnectButton.gameObject.SetActive(false);
            this._facebookConnected.SetActive(true);
        }
        else {
            this._facebookConnectButton.gameObject.SetActive(true);
            this._facebookConnected.SetActive(false);
        }
	}

	private void UpdateBoardStyle(int boardStyleId){
		// The thumbnail key is "small_" followed by the id, so board style 4 loads "small_4".
		BoardStyleImage.SetImage("small_" + boardStyleId);
	}
	private void UpdateUntiStyle(int unitStyleId){
		unitStyleImage.SetImage("small_"+unitStyleId);
	}

	public void AvatarPressed() {
		// As in the other button handlers, the menu closes before the delegate is raised, so
		// whatever the handler opens replaces this menu.
		this.Close();
		if(this.OnAvatarPressed != null) {
			this.OnAvatarPressed("PROFILE");
		}
	}
	
	public void LogoutPressed() {
		this.Close();
		if(this.OnLogoutPressed != null) {
			this.OnLogoutPressed();
		}
	}
	
	public void FacebookConnectPressed() {
		this.Close();
		if(this.OnConnectWithFacebook != null) {
			this.OnConnectWithFacebook();
		}
	}
	
	public void BoardStylePressed() {
		this.Close();
		if(this.OnBoardStylePressed != null) {
			this.OnBoardStylePressed("PROFILE");
		}
	}
	
	public void UnitStylePressed() {
		this.Close();
		if(this.OnUnitStylePressed != null) {
			this.OnUnitStylePressed("PROFILE");
		}
	}

	public void UnitNumberingPressed() {
		// Flips the global setting, updates the two indicator objects, notifies any subscriber,
		// and then persists the setting under "SaveKeySettings".
		GameModel.Instance.TenIsHighestRank = !GameModel.Instance.TenIsHighestRank;
		if(GameModel.Instance.TenIsHighestRank){
			unitNumbering_10_1.SetActive(false);
			unitNumbering_1_10.SetActive(true);
		}else{
			unitNumbering_10_1.SetActive(true);
			unitNumbering_1_10.SetActive(false);
		}
		if(this.OnUnitNumberingPressed != null){
			OnUnitNumberingPressed();
		}
		SaveAndLoad.Instance.Save("SaveKeySettings");
	}

	public delegate void AvatarDelegate(string callFrom);

	public delegate void EmptyDelegate();

	public delegate void StringDelegate(string originMenu);
}
