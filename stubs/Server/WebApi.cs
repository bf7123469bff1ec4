// Stand-in for the game's server: the web API that the game's Services class calls over HTTP on
// 127.0.0.1. A method is the last part of the path; its values come from the query string (GET) or the
// JSON body (POST). It answers {"<Method>Result": value}, or {"Error": text} when it refuses what it is
// sent; an unknown method is 404. The answers are computed from the players in GameServer; no mail is
// sent and no store is asked (a store receipt is checked against what it names).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

public class WebApi
{
	const int AVATAR = 1, BACKGROUND = 2, SETUP_SLOTS = 5, BATTLE_COINS = 6, UNIT = 9, REMOVE_ADS = 11;
	const int GOOGLE_PLAY_BROKER = 10, ITUNES_BROKER = 5;

	class CatalogueItem
	{
		public int Id, Type, Cost, IntValue;
		public CatalogueItem(int id, int type, int cost, int intValue) { Id = id; Type = type; Cost = cost; IntValue = intValue; }
	}

	class PurchaseOption
	{
		public int Id, Broker, Amount;
		public string ProductId, Price;
		public PurchaseOption(int id, int broker, string productId, int amount, string price) { Id = id; Broker = broker; ProductId = productId; Amount = amount; Price = price; }
	}

	/// <summary>The shop: IntValue is the slots a setup-slot item adds and the days a remove-ads item lasts.</summary>
	static readonly CatalogueItem[] Catalogue =
	{
		new CatalogueItem(230, AVATAR, 0, 1), new CatalogueItem(231, AVATAR, 0, 1), new CatalogueItem(232, AVATAR, 100, 1),
		new CatalogueItem(233, AVATAR, 250, 1), new CatalogueItem(238, AVATAR, 0, 1),
		new CatalogueItem(229, UNIT, 0, 1), new CatalogueItem(228, UNIT, 300, 1),
		new CatalogueItem(62, BACKGROUND, 0, 1), new CatalogueItem(72, BACKGROUND, 150, 1), new CatalogueItem(75, BACKGROUND, 200, 1),
		new CatalogueItem(63, BACKGROUND, 300, 1), new CatalogueItem(64, BACKGROUND, 150, 1), new CatalogueItem(65, BACKGROUND, 250, 1),
		new CatalogueItem(240, SETUP_SLOTS, 150, 1), new CatalogueItem(241, SETUP_SLOTS, 400, 3),
		new CatalogueItem(250, REMOVE_ADS, 400, 30)
	};

	static readonly PurchaseOption[] PurchaseOptions =
	{
		new PurchaseOption(301, GOOGLE_PLAY_BROKER, "battlecoins_1000", 1000, "0.99"),
		new PurchaseOption(302, GOOGLE_PLAY_BROKER, "battlecoins_5000", 5000, "3.99"),
		new PurchaseOption(311, ITUNES_BROKER, "battlecoins_1000", 1000, "0.99"),
		new PurchaseOption(312, ITUNES_BROKER, "battlecoins_5000", 5000, "3.99")
	};

	static readonly string[] Countries = { "NL", "GB", "US", "DE", "FR", "BE", "ES", "IT" };

	/// <summary>The ranks of each league with their rating ranges: league id, start, end.</summary>
	static readonly int[][] Ranks =
	{
		new[] { 1, 100, 649 }, new[] { 1, 650, 1199 }, new[] { 2, 1200, 1349 }, new[] { 2, 1350, 1499 },
		new[] { 3, 1500, 1649 }, new[] { 3, 1650, 1799 }, new[] { 4, 1800, 2099 }, new[] { 4, 2100, 2399 }
	};

	class Refused : Exception { public Refused(string message) : base(message) { } }

	readonly GameServer _server;
	readonly HttpListener _listener = new HttpListener();
	readonly Dictionary<string, Func<Dictionary<string, string>, JsonNode>> _methods;
	readonly HashSet<string> _paidOrders = new HashSet<string>();
	int _nextPlayerId = 1, _nextSetupId = 1;

	public WebApi(GameServer server)
	{
		_server = server;
		_methods = new Dictionary<string, Func<Dictionary<string, string>, JsonNode>>(StringComparer.OrdinalIgnoreCase)
		{
			{ "GetAssets", GetAssets }, { "GetSmartFoxConfig", GetSmartFoxConfig }, { "Login", Login },
			{ "RegisterPlayer", RegisterPlayer }, { "IsEmailAvailable", IsEmailAvailable },
			{ "IsDisplayNameAvailable", IsDisplayNameAvailable }, { "LinkAuthentication", LinkAuthentication },
			{ "SendResetPasswordEmail", SendResetPasswordEmail }, { "VerifyUsertoken", VerifyUsertoken },
			{ "GetPlayerDetails", GetPlayerDetails }, { "GetDisplayNames", GetDisplayNames },
			{ "GetPlayersRankingOrder", GetPlayersRankingOrder }, { "UpdateProfile", UpdateProfile },
			{ "SendInvitationEmail", SendInvitationEmail }, { "BuyUserItems", BuyUserItems },
			{ "GetITunesPurchaseOptions", GetITunesPurchaseOptions }, { "GooglePlayPayment", GooglePlayPayment },
			{ "ITunesPayment", ITunesPayment }, { "SaveBoardSetup", SaveBoardSetup }, { "GetBoardSetup", GetBoardSetup },
			{ "DeleteBoardSetups", DeleteBoardSetups }
		};
		_listener.Prefixes.Add("http://127.0.0.1:" + server.Port + "/");
		_listener.Start();
		Task.Run(Listen);
	}

	public void Stop() { _listener.Close(); }

	async Task Listen()
	{
		while (_listener.IsListening)
		{
			HttpListenerContext context;
			try { context = await _listener.GetContextAsync(); }
			catch (Exception) { return; }
			try { Answer(context); }
			catch (Exception e) { Console.Error.WriteLine("Server; WebApi; " + e); context.Response.StatusCode = 500; }
			try { context.Response.Close(); } catch (Exception) { }
		}
	}

	void Answer(HttpListenerContext context)
	{
		string method = context.Request.Url.Segments.Last().Trim('/');
		Func<Dictionary<string, string>, JsonNode> handler;
		if (!_methods.TryGetValue(method, out handler))
		{
			context.Response.StatusCode = 404;
			return;
		}
		Dictionary<string, string> values = Values(context.Request);
		JsonObject reply;
		try
		{
			lock (_server.Lock) reply = new JsonObject { { method + "Result", handler(values) } };
		}
		catch (Refused e)
		{
			reply = new JsonObject { { "Error", e.Message } };
		}
		byte[] body = Encoding.UTF8.GetBytes(reply.ToJsonString());
		context.Response.ContentType = "application/json";
		context.Response.OutputStream.Write(body, 0, body.Length);
	}

	static Dictionary<string, string> Values(HttpListenerRequest request)
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		var query = HttpUtility.ParseQueryString(request.Url.Query);
		foreach (string key in query.AllKeys) if (key != null) values[key] = query[key];
		if (request.HasEntityBody)
		{
			string text = new System.IO.StreamReader(request.InputStream, request.ContentEncoding).ReadToEnd();
			using (JsonDocument doc = JsonDocument.Parse(text))
			{
				foreach (JsonProperty p in doc.RootElement.EnumerateObject())
				{
					values[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
				}
			}
		}
		return values;
	}

	#region Reading what is sent

	static string Text(Dictionary<string, string> values, string key)
	{
		string value;
		return values.TryGetValue(key, out value) && value != null ? value : string.Empty;
	}

	static int Number(Dictionary<string, string> values, string key)
	{
		int number;
		return int.TryParse(Text(values, key), out number) ? number : -1;
	}

	Player Caller(Dictionary<string, string> values)
	{
		Player player = _server.ByToken(Text(values, "userToken"));
		if (player == null) throw new Refused("Unknown user token");
		return player;
	}

	#endregion

	#region Answers

	static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

	/// <summary>A player as others see it; the player's own view adds its token, coins, slots and e-mail.</summary>
	static JsonObject UserJson(Player p, bool own)
	{
		JsonObject user = new JsonObject
		{
			{ "PlayerId", p.PlayerId }, { "DisplayName", p.DisplayName }, { "Rating", p.Rating },
			{ "Wins", p.Wins }, { "Losses", p.Losses }, { "Ties", p.Ties }, { "TotalMatches", p.Wins + p.Losses + p.Ties },
			{ "WinLossRatio", p.Losses == 0 ? p.Wins : Math.Round((double)p.Wins / p.Losses, 2) },
			{ "CountryId", p.CountryId }, { "AvatarUserItemId", p.AvatarId }, { "UnitImageSetId", p.UnitStyleId },
			{ "BoardId", p.BoardId }, { "UnixLastOnlineDate", p.LastOnline },
			{ "FacebookId", p.SocialIds.ContainsKey(2) ? p.SocialIds[2] : string.Empty }
		};
		if (own)
		{
			user.Add("UserToken", p.Token);
			user.Add("Email", p.Email);
			user.Add("BattleCoins", p.BattleCoins);
			user.Add("SetupSlots", p.SetupSlots);
		}
		return user;
	}

	static JsonObject ItemJson(CatalogueItem item)
	{
		return new JsonObject
		{
			{ "UserItemId", item.Id }, { "ItemTypeId", item.Type }, { "Cost", item.Cost }, { "IntValue", item.IntValue },
			{ "Invisible", false }, { "ImagePath", item.Id == 238 ? "avatars/facebook" : "items/" + item.Id }
		};
	}

	static JsonObject SetupJson(BoardSetup setup, bool withContent)
	{
		JsonObject json = new JsonObject { { "BoardSetupID", setup.Id }, { "Name", setup.Name }, { "Cost", 0 }, { "GameVariationId", setup.GameVariationId } };
		if (withContent) json.Add("BoardContent", setup.Content);
		return json;
	}

	static JsonArray OptionsJson(Func<PurchaseOption, bool> which)
	{
		return new JsonArray(PurchaseOptions.Where(which).Select(o => (JsonNode)new JsonObject
		{
			{ "PurchaseOptionId", o.Id }, { "ItemTypeId", BATTLE_COINS }, { "ItemAmount", o.Amount }, { "Price", o.Price },
			{ "BrokerMethodId", o.Broker }, { "BrokerName", o.Broker == ITUNES_BROKER ? "itunes_appstore" : "google_play" },
			{ "ProductId", o.ProductId }
		}).ToArray());
	}

	/// <summary>Items still owned, with the seconds left.</summary>
	static JsonArray OwnedJson(Player p, IEnumerable<int> itemIds)
	{
		DateTime now = DateTime.UtcNow;
		return new JsonArray(itemIds.Where(id => p.Items.ContainsKey(id) && p.Items[id] > now).Select(id => (JsonNode)new JsonObject
		{
			{ "UserItemId", id }, { "TimeLeft", (int)Math.Min((p.Items[id] - now).TotalSeconds, int.MaxValue) }
		}).ToArray());
	}

	static bool Owns(Player p, CatalogueItem item)
	{
		return item.Cost == 0 || (p.Items.ContainsKey(item.Id) && p.Items[item.Id] > DateTime.UtcNow);
	}

	#endregion

	#region Accounts

	JsonNode GetAssets(Dictionary<string, string> values)
	{
		return new JsonObject
		{
			{ "UserItemList", new JsonArray(Catalogue.Select(i => (JsonNode)ItemJson(i)).ToArray()) },
			{ "CountryList", new JsonArray(Countries.Select((c, i) => (JsonNode)new JsonObject { { "CountryId", i + 1 }, { "CountryCode", c } }).ToArray()) }
		};
	}

	JsonNode GetSmartFoxConfig(Dictionary<string, string> values)
	{
		return new JsonObject { { "Ip", "127.0.0.1" }, { "Port", _server.RealtimePort }, { "Zone", "BoardBattle" } };
	}

	Player FindLogin(string email, string password, int authTypeId)
	{
		if (authTypeId == 1)
		{
			return _server.Players.FirstOrDefault(p => string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase) && p.Email != string.Empty && p.Password == password);
		}
		return _server.Players.FirstOrDefault(p => p.SocialIds.ContainsKey(authTypeId) && p.SocialIds[authTypeId] == email);
	}

	JsonNode Login(Dictionary<string, string> values)
	{
		int authTypeId = Number(values, "authTypeId");
		Player p = FindLogin(Text(values, "email"), Text(values, "password"), authTypeId);
		if (p == null)
		{
			throw new Refused(authTypeId == 1 ? "Wrong e-mail address or password" : "No player found in database. Client should do RegisterPlayer");
		}
		p.LastOnline = Now();
		string minBuildVersion = Environment.GetEnvironmentVariable("MIN_BUILD_VERSION");
		return new JsonObject
		{
			{ "User", UserJson(p, true) },
			{ "UserList", new JsonArray(Enumerable.Reverse(p.Met).Select(m => (JsonNode)UserJson(m, false)).ToArray()) },
			{ "RankList", new JsonArray(Ranks.Select(l => (JsonNode)new JsonObject { { "LeagueID", l[0] }, { "StartRange", l[1] }, { "EndRange", l[2] } }).ToArray()) },
			{ "BoardSetupsList", new JsonArray(p.Setups.Select(s => (JsonNode)SetupJson(s, false)).ToArray()) },
			{ "PlayerUserItemObjectList", OwnedJson(p, p.Items.Keys) },
			{ "PurchaseOptionsList", OptionsJson(o => true) },
			{ "MinBuildVersion", new JsonObject { { "Version", string.IsNullOrEmpty(minBuildVersion) ? "1.0.0" : minBuildVersion } } }
		};
	}

	JsonNode RegisterPlayer(Dictionary<string, string> values)
	{
		string displayName = Text(values, "displayName").Trim(), email = Text(values, "email");
		int authTypeId = Number(values, "authTypeId");
		if (displayName.Length == 0 || _server.ByName(displayName) != null) throw new Refused("Display name is already taken");
		Player p = new Player { PlayerId = _nextPlayerId++, DisplayName = displayName, Token = Guid.NewGuid().ToString("N"), LastOnline = Now() };
		if (authTypeId == 1)
		{
			if (!email.Contains("@")) throw new Refused("Not a valid e-mail address");
			if (!IsEmailFree(email)) throw new Refused("E-mail address is already registered");
			p.Email = email;
			p.Password = Text(values, "password");
		}
		else
		{
			if (FindLogin(email, null, authTypeId) != null) throw new Refused("This account is already registered");
			p.SocialIds[authTypeId] = email;
		}
		_server.Players.Add(p);
		return new JsonObject { { "User", UserJson(p, true) } };
	}

	bool IsEmailFree(string email)
	{
		return !_server.Players.Any(p => string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase));
	}

	JsonNode IsEmailAvailable(Dictionary<string, string> values) { return IsEmailFree(Text(values, "email")); }

	JsonNode IsDisplayNameAvailable(Dictionary<string, string> values)
	{
		string displayName = Text(values, "displayName").Trim();
		return displayName.Length > 0 && _server.ByName(displayName) == null;
	}

	/// <summary>Links a sign-in identity to the caller's account, unless a player already holds it.</summary>
	JsonNode LinkAuthentication(Dictionary<string, string> values)
	{
		Player p = Caller(values);
		int authTypeId = Number(values, "authTypeId");
		string id = Text(values, "email");
		Player holder = FindLogin(id, null, authTypeId);
		if (holder == null) p.SocialIds[authTypeId] = id;
		return new JsonObject { { "AlreadyLinked", holder != null && holder != p }, { "User", UserJson(p, true) } };
	}

	/// <summary>No mail leaves this machine: it is logged.</summary>
	void Mail(string to, string text)
	{
		Console.Error.WriteLine("Server; mail to " + to + ": " + text);
	}

	JsonNode SendResetPasswordEmail(Dictionary<string, string> values)
	{
		string email = Text(values, "email");
		if (email.Length == 0 || IsEmailFree(email)) throw new Refused("No player with this e-mail address");
		Mail(email, "reset your password");
		return true;
	}

	JsonNode SendInvitationEmail(Dictionary<string, string> values)
	{
		Player p = Caller(values);
		Mail(Text(values, "email"), p.DisplayName + " invites you: " + Text(values, "message"));
		return true;
	}

	JsonNode VerifyUsertoken(Dictionary<string, string> values) { return _server.ByToken(Text(values, "userToken")) != null; }

	#endregion

	#region Profiles and rankings

	JsonNode GetPlayerDetails(Dictionary<string, string> values) { return UserJson(Caller(values), true); }

	JsonNode GetDisplayNames(Dictionary<string, string> values)
	{
		string start = Text(values, "displayName");
		return new JsonArray(_server.Players.Where(p => start.Length > 0 && p.DisplayName.StartsWith(start, StringComparison.OrdinalIgnoreCase))
			.OrderBy(p => p.DisplayName).Take(50).Select(p => (JsonNode)p.DisplayName).ToArray());
	}

	/// <summary>A league's players by rating, best first; the lowest and highest leagues also hold the ratings beyond them.</summary>
	JsonNode GetPlayersRankingOrder(Dictionary<string, string> values)
	{
		int leagueId = Number(values, "leagueId");
		int[][] ranks = Ranks.Where(r => r[0] == leagueId).ToArray();
		if (ranks.Length == 0) throw new Refused("Unknown league");
		int first = leagueId == Ranks[0][0] ? int.MinValue : ranks[0][1], last = leagueId == Ranks[Ranks.Length - 1][0] ? int.MaxValue : ranks[ranks.Length - 1][2];
		int page = Math.Max(0, Number(values, "page")), pageSize = Math.Max(1, Number(values, "pageSize"));
		return new JsonArray(_server.Players.Where(p => p.Rating >= first && p.Rating <= last).OrderByDescending(p => p.Rating).ThenBy(p => p.DisplayName)
			.Skip(page * pageSize).Take(pageSize).Select(p => (JsonNode)UserJson(p, false)).ToArray());
	}

	/// <summary>Sets the avatar, board or unit style the sent keys name, each an item the player owns.</summary>
	JsonNode UpdateProfile(Dictionary<string, string> values)
	{
		Player p = Caller(values);
		foreach (KeyValuePair<string, int> field in new Dictionary<string, int> { { "AvatarUserItemId", AVATAR }, { "BoardId", BACKGROUND }, { "UnitImageSetId", UNIT } })
		{
			if (!values.ContainsKey(field.Key)) continue;
			int id = Number(values, field.Key);
			CatalogueItem item = Catalogue.FirstOrDefault(i => i.Id == id && i.Type == field.Value);
			if (item == null || !Owns(p, item)) throw new Refused("Item " + id + " is not owned");
			if (field.Value == AVATAR) p.AvatarId = id;
			else if (field.Value == BACKGROUND) p.BoardId = id;
			else p.UnitStyleId = id;
		}
		return true;
	}

	#endregion

	#region Shop

	/// <summary>Buys a catalogue item at the catalogue's price in battle coins.</summary>
	JsonNode BuyUserItems(Dictionary<string, string> values)
	{
		Player p = Caller(values);
		CatalogueItem item = Catalogue.FirstOrDefault(i => i.Id == Number(values, "userItemId"));
		if (item == null) throw new Refused("Unknown item");
		if (item.Type != SETUP_SLOTS && item.Type != REMOVE_ADS && Owns(p, item)) throw new Refused("Item is already owned");
		if (item.Cost > p.BattleCoins) throw new Refused("Not enough battle coins");
		p.BattleCoins -= item.Cost;
		if (item.Type == SETUP_SLOTS) p.SetupSlots += item.IntValue;
		else if (item.Type == REMOVE_ADS) p.Items[item.Id] = (Owns(p, item) ? p.Items[item.Id] : DateTime.UtcNow).AddDays(item.IntValue);
		else p.Items[item.Id] = DateTime.MaxValue;
		return new JsonObject
		{
			{ "User", UserJson(p, true) },
			{ "UserItemList", item.Type == SETUP_SLOTS ? new JsonArray(new JsonObject { { "UserItemId", item.Id }, { "TimeLeft", 0 } }) : OwnedJson(p, new[] { item.Id }) }
		};
	}

	JsonNode GetITunesPurchaseOptions(Dictionary<string, string> values) { return OptionsJson(o => o.Broker == ITUNES_BROKER); }

	/// <summary>
	/// Credits a battle-coin pack only for a receipt the store paid: a JSON receipt naming the pack's
	/// product and an order id, an order that has not been credited before.
	/// </summary>
	JsonNode Credit(Player p, PurchaseOption option, string receipt, string orderId)
	{
		JsonNode json = null;
		try { json = JsonNode.Parse(receipt); } catch (Exception) { }
		string paidOrder = json is JsonObject && json["orderId"] != null ? json["orderId"].ToString() : null;
		string paidProduct = json is JsonObject && json["productId"] != null ? json["productId"].ToString() : null;
		if (option == null || paidOrder == null || paidProduct != option.ProductId || (orderId != null && orderId != paidOrder) || _paidOrders.Contains(paidOrder))
		{
			throw new Refused("The store did not pay this receipt");
		}
		_paidOrders.Add(paidOrder);
		p.BattleCoins += option.Amount;
		return new JsonObject { { "User", UserJson(p, true) } };
	}

	JsonNode GooglePlayPayment(Dictionary<string, string> values)
	{
		string productId = Text(values, "productId");
		return Credit(Caller(values), PurchaseOptions.FirstOrDefault(o => o.Broker == GOOGLE_PLAY_BROKER && o.ProductId == productId), Text(values, "receipt"), Text(values, "orderId"));
	}

	JsonNode ITunesPayment(Dictionary<string, string> values)
	{
		int optionId = Number(values, "purchaseOptionId");
		return Credit(Caller(values), PurchaseOptions.FirstOrDefault(o => o.Broker == ITUNES_BROKER && o.Id == optionId), Text(values, "receipt"), null);
	}

	#endregion

	#region Board setups

	BoardSetup OwnSetup(Player p, Dictionary<string, string> values)
	{
		int id = Number(values, "boardSetupId");
		return p.Setups.FirstOrDefault(s => s.Id == id);
	}

	/// <summary>Saves into the setup the id names, or into a free slot for a new one.</summary>
	JsonNode SaveBoardSetup(Dictionary<string, string> values)
	{
		Player p = Caller(values);
		BoardSetup setup = OwnSetup(p, values);
		if (setup == null)
		{
			if (p.Setups.Count >= p.SetupSlots) throw new Refused("No free setup slot");
			setup = new BoardSetup { Id = _nextSetupId++ };
			p.Setups.Add(setup);
		}
		setup.Name = Text(values, "name");
		setup.Content = Text(values, "boardContent");
		return new JsonObject { { "BoardSetups", SetupJson(setup, true) } };
	}

	JsonNode GetBoardSetup(Dictionary<string, string> values)
	{
		BoardSetup setup = OwnSetup(Caller(values), values);
		if (setup == null) throw new Refused("No such board setup");
		return new JsonObject { { "BoardSetups", SetupJson(setup, true) } };
	}

	JsonNode DeleteBoardSetups(Dictionary<string, string> values)
	{
		Player p = Caller(values);
		BoardSetup setup = OwnSetup(p, values);
		if (setup == null) throw new Refused("No such board setup");
		p.Setups.Remove(setup);
		return true;
	}

	#endregion
}
