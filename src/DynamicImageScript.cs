using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An image whose sprite is picked by id from its list (unit and board style previews, such as
/// "small_3"). An id it does not hold leaves the sprite as it is.
/// </summary>
public class DynamicImageScript : MonoBehaviour
{
	public List<SpriteObj> images = new List<SpriteObj>();

	public void SetImage(string imageId)
	{
		for (int i = 0; i < images.Count; i++)
		{
			if (images[i].id == imageId)
			{
				GetComponent<Image>().sprite = images[i].sprite;
				return;
			}
		}
	}
}
