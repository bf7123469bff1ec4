/// <summary>
/// The events EventManager counts; the name is the event's key.
/// </summary>
public enum EventTypes
{
	battle_amount,
	battle_time_total,
	battle_time_fastest,
	campaign_amount,
	campaign_time_total,
	marshal_killes_by_spy,
	step_amount
}
