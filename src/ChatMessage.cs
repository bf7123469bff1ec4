/// <summary>
/// A chat line of the game room; the sender's own line comes back from the server with isMe set.
/// </summary>
public class ChatMessage
{
	public bool isMe;
	public string message;
	public string senderName;

	public ChatMessage(bool isMe, string message, string senderName)
	{
		this.isMe = isMe;
		this.message = message;
		this.senderName = senderName;
	}
}
