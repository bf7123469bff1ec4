using System;
using UnityEngine;
using Xunit;
using static Harness;

/// <summary>
/// The ad before a battle level (issue 6), from the main menu's battle button through the start's ad
/// scene, against the server stand-in for the remove-ads item the player buys.
/// </summary>
[Collection("Engine")]
public class AdTests : IDisposable
{
	readonly GameServer _server;
	readonly string _battle;
	int _ads;

	public AdTests()
	{
		Engine.Reset();
		NewPhone();
		_server = StartServer();
		Scenes.Register();
		_battle = GameModel.BATTLE_LEVEL;
		// Only the level requested is looked at: a plain scene where the start has no builder for it yet.
		if (!Engine.HasScene(_battle)) Engine.RegisterScene(_battle, () => { });
		MainMenuScene();
		AdManager.Instance.OnShowAd += () => _ads++;
	}

	public void Dispose()
	{
		Engine.Reset();
		_server.Stop();
	}

	/// <summary>The start's main menu.</summary>
	static void MainMenuScene()
	{
		Engine.LoadSceneNow("MPMainMenu");
		Engine.Step(1f / 30f);
	}


	/// <summary>The main menu's battle button; answers whether the ad scene came between it and the battle level.</summary>
	bool BattleShowsAnAd()
	{
		int ads = _ads;
		ConsoleScreen.Execute("call MainMenu.BattleClicked");
		Engine.Step(1f / 30f);
		bool adScene = Application.loadedLevelName == AdManager.AD_LEVEL;
		Engine.Run(3f);
		Assert.Equal(_battle, Application.loadedLevelName);
		Assert.Equal(adScene ? ads + 1 : ads, _ads);
		MainMenuScene();
		return adScene;
	}

	[Fact]
	public void AnAdPlaysBeforeABattleLevelUntilTheRemoveAdsItemBoughtHasRunOut()
	{
		bool loggedIn = false;
		MultiplayerManager.Smartfox.OnLoginCompleted += () => loggedIn = true;
		MultiplayerManager.LoginHandler.Register("Ann", "ann@example.org", "secret1", AuthTypeId.STRATEGO);
		Until(() => loggedIn, "the login");
		Assert.True(BattleShowsAnAd());

		ItemHandler.Instance.BuyItem(ItemHandler.Instance.RemoveAdsItems[0]);
		Until(() => ItemHandler.Instance.PlayerHasRemoveAdsItem() != null, "the remove-ads item");
		Assert.False(BattleShowsAnAd());

		// Its days pass.
		ItemHandler.Instance.RemoveAdsItems[0].expireDate = DateTime.UtcNow.AddSeconds(-1);
		Assert.True(BattleShowsAnAd());
	}

	[Fact]
	public void WithoutAdsInTheBusinessModelTheLevelLoadsAtOnce()
	{
		GameModel.Instance.BusinessModel = BusinessModelType.FreeFull;
		Assert.False(BattleShowsAnAd());
	}
}
