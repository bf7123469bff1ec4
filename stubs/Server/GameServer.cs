// Stand-in for the game's server: one process on 127.0.0.1 that keeps its players in memory. Its web API
// (WebApi.cs) and its realtime side share this state; every reader and writer holds Lock. The realtime
// side, in its own files, adds to the partial classes GameServer and Player. Nothing is
// stored on disk: a restart begins with no players.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class Player
{
	public int PlayerId;
	public string Email = string.Empty;
	public string Password = string.Empty;
	public string DisplayName;
	public string Token;
	/// <summary>The sign-in identities linked to this player: auth type id (2, 3, 9) to the identity's id.</summary>
	public Dictionary<int, string> SocialIds = new Dictionary<int, string>();
	public int Rating = 1000;
	public int Wins;
	public int Losses;
	public int Ties;
	public int CountryId;
	public int AvatarId = 230;
	public int UnitStyleId = 229;
	public int BoardId = 62;
	public int BattleCoins = 500;
	public int SetupSlots = 2;
	/// <summary>Owned item id to the time it expires (DateTime.MaxValue: never).</summary>
	public Dictionary<int, DateTime> Items = new Dictionary<int, DateTime>();
	public List<BoardSetup> Setups = new List<BoardSetup>();
	/// <summary>The players met in a game, the newest last.</summary>
	public List<Player> Met = new List<Player>();
	public long LastOnline;
}

public class BoardSetup
{
	public int Id;
	public string Name;
	public string Content;
	public int GameVariationId = 9;
}

public partial class GameServer
{
	public readonly object Lock = new object();
	public readonly List<Player> Players = new List<Player>();
	public int Port { get; private set; }
	/// <summary>The realtime side's port, which GetSmartFoxConfig answers; the realtime side may set it when it binds.</summary>
	public int RealtimePort;
	WebApi _webApi;

	/// <summary>Serves the web API on 127.0.0.1:port, and the realtime side where it is built in.</summary>
	public static GameServer Start(int port)
	{
		GameServer server = new GameServer { Port = port, RealtimePort = port + 1 };
		server._webApi = new WebApi(server);
		server.StartRealtime();
		return server;
	}

	public void Stop()
	{
		StopRealtime();
		_webApi.Stop();
	}

	/// <summary>The realtime side (its own file) starts and stops here, on the same players.</summary>
	partial void StartRealtime();
	partial void StopRealtime();

	public Player ByToken(string token)
	{
		return string.IsNullOrEmpty(token) ? null : Players.FirstOrDefault(p => p.Token == token);
	}

	public Player ByName(string displayName)
	{
		return Players.FirstOrDefault(p => string.Equals(p.DisplayName, displayName, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>
	/// Saves a finished game for both players (call with Lock held): wins, losses or ties, an Elo rating
	/// change (K = 32), and each in the other's recently met list.
	/// </summary>
	public void SaveGameResult(Player winner, Player loser, bool draw)
	{
		double expected = 1.0 / (1.0 + Math.Pow(10, (loser.Rating - winner.Rating) / 400.0));
		int change = (int)Math.Round(32 * ((draw ? 0.5 : 1.0) - expected));
		winner.Rating += change;
		loser.Rating -= change;
		if (draw) { winner.Ties++; loser.Ties++; }
		else { winner.Wins++; loser.Losses++; }
		winner.Met.Remove(loser);
		winner.Met.Add(loser);
		loser.Met.Remove(winner);
		loser.Met.Add(winner);
	}
}
