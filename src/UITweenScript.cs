/*
 * Slides a UI element by activating it, placing its RectTransform at the start position and
 * letting iTween interpolate a Vector2 to the target with cubic ease-out, writing each value to
 * anchoredPosition. Completion does nothing.
 */
using UnityEngine;
using System.Collections;

public class UITweenScript : MonoBehaviour
{
	private Vector2 _pos;
	private RectTransform _rectTranform;
	
	public void Tween(Vector2 startPos, Vector2 targetPos, float time)
	{
		gameObject.SetActive(true);
		
		_rectTranform = this.GetComponent<RectTransform>();
		
		_rectTranform.anchoredPosition = startPos;
		
		Hashtable ht = new Hashtable();
		
		ht.Add("from", startPos);
		ht.Add("to", targetPos);
		ht.Add("time", time);
		ht.Add("onupdate","UpdateTween");
		ht.Add("easetype", "easeOutCubic");
		ht.Add("oncompletetarget", gameObject);
		ht.Add("oncomplete", "TweenCompleted");
		
		iTween.ValueTo(gameObject, ht);
	}
	
	private void TweenCompleted()
	{
	}
	
	private void UpdateTween(Vector2 pos)
	{
		_rectTranform.anchoredPosition = pos;
	}
}
