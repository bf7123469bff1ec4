/*
 * Runs a chain of story menus found among its children. It subscribes to the close event of each
 * child StoryMenu. When one closes, it shows the next story number, or raises OnStorySessionEnded
 * if that number is -1. Showing a story closes the current one first.
 */
using UnityEngine;

public class StoryManager : MonoBehaviour
{
    public delegate void StoryNextDelegate(int storyNumber);
    public delegate void StoryEndedDelegate();
    public StoryEndedDelegate OnStorySessionEnded;

    #region properties
    private StoryMenu currStoryMenu;
    #endregion

    #region lifeCycle

    void Awake ()
    {
        HandleListeners(true);
    }

    void OnDestroy()
    {
        HandleListeners(false);
    }	

    void Update ()
    {
        
    }
    #endregion

    #region external interface

    private void HandleListeners(bool add)
    {
        if (add) {
            // Only direct children present at Awake are scanned, so menus added later are not
            // subscribed.
            for (int i = 0; i < transform.childCount; i++) {
                StoryMenu storyMenu = transform.GetChild(i).GetComponent<StoryMenu>();
                if(storyMenu != null){
                    storyMenu.OnStoryClosed += StoryClosed;
                }
            }
        }
        else {
            // Unsubscribing rescans the current direct children in the same way.
            for (int i = 0; i < transform.childCount; i++) {
                StoryMenu storyMenu = transform.GetChild(i).GetComponent<StoryMenu>();
                if(storyMenu != null){
                    storyMenu.OnStoryClosed -= StoryClosed;
                }
            }
        }
    }

    private void StoryClosed(int storyNumber, int nextStoryNumber)
    {
        if(nextStoryNumber != -1){
            ShowStoryMenu(nextStoryNumber);
        }else if(OnStorySessionEnded != null){
            OnStorySessionEnded();
        }
    }

    public void ShowStoryMenu(int storyNumber)
    {
        // The previous menu is closed even when the same number is shown again.
        if(currStoryMenu != null){
            currStoryMenu.Close();
        }

        Debug.Log("############## ShowStoryMenu " + storyNumber);
        // The child name is StoryMenu_ plus the number, so 3 gives StoryMenu_3; a child without a
        // StoryMenu component leaves currStoryMenu null and nothing is shown.
        currStoryMenu = transform.FindChild("StoryMenu_" + storyNumber).GetComponent<StoryMenu>();
        if(currStoryMenu != null){
            currStoryMenu.Show(storyNumber);
        }
    }
    #endregion    
}
