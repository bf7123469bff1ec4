using UnityEngine;

public class VictoryDefeatMenu : MenuBase {
	public delegate void LoadLevelDelegate(string levelName);
	public LoadLevelDelegate OnLoadLevel;

	public delegate void MainMenuClickedDelegate();
	public MainMenuClickedDelegate OnMainMenuClicked;

	public delegate void ShowCampaignMapClickedDelegate();
	public ShowCampaignMapClickedDelegate OnShowCampaignMapClicked;

	public MultiLanguageComponent textBanner;
	public MultiLanguageComponent textTitle;
	public MultiLanguageComponent textTotalTimeValue;
	public MultiLanguageComponent textTotalMovesValue;
	public MultiLanguageComponent textUnitsCapturedValue;
	public MultiLanguageComponent textBombsDiffusedValue;
	public MultiLanguageComponent textHighestRankKilledValue;

	public MultiLanguageComponent textELORank;
	public MultiLanguageComponent textELORankOldValue;
	public MultiLanguageComponent textELORankValue;
	public MultiLanguageComponent BattleButtonText;

	public GameObject RankedIndication;
	public GameObject bigLine;
	public GameObject line;

	public Transform bannerRed;
	public Transform bannerBlue;

	private string _levelState;

	public void Show(string levelState, int totalTime, int totalMoves, int unitsCaptured, int bombsDefused, int highestRankKilled, string resultIds) {
		Open();
		_levelState = levelState;

		if (GameModel.Instance.HumanPlayerId == 1) {
			bannerRed.gameObject.SetActive(true);
			bannerBlue.gameObject.SetActive(false);
		} else {
			bannerRed.gameObject.SetActive(false);
			bannerBlue.gameObject.SetActive(true);
		}

		if (resultIds == string.Empty) {
			resultIds = "GENERAL";
		}

		Vector3 pos = BattleButtonText.gameObject.transform.localPosition;

		if(GameModel.Instance.IsBattle) {
			textELORank.gameObject.SetActive(true);
			textELORankOldValue.gameObject.SetActive(true);
			textELORankValue.gameObject.SetActive(true);
			bigLine.gameObject.SetActive(true);
			line.gameObject.SetActive(true);

			textELORankOldValue.ShowText(MultiplayerManager.Profiles.UserProfileData.rating.ToString());
			MultiplayerManager.Profiles.OnPlayerInfoUpdated += OnPlayerInfoUpdated;
			textELORankValue.ShowText(MultiplayerManager.Profiles.UserProfileData.rating.ToString());
			MultiplayerManager.Profiles.LoadUserProfileData();

			BattleButtonText.ShowTextWithIds("BATTLE_AGAIN", new LanguageObject(true, string.Empty, string.Empty));

			if(CheckGameIsChallange()) {
				pos.y = 13.5f;
				RankedIndication.SetActive(false);

				textELORank.gameObject.SetActive(false);
				textELORankOldValue.gameObject.SetActive(false);
				textELORankValue.gameObject.SetActive(false);
				line.SetActive(false);
			}
			else {
				pos.y = 25.0f;
				RankedIndication.SetActive(true);
			}

			BattleButtonText.gameObject.transform.localPosition = pos;
		}
		else {
			textELORank.gameObject.SetActive(false);
			textELORankOldValue.gameObject.SetActive(false);
			textELORankValue.gameObject.SetActive(false);
			bigLine.gameObject.SetActive(false);
			line.gameObject.SetActive(false);
			RankedIndication.SetActive(false);

			BattleButtonText.ShowTextWithIds("BATTLE_AGAIN", new LanguageObject(true, string.Empty, string.Empty));
			pos.y = 13.5f;
			BattleButtonText.gameObject.transform.localPosition = pos;

			MultiplayerManager.Profiles.LoadUserProfileData();
		}

		switch (levelState) {
		case "player1Won":
			if(GameModel.Instance.HumanPlayerId ==1) {
				textBanner.ShowTextWithIds("VICTORY", new LanguageObject(true, string.Empty, string.Empty));
				textTitle.ShowTextWithIds(resultIds + "_WON", new LanguageObject(true, string.Empty, string.Empty));

				#if UNITY_ANDROID || UNITY_IOS
				ApiManager.AnalyticsAPI.Track("Battle:Finished", new System.Collections.Generic.Dictionary<string, object> {
					{"Reason", "Won"},
					{"IsFriend", CheckGameIsChallange()}
				});
				#endif

				if(CheckGameIsChallange()) {
					BattleButtonText.ShowTextWithIds("REMATCH", new LanguageObject(true, string.Empty, string.Empty));
				}

				SoundEngine.Instance.PlayAudio("BattleEndWon");
			}
			else {
				textBanner.ShowTextWithIds("DEFEAT", new LanguageObject(true, string.Empty, string.Empty));
				textTitle.ShowTextWithIds(resultIds + "_LOST", new LanguageObject(true, string.Empty, string.Empty));

				#if UNITY_ANDROID || UNITY_IOS
				ApiManager.AnalyticsAPI.Track("Battle:Finished", new System.Collections.Generic.Dictionary<string, object> {
					{"Reason", "Lost"},
					{"IsFriend", CheckGameIsChallange()}
				});
				#endif

				if(CheckGameIsChallange()) {
					BattleButtonText.ShowTextWithIds("REVENGE", new LanguageObject(true, string.Empty, string.Empty));
				}

				SoundEngine.Instance.PlayAudio("BattleEndLoss");
			}
			break;
		case "player2Won":
			if(GameModel.Instance.HumanPlayerId == 2) {
				textBanner.ShowTextWithIds("VICTORY", new LanguageObject(true, string.Empty, string.Empty));
				textTitle.ShowTextWithIds(resultIds + "_WON", new LanguageObject(true, string.Empty, string.Empty));

				#if UNITY_ANDROID || UNITY_IOS
				ApiManager.AnalyticsAPI.Track("Battle:Finished", new System.Collections.Generic.Dictionary<string, object> {
					{"Reason", "Won"},
					{"IsFriend", CheckGameIsChallange()}
				});
				#endif

				if(CheckGameIsChallange()) {
					BattleButtonText.ShowTextWithIds("REMATCH", new LanguageObject(true, string.Empty, string.Empty));
				}

				SoundEngine.Instance.PlayAudio("BattleEndWon");
			}
			else {
				textBanner.ShowTextWithIds("DEFEAT", new LanguageObject(true, string.Empty, string.Empty));
				textTitle.ShowTextWithIds(resultIds + "_LOST", new LanguageObject(true, string.Empty, string.Empty));

				#if UNITY_ANDROID || UNITY_IOS
				ApiManager.AnalyticsAPI.Track("Battle:Finished", new System.Collections.Generic.Dictionary<string, object> {
					{"Reason", "Lost"},
					{"IsFriend", CheckGameIsChallange()}
				});
				#endif

				if(CheckGameIsChallange()) {
					BattleButtonText.ShowTextWithIds("REVENGE", new LanguageObject(true, string.Empty, string.Empty));
				}

				SoundEngine.Instance.PlayAudio("BattleEndLoss");
			}
			break;
		case "tie":
			textBanner.ShowTextWithIds("DRAW", new LanguageObject(true, string.Empty, string.Empty));
			textTitle.ShowTextWithIds(resultIds + "_MP", new LanguageObject(true, string.Empty, string.Empty));
			SoundEngine.Instance.PlayAudio("BattleEndDraw");

			#if UNITY_ANDROID || UNITY_IOS
			ApiManager.AnalyticsAPI.Track("Battle:Finished", new System.Collections.Generic.Dictionary<string, object> {
				{"Reason", "Tie"},
				{"IsFriend", CheckGameIsChallange()}
			});
			#endif
			break;
		default:
			break;
		}

		textTotalTimeValue.ShowText(StrategoUtil.GetTimeString(totalTime));
		textTotalMovesValue.ShowText(totalMoves.ToString());
		textUnitsCapturedValue.ShowText(unitsCaptured.ToString());
		textBombsDiffusedValue.ShowText(bombsDefused.ToString());
		if (highestRankKilled >= 0) {
			textHighestRankKilledValue.ShowTextWithIds("UNIT_" + highestRankKilled);
		} else {
			textHighestRankKilledValue.ShowText("-");
		}
	}

	private bool CheckGameIsChallange() {
		if(MultiplayerManager.Battle.ChallangeType == ChallangeTypes.FRIEND && MultiplayerManager.Challenge.OpponentName != string.Empty && MultiplayerManager.Challenge.OpponentName == MultiplayerManager.Battle.OpponentName) {
			return true;
		}

		return false;
	}

	private void OnPlayerInfoUpdated(UserProfileData userProfiledata) {
		textELORankValue.ShowText(userProfiledata.rating.ToString());
	}

	private void SetTextsOnButtons() {
		if(Application.loadedLevelName.Contains("Campaign_")) {
			if (_levelState == "player1Won") {
				rightButton.transform.FindChild("Text").GetComponent<MultiLanguageComponent>().ShowTextWithIds("NEXT", true);
			} else {
				rightButton.transform.FindChild("Text").GetComponent<MultiLanguageComponent>().ShowTextWithIds("RETRY", true);
			}
		} else {
			rightButton.transform.FindChild("Text").GetComponent<MultiLanguageComponent>().ShowTextWithIds("BATTLE", true);
		}
	}

	private void Update() {
	}

	public override void Close() {
		MultiplayerManager.Challenge.OpponentName = string.Empty;
		MultiplayerManager.Profiles.OnPlayerInfoUpdated -= OnPlayerInfoUpdated;
		base.Close ();
	}

	private void OnDestroy() {
		MultiplayerManager.Profiles.OnPlayerInfoUpdated -= OnPlayerInfoUpdated;
	}

	public void OnBlueButtonClicked() {
		Close();
		if (OnMainMenuClicked != null) {
			OnMainMenuClicked();
		}
	}

	public void OnRedButtonClicked() {
		bool isChallenge = CheckGameIsChallange();
		Close();
		Singleton<MultiplayerManager>.Instance.LeaveRoom();

		string gameSchemeName = string.Empty;

		Debug.Log("VictoryDefeatMenu; OnRedButtonClicked; isChallenge = " + isChallenge);
		Debug.Log("VictoryDefeatMenu; OnRedButtonClicked; MultiplayerManager.Battle.OpponentName = " + MultiplayerManager.Battle.OpponentName);

		if (isChallenge) {
			if(GameModel.Instance.IsBattle) {
				MultiplayerManager.Challenge.SendChallenge(MultiplayerManager.Battle.OpponentName, (int)StrategoModeType.BATTLE, (int)ChallangeTypes.FRIEND);
			} else {
				MultiplayerManager.Challenge.SendChallenge(MultiplayerManager.Battle.OpponentName, (int)StrategoModeType.BATTLE_NO_AI, (int)ChallangeTypes.FRIEND);
			}
		} else {
			if(GameModel.Instance.IsBattle) {
				gameSchemeName = GameModel.Instance.GetLevelName((int)StrategoModeType.BATTLE);
				AdManager.Instance.ShowAdBeforeLevel(gameSchemeName);
			} else {
				gameSchemeName = GameModel.Instance.GetLevelName((int)StrategoModeType.BATTLE_NO_AI);
				AdManager.Instance.ShowAdBeforeLevel(gameSchemeName);
			}
		}
	}
}
