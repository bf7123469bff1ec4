/*
 * Plays the ButtonClick sound on pointer down, only if this object's Button exists and is
 * interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonComponent : MonoBehaviour , IPointerDownHandler
{
	public void OnPointerDown(PointerEventData data)
	{
		Button btn = GetComponent<Button>();
		if (btn != null && btn.interactable)
		{
			SoundEngine.Instance.PlayAudio("ButtonClick");
		}
	}
}
