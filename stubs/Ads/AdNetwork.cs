// Stand-in for the ad network that AdManager shows its ads through: an ad shows and finishes at once.
// No ad service is called.
using System;
using UnityEngine;

public static class AdNetwork
{
	/// <summary>Shows an ad; it has finished, watched to the end, before Show returns.</summary>
	public static void Show(Action<bool> finished)
	{
		Debug.Log("AdNetwork; Show; the ad finished");
		if (finished != null) finished(true);
	}
}
