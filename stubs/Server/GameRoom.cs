// Stand-in for the game's server: a game room (the realtime side, Realtime.cs, makes it and holds Lock
// while it runs). Two seats; each sends its setup (40 squares, rank + 1, the front row first, as its player
// sees the board) and its ready flag; the board then goes to each seat in its own view; moves are checked
// against the board, battles resolved by the game's own rules (Move.winner), and the clock, draw and pause
// requests and the game over (flag taken, no movable piece, surrender, time, a player who left) kept here.
//
// The board: seat 1 holds rows 0-3, seat 2 rows 6-9, the lakes rows 4-5. Seat 2 sees this board as it is;
// seat 1 sees it mirrored left to right (BattleHandler flips the columns of the seat whose bomb, 12 in its
// view, stands in rows 0-5), so the moves go both ways in this board's squares (10 * y + x).
extern alias game;
using System;
using System.Linq;
using System.Text.Json.Nodes;

public class GameRoom
{
	const int QuickBattle = 11;
	const double AwaySeconds = 150;
	static readonly int[] Lakes = { 42, 43, 46, 47, 52, 53, 56, 57 };

	readonly GameServer _server;
	readonly int _id;
	readonly Player[] _seats = new Player[3];
	readonly int[][] _setups = new int[3][];
	readonly bool[] _ready = new bool[3];
	readonly bool[] _playing = new bool[3];
	readonly bool[] _resume = new bool[3];
	readonly double[] _buffer = new double[3];
	readonly double?[] _awaySince = new double?[3];
	readonly int[] _ranks = new int[100];
	readonly int[] _owners = new int[100];
	readonly int _timePerMove;
	bool _boardSent;
	bool _started;
	int _turn = 1;
	double _turnUsed;
	int _drawRequester;
	double _drawExpires;
	int _pauseRequester;
	double _pauseRequestExpires;
	bool _paused;
	double _pauseEnds;

	public bool Over { get; private set; }

	public GameRoom(GameServer server, int id, int variationId, Player seat1, Player seat2)
	{
		_server = server;
		_id = id;
		_seats[1] = seat1;
		_seats[2] = seat2;
		_timePerMove = variationId == QuickBattle ? 20 : 30;
		_buffer[1] = _buffer[2] = variationId == QuickBattle ? 120 : 300;
	}

	int Seat(Player p) { return _seats[1] == p ? 1 : 2; }
	static int Other(int seat) { return 3 - seat; }

	void ToBoth(string cmd, JsonObject p)
	{
		for (int seat = 1; seat <= 2; seat++)
		{
			// A player who has gone on to another game hears no more of this one (its end after both were away too long).
			if (_seats[seat].Room == null || _seats[seat].Room == this) GameServer.Send(_seats[seat], GameServer.Ext(cmd, (JsonObject)p.DeepClone()));
		}
	}

	JsonObject Clock(JsonObject p)
	{
		p["timePerMove"] = _timePerMove;
		p["bufferTime1"] = (int)_buffer[1];
		p["bufferTime2"] = (int)_buffer[2];
		return p;
	}

	void SendRoom(int seat)
	{
		GameServer.Send(_seats[seat], new JsonObject
		{
			{ "t", "room" }, { "name", "Game" + _id },
			{ "users", new JsonArray(GameServer.UserJson(_seats[1]), GameServer.UserJson(_seats[2])) }
		});
	}

	/// <summary>Both players join: the room and the game's opponent and times to each.</summary>
	public void Init()
	{
		for (int seat = 1; seat <= 2; seat++)
		{
			_seats[seat].Room = this;
			SendRoom(seat);
			GameServer.Send(_seats[seat], GameServer.Ext("initGame", new JsonObject
			{
				{ "opponentName", _seats[Other(seat)].DisplayName }, { "timePerMove", _timePerMove }, { "bufferTime", (int)_buffer[seat] }, { "seat", seat }
			}));
		}
	}

	public void Command(Player player, string cmd, JsonNode p)
	{
		int seat = Seat(player);
		if (Over) return;
		switch (cmd)
		{
			case "setupGame": Setup(player, seat, p["setup"].AsArray().Select(n => (int)n).ToArray()); break;
			case "ready":
				_ready[seat] = (bool)p["ready"];
				GameServer.Send(_seats[Other(seat)], GameServer.Ext("opponentReady", new JsonObject { { "ready", _ready[seat] } }));
				SendBoard();
				break;
			case "readyToPlay":
				if (!_boardSent || _started) return;
				_playing[seat] = true;
				if (_playing[Other(seat)])
				{
					_started = true;
					ToBoth("gameStarted", new JsonObject());
				}
				break;
			case "makeMove": MakeMove(player, seat, (int)p["from"], (int)p["to"]); break;
			case "surrender": if (_started) End("SURRENDER", Other(seat)); break;
			case "offerDraw": Draw(player, seat, (bool)p["accept"]); break;
			case "requestPause": Pause(player, seat, (int)p["seconds"]); break;
		}
	}

	#region Setup

	void Setup(Player player, int seat, int[] setup)
	{
		if (_boardSent) return;
		if (setup.Length != 40 || setup.Any(v => v < 0 || v > 12) || setup.All(v => v == 0))
		{
			GameServer.Send(player, GameServer.Ext("error", new JsonObject { { "message", "A setup is 40 squares of rank + 1" } }));
			return;
		}
		_setups[seat] = setup;
		SendBoard();
	}

	/// <summary>Once both setups are in and both players ready, the board goes to each in its own view.</summary>
	void SendBoard()
	{
		if (_boardSent || _setups[1] == null || _setups[2] == null || !_ready[1] || !_ready[2]) return;
		_boardSent = true;
		for (int seat = 1; seat <= 2; seat++)
		{
			for (int row = 0; row < 4; row++)
			{
				for (int x = 0; x < 10; x++)
				{
					int value = _setups[seat][row * 10 + x];
					if (value == 0) continue;
					int square = seat == 1 ? (3 - row) * 10 + 9 - x : (6 + row) * 10 + x;
					_ranks[square] = value - 1;
					_owners[square] = seat;
				}
			}
		}
		for (int seat = 1; seat <= 2; seat++) SendView(seat);
	}

	/// <summary>The board in the seat's view: its own pieces as rank + 1, the opponent's as 0, and the owners.</summary>
	void SendView(int seat)
	{
		int[] setup = new int[100], owners = new int[100];
		for (int square = 0; square < 100; square++)
		{
			int local = seat == 1 ? square / 10 * 10 + 9 - square % 10 : square;
			owners[local] = _owners[square];
			setup[local] = _owners[square] == seat ? _ranks[square] + 1 : 0;
		}
		GameServer.Send(_seats[seat], GameServer.Ext("gameBoard", new JsonObject
		{
			{ "startingPlayerId", _turn }, { "yourPlayerId", seat },
			{ "setup", new JsonArray(setup.Select(v => (JsonNode)v).ToArray()) }, { "owners", new JsonArray(owners.Select(v => (JsonNode)v).ToArray()) }
		}));
	}

	#endregion

	#region Moves

	void MakeMove(Player player, int seat, int from, int to)
	{
		string refused = Refused(seat, from, to);
		if (refused != null)
		{
			GameServer.Send(player, GameServer.Ext("error", new JsonObject { { "message", "Move refused: " + refused } }));
			return;
		}
		NewTurn();
		_turn = Other(seat);
		if (_owners[to] == 0)
		{
			Place(from, to);
			ToBoth("moveResult", Clock(new JsonObject { { "from", from }, { "to", to } }));
		}
		else
		{
			int attacker = _ranks[from], defender = _ranks[to];
			int result = game::Move.winner(attacker, defender);
			ToBoth("battleResult", Clock(new JsonObject
			{
				{ "from", from }, { "to", to }, { "attacker", attacker + 1 }, { "defender", defender + 1 },
				{ "result", result == game::Move.WIN ? "WIN" : result == game::Move.LOSS ? "LOSS" : "TIE" }
			}));
			if (result == game::Move.WIN) Place(from, to);
			if (result != game::Move.WIN) Clear(from);
			if (result == game::Move.TIE) Clear(to);
			if (result == game::Move.WIN && defender == game::StrategoPiece.FLAG)
			{
				End("FLAG_CAPTURED", seat);
				return;
			}
		}
		if (!CanMove(_turn)) End("NO_MOVES", CanMove(seat) ? seat : 0);
	}

	/// <summary>Why the move breaks the rules, or null: the seat's turn, its own movable piece, one square across (a scout any clear straight line), not onto a lake or its own piece.</summary>
	string Refused(int seat, int from, int to)
	{
		if (!_started || _paused || _awaySince[1] != null || _awaySince[2] != null) return "the game is not running";
		if (_turn != seat) return "not your turn";
		if (from < 0 || from > 99 || to < 0 || to > 99 || _owners[from] != seat) return "no piece of yours there";
		int rank = _ranks[from];
		if (rank == game::StrategoPiece.FLAG || rank == game::StrategoPiece.BOMB) return "this piece can't move";
		if (Lakes.Contains(to) || _owners[to] == seat) return "the square is taken";
		int dx = to % 10 - from % 10, dy = to / 10 - from / 10;
		if ((dx != 0 && dy != 0) || dx + dy == 0) return "not a straight line";
		int steps = Math.Abs(dx + dy);
		if (steps > 1 && rank != game::StrategoPiece.SCOUT) return "too far";
		int step = Math.Sign(dx) + 10 * Math.Sign(dy);
		for (int square = from + step; square != to; square += step)
		{
			if (_owners[square] != 0 || Lakes.Contains(square)) return "the way is blocked";
		}
		return null;
	}

	/// <summary>The turn ends: the time it ran over its time per move is taken from the buffer of the seat on turn.</summary>
	void NewTurn()
	{
		_buffer[_turn] = Math.Max(0, _buffer[_turn] - Math.Max(0, _turnUsed - _timePerMove));
		_turnUsed = 0;
	}

	void Place(int from, int to)
	{
		_ranks[to] = _ranks[from];
		_owners[to] = _owners[from];
		Clear(from);
	}

	void Clear(int square)
	{
		_ranks[square] = 0;
		_owners[square] = 0;
	}

	bool CanMove(int seat)
	{
		for (int square = 0; square < 100; square++)
		{
			if (_owners[square] != seat || _ranks[square] == game::StrategoPiece.FLAG || _ranks[square] == game::StrategoPiece.BOMB) continue;
			int x = square % 10;
			foreach (int next in new[] { x > 0 ? square - 1 : -1, x < 9 ? square + 1 : -1, square - 10, square + 10 })
			{
				if (next >= 0 && next < 100 && !Lakes.Contains(next) && _owners[next] != seat) return true;
			}
		}
		return false;
	}

	#endregion

	#region Draw, pause, chat

	void Draw(Player player, int seat, bool accept)
	{
		if (!_started) return;
		if (_drawRequester == Other(seat))
		{
			_drawRequester = 0;
			ToBoth("drawResponse", Clock(new JsonObject { { "accepted", accept } }));
			if (accept) End("DRAW_AGREED", 0);
		}
		else if (accept && _drawRequester == 0)
		{
			_drawRequester = seat;
			_drawExpires = _server.Now + GameServer.AnswerSeconds;
			ToBoth("drawRequest", Clock(new JsonObject { { "currentPlayer", _turn }, { "timeOut", GameServer.AnswerSeconds }, { "requesterId", player.PlayerId } }));
		}
	}

	/// <summary>A pause request waits for the other's answer (seconds: accept, 0: decline); in a pause, 0 asks to resume, and the game resumes once both asked or the pause ran out.</summary>
	void Pause(Player player, int seat, int seconds)
	{
		if (!_started) return;
		JsonObject request = new JsonObject { { "currentPlayer", _turn }, { "pauseTime", seconds }, { "requesterId", player.PlayerId }, { "timeOut", GameServer.AnswerSeconds } };
		if (_paused)
		{
			if (seconds != 0) return;
			_resume[seat] = true;
			ToBoth("pauseRequest", Clock(request));
			if (_resume[Other(seat)]) _paused = false;
		}
		else if (_pauseRequester == Other(seat))
		{
			_pauseRequester = 0;
			_paused = seconds > 0;
			_pauseEnds = _server.Now + seconds;
			_resume[1] = _resume[2] = false;
			ToBoth("pauseResult", Clock(new JsonObject { { "currentPlayer", _turn }, { "pauseTime", seconds } }));
		}
		else if (_pauseRequester == 0 && seconds > 0)
		{
			_pauseRequester = seat;
			_pauseRequestExpires = _server.Now + GameServer.AnswerSeconds;
			ToBoth("pauseRequest", Clock(request));
		}
	}

	public void Chat(Player player, string message)
	{
		for (int seat = 1; seat <= 2; seat++)
		{
			GameServer.Send(_seats[seat], new JsonObject { { "t", "chat" }, { "sender", GameServer.UserJson(player) }, { "msg", message } });
		}
	}

	#endregion

	#region Players away, rejoin, leave

	/// <summary>The player's connection dropped: the clock stops and the opponent is told; the seat waits for a rejoin.</summary>
	public void Away(Player player)
	{
		int seat = Seat(player);
		_awaySince[seat] = _server.Now;
		GameServer.Send(_seats[Other(seat)], GameServer.Ext("playerDisappeared", new JsonObject()));
	}

	/// <summary>The room, the game's state and the board to the player who is back; the game resumes for both, with the
	/// turn begun anew as both clients count it (its time so far charged as a move's).</summary>
	public void Rejoin(Player player)
	{
		int seat = Seat(player);
		_awaySince[seat] = null;
		if (_started) NewTurn();
		SendRoom(seat);
		GameServer.Send(player, GameServer.Ext("reconnected", Clock(new JsonObject { { "opponentName", _seats[Other(seat)].DisplayName }, { "seat", seat } })));
		if (_boardSent) SendView(seat);
		if (_started) ToBoth("gameResumed", new JsonObject());
	}

	/// <summary>A player who leaves an unfinished game loses it.</summary>
	public void Leave(Player player)
	{
		int seat = Seat(player);
		player.Room = null;
		GameServer.Send(_seats[Other(seat)], GameServer.Ext("opponentLeftRoom", new JsonObject()));
		End("OPPONENT_LEFT", Other(seat));
	}

	#endregion

	#region Clock and game over

	public void Tick(double seconds)
	{
		double now = _server.Now;
		for (int seat = 1; seat <= 2 && !Over; seat++)
		{
			if (_awaySince[seat] != null && now - _awaySince[seat] > AwaySeconds) End("OPPONENT_LEFT", Other(seat));
		}
		if (Over) return;
		if (_drawRequester != 0 && now > _drawExpires) _drawRequester = 0;
		if (_pauseRequester != 0 && now > _pauseRequestExpires) _pauseRequester = 0;
		if (_paused && now > _pauseEnds) _paused = false;
		if (!_started || _paused || _awaySince[1] != null || _awaySince[2] != null) return;
		_turnUsed += seconds;
		if (_turnUsed > _timePerMove + _buffer[_turn])
		{
			_buffer[_turn] = 0;
			End("TIME_UP", Other(_turn));
		}
	}

	/// <summary>Both players hear the reason and the winner's seat (0 for a draw); a game that started is saved for the web API's profiles.</summary>
	void End(string reason, int winner)
	{
		if (Over) return;
		Over = true;
		ToBoth("gameOver", new JsonObject { { "reason", reason }, { "winner", winner } });
		if (_started) _server.SaveGameResult(_seats[winner == 0 ? 1 : winner], _seats[winner == 0 ? 2 : Other(winner)], winner == 0);
		for (int seat = 1; seat <= 2; seat++)
		{
			if (_seats[seat].Room == this) _seats[seat].Room = null;
		}
	}

	#endregion
}
