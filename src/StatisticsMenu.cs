/*
 * Fills the statistics screen each time Show runs, using totals read from EventManager. Counts are
 * shown as plain numbers, and durations go through StrategoUtil.GetTimeString. The average battle
 * length is the total battle time divided by the number of battles. Only the difficulty-2 win,
 * loss and draw fields are written here; the fields for difficulties 1 and 3 keep whatever text
 * they already had.
 */
using UnityEngine;


public class StatisticsMenu : MenuBase {
	public MultiLanguageComponent textWinsDiff1Value;
	public MultiLanguageComponent textWinsDiff2Value;
	public MultiLanguageComponent textWinsDiff3Value;
	public MultiLanguageComponent textLossesDiff1Value;
	public MultiLanguageComponent textLossesDiff2Value;
	public MultiLanguageComponent textLossesDiff3Value;
	public MultiLanguageComponent textDrawsDiff1Value;
	public MultiLanguageComponent textDrawsDiff2Value;
	public MultiLanguageComponent textDrawsDiff3Value;
	public MultiLanguageComponent textBattleTotalValue;
	public MultiLanguageComponent textBattleAverageValue;
	public MultiLanguageComponent textFastestBattleValue;
	public MultiLanguageComponent textCampaignTotalValue;
	public MultiLanguageComponent textMissionsCompletedValue;
	public MultiLanguageComponent textMashalKilledBySpyValue;
	public MultiLanguageComponent textBombsDefusedValue;
	public MultiLanguageComponent textTotalStepsValue;

	public StatisticsMenu() : base() {
	}

	private void Start () {
	
	}
	
	private void Update () {
	
	}

	public void Show() {
		this.Open();
		this.textWinsDiff2Value.ShowText(this.GetValue("win_diff_2"));
		this.textLossesDiff2Value.ShowText(this.GetValue("loss_diff_2"));
		this.textDrawsDiff2Value.ShowText(this.GetValue("draw_diff_2"));
		// One variable holds each duration in turn before it is formatted: the total, then the
		// average, then the fastest battle, then the campaign total.
		int num = EventManager.Instance.GetTotalEventAmount(EventTypes.battle_time_total);
		this.textBattleTotalValue.ShowText(this.GetTimeString(num));
		// The zero check prevents division by zero when no battles are recorded. Float division
		// followed by Mathf.RoundToInt rounds to the nearest integer, and an exact half goes to
		// the even neighbour: a total of 125 over 2 battles gives 62.5, which becomes 62.
		if(EventManager.Instance.GetTotalEventAmount(EventTypes.battle_amount) == 0) {
			num = 0;
		}
		else {
			num = Mathf.RoundToInt((float)EventManager.Instance.GetTotalEventAmount(EventTypes.battle_time_total) / (float)EventManager.Instance.GetTotalEventAmount(EventTypes.battle_amount));
		}
		this.textBattleAverageValue.ShowText(this.GetTimeString(num));
		num = EventManager.Instance.GetTotalEventAmount(EventTypes.battle_time_fastest);
		this.textFastestBattleValue.ShowText(this.GetTimeString(num));
		num = EventManager.Instance.GetTotalEventAmount(EventTypes.campaign_time_total);
		this.textCampaignTotalValue.ShowText(this.GetTimeString(num));
		this.textMissionsCompletedValue.ShowText(this.GetValue(EventTypes.campaign_amount));
		this.textMashalKilledBySpyValue.ShowText(this.GetValue(EventTypes.marshal_killes_by_spy));
		// This counter is read by a raw string key, "unit_11_captured", built by concatenation
		// rather than taken from EventTypes, so it uses the string overload of
		// GetTotalEventAmount.
		this.textBombsDefusedValue.ShowText(EventManager.Instance.GetTotalEventAmount("unit_" + 11 + "_captured").ToString());
		this.textTotalStepsValue.ShowText(this.GetValue(EventTypes.step_amount));
	}

	/// <summary>
	/// Both overloads return the event total as decimal text. One takes a raw event name and the
	/// other an EventTypes value, to match the two lookups EventManager offers.
	/// </summary>
	private string GetValue(string eventType) {
		return EventManager.Instance.GetTotalEventAmount(eventType).ToString();
	}

	private string GetValue(EventTypes eventType) {
		return EventManager.Instance.GetTotalEventAmount(eventType).ToString();
	}

	/// <summary>
	/// Every time field goes through this wrapper, so all of them are formatted with the same
	/// second argument, false.
	/// </summary>
	private string GetTimeString(int timeLeft) {
		return StrategoUtil.GetTimeString(timeLeft, false);
	}
}
