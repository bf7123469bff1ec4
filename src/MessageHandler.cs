/*
 * Keeps an in-memory list of incoming friend requests and lets callers accept or decline them
 * through Smartfox. SingletonAwake subscribes to the Smartfox component's connect and
 * friend-message events. Each connect empties the list. Each friend payload becomes a MessageObj
 * that is appended to the list and announced through OnMessageAdded. Accept and decline look a
 * message up by id, pass the decision to Smartfox, then remove the message and raise
 * OnMessageRemoved.
 */
using System.Collections.Generic;
using UnityEngine;
using Sfs2X.Entities.Data;

public class MessageHandler : Singleton<MessageHandler> {

	public delegate void MessageAddedDelegate(MessageObj messageObj);
	public MessageAddedDelegate OnMessageAdded;

	public delegate void MessageRemovedDelegate(int messageId);
	public MessageRemovedDelegate OnMessageRemoved;

	private SmartfoxComponent _smartfox;
	private Services _services;

	/// <summary>
	/// Counts every friend payload received since the last connect, including the ones dropped
	/// below because sender and invitee match.
	/// </summary>
	private int _messageCount = 0;
	private List<MessageObj> _messages = new List<MessageObj>();

	public MessageHandler()
	{

	}

	#region Init

	/// <summary>
	/// Dereferences the SmartfoxComponent and Services singletons, so both must be available when
	/// this awake runs.
	/// </summary>
	public override void SingletonAwake() {
		this._smartfox = Singleton<SmartfoxComponent>.Instance;
		this._services = Singleton<Services>.Instance;

		this._smartfox.OnConnected += ConnectedToSmartfox;
		this._smartfox.OnAddFriendMessage += AddFriendMessageReceived;
		this._services.OnInvitationSend += InvitationSend;
	}

	#endregion

	#region connection/Login messages

	private void InvitationSend()
	{
		Debug.Log ("InvitationSend succesfull");
	}

	private void ConnectedToSmartfox()
	{
		_messageCount = 0;
		// A new list is assigned rather than the old one cleared, so a list obtained earlier from
		// MessageList keeps its entries, and no OnMessageRemoved is raised for them.
		_messages = new List<MessageObj>();
	}

	#endregion

	#region Messages from Smartfox

	void AddFriendMessageReceived (ISFSObject sfsObject)
	{
		_messageCount++;
		int playerId = sfsObject.GetInt ("PlayerId");
		int inviteeId = sfsObject.GetInt ("InviteeId");

		// PlayerId is the sender's: a request whose sender is its invitee is ignored.
		if (playerId == inviteeId) {
			return;
		}

		MessageObj messageObj = new MessageObj ();
		// The server's friend-request id becomes the message id, and that id is what AcceptFriend
		// and DeclineFriend receive later.
		messageObj.messageId = sfsObject.GetInt ("PlayerFriendRequestId");
		messageObj.sender = new ProfileData (sfsObject);
		// The "[user]" placeholder in the localized text is replaced with the sender's display
		// name, which is read from the same payload.
		messageObj.message = LanguageManager.Instance.GetText ("INVITE_FRIEND_MESSAGE").Replace ("[user]", messageObj.sender.displayName);
		messageObj.type = "friendRequest";

		_messages.Add (messageObj);

		if (OnMessageAdded != null) {
			OnMessageAdded (messageObj);
		}
	}

	#endregion

	#region Accept/Decline methods

	public void AcceptMessage (int messageId)
	{
		// An unknown id returns quietly here, while DeclineMessage logs an error in the same case.
		MessageObj messageObj = GetMessageObj (messageId);
		Debug.Log ("MessageHandler; AcceptMessage " + messageId);
		if (messageObj == null) {
			return;
		}
		// Only "friendRequest" is handled, so a message of any other type stays in the list.
		switch (messageObj.type) {

			case "friendRequest":
				_smartfox.AcceptFriend (messageObj.messageId);
				RemoveMessage (messageObj.messageId);
			break;
		}
	}

	public void DeclineMessage (int messageId)
	{
		MessageObj messageObj = GetMessageObj (messageId);
		Debug.Log ("MessageHandler; DeclineMessage " + messageId);
		if (messageObj == null) {
			Debug.LogError ("FATAL ERROR! MESSAGE OBJECT == NULL");
		} else {
			switch (messageObj.type) {

			case "friendRequest":
				_smartfox.DeclineFriend (messageObj.messageId);
				RemoveMessage (messageObj.messageId);
				break;
			}
		}
	}

	#endregion

	#region General messages methods

	private void RemoveMessage (MessageObj messageObj)
	{
		RemoveMessage (messageObj.messageId);
	}

	/// <summary>
	/// Removes only the first matching entry, and raises OnMessageRemoved only when a match exists,
	/// so an unknown id does nothing.
	/// </summary>
	private void RemoveMessage (int messageId)
	{
		for (int i = 0; i < _messages.Count; i++) {
			if (messageId == _messages [i].messageId) {
				_messages.RemoveAt (i);
				if (OnMessageRemoved != null) {
					OnMessageRemoved (messageId);
				}
				break;
			}
		}
	}

	private MessageObj GetMessageObj (int messageId)
	{
		for (int i = 0; i < _messages.Count; i++) {
			if (messageId == _messages [i].messageId) {
				return _messages [i];
			}
		}
		return null;
	}

	#endregion

	#region Mail

	public void SendInvitationEmail(string email, string message)
	{
		this._services.SendInvitationEmail (MultiplayerManager.Profiles.UserProfileData.userToken, email, message);
	}

	#endregion

	#region Getters & Setters

	/// <summary>
	/// Returns the live list rather than a copy, so a caller that edits it changes this handler's
	/// state.
	/// </summary>
	public List<MessageObj> MessageList {
		get {
			return _messages;
		}
	}

	#endregion
}
