using UnityEngine;

/// <summary>
/// Lays its shown children out in rows of columns cells from the top, and sizes itself to hold them,
/// so its scroll view can scroll them. It lays them out when their number changes, or at once on
/// ForceUpdate.
/// </summary>
public class CustomGrid : MonoBehaviour
{
	public Vector2 cellSize = new Vector2(1000f, 150f);
	public int columns = 1;

	private int _laidOut = -1;

	void LateUpdate()
	{
		if (ShownChildren() != _laidOut)
		{
			ForceUpdate();
		}
	}

	public void ForceUpdate()
	{
		RectTransform rect = GetComponent<RectTransform>();
		int index = 0;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			int column = index % columns, row = index / columns;
			((RectTransform)child).anchoredPosition = new Vector2((column - (columns - 1) / 2f) * cellSize.x, -(row + 0.5f) * cellSize.y);
			index++;
		}
		_laidOut = index;
		rect.sizeDelta = new Vector2(rect.sizeDelta.x, Mathf.CeilToInt(index / (float)columns) * cellSize.y);
	}

	private int ShownChildren()
	{
		int shown = 0;
		foreach (Transform child in transform)
		{
			if (child.gameObject.activeSelf)
			{
				shown++;
			}
		}
		return shown;
	}
}
