using UnityEngine;

/// <summary>
/// The app's state shared across scenes: the levels to load, the battle's players and setups, the
/// build's platform and profile, and the player's settings, which SaveAndLoad saves through
/// GetSettingsSaveData and puts back through SetSettingsSaveData.
/// </summary>
public class GameModel : Singleton<GameModel>
{
	#region level names
	public const string MAIN_MENU_LEVEL = "MPMainMenu";
	public const string TUTORIAL_LEVEL = "Tutorial_0";
	public const string BATTLE_LEVEL = "MPBattle";
	public const string QUICK_BATTLE_LEVEL = "MPQuickBattle";
	#endregion

	#region build
	public PlatformTypes PlatformType = PlatformTypes.GOOGLE_PLAY;
	public PublishProfiles PublishProfile = PublishProfiles.DEV;
	public BusinessModelType BusinessModel = BusinessModelType.FreeWithAds;
	public string UpdateGameUrl = "market://details?id=com.boardbattle.game";
	public string SingleplayerStoreUrl = "market://details?id=com.boardbattle.singleplayer";
	#endregion

	#region session
	public int HumanPlayerId = 1;
	public string SetupIdPlayer1 = string.Empty;
	public string SetupIdPlayer2 = string.Empty;
	public string LevelToLoad = string.Empty;
	public string LevelToLoadAfterTutorial = MAIN_MENU_LEVEL;
	public string LastPlayedLevelName = string.Empty;
	public bool OpenBattleSettingsMenu;
	public string lastTypedEmail = string.Empty;
	#endregion

	#region settings
	public bool TenIsHighestRank = true;
	public UnitStyles UnitStyle;
	public bool PlayedTutorial;
	public bool TipShownMarshelBeatSpy;
	public bool TipShownSpyBeatMarshel;
	public bool TipShownRepeatingMoves;

	private bool _muteSFX;
	private bool _muteMusic;
	#endregion

	public string VersionNr
	{
		get { return Application.version; }
	}

	/// <summary>
	/// The setting is kept here and passed on to the SoundEngine when one is alive.
	/// </summary>
	public bool MuteSFX
	{
		get { return _muteSFX; }
		set
		{
			_muteSFX = value;
			if (SoundEngine.HasInstance()) {
				SoundEngine.Instance.MuteAudio = value;
			}
		}
	}

	public bool MuteMusic
	{
		get { return _muteMusic; }
		set
		{
			_muteMusic = value;
			if (SoundEngine.HasInstance()) {
				SoundEngine.Instance.MuteMusic = value;
			}
		}
	}

	#region levels
	/// <summary>
	/// The scene of a game variation: GameVariationId.BATTLE or QUICK_BATTLE. Another id has no
	/// level and gives an empty name.
	/// </summary>
	public string GetLevelName(int gameVariationId)
	{
		switch (gameVariationId) {
		case GameVariationId.BATTLE:
			return BATTLE_LEVEL;
		case GameVariationId.QUICK_BATTLE:
			return QUICK_BATTLE_LEVEL;
		}
		Debug.LogError("GameModel; GetLevelName; no level for gameVariationId = " + gameVariationId);
		return string.Empty;
	}

	public bool IsMainMenu
	{
		get { return Application.loadedLevelName == MAIN_MENU_LEVEL; }
	}

	public bool IsBattle
	{
		get { return Application.loadedLevelName == BATTLE_LEVEL; }
	}

	public bool IsQuickBattle
	{
		get { return Application.loadedLevelName == QUICK_BATTLE_LEVEL; }
	}

	public bool IsTutorial
	{
		get { return Application.loadedLevelName == TUTORIAL_LEVEL; }
	}
	#endregion

	#region save data
	public JSONObject GetSettingsSaveData()
	{
		JSONObject data = new JSONObject();
		data.AddField("MuteSFX", MuteSFX);
		data.AddField("MuteMusic", MuteMusic);
		data.AddField("TenIsHighestRank", TenIsHighestRank);
		data.AddField("UnitStyle", (int)UnitStyle);
		data.AddField("PlayedTutorial", PlayedTutorial);
		data.AddField("TipShownMarshelBeatSpy", TipShownMarshelBeatSpy);
		data.AddField("TipShownSpyBeatMarshel", TipShownSpyBeatMarshel);
		data.AddField("TipShownRepeatingMoves", TipShownRepeatingMoves);
		return data;
	}

	/// <summary>
	/// A setting the data lacks takes its default, so empty data (SaveAndLoad's reset) puts every
	/// setting back to its default.
	/// </summary>
	public void SetSettingsSaveData(JSONObject data)
	{
		MuteSFX = ReadBool(data, "MuteSFX", false);
		MuteMusic = ReadBool(data, "MuteMusic", false);
		TenIsHighestRank = ReadBool(data, "TenIsHighestRank", true);
		UnitStyle = (UnitStyles)(data.HasField("UnitStyle") ? (int)data["UnitStyle"].n : 0);
		PlayedTutorial = ReadBool(data, "PlayedTutorial", false);
		TipShownMarshelBeatSpy = ReadBool(data, "TipShownMarshelBeatSpy", false);
		TipShownSpyBeatMarshel = ReadBool(data, "TipShownSpyBeatMarshel", false);
		TipShownRepeatingMoves = ReadBool(data, "TipShownRepeatingMoves", false);
	}

	private static bool ReadBool(JSONObject data, string key, bool defaultValue)
	{
		return data.HasField(key) ? data[key].b : defaultValue;
	}
	#endregion
}
