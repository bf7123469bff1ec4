/*
 * Friend-invitation prompt. Show keeps the message, puts the sender's name into the localized text
 * and sets the sender's avatar. Accept and decline both close the prompt and then hand that same
 * message to their listener.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendInvitationMenu : MenuBase 
{
	//PUBLIC MEMBERS
	public delegate void InvitationReplyDelegate(MessageObj messageObj);
	public InvitationReplyDelegate OnInvitationAccepted;
	public InvitationReplyDelegate OnInvitationDeclined;
	public Text text;
	public AvatarScript avatar;

	//PRIVATE MEMBERS
	private MessageObj _messageObj;


	//PUBLIC FUNCTIONS------------------------

	public void Show(MessageObj messageObj)
	{
		_messageObj = messageObj;
		string receiverName = _messageObj.sender.displayName;

		// Replaces the [user] placeholder in the localized text with the sender's display name.
		text.text = LanguageManager.Instance.GetText("INVITE_FRIEND_MESSAGE").Replace("[user]", receiverName);
		avatar.SetImage(messageObj.sender.avatarImageId);

		Open();
	}

	public void AcceptPressed()
	{
		Close();

        if (OnInvitationAccepted != null)
			OnInvitationAccepted(_messageObj);
	}

	public void DeclinePressed()
	{
		Close();
		
		if (OnInvitationDeclined != null)
			OnInvitationDeclined(_messageObj);
	}
}
