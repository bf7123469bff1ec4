/// <summary>
/// The battle a challenge asks for, as its GameVariationId.
/// </summary>
public enum ChallengeType
{
	STANDARD = GameVariationId.BATTLE,
	QUICK = GameVariationId.QUICK_BATTLE
}
