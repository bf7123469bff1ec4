/// <summary>
/// Item type ids as the web API sends them in ItemTypeId. A category entry in the shop carries the
/// item type as its item id and CATEGORY_TYPEID as its type.
/// </summary>
public class ItemConstants
{
	public const int AVATAR_TYPEID = 1;
	public const int BACKGROUND_TYPEID = 2;
	public const int BOARD_SLOTS_TYPEID = 5;
	public const int PREMIUM_TYPEID = 6;
	public const int UNIT_TYPEID = 9;
	public const int REMOVE_ADS_TYPEID = 11;
	public const int CATEGORY_TYPEID = 102;
}
