/// <summary>
/// The unit style setting of GameModel. The styles a player owns are unit items, chosen by item id
/// on the profile; no style is named here.
/// </summary>
public enum UnitStyles
{
}
