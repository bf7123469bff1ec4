/*
 * A row for one message. UpdateItems fills the id, name, image and text, sets the league from the
 * Elo rating, and keeps the message id apart from the row id. Accept and decline presses raise
 * static events with the row as context, and do nothing when no listener is attached.
 */
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Holds information about each single message.
/// </summary>
public class MessageMenuItem : ScrollableMenuItemBase {

    [SerializeField]
    private starLeagues StartLegueObject;

    public int messageID { get { return _messageID;} }

    private int _messageID = -1;

    public delegate void VoidDelegate(MessageMenuItem context);

    public static event VoidDelegate onAccept;
    public static event VoidDelegate onDecline;

    public void UpdateItems(string Name, string Message, string MainImageID, int ID, int MessageID, int EloRating)
    {
        // messageID stays -1 until this runs.
        _messageID = MessageID;
        Update_Id(ID);
        Update_Name(Name);
        Update_MainImage(MainImageID);
        Update_Message(Message);
        Update_Elo(EloRating);
    }

    public void Update_Elo(int EloRating)
    {
        StartLegueObject.league = EloRating;
    }

    public void Update_Message(string message)
    {
        Message.text = message;
    }

    public void OnAcceptMessage()
    {
		
        if (onAccept != null)
        {
            onAccept(this);
        }
    }

    public void OnDeclineMessage()
    {
        if (onDecline != null)
        {
            onDecline(this);
        }
    }

}
