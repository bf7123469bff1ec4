/// <summary>
/// The battle modes, as their GameVariationId: a regular battle, and the quick battle.
/// </summary>
public enum StrategoModeType
{
	BATTLE = GameVariationId.BATTLE,
	BATTLE_NO_AI = GameVariationId.QUICK_BATTLE
}
