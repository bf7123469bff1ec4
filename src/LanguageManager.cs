/*
 * Keeps one language table active for text lookups and announces changes to it. The first
 * LanguageManager to wake becomes the shared instance and applies the inspector language. GetText
 * forwards keys to the active table. SetLanguage swaps the table and raises OnLanguageChanged so
 * subscribers can redraw.
 */
using UnityEngine;
using System.Collections.Generic;


public class AvailableLanguages
{
	public static string ENGLISH = "English";
	public static string DUTCH = "Dutch";
}

public class LanguageManager : MonoBehaviour
{
	public delegate void LanguageChanged(LanguageTypes newLang);
	public event LanguageChanged OnLanguageChanged;
	
	// Instance
	public static LanguageManager Instance 
	{
		get { return m_Singleton; }
	}
	
	/// Debug ------------
	public LanguageTypes m_LanguageType;
	// --------------------------------
	
	/// All available languages as an array
	private static Dictionary <LanguageTypes, ILanguage> availableLanguages
		= new Dictionary<LanguageTypes, ILanguage>()
		{
			{ LanguageTypes.English, new EN()},
			{ LanguageTypes.Dutch, new NL()},
			
		};

	private ILanguage currentLanguage;
	private LanguageTypes selectedLanguage;
		
	/// Singleton
	private static bool created = false;
	private static LanguageManager m_Singleton;
	
	protected void Awake()
	{		
		// The first instance wins through a static flag, until it is destroyed; later ones are destroyed.
		if (!created || m_Singleton == null)
		{			
			m_Singleton = this;
			created = true;
			// This fills currentLanguage, which GetText needs before any lookup.
			SetLanguage(m_LanguageType);
		}
		else
		{
			Destroy(this.transform.gameObject);
		}
	}
					
	/// Get the text of a key -----------------------
	public string GetText(string _ids)
	{
		return currentLanguage.getText(_ids);
	}
	
	public void SetLanguage(LanguageTypes language)
	{
		// Indexing throws KeyNotFoundException for an unregistered language, before
		// selectedLanguage or any listener changes.
		currentLanguage = availableLanguages[language];
		selectedLanguage = language;
		
		// The check is needed because raising an event with no subscribers would throw.
		if ( OnLanguageChanged != null )
			OnLanguageChanged(selectedLanguage);
	}
	
	public LanguageTypes GetSelectedLanguage()
	{
		return selectedLanguage;	
	}
	
	public List<LanguageTypes> GetAvailableLanguages()
	{
		List<LanguageTypes> ls = new List<LanguageTypes>();	

		foreach (KeyValuePair<LanguageTypes, ILanguage> entry in availableLanguages)
			ls.Add(entry.Key);		

		return ls;
	}
	
	
}
