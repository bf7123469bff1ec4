/*
 * In-match chat panel that appends incoming and locally sent messages as colored rich-text lines
 * to one growing text field, then scrolls to the newest line. OnChatInputChange copies the typed
 * text into inputText, and OnChatsend consumes it. The mute toggle maps onto the service's Enabled
 * flag, so muting blocks both sending and the display of received lines. The static ChatOpen flag
 * follows the component's enabled state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


public class ChatMenu : MenuBase
{
    //PUBLIC MEMBERS
    public static bool ChatOpen = false;
    public Text chatField;
    public InputField chatInput;

    [SerializeField]
    private ScrollRect scrollView;

    [SerializeField]
    private Toggle muteChat;

    [SerializeField]
    private Color32 Red;
    [SerializeField]
    private Color32 Blue;
    /// <summary>
    /// True when the local human is player 1. Own lines then use Red and the other player's lines
    /// use Blue; otherwise the colors swap.
    /// </summary>
    private bool isRed = false;

    //PRIVATE MEMBERS
    private String inputText = String.Empty;
    private Vector2 startSizeChatfield;

    //UNITY FUNCTIONS--------------------------
    void Awake()
    {
        MultiplayerManager.Chat.OnReceivedMessage += OnChatRecieve;

        chatField.text = String.Empty;

        if (GameModel.Instance.HumanPlayerId == 1)
        {
            isRed = true;
        }

        startSizeChatfield = chatField.rectTransform.sizeDelta;
    }

    public void OnEnable()
    {
        ChatOpen = true;
    }
    public void OnDisable()
    {
        ChatOpen = false;
    }

    public void OnDestroy()
    {
        MultiplayerManager.Chat.OnReceivedMessage -= OnChatRecieve;
    }
    //PUBLIC FUNCTIONS------------------------

    public void Show(){
        muteChat.isOn = !MultiplayerManager.Chat.Enabled;

		ApiManager.AnalyticsAPI.Track("Flow:ChatMenu:Show",1);
        Open();
    }

	public void Update(){
	}

    private void OnChatRecieve(ChatMessage message)
    {
        // An echo of the player's own message only clears the input, because OnChatsend has
        // already placed that line.
        if (message.isMe)
        {
            chatInput.text = String.Empty;
            return;
        }
        if (!MultiplayerManager.Chat.Enabled)
            return;

        PlaceChatText(message.message, message.isMe, message.senderName);

    }

    private void PlaceChatText(string _text, bool _isMe, string _senderName = "")
    {

        string finalText = "";
        if (_isMe)
        {

            if (isRed)
            {
                finalText += "<color=#" + util.HexColorConverter.ColorToHex(Red) + ">You: ";
            }
            else
            {
                finalText += "<color=#" + util.HexColorConverter.ColorToHex(Blue) + ">You: ";
            }
        }
        else
        {

            if (!isRed)
            {
                finalText += "<color=#" + util.HexColorConverter.ColorToHex(Red) + ">" + _senderName + ": ";
            }
            else
            {
                finalText += "<color=#" + util.HexColorConverter.ColorToHex(Blue) + ">" + _senderName + ": ";
            }
        }

        finalText += _text + "</color>\n";


        chatField.text += finalText;



        // Once the text is taller than the starting height, the rect grows to fit with 10 units of
        // margin: a start height of 300 and a preferred height of 340 give 350. Below the start
        // height the rect is left as is.
        if (chatField.preferredHeight > startSizeChatfield.y)
        {
            chatField.rectTransform.sizeDelta = new Vector2(startSizeChatfield.x, chatField.preferredHeight + 10);

        }

        // Zero is the bottom of a ScrollRect, so the newest line stays in view.
        scrollView.verticalNormalizedPosition = 0f;
    }



    public void OnChatsend()
    {
        if (!MultiplayerManager.Chat.Enabled)
            return;
            
        String postText = inputText;

        // Strips at most 20 trailing spaces, so input made only of up to 20 spaces becomes empty
        // and is not sent.
        for (int i = 0; postText.Length > 0 && postText.LastIndexOf(' ') == postText.Length - 1 && i < 20; i++)
        {
            postText = postText.Remove(postText.Length - 1);
        }

        Debug.Log("edit End");


        if (postText.Length > 0)
        {
            MultiplayerManager.Chat.Send(postText);
            PlaceChatText(postText, true);
        }

        inputText = String.Empty;

        chatInput.text = inputText;


    }

    public void OnChatInputChange()
    {

        if (chatInput.text != inputText)
        {
            inputText = chatInput.text;
        }

    }

    public void MutechatChanged()
    {
        Debug.Log(muteChat.isOn);
        MultiplayerManager.Chat.Enabled = !muteChat.isOn;
        Debug.Log(MultiplayerManager.Chat.Enabled);
    }
}
