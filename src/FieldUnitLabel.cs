/*
 * Places a UI Text at an inspector offset on wake, then shows a rank label on it or hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class FieldUnitLabel : MonoBehaviour
{
	public int textX;
	public int textY;
	public Text text;

	void Awake ()
	{
		text.transform.localPosition = new Vector3(textX, textY, 0);
	}

	public void ShowRank (int rank)
	{
		text.gameObject.SetActive(true);
		text.text = StrategoUtil.GetRankLabel(rank);
	}
	
	public void HideRank ()
	{
		text.gameObject.SetActive(false);
	}
}
