using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The graveyard: for each player and rank, how many units of the army were defeated, as
/// "defeated/total" under the unit's picture from the unit style's GraveyardUnitLibrary. Init counts
/// them from the armies at the start and now; AddUnitAmount adds each unit defeated after. This is the
/// portrait popup the graveyard button opens.
/// </summary>
public class GraveyardMenu : MenuBase
{
	private const int RankCount = 12;

	public Transform player1Units;
	public Transform player2Units;

	/// <summary>
	/// One rank's slot, cloned per rank: the unit's picture, with the amount text under it.
	/// </summary>
	public GameObject unitTemplate;

	private int[][] _total;
	private int[][] _defeated;

	protected override void Awake()
	{
		base.Awake();
		unitTemplate.SetActive(false);
	}

	public void Init(List<UnitInfoObject> oriUnitInfoListPlayer1, List<UnitInfoObject> oriUnitInfoListPlayer2, List<UnitInfoObject> currentUnitInfoListPlayer1, List<UnitInfoObject> currentUnitInfoListPlayer2)
	{
		_total = new int[][] { CountRanks(oriUnitInfoListPlayer1), CountRanks(oriUnitInfoListPlayer2) };
		int[][] left = { CountRanks(currentUnitInfoListPlayer1), CountRanks(currentUnitInfoListPlayer2) };
		_defeated = new int[2][];
		for (int player = 0; player < 2; player++)
		{
			_defeated[player] = new int[RankCount];
			for (int rank = 0; rank < RankCount; rank++)
			{
				_defeated[player][rank] = _total[player][rank] - left[player][rank];
			}
		}
		UpdateSlots();
	}

	/// <summary>
	/// player is 1 or 2.
	/// </summary>
	public void AddUnitAmount(int player, int rank, int amount)
	{
		_defeated[player - 1][rank] += amount;
		UpdateSlots();
	}

	/// <summary>
	/// The player's unit style changed: the pictures come from its library.
	/// </summary>
	public void UpdateUnitStyle()
	{
		ResourcePool.Instance.LoadGraveyardLibrary();
		UpdateSlots();
	}

	/// <summary>
	/// A unit of unknown rank (an opponent's hidden one) is not counted.
	/// </summary>
	private int[] CountRanks(List<UnitInfoObject> units)
	{
		int[] counts = new int[RankCount];
		foreach (UnitInfoObject unit in units)
		{
			if (unit.rank >= 0 && unit.rank < RankCount)
			{
				counts[unit.rank]++;
			}
		}
		return counts;
	}

	/// <summary>
	/// A rank the army does not hold has no slot shown.
	/// </summary>
	private void UpdateSlots()
	{
		if (_total == null)
		{
			return;
		}
		GraveyardUnitLibrary library = ResourcePool.Instance.graveyardUnitLibrary;
		Transform[] players = { player1Units, player2Units };
		for (int player = 0; player < 2; player++)
		{
			for (int rank = 0; rank < RankCount; rank++)
			{
				Transform slot = players[player].Find("Unit_" + rank);
				if (slot == null)
				{
					slot = Instantiate(unitTemplate, players[player]).transform;
					slot.name = "Unit_" + rank;
				}
				slot.gameObject.SetActive(_total[player][rank] > 0);
				slot.GetComponent<Image>().sprite = library != null ? library.GetSprite(rank, StrategoUtil.GetColorString(player + 1)) : null;
				slot.GetComponentInChildren<Text>(true).text = _defeated[player][rank] + "/" + _total[player][rank];
			}
		}
	}
}
