// Stand-in for the SmartFox client library (Sfs2X): the requests SmartfoxComponent sends. Each is one
// line of JSON to the server stand-in (stubs/Server): {"t": type, ...}.
using System.Text.Json.Nodes;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
	public interface IRequest
	{
		JsonObject Message { get; }
	}

	/// <summary>Logs in to a zone; the server stand-in takes the web API's user token as the user name.</summary>
	public class LoginRequest : IRequest
	{
		public JsonObject Message { get; private set; }

		public LoginRequest(string userName, string password, string zoneName)
		{
			Message = new JsonObject { { "t", "login" }, { "user", userName }, { "zone", zoneName } };
		}
	}

	public class LogoutRequest : IRequest
	{
		public JsonObject Message { get; private set; }

		public LogoutRequest() { Message = new JsonObject { { "t", "logout" } }; }
	}

	/// <summary>A command of the server's game extension with its parameters.</summary>
	public class ExtensionRequest : IRequest
	{
		public JsonObject Message { get; private set; }

		public ExtensionRequest(string cmd, ISFSObject parameters)
		{
			Message = new JsonObject { { "t", "ext" }, { "cmd", cmd }, { "p", ((SFSObject)(parameters ?? new SFSObject())).ToJson() } };
		}
	}

	/// <summary>A chat line to the users of the joined room, the sender included.</summary>
	public class PublicMessageRequest : IRequest
	{
		public JsonObject Message { get; private set; }

		public PublicMessageRequest(string message) { Message = new JsonObject { { "t", "chat" }, { "msg", message } }; }
	}

	public class InvitationReplyRequest : IRequest
	{
		public JsonObject Message { get; private set; }

		public InvitationReplyRequest(Entities.Invitation.Invitation invitation, bool accept)
		{
			Message = new JsonObject { { "t", "reply" }, { "id", invitation.Id }, { "accept", accept } };
		}
	}
}
