/*
 * Turns a pointer release on this object into a click on its Button.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class MenuListButton : MonoBehaviour, IPointerUpHandler {

	public void OnPointerUp(PointerEventData eventData)
	{
		GetComponent<UnityEngine.UI.Button>().OnPointerClick(eventData);
	}
}
