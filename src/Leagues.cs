/*
 * Turns the login result's rank list into per-league upper rating bounds, then maps ratings to a
 * league number and a progress percentage within it. League pages are requested from the
 * multiplayer service by LoadPage; the replies come back through LeagueLoaded, which converts them
 * to ProfileData and hands them to OnPageLoaded listeners.
 */
using UnityEngine;
using System.Collections.Generic;

public class Leagues : Singleton<Leagues>
{
	public delegate void PageLoadedDelegete(List<ProfileData> users);
	public PageLoadedDelegete OnPageLoaded;

	private MultiplayerManager _multiplayerManager;

	/// <summary>
	/// Upper rating bound per league, in league order; index 0 belongs to league 1. It stays null
	/// until login completes.
	/// </summary>
	private List<int> _leagueListByEloRating;

	public override void SingletonAwake ()
	{
		_multiplayerManager = GetComponent<MultiplayerManager> ();
		MultiplayerManager.Service.OnLeagueLoaded += LeagueLoaded;
		MultiplayerManager.Service.OnLoginCompleted += LoginCompleted;
	}

	private void LoginCompleted (JSONObject loginresult)
	{
		List<JSONObject> leagueList = loginresult ["RankList"].list;
		_leagueListByEloRating = new List<int> ();
		int leagueId = 1;

		// When a new LeagueID first appears, its StartRange minus one closes the previous league.
		// The final entry adds its EndRange only if it does not open a new league. For example,
		// entries (league 1, 100–999), (league 2, start 1000), (league 2, end 2999) give bounds
		// [999, 2999].
		for (int i = 0; i < leagueList.Count; i++)
		{
			if (leagueList [i] ["LeagueID"].n > leagueId)
			{
				_leagueListByEloRating.Add ((int)leagueList [i] ["StartRange"].n - 1);
				leagueId = (int)leagueList [i] ["LeagueID"].n;
			}
			else if (i == leagueList.Count - 1)
			{
				_leagueListByEloRating.Add ((int)leagueList [i] ["EndRange"].n);
			}
		}
	}

	/// <summary>
	/// Returns the 1-based index of the first bound at or above the rating, the last league when the
	/// rating exceeds every bound, and 1 when no bounds are loaded.
	/// </summary>
	public int GetLeagueId (int eloRating)
	{
		int leagueId = _leagueListByEloRating == null ? 1 : _leagueListByEloRating.Count;
		if (_leagueListByEloRating == null || _leagueListByEloRating.Count == 0)
		{
			return 1;
		}
		for (int i = 0; i < _leagueListByEloRating.Count; i++)
		{
			if (_leagueListByEloRating [i] >= eloRating)
			{
				leagueId = i + 1;
				break;
			}
		}
		return leagueId;
	}

	public float GetLeaguePercentage (int _eloRating)
	{
		// Ratings below 100 count as 100, so league 1 is measured from 100.
		int eloRating = _eloRating < 100 ? 100 : _eloRating;
		int leagueId = GetLeagueId (eloRating);
		float percentageInLeague = 0;

		// The last league, and anything past it, reports 0.
		if (_leagueListByEloRating == null || leagueId >= _leagueListByEloRating.Count)
		{
			return 0;
		}

		switch (leagueId)
		{
		case 1:
			// The arithmetic is integer, so the result truncates before it becomes a float. For
			// example, with bounds [999, 1999], a rating of 1500 is league 2:
			// (1500−999)·100/(1999−999) = 50.
			percentageInLeague = (eloRating - 100) * 100 / (_leagueListByEloRating [leagueId - 1] - 100);
			break;
		case 2:
		case 3:
		case 4:
			percentageInLeague = (eloRating - _leagueListByEloRating [leagueId - 2]) * 100 / (_leagueListByEloRating [leagueId - 1] - _leagueListByEloRating [leagueId - 2]);
			break;
		}

		if (percentageInLeague > 100)
		{
			percentageInLeague = 100;
		}

		return percentageInLeague;
	}

	private void LeagueLoaded (List<JSONObject> userList)
	{
		List<ProfileData> users = new List<ProfileData> ();

		for (int i = 0; i < userList.Count; i++)
		{
			ProfileData user = new ProfileData (userList [i]);

			users.Add (user);
		}

		if (OnPageLoaded != null)
		{
			OnPageLoaded (users);
		}
	}

	public void LoadPage (int leagueId, int page, int pageSize)
	{
		MultiplayerManager.Service.GetPlayersRankingOrder (leagueId, page, pageSize);
	}
}
