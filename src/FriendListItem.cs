/*
 * Fills one friend entry in a scrollable list. UpdateItems pushes status, name, rating, avatar,
 * flag, recently-met flag and id into the child widgets. Pressing the entry raises a static event
 * with the stored player id.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendListItem : ScrollableMenuItemBase 
{
	public enum Status_States { Online, Away, Offline }
	public delegate void ButtonPressed(int playerId);

	public Status_States State = Status_States.Offline;
	public starLeagues starLeagues;
	bool recentlyMet = false;
	public int id{
		get{ return _id;}
	}

	/// <summary>
	/// Static, so one subscriber hears presses from every list item.
	/// </summary>
	public static event ButtonPressed OnButtonPressed;
	[SerializeField] private Image Country;
	[SerializeField] private Image Status;
	[SerializeField] private AvatarScript Avatar;
	[SerializeField] private Sprite[] StatusImages;

	public void UpdateItems(Status_States _State, string Name, int playerId, int Rating, string avatarImageID, int CountryId, bool recentlyMet = false){
		Debug.Log ("Update friend name= " + Name + " online= " + _State);
		Update_State(_State);
		Update_Name(Name);
		Update_Rating (Rating);
		Update_Avatar(avatarImageID);
		Update_Country(CountryId);
		Update_RecentlyMet (recentlyMet);
		Update_Id(playerId);
	}

	/// <summary>
	/// Same as the enum overload, except that the bool status maps true to Online and false to
	/// Offline, so Away is never set this way.
	/// </summary>
	public void UpdateItems(bool _State, string Name, int playerId, int Rating, string avatarImageID, int CountryId, bool recentlyMet = false){
		Debug.Log ("Update friend name= " + Name + " online= " + _State);
		Update_State(_State);
		Update_Name(Name);
		Update_Rating (Rating);
		Update_Avatar(avatarImageID);
		Update_Country(CountryId);
		Update_RecentlyMet (recentlyMet);
		Update_Id(playerId);
	}

	public void Update_Avatar(string avatarImageID)
	{
		Avatar.SetImage(avatarImageID);
	}

	public void Update_State(Status_States _State)
	{
		State = _State;
		UpdateStatsImage();
	}

	public void Update_State(bool _State)
	{
		if (_State == false )
			State = Status_States.Offline;
		else if(_State == true)
			State = Status_States.Online;

		UpdateStatsImage();
	}

	/// <summary>
	/// Indexes StatusImages by the enum's numeric value, so it needs sprites in the order Online,
	/// Away, Offline (0, 1, 2); Offline needs at least three entries.
	/// </summary>
	private void UpdateStatsImage(){
		int img = (int)State;
		Status.sprite = StatusImages[img];
	}
	public void Update_Name(string Name)
	{
		this.Name.text = Name;
		// Also renames the GameObject, so the entry appears under the friend's name in the
		// hierarchy.
		this.name = Name;
	}

	public void Update_Rating(int Rating)
	{
		starLeagues.league = Rating;
	}

	public void Update_RecentlyMet(bool recentlyMet)
	{
		this.recentlyMet = recentlyMet;
	}
	public void Update_Country(int CountryID)
	{
		Country.sprite = Singleton<FlagLibrary>.Instance.GetSprite(CountryID);
	}

	public void Update_Id(int id)
	{
		_id = id;;
	}

	public void ButtonPressedFunc()
	{
		if (OnButtonPressed != null)
			OnButtonPressed (id);
	}
}
