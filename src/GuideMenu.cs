/// <summary>
/// The battle guide the ingame menu opens: the rules and the units, as the prefab holds them. It opens
/// through MenuBase.Show and closes through its close button.
/// </summary>
public class GuideMenu : MenuBase
{
}
