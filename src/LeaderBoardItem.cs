/*
 * One leaderboard row. UpdateItems fills name, rating, flag, avatar and rank and sets gotUpdated,
 * isMe swaps the background sprite, and Update_Id rebinds the button so a click raises the static
 * OnButtonPressed with the row's player id.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderBoardItem : MonoBehaviour  {
	[SerializeField]
	private Text Name;
	[SerializeField]
	private Text Rating;
	[SerializeField]
	private Text Rank;
	[SerializeField]
	private Image Country;
	[SerializeField]
	private Image Background;
	[SerializeField]
	private AvatarScript Avatar;
	[SerializeField]
	private Sprite Normal;
	[SerializeField]
	private Sprite Alternative;

	[SerializeField]
	private Button ButtonObject;
	[SerializeField]
	private starLeagues league;

	public delegate void ButtonPressed(int playerId);
	/// <summary>
	/// Static, so one subscriber hears presses from every row.
	/// </summary>
	public static event ButtonPressed OnButtonPressed;
	private int _id;

	private bool _isMe;
	public bool isMe
	{
		get
		{
			return _isMe;
		}
		set
		{
			_isMe = value;
			if(_isMe)
			{
				Background.sprite = Alternative;
			}
			else
			{
				Background.sprite = Normal;
			}
		}
	}
	public int id
	{
		get
		{
			return _id;
		}
	}

	private int _Rank;
	public int CurrentRank
	{
		get
		{
            return _Rank;
		}
	}

	public bool gotUpdated = false;

	public void UpdateItems(string Name, int Rating, int CountryId, int Rank, string avatarImageID)
	{
		Update_Name (Name);
		Update_Rating (Rating);
		Update_Country (CountryId);
		Update_Avatar (avatarImageID);
		Update_Rank (Rank);
		gotUpdated = true;
	}

	public void Update_Avatar(string avatarImageId)
	{
		Avatar.SetImage(avatarImageId);
	}

	public void Update_Name(string Name)
	{
		this.Name.text = Name;
		// Also renames the GameObject to the player's name.
		this.name = Name;
	}

	public void Update_Rating(int Rating)
	{
		// The rating is also passed to the league display.
		league.league = Rating;
		this.Rating.text = Rating.ToString();
	}

	public void Update_Rank(int Rank)
	{
		// Ranks below 1 are shown as "..." but still stored as given, so CurrentRank can be 0 or
		// negative.
		if(Rank < 1)
		{
			this.Rank.text = "...";
		}
		else
		{
			this.Rank.text = Rank.ToString();
		}
		this._Rank = Rank;
	}

	public void Update_Country(int CountryID)
	{
		Country.sprite = Singleton<FlagLibrary>.Instance.GetSprite(CountryID);
	}

	public void Update_Id(int id)
	{
		this._id = id;
		if(ButtonObject)
		{
			// Listeners are cleared first, so repeated calls leave one click handler, bound to the
			// latest id.
			ButtonObject.onClick.RemoveAllListeners();
			ButtonObject.onClick.AddListener(() => { this.ButtonPressedFunc(id); });
		}
	}

	public void ButtonPressedFunc(int id)
	{
		if(OnButtonPressed != null)
		{
			Debug.Log("poof " + this.name);
			OnButtonPressed(id);
		}
	}
}
