using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Invites a friend to the game by e-mail, from the buddy list; the mail goes through the web API.
/// </summary>
public class EmailMenu : MenuBase
{
	[SerializeField]
	private InputField emailInputField;

	[SerializeField]
	private InputField messageInputField;

	public void SendPressed()
	{
		MultiplayerManager.Messages.SendInvitationEmail(emailInputField.text, messageInputField.text);
		Close();
	}
}
