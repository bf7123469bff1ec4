/*
 * Tests the game's realtime side through MultiplayerManager's handlers: login and players online,
 * friends, challenges, chat, pauses, draws, surrender, reconnects and the battle rules. The game's
 * own player is the one under test, and every other player is a separate SmartFox client wrapped
 * in Peer. Each test loads the main menu scene against a server started in this process. Frame and
 * Pass move game time forward while pumping every peer's events, since a SmartFox client handles
 * events only in ProcessEvents. Battle tests start with StartBattle, which pairs the game's player
 * (seat 1) with a peer in a quick battle and brings both setups in. Server state is read only
 * through Kept, under the server's lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Invitation;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine;
using Xunit;

/// <summary>
/// The realtime jobs through the game's handlers, made as the start's "MPMainMenu" scene makes them,
/// against the server stand-in started in this process. The game plays Ann; the other players play
/// through Sfs2X clients of their own. Where a battle level would act (take its seat from the board,
/// say the battle runs), the test does it, as LevelManager is not in the build.
/// </summary>
[Collection("Engine")]
public class RealtimeTests : IDisposable
{
	readonly GameServer _server;
	/// <summary>
	/// Peers made by NewPeer, disconnected in Dispose. StartBattle reuses the first one.
	/// </summary>
	readonly List<Peer> _peers = new List<Peer>();
	/// <summary>
	/// The message text of every error notification, in arrival order, so tests can check which
	/// error came and when.
	/// </summary>
	readonly List<string> _popups = new List<string>();

	public RealtimeTests()
	{
		Engine.Reset();
		Harness.NewPhone();
		_server = Harness.StartServer();
		Scenes.Register();
		Engine.LoadSceneNow("MPMainMenu");
		MultiplayerManager.Exceptions.OnErrorNotification += settings => _popups.Add(settings.messageText);
	}

	public void Dispose()
	{
		// The peers are disconnected before the reset and before the server stops.
		foreach (Peer peer in _peers) peer.Sfs.Disconnect();
		Engine.Reset();
		_server.Stop();
	}

	#region Helpers

	/// <summary>Another player, logged in through an Sfs2X client of its own.</summary>
	class Peer
	{
		public readonly SmartFox Sfs = new SmartFox();
		/// <summary>
		/// Filled by the listeners NewPeer adds, in arrival order.
		/// </summary>
		public readonly List<SFSEvent> Events = new List<SFSEvent>();
		public string Name;
		/// <summary>
		/// The display name and the PlayerId that the web API returned at registration.
		/// </summary>
		public int Id;

		/// <summary>
		/// keysAndValues alternates key and value. Ints, bools and int arrays keep their SFS type,
		/// and anything else is cast to string, so another type throws. For example, Send("ready",
		/// "playerId", 5, "ready", true) puts an int and a bool.
		/// </summary>
		public void Send(string cmd, params object[] keysAndValues)
		{
			ISFSObject p = new SFSObject();
			for (int i = 0; i < keysAndValues.Length; i += 2)
			{
				string key = (string)keysAndValues[i];
				object value = keysAndValues[i + 1];
				if (value is int) p.PutInt(key, (int)value);
				else if (value is bool) p.PutBool(key, (bool)value);
				else if (value is int[]) p.PutIntArray(key, (int[])value);
				else p.PutUtfString(key, (string)value);
			}
			Sfs.Send(new ExtensionRequest(cmd, p));
		}

		/// <summary>The parameters of the last extension response of that command, or null.</summary>
		public ISFSObject Got(string cmd)
		{
			// LastOrDefault picks the latest response, so a command answered twice gives its
			// newest parameters.
			SFSEvent e = Events.LastOrDefault(x => x.Type == SFSEvent.EXTENSION_RESPONSE && (string)x.Params["cmd"] == cmd);
			return e != null ? (ISFSObject)e.Params["params"] : null;
		}

		/// <summary>
		/// The latest event of the given type, or null.
		/// </summary>
		public SFSEvent Last(string type) { return Events.LastOrDefault(x => x.Type == type); }
	}

	/// <summary>Runs frames until done holds (10 s at most); a frame is 1/30 s of game time.</summary>
	void Until(Func<bool> done, string what)
	{
		Harness.Until(done, what, Frame);
	}

	void Frame()
	{
		Engine.Step(1f / 30f);
		foreach (Peer peer in _peers) peer.Sfs.ProcessEvents();
		// The short real-time sleep gives the server time to answer between frames.
		Thread.Sleep(10);
	}

	/// <summary>Game time passes in frames of a second, the server keeping the connection alive in each.</summary>
	void Pass(float seconds)
	{
		lock (_server.Lock) _server.KeepAliveSeconds = 0.05;
		// Each Engine.Step moves Time.time on by a whole second, so the loop runs about seconds
		// times, with 60 ms of real time between steps. For example, Pass(31f) makes about 31
		// steps.
		for (float end = Time.time + seconds; Time.time < end; Thread.Sleep(60))
		{
			Engine.Step(1f);
			foreach (Peer peer in _peers) peer.Sfs.ProcessEvents();
		}
	}

	/// <summary>A player the web API knows, logged in to the realtime side.</summary>
	Peer NewPeer(string name)
	{
		Peer peer;
		string token;
		using (HttpClient http = new HttpClient())
		{
			string reply = http.GetStringAsync("http://127.0.0.1:" + _server.Port + "/RegisterPlayer?authTypeId=1&password=secret1&displayName=" + name + "&email=" + name + "@example.org").Result;
			// The token and the PlayerId are taken from RegisterPlayerResult.User in the web API's
			// reply.
			JsonNode user = JsonNode.Parse(reply)["RegisterPlayerResult"]["User"];
			token = (string)user["UserToken"];
			peer = new Peer { Name = name, Id = (int)user["PlayerId"] };
		}
		// The listeners are added before connecting, so no event is missed. Only the event types
		// that the tests ask about are recorded.
		foreach (string type in new[] { SFSEvent.CONNECTION, SFSEvent.CONNECTION_LOST, SFSEvent.LOGIN, SFSEvent.EXTENSION_RESPONSE, SFSEvent.PUBLIC_MESSAGE, SFSEvent.INVITATION, SFSEvent.BUDDY_LIST_UPDATE })
		{
			peer.Sfs.AddEventListener(type, e => peer.Events.Add(e));
		}
		// The login goes out whenever the connection event arrives, so each later Connect of this
		// peer logs in again.
		peer.Sfs.AddEventListener(SFSEvent.CONNECTION, e => peer.Sfs.Send(new LoginRequest(token, "", GameServer.Zone)));
		_peers.Add(peer);
		Connect(peer);
		return peer;
	}

	void Connect(Peer peer)
	{
		// Counting the earlier logins lets the same peer connect again after a disconnect and wait
		// for a new login rather than an old one.
		int logins = peer.Events.Count(e => e.Type == SFSEvent.LOGIN);
		peer.Sfs.Connect(new ConfigData { Host = "127.0.0.1", Port = _server.RealtimePort, Zone = GameServer.Zone });
		Until(() => peer.Events.Count(e => e.Type == SFSEvent.LOGIN) > logins, peer.Name + "'s login");
	}

	/// <summary>Ann registers, as the register menu has it done; the login and the realtime connection follow.</summary>
	void LogIn()
	{
		bool loggedIn = false;
		// Subscribed before Register, so the completed login cannot be missed.
		MultiplayerManager.Smartfox.OnLoginCompleted += () => loggedIn = true;
		MultiplayerManager.LoginHandler.Register("Ann", "ann@example.org", "secret1", AuthTypeId.STRATEGO);
		Until(() => loggedIn, "Ann's login");
	}

	/// <summary>What the server keeps, read under its lock.</summary>
	T Kept<T>(Func<GameServer, T> read)
	{
		lock (_server.Lock) return read(_server);
	}

	/// <summary>Ann's army as the board's setup mode hands it on: x and y in her view, her front row y = 3.</summary>
	static List<UnitInfoObject> Army(params int[] rankXY)
	{
		List<UnitInfoObject> army = new List<UnitInfoObject>();
		// Reads the numbers three at a time. The triple's index becomes the first constructor
		// argument and 1 the last. For example, Army(0, 4, 0, 11, 3, 0) gives index 0 with 0, 4, 0
		// and index 1 with 11, 3, 0.
		for (int i = 0; i < rankXY.Length; i += 3) army.Add(new UnitInfoObject(i / 3, rankXY[i], rankXY[i + 1], rankXY[i + 2], 1));
		return army;
	}

	/// <summary>A 40-square setup as a peer sends it: rank + 1 at front-row-first squares.</summary>
	static int[] Setup(params int[] rankSquare)
	{
		int[] setup = new int[40];
		// Unnamed squares stay 0, and a later pair on the same square overwrites an earlier one.
		// For example, Setup(11, 9) puts 12 at index 9.
		for (int i = 0; i < rankSquare.Length; i += 2) setup[rankSquare[i + 1]] = rankSquare[i] + 1;
		return setup;
	}

	/// <summary>
	/// The game's player's seven pieces, used by most battles.
	/// </summary>
	static readonly List<UnitInfoObject> AnnsArmy = Army(0, 4, 0, 11, 3, 0, 2, 0, 3, 2, 4, 3, 2, 1, 3, 10, 9, 3, 3, 5, 2);
	/// <summary>
	/// The peer's six pieces, given as rank-square pairs.
	/// </summary>
	static readonly int[] BobsSetup = Setup(11, 9, 2, 0, 2, 5, 0, 8, 4, 4, 10, 30);

	/// <summary>
	/// Ann (seat 1) and the peer (seat 2) are paired for a quick battle, send their setups and ready
	/// flags, and the battle starts; Ann leaves the main menu for the quick battle's level, whose
	/// manager the test stands in for (an empty scene), taking her seat from the board as it does.
	/// </summary>
	Peer StartBattle(int[] peerSetup = null, List<UnitInfoObject> army = null)
	{
		// A test's existing first peer is reused, so a second StartBattle puts the same opponent
		// into a new battle.
		Peer bob = _peers.Count > 0 ? _peers[0] : NewPeer("Bob");
		// Logs in only when no profile is loaded yet.
		if (MultiplayerManager.Profiles.UserProfileData == null) LogIn();
		Engine.RegisterScene(GameModel.QUICK_BATTLE_LEVEL, () => { });
		Engine.LoadSceneNow(GameModel.QUICK_BATTLE_LEVEL);
		BattleInitObj init = null;
		bool started = false;
		// Plain assignment, not +=, so a second call replaces these handlers instead of adding to
		// them. OnSetupBoard records the seat the board gives the game's player.
		MultiplayerManager.Battle.OnInitGame = o => init = o;
		MultiplayerManager.Battle.OnSetupBoard = (startingPlayerId, yourPlayerId, setup, owners) => GameModel.Instance.HumanPlayerId = yourPlayerId;
		MultiplayerManager.Battle.OnGameStarted = () => started = true;
		// The peer's gameBoard responses are counted first, so the wait below looks for the next
		// one.
		int boards = bob.Events.Count(e => e.Type == SFSEvent.EXTENSION_RESPONSE && (string)e.Params["cmd"] == "gameBoard");

		MultiplayerManager.Battle.FindQuickBattleOppenent();
		Until(() => Kept(k => k.ByName("Ann").Searching) == GameVariationId.QUICK_BATTLE, "Ann's search");
		// The peer asks only after the server has recorded the game's search, so the pairing finds
		// both.
		bob.Send("findOpponent", "gameId", 1, "gameVariationId", GameVariationId.QUICK_BATTLE);
		Until(() => init != null, "the opponent");
		Assert.Equal(bob.Name, init.opponentName);
		Assert.Equal(1, MultiplayerManager.Smartfox.GetRoomPlayedId());
		MultiplayerManager.Battle.BattleInitialized(GameVariationId.QUICK_BATTLE);

		// Both sides send setup and ready. The server then answers with gameBoard, and the peer's
		// readyToPlay starts the battle.
		MultiplayerManager.Battle.SetupBoard(army ?? AnnsArmy);
		MultiplayerManager.Battle.SetReady();
		bob.Send("setupGame", "setup", peerSetup ?? BobsSetup);
		bob.Send("ready", "playerId", bob.Id, "ready", true, "boardStyle", 62, "unitStyle", 229);
		Until(() => bob.Events.Count(e => e.Type == SFSEvent.EXTENSION_RESPONSE && (string)e.Params["cmd"] == "gameBoard") > boards, "the board");
		bob.Send("readyToPlay");
		Until(() => started, "the battle's start");
		GameState.SetState(GameState.BATTLE_BUSY);
		return bob;
	}

	static Vector2 At(int x, int y) { return new Vector2(x, y); }

	#endregion

	#region Job 1: connected, players online

	[Fact]
	public void AfterLoginTheGameStaysConnectedAndCountsThePlayersOnline()
	{
		NewPeer("Bob");
		int online = 0;
		string lost = null;
		// Subscribed before login so the first count is caught. A count of 2 means both the peer
		// and the game's player are online.
		MultiplayerManager.Smartfox.OnOnlineUsersUpdated += count => online = count;
		MultiplayerManager.Smartfox.OnConnectionLost += reason => lost = reason;
		LogIn();
		Until(() => online == 2, "the online count");

		_server.KeepAliveSeconds = 0.2;
		// Thirty seconds of game time pass in quarter-second steps, and the connection must
		// survive them.
		for (float end = Time.time + 30f; Time.time < end; Thread.Sleep(10))
		{
			Engine.Step(0.25f);
		}
		Assert.Null(lost);
		Assert.True(MultiplayerManager.Connection.IsConnected);

		// The peer's logout must bring the count down to 1.
		_peers[0].Sfs.Send(new LogoutRequest());
		Until(() => online == 1, "the count after a logout");
	}

	#endregion

	#region Job 2: friends

	[Fact]
	public void AFriendAcceptedInMessagesIsListedWithWhetherOnlineUntilRemoved()
	{
		Peer bob = NewPeer("Bob");
		LogIn();
		List<ProfileData> buddies = null;
		// Each update replaces buddies with the latest list.
		MultiplayerManager.Profiles.OnBuddyListUpdate += list => buddies = list;

		MultiplayerManager.Profiles.AddFriend("Bob");
		Until(() => bob.Got("addFriendMessage") != null, "the friend request");
		ISFSObject request = bob.Got("addFriendMessage");
		Assert.Equal("Ann", request.GetUtfString("DisplayName"));
		Assert.Equal(bob.Id, request.GetInt("InviteeId"));
		// The peer accepts using the request id taken from the server's message.
		bob.Send("acceptFriend", "requestId", request.GetInt("PlayerFriendRequestId"));
		Until(() => buddies != null && buddies.Count == 1, "the buddy list");
		Assert.Equal("Bob", buddies[0].displayName);
		Assert.True(buddies[0].isOnline);
		Assert.True(MultiplayerManager.Profiles.IsFriendByName("Bob"));

		// After the peer disconnects, both the last list handed out and GetBuddyList must show it
		// offline.
		bob.Sfs.Disconnect();
		Until(() => !buddies[0].isOnline, "Bob offline");
		Assert.False(MultiplayerManager.Profiles.GetBuddyList()[0].isOnline);

		MultiplayerManager.Profiles.RemoveFriend("Bob");
		Until(() => buddies.Count == 0, "the removal");
		// The removal must also empty the peer's own friend list on the server.
		Assert.Empty(Kept(k => k.ByName("Bob").Buddies));
	}

	/// <summary>A toast as a scene holds it: a panel's width, its avatar an image.</summary>
	static Notification Toast(GameObject holder, string name)
	{
		GameObject toast = new GameObject(name);
		toast.transform.SetParent(holder.transform, false);
		// Shows treats a toast as on screen when its x position equals this width of 400.
		toast.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 100);
		GameObject avatar = new GameObject("_avatar", typeof(UnityEngine.UI.Image), typeof(AvatarScript));
		avatar.transform.SetParent(toast.transform, false);
		return toast.AddComponent<Notification>();
	}

	static bool Shows(Notification toast, string sender)
	{
		return toast.transform.Find("_title").GetComponent<UnityEngine.UI.Text>().text == sender && toast.GetComponent<RectTransform>().anchoredPosition.x == 400;
	}

	[Fact]
	public void AFriendRequestIsAnsweredFromItsToast()
	{
		Peer bob = NewPeer("Bob");
		Peer cid = NewPeer("Cid");
		LogIn();
		GameObject holder = new GameObject("MessageNotifications");
		// Both toasts exist under the holder before MessageNotifications is added.
		Toast(holder, "_friendOnlineNotification");
		Notification toast = Toast(holder, "_friendRequestNotification");
		holder.AddComponent<MessageNotifications>();
		// Five seconds of frames pass before any request arrives.
		for (float end = Time.time + 5f; Time.time < end; ) Frame();

		bob.Send("addFriend", "username", "Ann");
		Until(() => Shows(toast, "Bob"), "Bob's request on the toast");
		// The request also becomes the first entry of the message list, with the peer's id as its
		// sender.
		Assert.Equal("friendRequest", MultiplayerManager.Messages.MessageList[0].type);
		Assert.Equal(bob.Id, MultiplayerManager.Messages.MessageList[0].sender.playerId);
		toast.AcceptPressed();
		Until(() => MultiplayerManager.Profiles.IsFriendByName("Bob"), "Bob as a friend");

		cid.Send("addFriend", "username", "Ann");
		Until(() => Shows(toast, "Cid"), "Cid's request on the toast");
		// Declining the second peer's request removes the message and leaves no friendship on the
		// server. Only the first peer ends up among the game's player's buddies.
		toast.DeclinePressed();
		Until(() => MultiplayerManager.Messages.MessageList.Count == 0, "the answer");
		Assert.Empty(Kept(k => k.ByName("Cid").Buddies));
		Assert.Equal(new[] { "Bob" }, Kept(k => k.ByName("Ann").Buddies.Select(b => b.DisplayName).ToList()));
	}

	#endregion

	#region Job 3: challenges

	[Fact]
	public void AChallengedFriendWhoAcceptsMeetsTheChallengerInTheBattle()
	{
		Peer bob = NewPeer("Bob");
		LogIn();
		int acceptedVariation = 0;
		BattleInitObj init = null;
		MultiplayerManager.Challenge.OnChallengeSend += (name, timer) => { };
		MultiplayerManager.Challenge.OnChallengeAccepted += (variation, resume) => acceptedVariation = variation;
		MultiplayerManager.Battle.OnInitGame += o => init = o;

		MultiplayerManager.Challenge.SendChallenge("Bob", GameVariationId.BATTLE);
		Until(() => bob.Last(SFSEvent.INVITATION) != null, "the invitation");
		Invitation invitation = (Invitation)bob.Last(SFSEvent.INVITATION).Params["invitation"];
		Assert.Equal("Ann", invitation.Inviter.Name);
		Assert.Equal("challenge", invitation.Params.GetUtfString("type"));
		Assert.Equal(GameVariationId.BATTLE, invitation.Params.GetInt("gameVariationId"));
		// A positive answer time shows the invitation carries a deadline.
		Assert.True(invitation.SecondsForAnswer > 0);
		// The peer accepts through a SmartFox invitation reply, and both sides then get initGame.
		bob.Sfs.Send(new InvitationReplyRequest(invitation, true));

		Until(() => init != null && bob.Got("initGame") != null, "the battle on both sides");
		Assert.Equal(GameVariationId.BATTLE, acceptedVariation);
		// A challenge sent by name sets the battle's challenge type to FRIEND.
		Assert.Equal(ChallangeTypes.FRIEND, MultiplayerManager.Battle.ChallangeType);
		Assert.Equal("Bob", init.opponentName);
		Assert.Equal("Ann", bob.Got("initGame").GetUtfString("opponentName"));
		Assert.Equal("Bob", MultiplayerManager.Profiles.OpponentProfileData.displayName);
	}

	[Fact]
	public void ADeclinedChallengeAndAnUnknownNameAreReported()
	{
		Peer bob = NewPeer("Bob");
		LogIn();
		MultiplayerManager.Challenge.OnChallengeSend += (name, timer) => { };

		MultiplayerManager.Challenge.SendChallenge("Bob", GameVariationId.BATTLE);
		Until(() => bob.Last(SFSEvent.INVITATION) != null, "the invitation");
		bob.Sfs.Send(new InvitationReplyRequest((Invitation)bob.Last(SFSEvent.INVITATION).Params["invitation"], false));
		// The refusal and the unknown name each raise exactly one error notification, and each
		// text must be the language manager's text for its key.
		Until(() => _popups.Count == 1, "the refusal");
		Assert.Equal(LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_CHALLENGE_INVITATION_REFUSED"), _popups[0]);

		MultiplayerManager.Challenge.SendChallenge("Nobody", GameVariationId.BATTLE);
		Until(() => _popups.Count == 2, "the unknown name");
		Assert.Equal(LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_CHALLENGE_INVALID_USERNAME"), _popups[1]);
	}

	[Fact]
	public void AChallengeReceivedIsAcceptedIntoTheBattle()
	{
		Peer bob = NewPeer("Bob");
		LogIn();
		Invitation received = null;
		int acceptedVariation = 0;
		MultiplayerManager.Challenge.OnChallengeReceived += i => received = i;
		MultiplayerManager.Challenge.OnChallengeAccepted += (variation, resume) => acceptedVariation = variation;

		// The peer challenges by an extension request that names the game's player.
		bob.Send("challenge", "gameId", 1, "gameVariationId", GameVariationId.QUICK_BATTLE, "username", "Ann");
		Until(() => received != null, "the challenge");
		Assert.Equal("Bob", received.Inviter.Name);
		MultiplayerManager.Challenge.Accept(received);

		Until(() => bob.Got("initGame") != null && MultiplayerManager.Smartfox.GetRoomPlayedId() != 0, "the battle");
		Assert.Equal("INVITATION_ACCEPTED", bob.Got("challengeResult").GetUtfString("result"));
		Assert.Equal("Ann", bob.Got("challengeResult").GetUtfString("username"));
		Assert.Equal(GameVariationId.QUICK_BATTLE, acceptedVariation);
		// The accepted challenge gives 2 here, where the quick battle the game's player searched
		// for gives 1.
		Assert.Equal(2, MultiplayerManager.Smartfox.GetRoomPlayedId());
	}

	/// <summary>
	/// Answering our own challenge (here: an unknown name) leaves a shown invitation's answer time running;
	/// declining another inviter while our own challenge waits leaves its time running.
	/// </summary>
	[Fact]
	public void AShownInvitationAndOurOwnChallengeEachTimeOutWhateverIsAnsweredMeanwhile()
	{
		Peer bob = NewPeer("Bob");
		NewPeer("Cid");
		LogIn();
		bool timedOut = false;
		MultiplayerManager.Challenge.OnChallengeSend += (name, timer) => { };
		MultiplayerManager.Challenge.OnInvitationTimeout += () => timedOut = true;
		Invitation received = null;
		MultiplayerManager.Challenge.OnChallengeReceived += i => received = i;

		bob.Send("challenge", "gameId", 1, "gameVariationId", GameVariationId.BATTLE, "username", "Ann");
		Until(() => received != null, "the challenge");
		// Our own challenge fails at once on the unknown name, while the peer's invitation is
		// still shown.
		MultiplayerManager.Challenge.SendChallenge("Nobody", GameVariationId.BATTLE);
		Until(() => _popups.Count == 1, "the unknown name");

		// Passing one second beyond the invitation's answer time must still end in its timeout.
		Pass(received.SecondsForAnswer + 1f);
		Assert.True(timedOut);

		MultiplayerManager.Challenge.SendChallenge("Cid", GameVariationId.BATTLE);
		// While our challenge to the second peer waits unanswered, the first peer's new challenge
		// gets a challengeResult.
		bob.Send("challenge", "gameId", 1, "gameVariationId", GameVariationId.BATTLE, "username", "Ann");
		Until(() => bob.Got("challengeResult") != null, "Bob's challenge declined");
		// After 31 s our unanswered challenge expires, raising the second error notification.
		Pass(31f);
		Assert.Equal(LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_CHALLENGE_INVITATION_EXPIRED"), _popups[1]);
	}

	#endregion

	#region Job 4: in a battle

	[Fact]
	public void InABattleChatGoesBothWaysAndAPauseIsAcceptedAndResumed()
	{
		Peer bob = StartBattle();
		List<ChatMessage> chat = new List<ChatMessage>();
		MultiplayerManager.Chat.OnReceivedMessage += m => chat.Add(m);

		MultiplayerManager.Chat.Send("hello");
		// The sender also sees its own line, marked isMe.
		Until(() => chat.Count == 1 && bob.Last(SFSEvent.PUBLIC_MESSAGE) != null, "Ann's line");
		Assert.True(chat[0].isMe);
		Assert.Equal("hello", (string)bob.Last(SFSEvent.PUBLIC_MESSAGE).Params["message"]);
		bob.Sfs.Send(new PublicMessageRequest("hi Ann"));
		Until(() => chat.Count == 2, "Bob's line");
		Assert.False(chat[1].isMe);
		Assert.Equal("hi Ann", chat[1].message);
		Assert.Equal("Bob", chat[1].senderName);

		bool paused = false, resumed = false;
		int resumes = 0;
		MultiplayerManager.PauseHandler.OnShowBattlePausedMenu += timer => paused = true;
		MultiplayerManager.PauseHandler.OnResumeGame += () => { resumed = true; resumes++; };
		MultiplayerManager.PauseHandler.SendPauseRequest();
		Until(() => bob.Got("pauseRequest") != null, "the pause request");
		// The pause request reaches the peer carrying the requester's PlayerId.
		Assert.Equal(Kept(k => k.ByName("Ann").PlayerId), bob.Got("pauseRequest").GetInt("requesterId"));
		// The peer agrees by sending requestPause with a duration of 300 s.
		bob.Send("requestPause", "seconds", 300);
		Until(() => paused, "the pause");
		Assert.True(MultiplayerManager.PauseHandler.GamePaused);

		// One side's resume request alone does not resume. The peer's requestPause with 0 seconds
		// completes it.
		MultiplayerManager.PauseHandler.SendResumeRequest();
		Assert.False(resumed);
		bob.Send("requestPause", "seconds", 0);
		Until(() => resumed, "the resume");
		Assert.False(MultiplayerManager.PauseHandler.GamePaused);
		// The pause's time running out after both resumed resumes nothing again.
		Engine.Step(301f);
		Assert.Equal(1, resumes);
	}

	/// <summary>A pause request this player declines, and one that gets no answer, leave the game running; the declined one does not expire later.</summary>
	[Fact]
	public void ADeclinedAndAnUnansweredPauseRequestLeaveTheGameRunning()
	{
		Peer bob = StartBattle();
		bool bobAsked = false, bobsExpired = false, loaderHidden = false;
		MultiplayerManager.PauseHandler.OnOpponentRequestPause += () => bobAsked = true;
		MultiplayerManager.PauseHandler.OnOpponentRequestExpired += () => bobsExpired = true;
		MultiplayerManager.PauseHandler.OnHideLoader += () => loaderHidden = true;

		bob.Send("requestPause", "seconds", 300);
		Until(() => bobAsked, "Bob's request");
		// After the decline, the peer's request must not fire an expiry 31 s later.
		MultiplayerManager.PauseHandler.DeclinePauseRequest();
		Until(() => bob.Got("pauseResult") != null, "the decline");
		Assert.False(MultiplayerManager.PauseHandler.GamePaused);
		Pass(31f);
		Assert.False(bobsExpired);

		MultiplayerManager.PauseHandler.SendPauseRequest();
		// The count reaches 2 when our request arrives, one pauseRequest having reached the peer
		// already. Left unanswered for 31 s, it hides the loader and the game keeps running.
		Until(() => bob.Events.Count(e => e.Type == SFSEvent.EXTENSION_RESPONSE && (string)e.Params["cmd"] == "pauseRequest") == 2, "Ann's request");
		Pass(31f);
		Assert.True(loaderHidden);
		Assert.False(MultiplayerManager.PauseHandler.GamePaused);
	}

	[Fact]
	public void TheChatMenuSendsNothingOnceItsFieldIsCleared()
	{
		Peer bob = StartBattle();
		ChatMenu menu = new GameObject("ChatMenu").AddComponent<ChatMenu>();
		menu.chatInput.text = "yo";
		// Typing and then clearing the field before sending must send nothing. Only the later "hi"
		// goes out.
		menu.OnChatInputChange();
		menu.chatInput.text = string.Empty;
		menu.OnChatInputChange();
		menu.OnChatsend();
		menu.chatInput.text = "hi";
		menu.OnChatInputChange();
		menu.OnChatsend();
		Until(() => bob.Last(SFSEvent.PUBLIC_MESSAGE) != null, "the line");
		// Ten more frames give any stray message time to arrive before the list is compared.
		for (int i = 0; i < 10; i++) Frame();
		Assert.Equal(new[] { "hi" }, bob.Events.Where(e => e.Type == SFSEvent.PUBLIC_MESSAGE).Select(e => (string)e.Params["message"]));
	}

	[Fact]
	public void ADrawOfferIsDeclinedThenADrawIsAgreed()
	{
		Peer bob = StartBattle();
		bool declined = false, offered = false;
		string result = null, reason = null;
		MultiplayerManager.Battle.OnOpponentDeclinedDraw += () => declined = true;
		MultiplayerManager.Battle.OpponentRequestDraw += () => offered = true;
		MultiplayerManager.Battle.OnGameFinished += (r, textIds) => { result = r; reason = textIds; };

		MultiplayerManager.Battle.OfferDraw();
		Until(() => bob.Got("drawRequest") != null, "the offer");
		// The peer's offerDraw with accept false declines our offer. With true it offers a draw of
		// its own, which the game's player accepts.
		bob.Send("offerDraw", "accept", false);
		Until(() => declined, "the decline");

		bob.Send("offerDraw", "accept", true);
		Until(() => offered, "Bob's offer");
		MultiplayerManager.Battle.AcceptDraw();
		Until(() => result != null && bob.Got("gameOver") != null, "the game's end");
		Assert.Equal("tie", result);
		Assert.Equal("DRAW_AGREED", reason);
		// The tie is also saved on the server.
		Assert.Equal(1, Kept(k => k.ByName("Ann").Ties));
	}

	[Fact]
	public void ASurrenderEndsTheGameForBoth()
	{
		Peer bob = StartBattle();
		string result = null, reason = null;
		MultiplayerManager.Battle.OnGameFinished += (r, textIds) => { result = r; reason = textIds; };

		MultiplayerManager.Battle.Surrender();
		Until(() => result != null && bob.Got("gameOver") != null, "the game's end");
		// Surrendering from seat 1 makes seat 2 the winner on both sides. The server saves the
		// loss and the win, moves the ratings apart and takes the player out of the room.
		Assert.Equal("player2Won", result);
		Assert.Equal("SURRENDER", reason);
		Assert.Equal(2, bob.Got("gameOver").GetInt("winner"));
		Assert.Equal(1, Kept(k => k.ByName("Ann").Losses));
		Assert.Equal(1, Kept(k => k.ByName("Bob").Wins));
		Assert.True(Kept(k => k.ByName("Bob").Rating) > Kept(k => k.ByName("Ann").Rating));
		Assert.Null(Kept(k => k.ByName("Ann").Room));
	}

	#endregion

	#region Job 5: reconnect

	/// <summary>
	/// Ann's app goes to the background (no frames run, nothing sent) past the server's idle limit, while
	/// Bob keeps sending: the server drops her connection, and on her return the game reconnects and rejoins.
	/// </summary>
	[Fact]
	public void ADroppedConnectionReconnectsRejoinsTheRoomAndPlayGoesOn()
	{
		Peer bob = StartBattle();
		string loader = null;
		bool boardAgain = false, resumed = false;
		MultiplayerManager.Connection.OnShowLoader += (textIds, icon, timer, extra, topbar) => loader = textIds;
		// Plain assignment replaces StartBattle's handlers. The board counts as sent again only
		// when it gives seat 1 and exactly as many occupied squares as the army has pieces.
		MultiplayerManager.Battle.OnSetupBoard = (start, you, setup, owners) => boardAgain = you == 1 && setup.Count(v => v > 0) == AnnsArmy.Count;
		MultiplayerManager.Battle.OnGameStarted = () => resumed = true;

		// With an idle limit of 1 s, and the peer sending a keep-alive every 250 ms for two
		// seconds, the server drops only the paused connection.
		lock (_server.Lock) _server.IdleSeconds = 1;
		Engine.Broadcast("OnApplicationPause", true);
		for (int i = 0; i < 8; i++) { bob.Send("keepAlive"); Thread.Sleep(250); }
		// The limit goes back to 90 s before the return, so the reconnect is not dropped as well.
		lock (_server.Lock) _server.IdleSeconds = 90;
		Engine.Broadcast("OnApplicationPause", false);
		Until(() => loader == "LOADER_RECONNECT", "the reconnect loader");
		Until(() => bob.Got("playerDisappeared") != null, "Bob told");
		Until(() => resumed && bob.Got("gameResumed") != null, "the rejoin");
		Assert.True(boardAgain);
		Assert.True(MultiplayerManager.Connection.IsConnected);

		// The first move after the rejoin must reach the peer as a moveResult, showing that play
		// goes on.
		MultiplayerManager.Battle.MakeMove(At(5, 2), At(5, 3));
		Until(() => bob.Got("moveResult") != null, "the move after the rejoin");
		Assert.Equal(34, bob.Got("moveResult").GetInt("to"));

		// The keep-alive loop runs on after the reconnect: 61 s pass, the server speaking often enough for the silence watch.
		lock (_server.Lock) _server.KeepAliveSeconds = 0.1;
		// LastHeard is read before the wait. 122 half-second steps make 61 s of game time, and a
		// later LastHeard shows the game still sends keep-alives.
		double heard = Kept(k => k.ByName("Ann").Session.LastHeard);
		for (int i = 0; i < 122; i++) { Engine.Step(0.5f); Thread.Sleep(30); }
		Until(() => Kept(k => k.ByName("Ann").Session.LastHeard) > heard, "Ann's keep-alive");
	}

	/// <summary>The opponent's drop shows the loader and its return hides it; our draw offer's timer keeps running.</summary>
	[Fact]
	public void AnOpponentWhoDropsAndReturnsHidesTheLoaderAndLeavesADrawOfferRunning()
	{
		Peer bob = StartBattle();
		string loader = null;
		bool hidden = false, drawTimedOut = false;
		MultiplayerManager.Connection.OnShowLoader += (textIds, icon, timer, extra, topbar) => loader = textIds;
		MultiplayerManager.Connection.OnHideLoader += () => hidden = true;
		MultiplayerManager.Battle.OnDrawRequestTimeout += () => drawTimedOut = true;
		MultiplayerManager.Battle.OfferDraw();
		Until(() => bob.Got("drawRequest") != null, "the offer");

		// The peer drops and the loader shows. The peer then reconnects, rejoins with joinRoom and
		// keeps seat 2.
		bob.Sfs.Disconnect();
		Until(() => loader == "LOADER_OPPONENT_LEFT", "the loader");
		Connect(bob);
		bob.Send("joinRoom");
		Until(() => hidden && bob.Got("reconnected") != null, "the loader hidden");
		Assert.Equal(2, bob.Got("reconnected").GetInt("seat"));

		// Our draw offer outlives the peer's drop and return, so 31 s still time it out.
		Engine.Step(31f);
		Assert.True(drawTimedOut);
	}

	#endregion

	#region The rules the jobs rest on

	/// <summary>
	/// Battles resolved by Move.winner on the server, seen in Ann's view (her columns mirrored); a move
	/// out of turn is refused; the flag taken ends the game and saves the result.
	/// </summary>
	[Fact]
	public void BattlesAreResolvedByTheGamesRulesUntilTheFlagIsTaken()
	{
		Peer bob = StartBattle();
		List<string> battles = new List<string>();
		string result = null, reason = null, refused = null;
		// Each battle is recorded as from and to squares, attacker and defender ranks, and the
		// result, all in the game's player's view.
		MultiplayerManager.Battle.OnBattleResult += (from, to, attacker, defender, r, timePerMove, human, online) => battles.Add(from.x + "," + from.y + ">" + to.x + "," + to.y + " " + attacker + "v" + defender + " " + r);
		MultiplayerManager.Battle.OnGameFinished += (r, textIds) => { result = r; reason = textIds; };
		MultiplayerManager.Smartfox.OnException += (code, message) => refused = message;

		MultiplayerManager.Battle.MakeMove(At(0, 3), At(0, 6));
		Until(() => battles.Count == 1, "the scout on the bomb");
		Assert.Equal("0,3>0,6 3v12 LOSS", battles[0]);
		// A second move before the peer has played is refused with an exception message.
		MultiplayerManager.Battle.MakeMove(At(4, 3), At(4, 4));
		Until(() => refused != null, "the refusal");
		Assert.Contains("not your turn", refused);

		bob.Send("makeMove", "from", 60, "to", 30);
		Until(() => battles.Count == 2, "Bob's scout on the marshal");
		Assert.Equal("9,6>9,3 3v11 LOSS", battles[1]);
		MultiplayerManager.Battle.MakeMove(At(4, 3), At(4, 6));
		Until(() => battles.Count == 3, "scout against scout");
		Assert.Equal("4,3>4,6 3v3 TIE", battles[2]);

		bob.Send("makeMove", "from", 64, "to", 54);
		Until(() => bob.Got("moveResult") != null, "Bob's move");
		// Taking the flag ends the game with FLAG_CAPTURED. The server saves a win and a loss and
		// records that the two players met.
		MultiplayerManager.Battle.MakeMove(At(1, 3), At(1, 6));
		Until(() => result != null && bob.Got("gameOver") != null, "the flag taken");
		Assert.Equal("1,3>1,6 3v1 WIN", battles[3]);
		Assert.Equal("player1Won", result);
		Assert.Equal("FLAG_CAPTURED", reason);
		Assert.Equal(1, Kept(k => k.ByName("Ann").Wins));
		Assert.Equal(1, Kept(k => k.ByName("Bob").Losses));
		Assert.True(Kept(k => k.ByName("Ann").Met.Contains(k.ByName("Bob"))));
	}

	[Fact]
	public void AGameEndsWhenASideHasNoMovablePieceAndWhenAPlayerLeaves()
	{
		// The peer's setup here holds three pieces. After the first attack the peer has no movable
		// piece left, so the game ends with NO_MOVES and the game's player wins.
		Peer bob = StartBattle(Setup(2, 9, 0, 8, 11, 7));
		string result = null, reason = null;
		MultiplayerManager.Battle.OnGameFinished += (r, textIds) => { result = r; reason = textIds; };
		MultiplayerManager.Battle.MakeMove(At(0, 3), At(0, 6));
		Until(() => result != null, "the game's end");
		Assert.Equal("player1Won", result);
		Assert.Equal("NO_MOVES", reason);

		result = null;
		// A second battle against the same peer, which then leaves the room. reason is overwritten
		// by the new finish, and the saved wins add up to 2.
		StartBattle();
		bob.Send("leaveRoom");
		Until(() => result != null, "the game's end");
		Assert.Equal("player1Won", result);
		Assert.Equal("OPPONENT_LEFT", reason);
		Assert.Equal(2, Kept(k => k.ByName("Ann").Wins));
	}

	#endregion
}
