/*
 * Fills a UI Text on the same object with localized text from LanguageManager, and redraws it
 * whenever the language changes. Awake subscribes and draws the text for key. ShowText can apply a
 * LanguageObject before writing: it replaces a pattern first, then upper-cases.
 */
using UnityEngine;
using UnityEngine.UI;


public class LanguageObject
{
	public bool upperCase;
	public string replacePattern;
	public string replaceString;

	public LanguageObject (bool _upperCase = false, string _replacePattern = "", string _replaceString = "")
	{
		upperCase = _upperCase;
		replacePattern = _replacePattern;
		replaceString = _replaceString;
	}
}

public class MultiLanguageComponent : MonoBehaviour
{
	public string key;
	public bool useCaps;

	private void Awake()
	{
		// LanguageManager's Awake must already have run, or Instance is null here.
		LanguageManager.Instance.OnLanguageChanged += OnLanguageChanged;
		ShowText(Text, new LanguageObject(useCaps));
	}
	
	private void OnLanguageChanged(LanguageTypes newLang)
	{
		ShowText(Text, new LanguageObject(useCaps));
	}
	
	private string Text
	{
		get
		{
			return LanguageManager.Instance.GetText(key);
		}
	}
	
	public void ShowTextWithIds(string ids, LanguageObject _langObj = null)
	{
		string txt = LanguageManager.Instance.GetText(ids);
		ShowText(txt, _langObj);
		
	}

	public void ShowTextWithIds(string _ids, bool _useCaps)
	{
		string txt = LanguageManager.Instance.GetText(_ids);
		ShowText(txt, new LanguageObject(_useCaps));
	}
	
	public void ShowText(string text, LanguageObject _langObj = null)
	{
		// Unity's overloaded equality is true once this component is destroyed, and the language
		// event can still call in after that.
		if ( this == null )
			return;

		if ( _langObj != null )
		{
			// check if additional properties are set
			if ( _langObj.replacePattern != string.Empty )
				text = text.Replace(_langObj.replacePattern, _langObj.replaceString);

			if ( _langObj.upperCase )
				text = text.ToUpper();
		}

		Text uiText = GetComponent<Text>();
		if(uiText == null)
			return;

		uiText.text = text;
	}
	
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
