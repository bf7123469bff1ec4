// Stand-in for the game's server: the realtime side that the Sfs2X client stand-in (stubs/Sfs2X) talks to,
// on 127.0.0.1:RealtimePort, one line of JSON each way per message. Login by the web API's token, the
// online count, keep-alive (a silent user is dropped), buddies and friend requests, challenges as invitations,
// matchmaking into game rooms (GameRoom.cs), chat in the room, and rejoining the room after a reconnect. Every
// handler runs with Lock held, on the same players as the web API.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public partial class Player
{
	/// <summary>The realtime connection while the player is logged in there, else null.</summary>
	public Session Session;
	/// <summary>Friends, always both ways.</summary>
	public List<Player> Buddies = new List<Player>();
	/// <summary>The game the player plays; kept while they are away, so they can rejoin it.</summary>
	public GameRoom Room;
	/// <summary>The game variation the player waits an opponent for, 0 when not searching.</summary>
	public int Searching;
}

/// <summary>One client connection.</summary>
public class Session
{
	readonly TcpClient _tcp;
	readonly StreamWriter _writer;
	public Player Player;
	/// <summary>When the client last sent anything (the server's Now).</summary>
	public double LastHeard;

	public Session(TcpClient tcp)
	{
		_tcp = tcp;
		_writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
	}

	public void Send(JsonObject message)
	{
		lock (_writer)
		{
			try { _writer.WriteLine(message.ToJsonString()); }
			catch (Exception) { Close(); }
		}
	}

	public void Close() { _tcp.Close(); }
}

public partial class GameServer
{
	public const string Zone = "BoardBattle";
	/// <summary>The server speaks at least this often (seconds), so the client's 10 s silence watch stays quiet; it
	/// tells the online count with it, which a start menu shown after the login's own count hears so.</summary>
	public double KeepAliveSeconds = 2;
	/// <summary>A connection the client leaves silent this long (seconds) is dropped, as a realtime server drops an idle
	/// user: above the game's own keep-alive period (60 s), so only an app that stopped running (in the background) loses it.</summary>
	public double IdleSeconds = 90;
	public const int AnswerSeconds = 30;

	class FriendRequest { public int Id; public Player From; public Player To; }
	/// <summary>Open until its answer time ends; the challenger's own timer tells it the invitation expired.</summary>
	class Challenge { public int Id; public Player From; public Player To; public int VariationId; public double Expires; }

	TcpListener _listener;
	volatile bool _stopping;
	readonly List<Session> _sessions = new List<Session>();
	readonly List<GameRoom> _rooms = new List<GameRoom>();
	readonly List<FriendRequest> _friendRequests = new List<FriendRequest>();
	readonly List<Challenge> _challenges = new List<Challenge>();
	readonly Stopwatch _clock = Stopwatch.StartNew();
	int _nextId = 1;

	/// <summary>Seconds since the server started.</summary>
	public double Now { get { return _clock.Elapsed.TotalSeconds; } }

	partial void StartRealtime()
	{
		try
		{
			_listener = new TcpListener(IPAddress.Loopback, RealtimePort);
			_listener.Start();
		}
		catch (SocketException)
		{
			_listener = new TcpListener(IPAddress.Loopback, 0);
			_listener.Start();
		}
		RealtimePort = ((IPEndPoint)_listener.LocalEndpoint).Port;
		new Thread(Accept) { IsBackground = true, Name = "Realtime" }.Start();
		new Thread(Tick) { IsBackground = true, Name = "Realtime clock" }.Start();
	}

	partial void StopRealtime()
	{
		_stopping = true;
		_listener.Stop();
		lock (Lock)
		{
			foreach (Session s in _sessions.ToList()) s.Close();
		}
	}

	#region Connections

	void Accept()
	{
		while (!_stopping)
		{
			TcpClient tcp;
			try { tcp = _listener.AcceptTcpClient(); }
			catch (Exception) { return; }
			Session session = new Session(tcp) { LastHeard = Now };
			lock (Lock) _sessions.Add(session);
			new Thread(() => Read(tcp, session)) { IsBackground = true, Name = "Realtime session" }.Start();
		}
	}

	void Read(TcpClient tcp, Session session)
	{
		try
		{
			StreamReader reader = new StreamReader(tcp.GetStream(), new UTF8Encoding(false));
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				JsonNode message = JsonNode.Parse(line);
				lock (Lock)
				{
					session.LastHeard = Now;
					try { Handle(session, message); }
					catch (Exception e) { Console.Error.WriteLine("Server; realtime; " + e); }
				}
			}
		}
		catch (Exception) { }
		lock (Lock)
		{
			_sessions.Remove(session);
			Player player = session.Player;
			session.Player = null;
			if (player != null) LoggedOut(player);
		}
		tcp.Close();
	}

	void Tick()
	{
		double last = Now, lastKeepAlive = Now;
		while (!_stopping)
		{
			Thread.Sleep(100);
			lock (Lock)
			{
				double now = Now;
				if (now - lastKeepAlive >= KeepAliveSeconds)
				{
					lastKeepAlive = now;
					foreach (Session s in _sessions.Where(s => s.Player != null)) s.Send(Ext("keepAlive", new JsonObject()));
					UserCount();
				}
				foreach (Session s in _sessions.Where(s => now - s.LastHeard > IdleSeconds)) s.Close();
				foreach (GameRoom room in _rooms.ToList()) room.Tick(now - last);
				_rooms.RemoveAll(r => r.Over);
				_challenges.RemoveAll(c => now > c.Expires);
				last = now;
			}
		}
	}

	#endregion

	#region Messages

	public static JsonObject Ext(string cmd, JsonObject parameters)
	{
		return new JsonObject { { "t", "ext" }, { "cmd", cmd }, { "p", parameters } };
	}

	/// <summary>Sends to the player if they are connected.</summary>
	public static void Send(Player player, JsonObject message)
	{
		if (player != null && player.Session != null) player.Session.Send(message);
	}

	/// <summary>A user as the client sees it, with the variables ProfileData reads.</summary>
	public static JsonObject UserJson(Player p)
	{
		return new JsonObject { { "id", p.PlayerId }, { "name", p.DisplayName }, { "vars", Variables(p, "") } };
	}

	static JsonObject BuddyJson(Player p)
	{
		return new JsonObject { { "name", p.DisplayName }, { "online", p.Session != null }, { "vars", Variables(p, "$") } };
	}

	static JsonObject Variables(Player p, string prefix)
	{
		JsonObject vars = new JsonObject();
		foreach (KeyValuePair<string, object> v in Profile(p, false))
		{
			vars[prefix + v.Key] = v.Value is double ? JsonValue.Create((double)v.Value) : v.Value is int ? JsonValue.Create((int)v.Value) : (JsonNode)JsonValue.Create((string)v.Value);
		}
		if (prefix != "") { vars["$UnitImageSetId"] = p.UnitStyleId; vars["$BoardId"] = p.BoardId; }
		return vars;
	}

	/// <summary>The profile's keys; the friend request message reads WinLossRatio as a whole number.</summary>
	static Dictionary<string, object> Profile(Player p, bool wholeRatio)
	{
		double ratio = p.Losses == 0 ? p.Wins : Math.Round((double)p.Wins / p.Losses, 2);
		return new Dictionary<string, object>
		{
			{ "PlayerId", p.PlayerId }, { "DisplayName", p.DisplayName }, { "FacebookId", p.SocialIds.ContainsKey(2) ? p.SocialIds[2] : string.Empty },
			{ "Rating", p.Rating }, { "Wins", p.Wins }, { "Losses", p.Losses }, { "Ties", p.Ties },
			{ "WinLossRatio", wholeRatio ? (object)(int)ratio : ratio }, { "TotalMatches", p.Wins + p.Losses + p.Ties },
			{ "CountryId", p.CountryId }, { "AvatarUserItemId", p.AvatarId }
		};
	}

	void Error(Player player, string message)
	{
		Send(player, Ext("error", new JsonObject { { "message", message } }));
	}

	#endregion

	#region Requests

	void Handle(Session session, JsonNode m)
	{
		string type = (string)m["t"];
		if (type == "login")
		{
			Login(session, (string)m["user"], (string)m["zone"]);
			return;
		}
		Player player = session.Player;
		if (player == null) return;
		switch (type)
		{
			case "logout":
				session.Player = null;
				LoggedOut(player);
				break;
			case "chat":
				if (player.Room != null) player.Room.Chat(player, (string)m["msg"]);
				break;
			case "reply":
				Reply(player, (int)m["id"], (bool)m["accept"]);
				break;
			case "ext":
				Command(player, (string)m["cmd"], m["p"]);
				break;
		}
	}

	void Command(Player player, string cmd, JsonNode p)
	{
		GameRoom room = player.Room;
		switch (cmd)
		{
			case "keepAlive": Send(player, Ext("keepAlive", new JsonObject())); break;
			case "findOpponent": FindOpponent(player, (int)p["gameVariationId"]); break;
			case "leaveRoom": LeaveRoom(player); break;
			case "joinRoom": if (room != null) room.Rejoin(player); break;
			case "challenge": ChallengePlayer(player, (int)p["gameVariationId"], (string)p["username"]); break;
			case "addFriend": AddFriend(player, (string)p["username"]); break;
			case "removeFriend": RemoveFriend(player, ByName((string)p["username"])); break;
			case "acceptFriend": AnswerFriend(player, (int)p["requestId"], true); break;
			case "declineFriend": AnswerFriend(player, (int)p["requestId"], false); break;
			default:
				if (room != null) room.Command(player, cmd, p);
				break;
		}
	}

	void Login(Session session, string token, string zone)
	{
		Player player = ByToken(token);
		if (player == null || zone != Zone)
		{
			session.Send(new JsonObject { { "t", "loginError" }, { "msg", player == null ? "Unknown user token" : "Unknown zone " + zone } });
			return;
		}
		if (player.Session != null && player.Session != session)
		{
			player.Session.Player = null;
			player.Session.Close();
		}
		session.Player = player;
		player.Session = session;
		session.Send(new JsonObject { { "t", "login" }, { "user", UserJson(player) } });
		OnlineChanged(player);
		foreach (FriendRequest r in _friendRequests.Where(r => r.To == player)) FriendMessage(r);
	}

	/// <summary>A logout or a dropped connection: the game stays for a rejoin; the search and the invitations end.</summary>
	void LoggedOut(Player player)
	{
		if (player.Session != null && player.Session.Player == player) return;
		player.Session = null;
		player.Searching = 0;
		if (player.Room != null) player.Room.Away(player);
		OnlineChanged(player);
	}

	void OnlineChanged(Player player)
	{
		UserCount();
		SendBuddies(player);
		foreach (Player buddy in player.Buddies) Send(buddy, new JsonObject { { "t", "buddyOnline" }, { "buddy", BuddyJson(player) } });
	}

	void UserCount()
	{
		int count = _sessions.Count(s => s.Player != null);
		foreach (Session s in _sessions.Where(s => s.Player != null)) s.Send(new JsonObject { { "t", "userCount" }, { "count", count } });
	}

	void SendBuddies(Player player)
	{
		Send(player, new JsonObject { { "t", "buddies" }, { "list", new JsonArray(player.Buddies.Select(b => (JsonNode)BuddyJson(b)).ToArray()) } });
	}

	#endregion

	#region Rooms

	/// <summary>Pairs the player with one who waits for the same game variation, else lets them wait.</summary>
	void FindOpponent(Player player, int variationId)
	{
		if (player.Room != null) return;
		Player other = Players.FirstOrDefault(p => p != player && p.Searching == variationId && p.Session != null);
		if (other == null)
		{
			player.Searching = variationId;
			return;
		}
		StartRoom(other, player, variationId);
	}

	void StartRoom(Player seat1, Player seat2, int variationId)
	{
		seat1.Searching = seat2.Searching = 0;
		GameRoom room = new GameRoom(this, _nextId++, variationId, seat1, seat2);
		_rooms.Add(room);
		room.Init();
	}

	void LeaveRoom(Player player)
	{
		player.Searching = 0;
		if (player.Room != null) player.Room.Leave(player);
	}

	#endregion

	#region Challenges

	void ChallengeResult(Player challenger, string result, string username)
	{
		Send(challenger, Ext("challengeResult", new JsonObject { { "result", result }, { "username", username } }));
	}

	void ChallengePlayer(Player player, int variationId, string username)
	{
		Player target = ByName(username);
		if (target == null || target == player || target.Session == null)
		{
			ChallengeResult(player, "INVALID_USERNAME", username);
		}
		else if (player.Room != null)
		{
			ChallengeResult(player, "YOU_ARE_PLAYING", username);
		}
		else if (target.Room != null)
		{
			ChallengeResult(player, "TARGET_IS_PLAYING", username);
		}
		else
		{
			Challenge c = new Challenge { Id = _nextId++, From = player, To = target, VariationId = variationId, Expires = Now + AnswerSeconds };
			_challenges.Add(c);
			Send(target, new JsonObject
			{
				{ "t", "invitation" }, { "id", c.Id }, { "inviter", UserJson(player) }, { "seconds", AnswerSeconds },
				{ "p", new JsonObject { { "type", "challenge" }, { "gameVariationId", variationId } } }
			});
		}
	}

	void Reply(Player player, int id, bool accept)
	{
		Challenge c = _challenges.FirstOrDefault(x => x.Id == id && x.To == player);
		if (c == null)
		{
			if (accept) Error(player, "The challenge is no longer open");
			return;
		}
		_challenges.Remove(c);
		if (!accept)
		{
			ChallengeResult(c.From, "INVITATION_REFUSED", player.DisplayName);
		}
		else if (c.From.Session == null || c.From.Room != null || player.Room != null)
		{
			Error(player, "The challenge can no longer be played");
		}
		else
		{
			ChallengeResult(c.From, "INVITATION_ACCEPTED", player.DisplayName);
			StartRoom(c.From, player, c.VariationId);
		}
	}

	#endregion

	#region Friends

	void AddFriend(Player player, string username)
	{
		Player target = ByName(username);
		if (target == null || target == player || player.Buddies.Contains(target))
		{
			Error(player, "AddFriend; no player to add: " + username);
			return;
		}
		if (_friendRequests.Any(r => r.From == player && r.To == target)) return;
		FriendRequest request = new FriendRequest { Id = _nextId++, From = player, To = target };
		_friendRequests.Add(request);
		FriendMessage(request);
	}

	/// <summary>The sender's profile (PlayerId the sender's), the InviteeId and the request's id.</summary>
	void FriendMessage(FriendRequest request)
	{
		JsonObject p = new JsonObject();
		foreach (KeyValuePair<string, object> v in Profile(request.From, true))
		{
			p[v.Key] = v.Value is int ? JsonValue.Create((int)v.Value) : (JsonNode)JsonValue.Create((string)v.Value);
		}
		p["InviteeId"] = request.To.PlayerId;
		p["PlayerFriendRequestId"] = request.Id;
		Send(request.To, Ext("addFriendMessage", p));
	}

	void AnswerFriend(Player player, int requestId, bool accept)
	{
		FriendRequest request = _friendRequests.FirstOrDefault(r => r.Id == requestId && r.To == player);
		if (request == null) return;
		_friendRequests.Remove(request);
		if (!accept || player.Buddies.Contains(request.From)) return;
		player.Buddies.Add(request.From);
		request.From.Buddies.Add(player);
		SendBuddies(player);
		SendBuddies(request.From);
	}

	void RemoveFriend(Player player, Player buddy)
	{
		if (buddy == null || !player.Buddies.Remove(buddy)) return;
		buddy.Buddies.Remove(player);
		SendBuddies(player);
		SendBuddies(buddy);
	}

	#endregion
}
