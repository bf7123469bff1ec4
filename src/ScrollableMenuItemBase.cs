using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One item of a ScrollAbleMenuBase's list: a name, a message, a main image (an avatar), the id of what
/// it stands for and the button that presses it. The menu refills the same item when it reuses it.
/// </summary>
public class ScrollableMenuItemBase : MonoBehaviour
{
	public Text Name;
	public Text Message;
	public AvatarScript MainImage;
	public Button ButtonObject;
	public Image Background;
	public Sprite Normal;
	public Sprite Alternative;

	/// <summary>
	/// Set by the menu as it refills its items, so it can tell them from stale ones.
	/// </summary>
	public bool gotUpdated = false;

	protected int _id;

	public int id
	{
		get
		{
			return _id;
		}
	}

	/// <summary>
	/// The background shows the Alternative sprite while set (a selected item).
	/// </summary>
	public bool UseAlt
	{
		set
		{
			Background.sprite = value ? Alternative : Normal;
		}
	}

	public void UpdateItems(string Name, string Message, string MainImageID)
	{
		Update_Name(Name);
		this.Message.text = Message;
		Update_MainImage(MainImageID);
	}

	/// <summary>
	/// Also names the object after the item, so a menu can read the name back from it.
	/// </summary>
	public virtual void Update_Name(string Name)
	{
		this.Name.text = Name;
		this.name = Name;
	}

	public void Update_Id(int id)
	{
		_id = id;
	}

	public void Update_MainImage(string imageId)
	{
		MainImage.SetImage(imageId);
	}
}
