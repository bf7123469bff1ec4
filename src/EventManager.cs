using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the totals of the game's events by key: the EventTypes by name, and named events such as
/// "unit_11_captured". An event never counted totals 0.
/// </summary>
public class EventManager : Singleton<EventManager>
{
	private Dictionary<string, int> _totals = new Dictionary<string, int>();

	public int GetTotalEventAmount(EventTypes eventType)
	{
		return GetTotalEventAmount(eventType.ToString());
	}

	public int GetTotalEventAmount(string eventType)
	{
		int total;
		_totals.TryGetValue(eventType, out total);
		return total;
	}
}
