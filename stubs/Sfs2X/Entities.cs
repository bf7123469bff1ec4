// Stand-in for the SmartFox client library (Sfs2X): the entities the game reads, built from what the
// server stand-in (stubs/Server) sends: users and buddies with their variables, the room, invitations.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities.Variables
{
	/// <summary>A named value a user (or, as a buddy variable, a buddy) carries.</summary>
	public class UserVariable
	{
		readonly SFSObject _holder;

		public string Name { get; private set; }

		internal UserVariable(string name, SFSObject holder)
		{
			Name = name;
			_holder = holder;
		}

		public int GetIntValue() { return _holder.GetInt(Name); }
		public bool GetBoolValue() { return _holder.GetBool(Name); }
		public double GetDoubleValue() { return _holder.GetDouble(Name); }
		public string GetStringValue() { return _holder.GetUtfString(Name); }
	}

	public class BuddyVariable : UserVariable
	{
		internal BuddyVariable(string name, SFSObject holder) : base(name, holder) { }
	}
}

namespace Sfs2X.Entities
{
	public class User
	{
		readonly SFSObject _variables;

		public int Id { get; private set; }
		public string Name { get; private set; }
		public bool IsItMe { get; internal set; }

		internal User(JsonNode json)
		{
			Id = (int)json["id"];
			Name = (string)json["name"];
			_variables = SFSObject.FromJson(json["vars"]);
		}

		/// <summary>Null for a variable the user does not carry.</summary>
		public UserVariable GetVariable(string name)
		{
			return _variables.ContainsKey(name) ? new UserVariable(name, _variables) : null;
		}
	}

	public class Buddy
	{
		readonly SFSObject _variables;

		public string Name { get; private set; }
		public bool IsOnline { get; private set; }

		internal Buddy(JsonNode json)
		{
			Name = (string)json["name"];
			IsOnline = (bool)json["online"];
			_variables = SFSObject.FromJson(json["vars"]);
		}

		/// <summary>Null for a variable the buddy does not carry (persistent ones start with '$').</summary>
		public BuddyVariable GetVariable(string name)
		{
			return _variables.ContainsKey(name) ? new BuddyVariable(name, _variables) : null;
		}
	}

	/// <summary>The game room the user joined, with its players.</summary>
	public class Room
	{
		public string Name { get; private set; }
		public List<User> UserList { get; private set; }

		internal Room(JsonNode json, string myName)
		{
			Name = (string)json["name"];
			UserList = json["users"].AsArray().Select(u => new User(u) { IsItMe = (string)u["name"] == myName }).ToList();
		}
	}
}

namespace Sfs2X.Entities.Invitation
{
	/// <summary>An invitation another user sent; it must be answered within SecondsForAnswer.</summary>
	public class Invitation
	{
		public int Id { get; private set; }
		public User Inviter { get; private set; }
		public int SecondsForAnswer { get; private set; }
		public ISFSObject Params { get; private set; }

		internal Invitation(JsonNode json)
		{
			Id = (int)json["id"];
			Inviter = new User(json["inviter"]);
			SecondsForAnswer = (int)json["seconds"];
			Params = SFSObject.FromJson(json["p"]);
		}
	}
}
