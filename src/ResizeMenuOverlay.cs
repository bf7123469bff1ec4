using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// Scales the overlay image to cover its parent at the native aspect ratio, cropping on one axis.
/// </summary>
public class ResizeMenuOverlay : MonoBehaviour
{
	public RectTransform MenuOverlay;
	
	private RectTransform localRt;
	
	void Start()
	{
		localRt = gameObject.GetComponent<RectTransform>();
		ResizeManager.OnResize += Resize;
		
		Resize();
	}
	
	// Start runs once; enabled again, the object takes back the resize listener that OnDisable
	// removed, and fits the overlay again.
	void OnEnable()
	{
		if (localRt != null)
		{
			Start();
		}
	}
	
	void OnDisable()
	{
		ResizeManager.OnResize -= Resize;
		StopAllCoroutines();
	}
	
	private void Resize()
	{
		// ajdusting the drawing rects to maximum screen utilization
		MenuOverlay.GetComponent<Image>().SetNativeSize();
		
		// The larger factor wins so both sides reach at least the parent size. Example: a 1000x500
		// parent and a 500x500 image give factors 2 and 1, so the image becomes 1000x1000.
		float widthFactor = localRt.rect.width / MenuOverlay.rect.width ;
		float heightFactor = localRt.rect.height / MenuOverlay.rect.height ;
		
		float finalFactor = widthFactor;
		if(heightFactor > widthFactor)
			finalFactor = heightFactor;
		
		float newWidth  = MenuOverlay.rect.width * finalFactor;
		float newHeight = MenuOverlay.rect.height * finalFactor;
		
		Vector2 newSize = new Vector2(newWidth, newHeight);
		MenuOverlay.sizeDelta = newSize;
	}
}
