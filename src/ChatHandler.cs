/*
 * Passes chat messages between Smartfox and local listeners while chat is enabled. When chat is
 * disabled, both incoming messages and sends are dropped silently.
 */
using UnityEngine;
using Sfs2X.Entities.Data;
using Sfs2X.Entities;
using Sfs2X.Entities.Invitation;

public class ChatHandler : Singleton<ChatHandler> {
	
	public delegate void ReceivedMessageDelegate(ChatMessage message);
	public ReceivedMessageDelegate OnReceivedMessage;
	
	public delegate void ChatEnableDelegate(bool value);
	public ChatEnableDelegate OnChatEnabled;
	
	private bool _enabled = true;
	public bool Enabled {
		get { return _enabled; }
		// Listeners are notified on every assignment, even when the value does not change.
		set {
			_enabled  = value;
			if (OnChatEnabled != null)
				OnChatEnabled(_enabled);
		}
	}
	
		
	/*
	 * init
	 */
	public override void SingletonAwake () {
		
		MultiplayerManager.Smartfox.OnChatMessageReceived += ChatMessageReceived;
		
	}
	
	private void ChatMessageReceived(ChatMessage message)
	{
		if (!_enabled)
			return;
		
		if (OnReceivedMessage != null)
			OnReceivedMessage(message);
	}
		
	public void Send(string message) {
		
		if (!_enabled)
			return;
		
		MultiplayerManager.Smartfox.SendChatMessage(message);
	}
}
