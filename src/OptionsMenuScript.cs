/*
 * Settings screen that mirrors and edits GameModel values: sound and music mute, whether ten is
 * the highest rank, and the unit and board style images. Show loads the current values into the
 * controls, records the unit style and ranking, picks the login-dependent layout and opens the
 * menu; ResumePressed compares against those records to decide on a level reload. Every closing
 * path runs through the Close override, which saves the settings before the base close. Navigation
 * and level loads go out through the delegates.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;


public class OptionsMenuScript : MenuBase {
	
	public delegate void LoadLevelDelegate(string levelName);
	public LoadLevelDelegate OnLoadLevel;
	
	public delegate void SelectMenuDelegate(string originMenu );
	public SelectMenuDelegate OnChangeUnitClicked;
	public SelectMenuDelegate OnChangeBackgroundClicked;
	
	public delegate void EmptyDelegate();
	public EmptyDelegate OnConnectWithFacebook;
	
	public Toggle SFXToggle;
	public Toggle MusicTogle;
	
	public Image soundOffImage;
	public Image musicOffImage;
	
	public ToggleHandler numberingToggle;
	
	public MultiLanguageComponent versionNumber;
	
	public DynamicImageScript unitStyleImage;
	public DynamicImageScript BoardStyleImage;
	
	/// <summary>
	/// Snapshot taken in Show; ResumePressed reloads the level only when the live values differ
	/// from it.
	/// </summary>
	UnitStyles _lastUnitStyle;
	bool _lastTenHighestRank;
	
	protected InterfaceManager interfaceManager;

	[SerializeField]
	private Button _facebookConnectButton;

	[SerializeField]
	private GameObject _facebookConnected;

	[SerializeField]
	private RectTransform _background;

	void Awake() {
		interfaceManager = FindObjectOfType<InterfaceManager>();
	}
		
	// Use this for initialization
	void Start () {
		// Subscriptions made here are removed in OnDestroy, so the style images follow profile
		// updates while the menu exists.
		numberingToggle.OnToggleClicked += SelectNumbering;
		Singleton<Profiles>.Instance.OnUnitStyleUpdated += UpdateUntiStyle;
		Singleton<Profiles>.Instance.OnBoardStyleUpdated += UpdateBoardStyle;
	}

	void OnDestroy() {
		numberingToggle.OnToggleClicked -= SelectNumbering;
		Singleton<Profiles>.Instance.OnUnitStyleUpdated -= UpdateUntiStyle;
		Singleton<Profiles>.Instance.OnBoardStyleUpdated -= UpdateBoardStyle;
	}

	// Update is called once per frame
	void Update () {
	}

	public void Show() {
		if (versionNumber) {
			versionNumber.ShowText("v" + GameModel.Instance.VersionNr);
		}

		// The toggles show the inverse of the mute flags: when muted, the toggle is off and the
		// off image is shown.
		if(GameModel.Instance.MuteSFX){
			soundOffImage.gameObject.SetActive(true);
			SFXToggle.isOn = false;
		}else{
			soundOffImage.gameObject.SetActive(false);
			SFXToggle.isOn = true;
		}
		if(GameModel.Instance.MuteMusic){
			musicOffImage.gameObject.SetActive(true);
			MusicTogle.isOn = false;
		}else{
			musicOffImage.gameObject.SetActive(false);
			MusicTogle.isOn = true;
		}

		_lastUnitStyle = GameModel.Instance.UnitStyle;
		_lastTenHighestRank = GameModel.Instance.TenIsHighestRank;
		// Toggle index 0 stands for ten being the highest rank and 1 for the opposite, matching
		// SelectNumbering.
		if(GameModel.Instance.TenIsHighestRank){
			numberingToggle.SelectToggle(0);
		}else{
			numberingToggle.SelectToggle(1);
		}

		UpdateBoardStyle(MultiplayerManager.Profiles.UserProfileData.boardStyleId);
		UpdateUntiStyle(MultiplayerManager.Profiles.UserProfileData.unitStyleId);

		// A Game Center login hides both Facebook elements and moves and resizes the background to
		// fixed values; a Facebook login shows only the connected marker; otherwise the connect
		// button is shown.
		if(Singleton<LoginHandler>.Instance.IsLoggedInWithGameCenter) {
			_facebookConnectButton.gameObject.SetActive(false);
			_facebookConnected.SetActive(false);
			_background.anchoredPosition = new Vector2(0,233f);
			_background.sizeDelta = new Vector2(_background.rect.width, 1288f);
		}else if(Singleton<LoginHandler>.Instance.IsLoggedInWithFacebook) {
			_facebookConnectButton.gameObject.SetActive(false);
			_facebookConnected.SetActive(true);
		}else{
			_facebookConnectButton.gameObject.SetActive(true);
			_facebookConnected.SetActive(false);
		}

		Open();
	}

	void UpdateBoardStyle(int boardStyleId) {
		// For example board style 3 loads the image "small_3".
		BoardStyleImage.SetImage("small_" + boardStyleId);
	}

	void UpdateUntiStyle( int unitStyleId ) {
		unitStyleImage.SetImage( unitStyleId.ToString() );
	}


	public void SoundButtonsPressed (bool on)
	{
		// The argument is the toggle state, so on means not muted.
		GameModel.Instance.MuteSFX = !on;
		if(!on){
			soundOffImage.gameObject.SetActive(true);
		}else{
			soundOffImage.gameObject.SetActive(false);
		}
	}
	
	public void MusicButtonsPressed (bool on){
		GameModel.Instance.MuteMusic = !on;
		if(!on){
			musicOffImage.gameObject.SetActive(true);
		}else{
			musicOffImage.gameObject.SetActive(false);
		}
	}

	void SelectNumbering(int selected){
		if(selected == 0){
			GameModel.Instance.TenIsHighestRank = true;
		}else{
			GameModel.Instance.TenIsHighestRank = false;
		}
	}

	public void OpenUnitSelectMenu(){
		if (OnChangeUnitClicked != null) {
			OnChangeUnitClicked ("OPTIONS");
		}
	}

	public void OpenBackgroundSelectMenu(){
		if (OnChangeBackgroundClicked != null) {
			OnChangeBackgroundClicked("OPTIONS");
		}
	}

	public void ReplayPressed(){
		Debug.Log ("OptionsMenuScript; ReplayPressed; loading Tutorial_0");
		if (OnLoadLevel != null) {
			OnLoadLevel("Tutorial_0");
		}
	}

	public void CreditsPressed(){
		Debug.Log("OptionsMenuScript; CreditsPressed; loading Credits");
		if (OnLoadLevel != null) {
			OnLoadLevel("Credits");
		}
	}

	public void ResetPressed(){
		Close ();
	}

	public void ResumePressed(){

		// Reloads the current level through OnLoadLevel when the unit style or the numbering
		// changed since Show, then tracks which of the two changed.
		if (_lastUnitStyle != GameModel.Instance.UnitStyle || _lastTenHighestRank!=GameModel.Instance.TenIsHighestRank) {
			if (OnLoadLevel != null) {
				OnLoadLevel (Application.loadedLevelName);
			}
			if(_lastUnitStyle != GameModel.Instance.UnitStyle){
				ApiManager.AnalyticsAPI.Track("Flow:Options:UnitStyleChanged:" + GameModel.Instance.UnitStyle, 1);
			}
			
			if(_lastTenHighestRank!=GameModel.Instance.TenIsHighestRank){
				string highestRank = "OneIsHighestRank";
				if(GameModel.Instance.TenIsHighestRank){highestRank = "TenIsHighestRank";}
				ApiManager.AnalyticsAPI.Track("Flow:Options:NumberingChanged:" + highestRank, 1);
			}
		}
		Close ();
	}

	public void FacebookConnectPressed() {
		// The menu closes, and so saves, before OnConnectWithFacebook runs.
		Close();
		if(OnConnectWithFacebook != null) {
			OnConnectWithFacebook();
		}
	}

	public void MainMenuPressed(){
		Close ();
	}
	
	public void ClosePressed(){
		Close ();
	}

	public override void Close ()
	{
		// Saves under the settings key first, so every close path, including Resume, Reset and
		// MainMenu, keeps the changed settings.
		SaveAndLoad.Instance.Save("SaveKeySettings");
		base.Close ();
	}
}
