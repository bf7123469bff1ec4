/// <summary>
/// A message for the player (a friend request, or a friend who came online) with its sender's profile;
/// messageId is the friend request's id, by which it is answered.
/// </summary>
public class MessageObj
{
	public int messageId;
	public ProfileData sender;
	public string message = string.Empty;
	public string type;
}
