using UnityEngine;

/// <summary>
/// The league stars beside a player. Set league to the player's rating: the stars (its children, in
/// order) light up to the league that rating falls in, one a league.
/// </summary>
public class starLeagues : MonoBehaviour
{
	public int league
	{
		set
		{
			int leagueId = Singleton<Leagues>.Instance.GetLeagueId(value);
			for (int i = 0; i < transform.childCount; i++)
			{
				transform.GetChild(i).gameObject.SetActive(i < leagueId);
			}
		}
	}
}
