/*
 * Shows the chat state on a button. Start subscribes to the chat events and sets the muted
 * indicator from whether chat is enabled. An unread message swaps the button sprite to red and
 * makes Update blink an indicator every half second. Pressing the chat button clears both.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatButtonIndicatorHandler : MonoBehaviour {
	[SerializeField]
	private GameObject ChatMuted;
	[SerializeField]
	private GameObject ChatGotMessage;

	private bool chatEnabled;
	private bool gotAMessage;

	[SerializeField]
	private Sprite blue;
	[SerializeField]
	private Sprite red;
	
	private Button graphic;

	/// <summary>
	/// Seconds until the next blink toggle; Update counts it down and resets it to 0.5 after each
	/// toggle.
	/// </summary>
	private float t = 0.5f;
	void Start(){
		MultiplayerManager.Chat.OnReceivedMessage += OnMessageGet;
		MultiplayerManager.Chat.OnChatEnabled += OnChatEnabled;
		ChatMuted.SetActive (!MultiplayerManager.Chat.Enabled);
		ChatGotMessage.SetActive (false);
		graphic = GetComponent<Button> ();

	}
	
	private void OnChatEnabled(bool value) {
		if(ChatMuted){
			ChatMuted.SetActive (!value);
		}
	}

	private void OnMessageGet(ChatMessage message){
		// Only messages from others start the blink, and only while the chat menu is closed and
		// chat is enabled.
		if (!ChatMenu.ChatOpen && MultiplayerManager.Chat.Enabled 
		    && !message.isMe && ChatGotMessage) {
			gotAMessage = true;
			graphic.targetGraphic.GetComponent<Image> ().sprite = red;
		}
	}

	void Update () {
		if (gotAMessage) {
			if (t<=0) {
				if(ChatGotMessage.activeSelf){
					ChatGotMessage.SetActive (false);
				} else {
					ChatGotMessage.SetActive (true);
				}
				t = 0.5f;
			}

			t -=Time.deltaTime;
		} 
	}

	private void OnDestroy(){
		MultiplayerManager.Chat.OnReceivedMessage -= OnMessageGet;
		MultiplayerManager.Chat.OnChatEnabled -= OnChatEnabled;
	}

	public void OnChatPress() {
		if (ChatGotMessage) {
			gotAMessage = false;
			graphic.targetGraphic.GetComponent<Image> ().sprite = blue;
			ChatGotMessage.SetActive (false);
		}
	}
}
