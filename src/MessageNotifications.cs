/*
 * Queues incoming messages and buddy-online events and shows them one at a time through two
 * Notification panels, one for friend requests and one for friends coming online. _activeMessage
 * marks the item on screen; HandleQueue takes the next item only when it is null, and each panel's
 * OnClosed clears it and calls HandleQueue again, so closing one alert starts the next. Events
 * arriving while SessionDuration is below 5 are dropped rather than queued.
 */
using System.Collections.Generic;
using UnityEngine;

public class MessageNotifications : MonoBehaviour
{

	[SerializeField]
	private Notification _friendOnlineNotification;
	[SerializeField]
	private Notification _friendRequestNotification;

	private List<MessageObj> _notificationQueue = new List<MessageObj>();
	private MessageObj _activeMessage;

	private void Start()
	{
		_friendOnlineNotification.OnClosed += NotificationClosed;
		_friendRequestNotification.OnClosed += NotificationClosed;
		MultiplayerManager.Messages.OnMessageAdded += MessageReceived;
		MultiplayerManager.Profiles.OnBuddyOnlineStatusUpdate += BuddyOnlineStatusUpdate;
	}

	private void OnDestroy()
	{
		_friendOnlineNotification.OnClosed -= NotificationClosed;
		_friendRequestNotification.OnClosed -= NotificationClosed;
		MultiplayerManager.Messages.OnMessageAdded -= MessageReceived;
		MultiplayerManager.Profiles.OnBuddyOnlineStatusUpdate -= BuddyOnlineStatusUpdate;
	}

	private void NotificationClosed()
	{
		_activeMessage = null;
		HandleQueue();
	}

	private void BuddyOnlineStatusUpdate(ProfileData buddy)
	{
		if (MultiplayerManager.LoginHandler.SessionDuration < 5f)
		{
			return;
		}

		if (buddy.isOnline)
		{
			// The entry is built here rather than received, so it carries a sender and a type but
			// no messageId.
			var _messageObj = new MessageObj();
			_messageObj.sender = new ProfileData(buddy);
			_messageObj.type = "friendOnline";


			// An online alert is skipped if any queued entry, of any type, has a sender with the
			// same displayName.
			if (!CheckCueContainsMessage(_messageObj))
				_notificationQueue.Add(_messageObj);


			HandleQueue();
		}
	}

	private bool CheckCueContainsMessage(MessageObj _messageObj)
	{
		foreach (var currMessagObj in _notificationQueue)
		{
			Debug.Log("MessageNotifications; CheckCueContainsMessage; currMessagObj.sender.displayName = " + currMessagObj.sender.displayName + ", _messageObj.sender.displayName = " + _messageObj.sender.displayName);
			if (currMessagObj.sender.displayName == _messageObj.sender.displayName)
				return true;
		}

		return false;
	}

	private void MessageReceived(MessageObj messageObj)
	{
		if (MultiplayerManager.LoginHandler.SessionDuration < 5f)
		{
			return;
		}
		// Messages are queued without the duplicate check used for online alerts.
		_notificationQueue.Add(messageObj);
		HandleQueue();
	}

	private void HandleQueue()
	{
		// Only one alert is on screen at a time; NotificationClosed clears _activeMessage to let
		// the next one through.
		if (_activeMessage != null)
		{
			return;
		}
		if (_notificationQueue.Count == 0)
		{
			return;
		}

		// Entries leave in arrival order, first in, first out.
		_activeMessage = _notificationQueue[0];
		_notificationQueue.RemoveAt(0);

		// Types other than these two have no alert: they are dropped and the next one is taken.
		switch (_activeMessage.type)
		{
			case "friendRequest":
				_friendRequestNotification.Show(_activeMessage);
				break;
			case "friendOnline":
				_friendOnlineNotification.Show(_activeMessage);
				break;
			default:
				_activeMessage = null;
				// Recursing skips unhandled entries one by one, each level consuming one item,
				// until a shown type is found or the queue is empty.
				HandleQueue();
				break;
		}
	}

	private void Update()
	{

	}
}
