using System;
using UnityEngine;

/// <summary>
/// The app's own lifetime: the time since the first run on this device (kept in PlayerPrefs across
/// runs) and OnActivated with the whole seconds the app spent in the background.
/// </summary>
public class ApplicationManager : Singleton<ApplicationManager>
{
	public delegate void ActivatedDelegate(int secondsAway);
	public ActivatedDelegate OnActivated;

	private const string INSTALL_TIME_KEY = "InstallTime";

	private bool _paused;
	private DateTime _pausedAt;

	public override void SingletonAwake()
	{
		if (!PlayerPrefs.HasKey(INSTALL_TIME_KEY)) {
			PlayerPrefs.SetString(INSTALL_TIME_KEY, DateTime.UtcNow.Ticks.ToString());
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Seconds since the app first ran on this device.
	/// </summary>
	public int GetTimeElapsedAfterInstall()
	{
		DateTime installTime = new DateTime(long.Parse(PlayerPrefs.GetString(INSTALL_TIME_KEY)), DateTimeKind.Utc);
		return (int)(DateTime.UtcNow - installTime).TotalSeconds;
	}

	/// <summary>
	/// The engine sends true when the app goes to the background and false when it comes back;
	/// only a return after a pause raises OnActivated.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if (pause) {
			_paused = true;
			_pausedAt = DateTime.UtcNow;
		}
		else if (_paused) {
			_paused = false;
			int secondsAway = (int)(DateTime.UtcNow - _pausedAt).TotalSeconds;
			Debug.Log("ApplicationManager; OnApplicationPause; back after " + secondsAway + " seconds");
			if (OnActivated != null) {
				OnActivated(secondsAway);
			}
		}
	}
}
