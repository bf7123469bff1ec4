using UnityEngine;
using System.Collections;
using UnityEngine.UI;

// Sets Avatar in an image
public class AvatarScript : MonoBehaviour
{
	private string _avatarId = string.Empty,
	_cachedAvatarId;
	
	private Sprite _cachedAvatarSprite;
	private bool _avatarShown;

	/// <summary>
	/// Stores the id and shows it now if active, otherwise on the next OnEnable.
	/// </summary>
	public void SetImage(string avatarId){
		_avatarId = avatarId;
		_avatarShown  = false;
		if (isActiveAndEnabled){
			ShowAvatar();}
	}

	void OnEnable(){
		if (_avatarId != string.Empty) {
			ShowAvatar();	
		}
	}

	void ShowAvatar(){
		if(_avatarId == null || _avatarId == string.Empty) {return;}
		_avatarShown = true;
		// Load avatar image from Facebook or the avatar image library
		if(_avatarId.Length > 6) {
			// The image is from Facebook
			if (_cachedAvatarId == _avatarId && _cachedAvatarSprite != null) {
				GetComponent<Image>().sprite = _cachedAvatarSprite;
			} else {
				StartCoroutine(SetFacebookImage(_avatarId));
			}
		}
		else {
			// Reusing image from the ItemLibrary for the user avatar
			GetComponent<Image>().sprite = Singleton<ItemLibrary>.Instance.GetSprite(_avatarId, ItemConstants.AVATAR_TYPEID);
		}
		// Remembers the id even before the Facebook download finishes. The cached sprite is never
		// assigned in this class, so the Facebook branch always starts a download.
		_cachedAvatarId = _avatarId;
	}	

	IEnumerator SetFacebookImage(string avatarId) {
		WWW url = new WWW("https://graph.facebook.com/" + avatarId + "/picture?type=large");

		yield return url;

		// A failed download keeps the current image.
		if (!string.IsNullOrEmpty(url.error)) {
			Debug.Log("AvatarScript; SetFacebookImage; download failed: " + url.error);
			yield break;
		}

		// creates a temp image and then assigns it to the profile image
		Rect spriteRect = GetComponent<Image>().sprite.rect;

		Texture2D textFb2 = new Texture2D((int)spriteRect.width, (int)spriteRect.height, TextureFormat.RGB24, false);
		url.LoadImageIntoTexture(textFb2);
		Debug.Log("SetFacebookImage = " + avatarId + " textFb2= " + textFb2 + " " + GetComponent<Image>().sprite);

		// If the downloaded picture is smaller than the current sprite, the whole picture is used
		// instead of cropping it to the old rect.
		if(textFb2.width<spriteRect.width || textFb2.height<spriteRect.height){
			Debug.LogError("FACEBOOK IMAGE IS TOO SMALL");
			GetComponent<Image>().sprite = Sprite.Create(textFb2, new Rect(Vector2.zero, new Vector2(textFb2.width, textFb2.height)) , Vector2.zero);
		} else {
			GetComponent<Image>().sprite = Sprite.Create(textFb2, GetComponent<Image>().sprite.rect , Vector2.zero);
		}
	}
}
