/*
 * Story dialog that pages through localized texts for one story number. It shows a Spine character
 * that appears after the menu opens and plays a disappear animation before closing. Text ids are
 * built from the story number and a page index, and each Next click shows one more page until
 * textAmount pages have been shown. Closing waits 0.7 seconds, closes the menu and reports the
 * story number and nextStoryNumber to listeners.
 */
using UnityEngine;
using System.Collections;
using Spine.Unity;

public class StoryMenu : MenuBase
{
    public delegate void StoryClosedDelegate(int storyNumber, int nextStoryNumber);
    public StoryClosedDelegate OnStoryClosed;

    public string titleId = "CAMPAIGN_STORY_TITLE_QUARTERMASTER";
    public int textAmount = 1;
    /// <summary>
    /// -1 makes StoryManager end the session instead of showing another story.
    /// </summary>
    public int nextStoryNumber = -1;
    public bool tutorial = false;

    private MultiLanguageComponent _title;
    private MultiLanguageComponent _text;
    private SkeletonAnimation _skelAnim;

    #region properties
    private int _currentIndex;
    private bool isClosing = false;
    private int _storyNumber;
    #endregion

    #region lifeCycle
    void Start ()
    {
        
    }
	
    void Update()
    {
        
    }
    #endregion

    #region external interface

    /// <summary>
    /// Resets paging and closing on each show and hides the character until the open animation
    /// finishes.
    /// </summary>
    public void Show(int storyNumber)
    {
        Open();
        
        SoundEngine.Instance.PlayAudio("StoryCharacterAppear");
        _storyNumber = storyNumber;

        _currentIndex = 0;
        isClosing = false;
   
        // Child paths are looked up on every show, so the hierarchy must keep Menu/Content/Title
        // and Menu/Content/Text.
        _title = transform.Find("Menu/Content/Title").GetComponent<MultiLanguageComponent>();
        _text = transform.Find("Menu/Content/Text").GetComponent<MultiLanguageComponent>();

        // The character is optional; without a SkeletonAnimation the animation steps are skipped.
        Transform charTransform = transform.Find("Character");
        if (charTransform) {
            _skelAnim = charTransform.GetComponent<SkeletonAnimation>();
        }

        if (_skelAnim) {
            _skelAnim.gameObject.SetActive(false);
        }

        _title.ShowTextWithIds(titleId);

        // Shows page 0 and moves the index to 1.
        ShowNextText();
    }
    
    protected override void OpenCompleted()
    {
        if (_skelAnim) {
            _skelAnim.gameObject.SetActive(true);
            // Appear plays once, then idle is queued to loop after it with no delay.
            _skelAnim.state.SetAnimation(0, "appear", false);
            _skelAnim.state.AddAnimation(0, "idle", true, 0f);            
        }

        base.OpenCompleted();
    }

    public void NextClicked()
    {
        Debug.Log("NextClicked _currentIndex= " + _currentIndex + " textAmount= " + textAmount);
        // Pages run from 0 to textAmount-1; with textAmount 3, the first two clicks show pages 1
        // and 2 and the third click starts closing.
        if (_currentIndex < textAmount) {
            ShowNextText();
        } else {
            // isClosing blocks repeated clicks from starting more close coroutines until the
            // menu is shown again.
            if (!isClosing) {
                StartCoroutine(AnimateClose());
            }
        }
    }

    private void ShowNextText()
    {
        // Story 2, page 1 gives TUTORIAL_TEXT_2_1.
        string id = "TUTORIAL_TEXT_" + _storyNumber + "_" + _currentIndex;

        _text.ShowTextWithIds(id);

        _currentIndex++;
    }

    private IEnumerator AnimateClose()
    {
        isClosing = true;

        if (_skelAnim) {
            _skelAnim.state.SetAnimation(0, "disappear", false);
        }

        SoundEngine.Instance.PlayAudio("StoryCharacterDisappear");

        // Listeners are told only after the wait and Close, so a following story opens after this
        // one has closed.
        yield return new WaitForSeconds(0.7f);
        Close();

        if (OnStoryClosed != null) {
            OnStoryClosed(_storyNumber, nextStoryNumber);
        }
    }
    #endregion
}
