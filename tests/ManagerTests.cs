using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The app's managers of issue 6: the time since install and the time away, the level names, the
/// sound settings and the rank labels. PlayerPrefs live in a fresh folder for each test.
/// </summary>
[Collection("Engine")]
public class ManagerTests
{
	static void FreshStart()
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_DIR", Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N")));
		Engine.Reset();
	}

	/// <summary>
	/// The app starts (again, after quitting: every object is destroyed, as on quitting) with the
	/// managers that keep the settings, in the order the main menu's builder makes them. SaveAndLoad
	/// keeps its first instance by a static flag that Engine.Reset leaves set, as a scene loaded again
	/// would; the new one takes over from the destroyed one all the same.
	/// </summary>
	static void StartApp()
	{
		Engine.Reset();
		new GameObject("SoundEngine").AddComponent<SoundEngine>();
		new GameObject("GameModel").AddComponent<GameModel>();
		new GameObject("UnitSetupGenerator").AddComponent<UnitSetupGenerator>();
		new GameObject("SaveAndLoad").AddComponent<SaveAndLoad>();
	}

	static string HumanSetup(out bool original)
	{
		List<UnitInfoObject> units = null;
		bool generated = false;
		UnitSetupGenerator.Instance.OnSetupGeneratedPlayer1 = (id, originalSetup, list) => { units = list; generated = originalSetup; };
		UnitSetupGenerator.Instance.GenerateRandomSetupForHuman(40, false);
		original = generated;
		return string.Join(" ", units.Select(u => u.rank + "@" + u.x + "," + u.y).OrderBy(s => s));
	}

	[Fact]
	public void SettingsAndTheBattleFormationComeBackAfterARestart()
	{
		FreshStart();
		StartApp();
		GameModel.Instance.MuteMusic = true;
		GameModel.Instance.MuteSFX = true;
		GameModel.Instance.TenIsHighestRank = false;
		GameModel.Instance.UnitStyle = (UnitStyles)2;
		bool original;
		string formation = HumanSetup(out original);
		Assert.True(original);

		StartApp();
		Assert.True(GameModel.Instance.MuteMusic && GameModel.Instance.MuteSFX);
		Assert.True(SoundEngine.Instance.MuteMusic && SoundEngine.Instance.MuteAudio);
		Assert.False(GameModel.Instance.TenIsHighestRank);
		Assert.Equal((UnitStyles)2, GameModel.Instance.UnitStyle);
		Assert.Equal(formation, HumanSetup(out original));
		Assert.False(original);

		// Reset progress puts the defaults back, and they hold after the next restart.
		SaveAndLoad.Instance.ResetAll();
		StartApp();
		Assert.False(GameModel.Instance.MuteMusic || GameModel.Instance.MuteSFX);
		Assert.True(GameModel.Instance.TenIsHighestRank);
		HumanSetup(out original);
		Assert.True(original);
	}

	[Fact]
	public void TheTimeAwayIsReportedAndTheInstallTimeOutlivesARestart()
	{
		FreshStart();
		new GameObject("ApplicationManager").AddComponent<ApplicationManager>();
		int secondsAway = -1;
		ApplicationManager.Instance.OnActivated += seconds => secondsAway = seconds;
		Assert.True(ApplicationManager.Instance.GetTimeElapsedAfterInstall() < 1);

		ConsoleScreen.Execute("away 1.2");
		Assert.Equal(1, secondsAway);

		Engine.Reset();
		new GameObject("ApplicationManager").AddComponent<ApplicationManager>();
		Assert.True(ApplicationManager.Instance.GetTimeElapsedAfterInstall() >= 1);
	}

	[Fact]
	public void TheLoadedSceneTellsWhichLevelIsPlayed()
	{
		FreshStart();
		new GameObject("GameModel").AddComponent<GameModel>();
		string battle = GameModel.Instance.GetLevelName(GameVariationId.BATTLE);
		string quickBattle = GameModel.Instance.GetLevelName(GameVariationId.QUICK_BATTLE);
		Assert.NotEqual(battle, quickBattle);
		foreach (string level in new[] { "MPMainMenu", "Tutorial_0", battle, quickBattle }) Engine.RegisterScene(level, () => { });

		Engine.LoadSceneNow(quickBattle);
		Assert.True(GameModel.Instance.IsQuickBattle);
		Assert.False(GameModel.Instance.IsBattle || GameModel.Instance.IsMainMenu || GameModel.Instance.IsTutorial);
		Engine.LoadSceneNow(battle);
		Assert.True(GameModel.Instance.IsBattle);
		Engine.LoadSceneNow("Tutorial_0");
		Assert.True(GameModel.Instance.IsTutorial);
		Engine.LoadSceneNow("MPMainMenu");
		Assert.True(GameModel.Instance.IsMainMenu);
		Assert.Equal(string.Empty, GameModel.Instance.GetLevelName(0));
	}

	[Fact]
	public void MutedSoundsDoNotPlayAndMutedMusicGoesOnSilently()
	{
		FreshStart();
		new GameObject("SoundEngine").AddComponent<SoundEngine>();
		new GameObject("GameModel").AddComponent<GameModel>();
		SoundEngine sound = SoundEngine.Instance;

		GameModel.Instance.MuteSFX = true;
		GameModel.Instance.MuteMusic = true;
		sound.PlayAudio("ButtonClick");
		sound.PlayMusic("Music");
		Assert.False(Heard("ButtonClick"));
		Assert.False(Heard("Music"));
		Assert.True(SoundEngine.Instance.transform.Find("Music").GetComponent<AudioSource>().isPlaying);

		GameModel.Instance.MuteSFX = false;
		GameModel.Instance.MuteMusic = false;
		sound.PlayAudio("ButtonClick");
		Assert.True(Heard("ButtonClick"));
		Assert.True(Heard("Music"));

		sound.SetVolume("Music", 0f);
		sound.FadeMusic("Music", 0.5f);
		Engine.Run(sound.fadeDuration + 0.1f);
		Assert.Equal(0.5f, sound.GetVolume("Music"));
	}

	static bool Heard(string clip)
	{
		Transform holder = SoundEngine.Instance.transform.Find(clip);
		AudioSource source = holder == null ? null : holder.GetComponent<AudioSource>();
		return source != null && source.isPlaying && !source.mute;
	}

	[Fact]
	public void RankLabelsFollowTheChosenNumbering()
	{
		FreshStart();
		new GameObject("GameModel").AddComponent<GameModel>();

		GameModel.Instance.TenIsHighestRank = true;
		Assert.Equal("10", StrategoUtil.GetRankLabel(10));
		Assert.Equal("1", StrategoUtil.GetRankLabel(1));
		GameModel.Instance.TenIsHighestRank = false;
		Assert.Equal("1", StrategoUtil.GetRankLabel(10));
		Assert.Equal("9", StrategoUtil.GetRankLabel(2));
		Assert.Equal("S", StrategoUtil.GetRankLabel(1));
		Assert.Equal(string.Empty, StrategoUtil.GetRankLabel(11));

		Assert.Equal("02:05", StrategoUtil.GetTimeString(125));
		Assert.Equal("1:02:05", StrategoUtil.GetTimeString(3725, false));
	}
}
