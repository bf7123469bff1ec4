using UnityEngine;

/// <summary>
/// Log lines that name the object they come from.
/// </summary>
public class _Debug
{
	public enum Level
	{
		Info,
		Error
	}

	public static void NLog(object sender, string message, Level level)
	{
		string line = sender.GetType().Name + "; " + message;
		if (level == Level.Error)
			Debug.LogError(line);
		else
			Debug.Log(line);
	}
}
