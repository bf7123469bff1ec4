/*
 * A tile for one avatar id: Init stores the id and sets the image, Pressed reports that id through
 * OnPressed, and Select shows the check mark and hides the overlay, or the reverse.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarMenuItem : MonoBehaviour
{
    public delegate void PressDelegate(int avatarId);

    public PressDelegate OnPressed;

    private int _avatarId;

    public AvatarScript avatar;
    public Image check;
    public Image overlay;

    public void Init(int avatarId, string avatarImageId)
    {
        _avatarId = avatarId;
        avatar.SetImage(avatarImageId);
    }

    public void Pressed()
    {
        if (OnPressed != null)
        {
            OnPressed(_avatarId);
        }
    }

    public int AvatarId { get { return _avatarId; } }

    public void Select(bool select)
    {
        check.gameObject.SetActive(select);
        overlay.gameObject.SetActive(!select);   
    }
}
