/// <summary>
/// The item type ids of ItemConstants under the names the menus use.
/// </summary>
public class ItemType
{
	/// <summary>
	/// Each item type id has two names here with the same value, so either name matches the same
	/// item, e.g. Avatar and AVATAR are both 1.
	/// </summary>
	public const int Avatar = ItemConstants.AVATAR_TYPEID;
	public const int AVATAR = ItemConstants.AVATAR_TYPEID;
	/// <summary>
	/// The board and battlefield names both give the background type id, 2.
	/// </summary>
	public const int Board = ItemConstants.BACKGROUND_TYPEID;
	public const int BATTLEFIELD = ItemConstants.BACKGROUND_TYPEID;
	public const int SetupSlot = ItemConstants.BOARD_SLOTS_TYPEID;
	public const int SETUP_SLOT = ItemConstants.BOARD_SLOTS_TYPEID;
	/// <summary>
	/// The coin names give the premium type id, 6.
	/// </summary>
	public const int BattleCoins = ItemConstants.PREMIUM_TYPEID;
	public const int BATTLECOINS = ItemConstants.PREMIUM_TYPEID;
	public const int Unit = ItemConstants.UNIT_TYPEID;
	public const int UNITSTYLE = ItemConstants.UNIT_TYPEID;
	public const int RemoveAds = ItemConstants.REMOVE_ADS_TYPEID;
	public const int REMOVE_ADS = ItemConstants.REMOVE_ADS_TYPEID;
}
