using UnityEngine.UI;
using Sfs2X.Entities.Invitation;

/// <summary>
/// Another player challenges this one to a battle: accept or decline. The menu closes before the
/// listener runs, so a listener may open another menu.
/// </summary>
public class ChallengeInvitationMenu : MenuBase
{
	public delegate void InvitationReplyDelegate(Invitation invitation);
	public InvitationReplyDelegate OnInvitationAccepted;
	public InvitationReplyDelegate OnInvitationDeclined;

	public Text playerName;

	private Invitation _invitation;

	public void Show(Invitation invitation)
	{
		_invitation = invitation;
		playerName.text = invitation.Inviter.Name;
		Open();
	}

	public void AcceptPressed()
	{
		Close();
		if (OnInvitationAccepted != null)
		{
			OnInvitationAccepted(_invitation);
		}
	}

	public void DeclinePressed()
	{
		Close();
		if (OnInvitationDeclined != null)
		{
			OnInvitationDeclined(_invitation);
		}
	}
}
