using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The web API jobs through Services (and Request) against the server stand-in, started in this process
/// on a free loopback port; the game is pointed at it by GAMESERVER_URL.
/// </summary>
[Collection("Engine")]
public class ServicesTests : IDisposable
{
	readonly GameServer _server;
	readonly Services _services;
	readonly List<string> _errors = new List<string>();

	public ServicesTests()
	{
		Engine.Reset();
		new GameObject("GameModel").AddComponent<GameModel>();
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		_server = GameServer.Start(port);
		Environment.SetEnvironmentVariable("GAMESERVER_URL", "http://127.0.0.1:" + port + "/");
		_services = new GameObject("Services").AddComponent<Services>();
		_services.OnException += (code, message) => _errors.Add(code + " " + message);
	}

	public void Dispose() { _server.Stop(); }

	/// <summary>Runs frames until done holds or an exception is raised (10 s at most).</summary>
	void Wait(Func<bool> done)
	{
		int errors = _errors.Count;
		DateTime end = DateTime.UtcNow.AddSeconds(10);
		while (!done() && _errors.Count == errors && DateTime.UtcNow < end)
		{
			Engine.Step(1f / 30f);
			Thread.Sleep(2);
		}
	}

	string LastError { get { return _errors.Count > 0 ? _errors[_errors.Count - 1] : null; } }

	JSONObject Register(string name, string email, string password = "secret1", int authTypeId = 1)
	{
		JSONObject result = null;
		_services.OnRegisterCompleted = r => result = r;
		_services.Register(name, email, password, authTypeId);
		Wait(() => result != null);
		return result;
	}

	JSONObject Login(string email, string password, int authTypeId = 1)
	{
		JSONObject result = null;
		_services.OnLoginCompleted = r => result = r;
		_services.Login(email, password, authTypeId, 0);
		Wait(() => result != null);
		return result;
	}

	bool? Available(bool email, string value)
	{
		bool? available = null;
		_services.OnEmailAvailable = a => available = a;
		_services.OnDisplayNameAvailable = a => available = a;
		if (email) _services.IsEmailAvailable(value); else _services.IsDisplayNameAvailable(value);
		Wait(() => available != null);
		return available;
	}

	JSONObject Buy(int itemTypeId, int itemId, string token)
	{
		JSONObject result = null;
		_services.OnItemBought = r => result = r;
		_services.BuyUserItems(itemTypeId, itemId, 0, false, token);
		Wait(() => result != null);
		return result;
	}

	JSONObject Details(string token)
	{
		JSONObject result = null;
		_services.OnPlayerDetails = r => result = r;
		_services.GetPlayerDetails(token);
		Wait(() => result != null);
		return result;
	}

	[Fact]
	public void RegisterANewAccountAndATakenEmailOrNameIsRefused()
	{
		Assert.True(Available(true, "ann@example.org"));
		Assert.True(Available(false, "Ann"));
		JSONObject user = Register("Ann", "ann@example.org")["User"];
		Assert.Equal("Ann", user["DisplayName"].str);
		Assert.True(user["BattleCoins"].n > 0);

		Assert.False(Available(true, "ANN@example.org"));
		Assert.False(Available(false, "ann"));
		Assert.Null(Register("Bob", "ann@example.org"));
		Assert.StartsWith("2002 RegisterPlayerResult", LastError);
		Assert.Null(Register("ann", "bob@example.org"));
		Assert.StartsWith("2002 RegisterPlayerResult", LastError);
	}

	[Fact]
	public void LogInWithEmailAndPasswordAfterTheAssetsAndConfig()
	{
		JSONObject assets = null;
		_services.OnAssetsLoaded = r => assets = r;
		_services.GetAssets();
		string ip = null;
		int realtimePort = 0;
		_services.OnSmartfoxConfigLoaded = (serverIp, serverPort, zone) => { ip = serverIp; realtimePort = serverPort; };
		_services.LoadSmartfoxConfig();
		Wait(() => assets != null && ip != null);
		Assert.NotEmpty(assets["UserItemList"].list);
		Assert.NotEmpty(assets["CountryList"].list);
		Assert.Equal("127.0.0.1", ip);
		Assert.Equal(_server.RealtimePort, realtimePort);

		string token = Register("Ann", "ann@example.org")["User"]["UserToken"].str;
		JSONObject result = Login("ann@example.org", "secret1");
		Assert.Equal(token, result["User"]["UserToken"].str);
		foreach (string key in new[] { "UserList", "RankList", "BoardSetupsList", "PlayerUserItemObjectList", "MinBuildVersion" }) Assert.True(result.HasField(key), key);

		Assert.Null(Login("ann@example.org", "wrong1"));
		Assert.StartsWith("2002 LoginResult", LastError);
	}

	[Fact]
	public void ForgotPasswordMailsAKnownAddressOnly()
	{
		Register("Ann", "ann@example.org");
		bool sent = false;
		_services.OnResetPasswordEmailSend = () => sent = true;
		_services.SendResetPasswordEmail("ann@example.org");
		Wait(() => sent);
		Assert.True(sent);

		sent = false;
		_services.SendResetPasswordEmail("nobody@example.org");
		Wait(() => sent);
		Assert.False(sent);
		Assert.StartsWith("2002 SendResetPasswordEmailResult", LastError);
	}

	[Fact]
	public void ASocialSignInWithNoPlayerRegistersAndLinksOnce()
	{
		Assert.Null(Login("fb-1", "test-token-fb-1", 2));
		Assert.Contains("No player found in database. Client should do RegisterPlayer", LastError);
		Register("Finn", "fb-1", "test-token-fb-1", 2);
		Assert.Equal("fb-1", Login("fb-1", "test-token-fb-1", 2)["User"]["FacebookId"].str);

		string ann = Register("Ann", "ann@example.org")["User"]["UserToken"].str;
		string bob = Register("Bob", "bob@example.org")["User"]["UserToken"].str;
		int linked = 0, alreadyLinked = 0;
		_services.OnLinkAuthenticationCompleted = r => linked++;
		_services.OnFacebookAccountAlreadyLinked = () => alreadyLinked++;
		_services.LinkAuthentication("fb-2", "test-token-fb-2", ann);
		Wait(() => linked == 1);
		_services.LinkAuthentication("fb-2", "test-token-fb-2", bob);
		Wait(() => alreadyLinked == 1);
		Assert.Equal(1, linked);
		Assert.Equal(1, alreadyLinked);
		Assert.Equal("Ann", Login("fb-2", "test-token-fb-2", 2)["User"]["DisplayName"].str);
	}

	[Fact]
	public void BuyingWithBattleCoinsLowersTheBalanceAndOwnsTheItem()
	{
		JSONObject user = Register("Ann", "ann@example.org")["User"];
		string token = user["UserToken"].str;
		int coins = (int)user["BattleCoins"].n, slots = (int)user["SetupSlots"].n;

		JSONObject bought = Buy(ItemConstants.AVATAR_TYPEID, 232, token);
		Assert.Equal(coins - 100, (int)bought["User"]["BattleCoins"].n);
		Assert.Equal(232, (int)bought["UserItemList"].list[0]["UserItemId"].n);
		Assert.Contains(Login("ann@example.org", "secret1")["PlayerUserItemObjectList"].list, i => (int)i["UserItemId"].n == 232);

		bool updated = false;
		_services.OnProfileUpdated = () => updated = true;
		_services.UpdateProfile(new Dictionary<string, string> { { "AvatarUserItemId", "232" } }, 1, token);
		Wait(() => updated);
		Assert.Equal(232, (int)Details(token)["AvatarUserItemId"].n);

		Assert.Equal(slots + 1, (int)Buy(ItemConstants.BOARD_SLOTS_TYPEID, 240, token)["User"]["SetupSlots"].n);
		Assert.Null(Buy(ItemConstants.UNIT_TYPEID, 228, token));
		Assert.StartsWith("2002 BuyUserItemsResult", LastError);
		Assert.Equal(coins - 250, (int)Details(token)["BattleCoins"].n);
	}

	[Fact]
	public void SaveRenameLoadAndClearABoardSetup()
	{
		string token = Register("Ann", "ann@example.org")["User"]["UserToken"].str;
		List<UnitInfoObject> units = new List<UnitInfoObject> { new UnitInfoObject(1, 11, 0, 0, 1), new UnitInfoObject(2, 0, 3, 2, 1) };
		JSONObject saved = null;
		_services.OnSetupSaved = r => saved = r;
		_services.SaveBoardSetup(-1, BoardXMLConverter.ConvertToXML(units), "First", token);
		Wait(() => saved != null);
		int id = (int)saved["SaveBoardSetupResult"]["BoardSetups"]["BoardSetupID"].n;

		saved = null;
		_services.SaveBoardSetup(id, BoardXMLConverter.ConvertToXML(units), "Renamed", token);
		Wait(() => saved != null);
		Assert.Equal(id, (int)saved["SaveBoardSetupResult"]["BoardSetups"]["BoardSetupID"].n);

		JSONObject loaded = null;
		_services.OnSetupLoaded = r => loaded = r;
		_services.GetBoardSetup(id, token);
		Wait(() => loaded != null);
		Assert.Equal("Renamed", loaded["BoardSetups"]["Name"].str);
		List<UnitInfoObject> back = BoardXMLConverter.ConvertToList(XElement.Parse(loaded["BoardSetups"]["BoardContent"].str));
		Assert.Equal(new[] { 11, 0 }, back.Select(u => u.rank));
		Assert.Equal(new[] { 3, 2 }, new[] { back[1].x, back[1].y });

		bool deleted = false;
		_services.OnSetupDeleted = () => deleted = true;
		_services.DeleteBoardSetups(id, token);
		Wait(() => deleted);
		Assert.Empty(Login("ann@example.org", "secret1")["BoardSetupsList"].list);
	}

	[Fact]
	public void LeaguePagesAndDisplayNamesFromTheirFirstLetters()
	{
		foreach (string name in new[] { "Anna", "Annie", "Bob" }) Register(name, name + "@example.org");
		List<JSONObject> page = null;
		_services.OnLeagueLoaded = users => page = users;
		_services.GetPlayersRankingOrder(1, 0, 100);
		Wait(() => page != null);
		Assert.Equal(3, page.Count);
		page = null;
		_services.GetPlayersRankingOrder(2, 0, 100);
		Wait(() => page != null);
		Assert.Empty(page);

		JSONObject names = null;
		_services.OnDisplayNamesReceived = r => names = r;
		_services.GetDisplayNames("ann");
		Wait(() => names != null);
		Assert.Equal(new[] { "Anna", "Annie" }, names.list.Select(n => n.str));
	}

	/// <summary>The store stand-in answers unpaid; only a receipt it paid is credited, and only once.</summary>
	[Fact]
	public void OnlyAPaidStoreReceiptCreditsBattleCoins()
	{
		string token = Register("Ann", "ann@example.org")["User"]["UserToken"].str;
		int coins = (int)Details(token)["BattleCoins"].n;
		bool? paid = null;
		string receipt = null;
		AppStore.Buy("battlecoins_1000", (ok, product, r, signature) => { paid = ok; receipt = r; });
		Wait(() => paid != null);
		Assert.False(paid);

		JSONObject credited = null;
		_services.OnPaymentCompleted = r => credited = r;
		_services.GooglePlayPaymentRequest(token, "battlecoins_1000", "order-1", "{\"orderId\":\"order-1\",\"productId\":\"battlecoins_5000\"}", string.Empty);
		Wait(() => credited != null);
		Assert.StartsWith("2002 GooglePlayPaymentResult", LastError);

		paid = null;
		AppStore.PayNextPurchase();
		AppStore.Buy("battlecoins_1000", (ok, product, r, signature) => { paid = ok; receipt = r; });
		Wait(() => paid != null);
		string orderId = JSONObject.Create(receipt)["orderId"].str;
		_services.GooglePlayPaymentRequest(token, "battlecoins_1000", orderId, receipt, string.Empty);
		Wait(() => credited != null);
		Assert.Equal(coins + 1000, (int)credited["User"]["BattleCoins"].n);

		credited = null;
		_services.GooglePlayPaymentRequest(token, "battlecoins_1000", orderId, receipt, string.Empty);
		Wait(() => credited != null);
		Assert.Null(credited);
		Assert.Equal(coins + 1000, (int)Details(token)["BattleCoins"].n);
	}

	[Fact]
	public void AFailedRequestRaises2000WithItsMethodAndAKilledOneNothing()
	{
		string token = Register("Ann", "ann@example.org")["User"]["UserToken"].str;
		bool verified = false;
		_services.OnVerifyUserTokenCompleted = () => verified = true;
		_services.VerifyUserToken(token);
		_services.KillAllRequests();
		Engine.Run(1f);
		Thread.Sleep(300);
		Engine.Run(1f);
		Assert.False(verified);
		Assert.Empty(_errors);

		_server.Stop();
		_services.VerifyUserToken(token);
		Wait(() => verified);
		Assert.False(verified);
		Assert.Equal("2000 VerifyUsertoken", LastError);
	}

	[Fact]
	public void AProfileCanOnlyShowAnOwnedItem()
	{
		string token = Register("Ann", "ann@example.org")["User"]["UserToken"].str;
		bool updated = false;
		_services.OnProfileUpdated = () => updated = true;
		_services.UpdateProfile(new Dictionary<string, string> { { "UnitImageSetId", "228" } }, 1, token);
		Wait(() => updated);
		Assert.False(updated);
		Assert.StartsWith("2002 UpdateProfileResult", LastError);
		Assert.Equal(229, (int)Details(token)["UnitImageSetId"].n);
	}
}
