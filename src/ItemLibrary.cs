/*
 * Maps item image ids to sprites for shop and menu items. GetSprite picks one of the serialized
 * SpriteObj lists by item type id, then scans that list for an entry whose id equals the image id.
 * An unknown type id logs an error and leaves the list null, and any unmatched lookup returns a
 * new empty Sprite. When the singleton wakes it also fills an int-keyed table of sprites from its
 * child objects.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds references to sprites
/// </summary>
public class ItemLibrary : Singleton<ItemLibrary> {

	public List<SpriteObj> categorySprites = null;
	public List<SpriteObj> slotSprites = null;
	public List<SpriteObj> battleCoinsSprites = null;
	public List<SpriteObj> removeAdsSprites = null;
	public List<SpriteObj> avatarSprites = null;
	public List<SpriteObj> unitSprites = null;
	public List<SpriteObj> boardSprites = null;
	
	private Dictionary<int,Sprite> _spriteTable = new Dictionary<int, Sprite>();

	public override void SingletonAwake() 
	{
		// Each child's name must end in a number after its last underscore, so "coin_12" gives key
		// 12. A name with no underscore is parsed whole. A non-numeric suffix makes int.Parse
		// throw, and two children with the same number make Dictionary.Add throw.
		for (int i = 0; i < transform.childCount; i++) 
		{
			Transform child = transform.GetChild(i);
			_spriteTable.Add(GetItemIdOfChild(child), GetSpriteOfChild(child));
			Debug.Log("ItemLibrary= " + GetItemIdOfChild(child));
		}
	}
		
	public Sprite GetSprite(string imageId, int itemTypeId)
	{
		List<SpriteObj> spriteSheet = null;
		switch (itemTypeId)
		{
		case 5: // slot
			spriteSheet = slotSprites;
			break;
		case 102: // category
			spriteSheet = categorySprites;
			break;
		case 6: // battle coins
			spriteSheet = battleCoinsSprites;
			break;
		case 1: // avatar
			spriteSheet = avatarSprites;
			break;
		case 11: // remove ads
			spriteSheet = removeAdsSprites;
			break;
		case 9: // unit
			spriteSheet = unitSprites;
			break;
		case 2: // board
			spriteSheet = boardSprites;
			break;
		default:
			Debug.LogError("ItemLibrary; itemType does not exist here = " + itemTypeId);
			break;
		}
		
		return GetSprite(spriteSheet, imageId);
	}
	
	private Sprite GetSprite(List<SpriteObj> spriteList, string imageId)
	{
		string id = imageId;
		if (spriteList != null)
		{
			for (int i = 0; i < spriteList.Count; i++)
			{
				if (spriteList[i].id == id)
				{
					return spriteList[i].sprite;
				}
			}
		}
		return new Sprite();
	}
	
	private int GetItemIdOfChild(Transform child)
	{
		int startPos = child.name.LastIndexOf("_") + 1;
		string itemId = child.name.Substring(startPos);
		return int.Parse(itemId);
	}

	private Sprite GetSpriteOfChild(Transform child)
	{
		SpriteRenderer sr = child.GetComponent<SpriteRenderer>();
		return sr.sprite;
	}
}
