/// <summary>
/// The graveyard beside the board in landscape: the same counts as the portrait popup, shown or hidden
/// with the screen's format and the menus over it (it raises no menu events). Its background follows
/// the player's board style.
/// </summary>
public class GraveyardLandscapeMenu : GraveyardMenu
{
	public DynamicImageScript background;

	public void Show(bool show)
	{
		gameObject.SetActive(show);
	}

	public void UpdateBackground()
	{
		background.SetImage("small_" + MultiplayerManager.Profiles.UserProfileData.boardStyleId);
	}
}
