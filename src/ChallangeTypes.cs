/// <summary>
/// Why a battle was started: no challenge, a challenge between friends, or a resumed challenge.
/// </summary>
public enum ChallangeTypes
{
	NONE = 0,
	FRIEND,
	RESUME
}
