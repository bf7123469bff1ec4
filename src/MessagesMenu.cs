/*
 * Keeps a scrolling list of message items in step with MultiplayerManager.Messages. Start
 * subscribes to the store's add and remove events and to the accept and decline events of
 * MessageMenuItem. It then replays the current list through onMessageAdded, and OnDestroy removes
 * all four handlers. Items are pooled: a shown item sits under ActiveContainer and a spare one
 * under InactiveContainer. A new one is instantiated from ItemParent only when no spare exists,
 * and NoMessagesText shows when the list is null or empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessagesMenu : ScrollAbleMenuBase {
	public GameObject NoMessagesText;

	protected override void Awake () {
		base.Awake ();
	}


	void OnEnable() {
	}

	private void Start() {
		SetLoading(false);

		Debug.Log ("MessageMenu; Start " + MultiplayerManager.Messages.MessageList.Count);
		MultiplayerManager.Messages.OnMessageAdded += onMessageAdded;
		MultiplayerManager.Messages.OnMessageRemoved += onMessageRemoved;

		// These events are reached through the type name, so one handler pair serves every item.
		// Each handler passes the ID to the store and returns the item to the pool at once.
		MessageMenuItem.onAccept += OnMessageAccepted;
		MessageMenuItem.onDecline += onMessageDecline;


		if (MultiplayerManager.Messages.MessageList != null) {
			foreach (MessageObj m in MultiplayerManager.Messages.MessageList) {
				onMessageAdded(m);
			}

			if (MultiplayerManager.Messages.MessageList.Count > 0) {
				NoMessagesText.SetActive(false);
			} else {
				NoMessagesText.SetActive(true);
			}
		} else {
			NoMessagesText.SetActive(true);
		}
	}

	void OnDestroy(){
		MultiplayerManager.Messages.OnMessageAdded -= onMessageAdded;
		MultiplayerManager.Messages.OnMessageRemoved -= onMessageRemoved;

		MessageMenuItem.onAccept -= OnMessageAccepted;
		MessageMenuItem.onDecline -= onMessageDecline;
	}

	private void OnMessageAccepted(MessageMenuItem context) {
		MultiplayerManager.Messages.AcceptMessage(context.messageID);
		context.transform.SetParent(InactiveContainer);
	}

	private void onMessageDecline(MessageMenuItem context) {
		MultiplayerManager.Messages.DeclineMessage(context.messageID);
		context.transform.SetParent(InactiveContainer);
	}


	void onMessageRemoved(int messageId) {
		Debug.Log ("MessageMenu; onMessageRemoved " + messageId);
		SetViewLocation(0);
		// The search moves the matching item to InactiveContainer itself. Its return value is then
		// handed to RemoveObject, which skips null.
		MessageMenuItem messageObject = findObjectWithMessageId (messageId);
		RemoveObject (messageObject);

		if (MultiplayerManager.Messages.MessageList != null && MultiplayerManager.Messages.MessageList.Count > 0) {
		} else {
			NoMessagesText.SetActive(true);
		}

	}


	void onMessageAdded(MessageObj messageObj) {
		Debug.Log ("MessageMenu; onMessageAdded " + messageObj.messageId);
		SetViewLocation(0);
		// A spare pooled item is reused when one exists, otherwise a new one is made.
		// ContainsMessage guards both paths so a message ID already in ObjectsPool gets no second
		// item.
		if (InactiveContainer && InactiveContainer.childCount > 0) { //Als er nog lege vakken zijn
			if (!ContainsMessage(messageObj)) {
				UpdateObject(messageObj, findEmptyObject());
			}
		} else {
			if (!ContainsMessage(messageObj)) {
				AddNewObject(messageObj);
			}
		}

		NoMessagesText.SetActive(false);
	}

	bool ContainsMessage(MessageObj m) {
		// Linear scan comparing messageID, true on the first match.
		foreach (MessageMenuItem i in ObjectsPool) {
			if (i.messageID == m.messageId) {
				return true;
			}
		}

		return false;
	}

	MessageMenuItem findEmptyObject() {
		// Callers must first check that InactiveContainer has children, since index 0 is out of
		// range on an empty container.
		return InactiveContainer.GetChild(0).GetComponent<MessageMenuItem>();
	}

	MessageMenuItem findObjectWithMessageId(int MessageId) {
		// Stops at the first match. The return is null in every case.
		int ActiveObjectsAmount = ActiveContainer.childCount;
		for (int i = 0; i < ActiveObjectsAmount; i++) {
			Transform o = ActiveContainer.GetChild(i);

			if (o.GetComponent<MessageMenuItem>().messageID == MessageId) {
				o.SetParent(InactiveContainer);
				break;
			}
		}
		return null;
	}

	protected void RemoveObject(MessageMenuItem i) {
		if (i != null) {
			i.transform.SetParent(InactiveContainer);
		}
	}

	protected void UpdateObject(MessageObj m, MessageMenuItem i) {
		// SetParent with false keeps the item's local layout values instead of its world position.
		// SetAsFirstSibling puts a reused item at the top.
		i.UpdateItems(m.sender.displayName, m.message, m.sender.avatarImageId, m.sender.playerId, m.messageId, m.sender.rating);
		i.transform.SetParent (ActiveContainer, false);
		i.transform.SetAsFirstSibling ();
	}

	protected void AddNewObject(MessageObj m) {
		GameObject nieuwObject = (GameObject)Instantiate (ItemParent);
		nieuwObject.SetActive (true);
		MessageMenuItem menuItem = nieuwObject.GetComponent<MessageMenuItem> ();

		menuItem.UpdateItems(m.sender.displayName, m.message, m.sender.avatarImageId, m.sender.playerId, m.messageId, m.sender.rating);
		// No sibling order is set here, so a freshly made item ends up last among
		// ActiveContainer's children.
		menuItem.transform.SetParent (ActiveContainer, false);
	}
}
