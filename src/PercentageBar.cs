using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar filled to a percentage (0 to 100), such as a player's progress through a league.
/// </summary>
public class PercentageBar : MonoBehaviour
{
	public Image fill;

	public float Percentage
	{
		set
		{
			fill.fillAmount = Mathf.Clamp01(value / 100f);
		}
	}
}
