// Stand-in for the SmartFox client library (Sfs2X): the client. It talks to the server stand-in
// (stubs/Server) over a loopback TCP socket, one line of JSON each way per message, and keeps what the
// server told it (the user, the joined room, the buddy list). The socket is read on a thread of its own;
// the events wait in a queue until the owner calls ProcessEvents, so they are raised on the owner's thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

namespace Sfs2X.Util
{
	public class ConfigData
	{
		public string Host = "127.0.0.1";
		public int Port = 9933;
		public string Zone = string.Empty;
	}
}

namespace Sfs2X.Core
{
	/// <summary>An event and its parameters (see each type for its keys).</summary>
	public class SFSEvent
	{
		/// <summary>"success" (bool).</summary>
		public const string CONNECTION = "connection";
		/// <summary>"reason": "manual" after Disconnect, else "unknown".</summary>
		public const string CONNECTION_LOST = "connectionLost";
		/// <summary>"user" (User).</summary>
		public const string LOGIN = "login";
		/// <summary>"errorMessage".</summary>
		public const string LOGIN_ERROR = "loginError";
		/// <summary>"cmd", "params" (ISFSObject).</summary>
		public const string EXTENSION_RESPONSE = "ext";
		/// <summary>"sender" (User), "message".</summary>
		public const string PUBLIC_MESSAGE = "chat";
		/// <summary>"invitation" (Invitation).</summary>
		public const string INVITATION = "invitation";
		/// <summary>"room" (Room).</summary>
		public const string ROOM_JOIN = "room";
		/// <summary>"count": the users online.</summary>
		public const string USER_COUNT_CHANGE = "userCount";
		/// <summary>The buddy list changed (BuddyList).</summary>
		public const string BUDDY_LIST_UPDATE = "buddies";
		/// <summary>"buddy" (Buddy), also changed in BuddyList.</summary>
		public const string BUDDY_ONLINE_STATE_UPDATE = "buddyOnline";

		public string Type { get; private set; }
		public Dictionary<string, object> Params { get; private set; }

		public SFSEvent(string type, Dictionary<string, object> parameters)
		{
			Type = type;
			Params = parameters ?? new Dictionary<string, object>();
		}
	}
}

namespace Sfs2X
{
	using Sfs2X.Core;
	using Sfs2X.Util;

	public class SmartFox
	{
		public delegate void EventListenerDelegate(SFSEvent evt);

		readonly Dictionary<string, EventListenerDelegate> _listeners = new Dictionary<string, EventListenerDelegate>();
		readonly ConcurrentQueue<Func<SFSEvent>> _queue = new ConcurrentQueue<Func<SFSEvent>>();
		readonly object _sendLock = new object();
		TcpClient _tcp;
		StreamWriter _writer;
		int _connection;
		volatile bool _connected;

		public bool IsConnected { get { return _connected; } }
		public User MySelf { get; private set; }
		public Room LastJoinedRoom { get; private set; }
		public List<Buddy> BuddyList { get; private set; } = new List<Buddy>();

		public void AddEventListener(string type, EventListenerDelegate listener)
		{
			EventListenerDelegate current;
			_listeners.TryGetValue(type, out current);
			_listeners[type] = current + listener;
		}

		/// <summary>Connects on a thread of its own; CONNECTION tells whether it worked.</summary>
		public void Connect(ConfigData config)
		{
			Disconnect(false);
			int connection = Interlocked.Increment(ref _connection);
			new Thread(() => Run(config, connection)) { IsBackground = true, Name = "Sfs2X" }.Start();
		}

		/// <summary>Closes the connection; CONNECTION_LOST follows with the reason "manual".</summary>
		public void Disconnect() { Disconnect(true); }

		void Disconnect(bool tell)
		{
			Interlocked.Increment(ref _connection);
			bool was = _connected;
			_connected = false;
			lock (_sendLock)
			{
				if (_tcp != null) _tcp.Close();
				_tcp = null;
				_writer = null;
			}
			if (was && tell) Enqueue(SFSEvent.CONNECTION_LOST, "reason", "manual");
		}

		public void Send(IRequest request)
		{
			lock (_sendLock)
			{
				if (_writer == null) return;
				try { _writer.WriteLine(request.Message.ToJsonString()); }
				catch (Exception) { }
			}
		}

		/// <summary>Raises the events that arrived since the last call, on the calling thread.</summary>
		public void ProcessEvents()
		{
			Func<SFSEvent> make;
			while (_queue.TryDequeue(out make))
			{
				SFSEvent evt = make();
				EventListenerDelegate listener;
				if (evt != null && _listeners.TryGetValue(evt.Type, out listener) && listener != null) listener(evt);
			}
		}

		void Enqueue(string type, params object[] keysAndValues)
		{
			Dictionary<string, object> p = new Dictionary<string, object>();
			for (int i = 0; i < keysAndValues.Length; i += 2) p[(string)keysAndValues[i]] = keysAndValues[i + 1];
			_queue.Enqueue(() => new SFSEvent(type, p));
		}

		void Run(ConfigData config, int connection)
		{
			TcpClient tcp = new TcpClient();
			StreamReader reader;
			try
			{
				tcp.Connect(config.Host, config.Port);
				NetworkStream stream = tcp.GetStream();
				reader = new StreamReader(stream, new UTF8Encoding(false));
				lock (_sendLock)
				{
					if (connection != _connection) { tcp.Close(); return; }
					_tcp = tcp;
					_writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
					_connected = true;
				}
			}
			catch (Exception)
			{
				tcp.Close();
				if (connection == _connection) Enqueue(SFSEvent.CONNECTION, "success", false);
				return;
			}
			Enqueue(SFSEvent.CONNECTION, "success", true);
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					JsonNode message = JsonNode.Parse(line);
					_queue.Enqueue(() => connection == _connection ? Received(message) : null);
				}
			}
			catch (Exception) { }
			if (connection == _connection)
			{
				_connected = false;
				Enqueue(SFSEvent.CONNECTION_LOST, "reason", "unknown");
			}
		}

		/// <summary>Runs on the owner's thread: keeps what the server told, and makes the event.</summary>
		SFSEvent Received(JsonNode m)
		{
			Dictionary<string, object> p = new Dictionary<string, object>();
			string type = (string)m["t"];
			switch (type)
			{
				case SFSEvent.LOGIN:
					MySelf = new User(m["user"]) { IsItMe = true };
					BuddyList = new List<Buddy>();
					LastJoinedRoom = null;
					p["user"] = MySelf;
					break;
				case SFSEvent.LOGIN_ERROR:
					p["errorMessage"] = (string)m["msg"];
					break;
				case SFSEvent.EXTENSION_RESPONSE:
					p["cmd"] = (string)m["cmd"];
					p["params"] = SFSObject.FromJson(m["p"]);
					break;
				case SFSEvent.PUBLIC_MESSAGE:
					User sender = new User(m["sender"]);
					sender.IsItMe = MySelf != null && sender.Name == MySelf.Name;
					p["sender"] = sender;
					p["message"] = (string)m["msg"];
					break;
				case SFSEvent.INVITATION:
					p["invitation"] = new Entities.Invitation.Invitation(m);
					break;
				case SFSEvent.ROOM_JOIN:
					LastJoinedRoom = new Room(m, MySelf != null ? MySelf.Name : null);
					p["room"] = LastJoinedRoom;
					break;
				case SFSEvent.USER_COUNT_CHANGE:
					p["count"] = (int)m["count"];
					break;
				case SFSEvent.BUDDY_LIST_UPDATE:
					BuddyList = m["list"].AsArray().Select(b => new Buddy(b)).ToList();
					break;
				case SFSEvent.BUDDY_ONLINE_STATE_UPDATE:
					Buddy buddy = new Buddy(m["buddy"]);
					int at = BuddyList.FindIndex(b => b.Name == buddy.Name);
					if (at >= 0) BuddyList[at] = buddy;
					p["buddy"] = buddy;
					break;
			}
			return new SFSEvent(type, p);
		}
	}
}
