/*
 * Shows key/value entries collected through static calls as text, refreshing every 20 frames.
 * After each refresh it empties the collection, so callers must keep adding entries to keep them
 * shown. Only the first enabled instance is kept.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(Text), typeof(CanvasGroup))]
public class visualDebugger : MonoBehaviour 
{
	static Dictionary<string, object> Loggers = new Dictionary<string, object>();
	static visualDebugger instance;
	int delay = 0;
	Text Text;
	public void OnEnable()
	{
		if (!instance)
					instance = this;
		if (instance != this) {
			Debug.Log("Got Duplicate VisualLogger");
			Destroy(this);
			return;
				}
		Text = GetComponent<Text>();
	}

	void Update()
	{
		// delay starts at 0, so the first frame shows at once; each entry prints as a key/value
		// pair line.
		if (delay == 0) {

			delay = 20;
			string AllLogs = string.Empty;
			foreach(object o in Loggers) {
				AllLogs += o + "\n";
			}
			Text.text = AllLogs;
			Loggers = new Dictionary<string, object>();
				}
		delay--;
	}

	public static void AddEntry(string key, object value)
	{
		if (Loggers.ContainsKey(key))
						Loggers [key] = value;
				else
						Loggers.Add (key, value);

	}
	public static void RemoveEntry(string key)
	{
		if (Loggers.ContainsKey(key))
			Loggers.Remove (key);
	}
}
