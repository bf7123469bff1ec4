/*
 * Maps country codes to flag sprites taken from this object's child SpriteRenderers, and maps
 * numeric country ids to those codes once the multiplayer service reports loaded assets. Sprites
 * are looked up by code directly, or by id through the id-to-code table. Any miss logs an error
 * and returns defaultFlagImage.
 */
using System.Collections.Generic;
using UnityEngine;


public class FlagLibrary : Singleton<FlagLibrary> {

	public Dictionary<string, Sprite> flags;
	public Sprite defaultFlagImage;
	private Dictionary<int, string> _countryTable = new Dictionary<int, string>();
	public override void SingletonAwake()
	{
		// Subscribing here and removing in OnDestroy keeps AssetLoaded tied to this object's
		// lifetime.
		MultiplayerManager.Service.OnAssetsLoaded += AssetLoaded;
		flags = new Dictionary<string, Sprite>();
		int childCount = transform.childCount;
		for(int i = 0; i < childCount; i++)
		{
			// Each child's name becomes the key, so two children with the same name make Add
			// throw.
			flags.Add(transform.GetChild(i).name, transform.GetChild(i).gameObject.GetComponent<SpriteRenderer>().sprite);
		}
	}

	public void OnDestroy()
	{
		MultiplayerManager.Service.OnAssetsLoaded -= AssetLoaded;
	}

	void AssetLoaded(JSONObject items)
	{
		if(!items.HasField("CountryList"))
			return;

		// The table is rebuilt rather than merged, so ids from an earlier load are dropped; a
		// repeated CountryId in one list makes Add throw.
		_countryTable = new Dictionary<int, string>();
		List<JSONObject> countries = items["CountryList"].list;

		for (int i = 0; i < countries.Count; i++) 
		{
			// The JSON number is cast to int, so a fractional id is truncated.
			int countryId = (int)countries[i]["CountryId"].n;
			string countryCode = countries[i]["CountryCode"].str;
			_countryTable.Add(countryId, countryCode);
		}
	}

	public Sprite GetSprite(string countryCode)
	{
		Sprite returnSprite = defaultFlagImage;
		
		if(flags.ContainsKey(countryCode))
			returnSprite = transform.FindChild(countryCode).gameObject.GetComponent<SpriteRenderer>().sprite;
		else
			_Debug.NLog(this, "COULD NOT FIND FLAG! "+countryCode, _Debug.Level.Error);
		
		return returnSprite;
	}

	public Sprite GetSprite(int countryId)
	{
		Sprite returnSprite = defaultFlagImage;
		
		// Both lookups must succeed: the id must map to a code, and that code must name a child
		// sprite.
		if(_countryTable.ContainsKey(countryId) && flags.ContainsKey(_countryTable[countryId]))
			returnSprite = flags[_countryTable[countryId]];
		else
			_Debug.NLog(this, "COULD NOT FIND FLAG! " + countryId + " _CountryTable.ContainsKey? " + _countryTable.ContainsKey(countryId),  _Debug.Level.Error);
		
		return returnSprite;
	}
}
