/*
 * Plays a timed battle cut-in between two units. ShowAttackAnimation stores the result array,
 * colors the side backgrounds, spawns a pooled Spine unit for each side with the human player's
 * unit mirrored on the left, and starts several coroutines that share one clock. Those coroutines
 * run the text reveals, the attack animations and the winner fade, and the fade then schedules a
 * shrink tween whose completion calls ClosePressed. ClosePressed returns the units to the pool,
 * reports the stored result through OnMenuClosed and resets the text objects for the next show.
 * Only element 3 of the result array is read: 0 is handled as its own case, and 1 and 2 are
 * compared against the initiator's player id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class AttackAnimationMenu : MenuBase
{
    /// <summary>
    /// Invoked from ClosePressed after the units are despawned, receiving the array that was given
    /// to ShowAttackAnimation; it may be left null because ClosePressed checks it first.
    /// </summary>
    public MenuClosedDelegate OnMenuClosed;

    public delegate void MenuClosedDelegate(int[] result);

    /// <summary>
    /// Active only when the initiator's player id equals the outcome code (1 with 1, 2 with 2); see
    /// SetBackgrounds.
    /// </summary>
    public GameObject redBg;
    public GameObject blueBg;
    /// <summary>
    /// SetBackgrounds activates one left and one right image from these four, chosen by human
    /// player id, and hides the other two.
    /// </summary>
    public Image redLeftBg;
    public Image redRightBg;
    public Image blueLeftBg;
    public Image blueRightBg;
    public GameObject sunBeams;

    public MultiLanguageComponent leftUnitTxt;
    public MultiLanguageComponent leftRankTxt;
    public MultiLanguageComponent rightUnitTxt;
    public MultiLanguageComponent rightRankTxt;
    public MultiLanguageComponent vsTxt;
    public MultiLanguageComponent resultTxt;

    /// <summary>
    /// The left and right images picked by SetBackgrounds; tweenOnUpdateCallBack writes the fading
    /// alpha into both, so they must be assigned before ShowWinnerBackground runs.
    /// </summary>
    private Image _coloredLeftBg;
    private Image _coloredRightBg;

    /// <summary>
    /// Held from ShowAttackAnimation until ClosePressed hands it to OnMenuClosed; SetBackgrounds,
    /// ShowTextAnimation and ShowWinnerBackground read only index 3.
    /// </summary>
    private int[] _result;

    /// <summary>
    /// White colors whose alpha the tween callbacks overwrite; Color is a struct, so each callback
    /// edits the field and then assigns it back to its Text.
    /// </summary>
    private Color _rightTextColor = new Color(1, 1, 1, 1);
    private Color _rightTextBottomColor = new Color(1, 1, 1, 1);

    private Color _leftTextColor = new Color(1, 1, 1, 1);
    private Color _leftTextBottomColor = new Color(1, 1, 1, 1);

    /// <summary>
    /// Alpha carrier for the background fade, set back to 1 in ShowWinnerBackground before each
    /// fade starts.
    /// </summary>
    private Color _color = new Color(1, 1, 1, 1);

    public void Show()
    {
        Open();
    }

    public override void Close()
    {
        base.Close();
    }

    public override void ClosePressed()
    {
        // Each Spine unit under the menu is returned to its setup pose and has its coroutines
        // stopped before going back to the pool, so a reused unit does not carry the last pose or
        // pending steps.
        SkeletonAnimation[] units = GetComponentsInChildren<SkeletonAnimation>();

        for (int i = 0, s = units.Length; i < s; i++)
        {
            units[i].GetComponent<UnitAnimationScript>().SetToSetupPose();
            units[i].GetComponent<UnitAnimationScript>().StopAllCoroutines();
            Singleton<ResourcePool>.Instance.Despawn(units[i].gameObject);
        }

        // The callback runs before the text reset and Close below, so a handler sees the menu
        // still open.
        if (OnMenuClosed != null)
            OnMenuClosed(_result);

        ResetGameObjects();
        // Stops any sequence coroutines still pending, which matters if this runs before the timed
        // sequence has finished.
        StopAllCoroutines();
        Close();
    }

    public void ShowAttackAnimation(UnitScript initiatingUnit, UnitScript recievingUnit, int[] result, bool isTutorial = false)
    {
        // Positions are in the menu's local space; units are scaled by 107, and the left unit gets
        // a negative x scale so it is mirrored.
        Show();
        GameObject unit;
        Vector3 scale = new Vector3(107, 107, 1);
        Vector3 leftPos = new Vector3(-246, -68, -10);
        Vector3 rightPos = new Vector3(249, -68, -10);

        // For a profile whose unitStyleId is 228 both units sit higher, at y -9 instead of -68;
        // without profile data the default positions stay.
        if (MultiplayerManager.Profiles.UserProfileData != null)
        {
            if (MultiplayerManager.Profiles.UserProfileData.unitStyleId == 228)
            {
                leftPos = new Vector3(-246, -9, -10);
                rightPos = new Vector3(249, -9, -10);
            }
        }

        // Must be assigned before SetBackgrounds, which reads _result[3].
        _result = result;
        Vector3 newScale;
        bool isPlayer = false;

        SetBackgrounds(initiatingUnit, recievingUnit);

        // isPlayer picks the sides: when the human initiated, the initiator goes left and the
        // receiver right, otherwise the reverse. The left side shows its text at once; the right
        // side plays a 0.53 s appear animation and reveals its text later.
        if (initiatingUnit.infoObject.playerId == GameModel.Instance.HumanPlayerId)
        {
            isPlayer = true;
        }

        if (initiatingUnit != null)
        {
            unit = StrategoUtil.GetUnit(initiatingUnit.infoObject.rank, initiatingUnit.infoObject.color);
            unit.transform.parent = menu.transform;
            unit.transform.localScale = scale;
            unit.GetComponent<UnitAnimationScript>().SetToSetupPose();

            if (isPlayer)
            {
                unit.transform.localPosition = leftPos;
                newScale = unit.transform.localScale;
                newScale.x *= -1;
                unit.transform.localScale = newScale;

                leftUnitTxt.ShowTextWithIds("UNIT_" + initiatingUnit.infoObject.rank, new LanguageObject(true, string.Empty, string.Empty));
                // Ranks 11, 0 and 1 get an empty rank line; any other rank fills [rankid] with
                // GetRankLabel, so rank 5 shows RANK_ID with the label for 5.
                if (initiatingUnit.infoObject.rank != 11 && (int)initiatingUnit.infoObject.rank != 0 && (int)initiatingUnit.infoObject.rank != 1)
                {
                    leftRankTxt.ShowTextWithIds("RANK_ID", new LanguageObject(true, "[rankid]", StrategoUtil.GetRankLabel(initiatingUnit.infoObject.rank)));
                }
                else
                {
                    leftRankTxt.ShowText(string.Empty);
                }
            }
            else
            {
                unit.transform.localPosition = rightPos;
                // The 0.53 s here matches the wait in ShowRightTextAnimation, so the right text
                // fades in once the unit has appeared.
                unit.GetComponent<UnitAnimationScript>().AppearAnimation(0.53f);
                SoundEngine.Instance.PlayAudio("BattleUnitMeetsUnit");
                StartCoroutine(ShowRightTextAnimation((int)initiatingUnit.infoObject.rank));
                
                rightUnitTxt.ShowTextWithIds("UNIT_" + initiatingUnit.infoObject.rank, new LanguageObject(true, string.Empty, string.Empty));
                if (initiatingUnit.infoObject.rank != 11 && (int)initiatingUnit.infoObject.rank != 0 && (int)initiatingUnit.infoObject.rank != 1)
                {
                    rightRankTxt.ShowTextWithIds("RANK_ID", new LanguageObject(true, "[rankid]", StrategoUtil.GetRankLabel(initiatingUnit.infoObject.rank)));
                }
                else
                {
                    rightRankTxt.ShowText(string.Empty);
                }
            }

            // Each unit gets its own coroutine with its own rank first and the opponent's second;
            // initiator true marks the attacking side.
            StartCoroutine(DelayedAttackAnimation(unit, result[3], true, (int)initiatingUnit.infoObject.rank, (int)recievingUnit.infoObject.rank));
        }

        if (recievingUnit != null)
        {
            unit = StrategoUtil.GetUnit(recievingUnit.infoObject.rank, recievingUnit.infoObject.color);
            unit.transform.parent = menu.transform;
            unit.transform.localScale = scale;
            unit.GetComponent<UnitAnimationScript>().SetToSetupPose();

            if (!isPlayer)
            {
                unit.transform.localPosition = leftPos;
                newScale = unit.transform.localScale;
                newScale.x *= -1;
                unit.transform.localScale = newScale;

                leftUnitTxt.ShowTextWithIds("UNIT_" + recievingUnit.infoObject.rank, new LanguageObject(true, string.Empty, string.Empty));
                if (recievingUnit.infoObject.rank != 11 && (int)recievingUnit.infoObject.rank != 0 && (int)recievingUnit.infoObject.rank != 1)
                {
                    leftRankTxt.ShowTextWithIds("RANK_ID", new LanguageObject(true, "[rankid]", StrategoUtil.GetRankLabel(recievingUnit.infoObject.rank)));
                }
                else
                {
                    leftRankTxt.ShowText(string.Empty);
                }
            }
            else
            {
                unit.transform.localPosition = rightPos;
                unit.GetComponent<UnitAnimationScript>().AppearAnimation(0.53f);
                SoundEngine.Instance.PlayAudio("BattleUnitMeetsUnit");
                StartCoroutine(ShowRightTextAnimation((int)recievingUnit.infoObject.rank));
                rightUnitTxt.ShowTextWithIds("UNIT_" + recievingUnit.infoObject.rank, new LanguageObject(true, string.Empty, string.Empty));
                if (recievingUnit.infoObject.rank != 11 && (int)recievingUnit.infoObject.rank != 0 && (int)recievingUnit.infoObject.rank != 1)
                {
                    rightRankTxt.ShowTextWithIds("RANK_ID", new LanguageObject(true, "[rankid]", StrategoUtil.GetRankLabel(recievingUnit.infoObject.rank)));
                }
                else
                {
                    rightRankTxt.ShowText(string.Empty);
                }
            }

            // Same call for the receiving unit, with initiator false and the two ranks swapped.
            StartCoroutine(DelayedAttackAnimation(unit, result[3], false, (int)recievingUnit.infoObject.rank, (int)initiatingUnit.infoObject.rank));
        }

        StartCoroutine(ShowTextAnimation(initiatingUnit, result[3]));
    }

    private IEnumerator PlayUnitBattleSound(string soundName, float delay)
    {
        // Waits the given delay in seconds, logs the name, then plays that clip through
        // SoundEngine.
        yield return new WaitForSeconds(delay);
        Debug.Log("PlayUnitBattleSound soundName= " + soundName);
        SoundEngine.Instance.PlayAudio(soundName);
    }

    private void SetBackgrounds(UnitScript initiatingUnit, UnitScript recievingUnit)
    {
        // Initiator player id 2 with _result[3] 2 turns redBg on; player id 1 with outcome 2, or
        // any outcome 0, turns it off.
        if ((initiatingUnit.infoObject.playerId == 1 && _result[3] == 1) ||
            (initiatingUnit.infoObject.playerId == 2 && _result[3] == 2))
        {
            redBg.SetActive(true);
		}
		else
		{
			redBg.SetActive(false);
		}

		redLeftBg.gameObject.SetActive(false);
		blueLeftBg.gameObject.SetActive(false);
		redRightBg.gameObject.SetActive(false);
		blueRightBg.gameObject.SetActive(false);

        // Human player 1 gets red on the left and blue on the right; any other id gets blue on the
        // left and red on the right.
        if (GameModel.Instance.HumanPlayerId == 1)
        {
            _coloredLeftBg = redLeftBg;
            _coloredRightBg = blueRightBg;
        }
        else
        {
            _coloredLeftBg = blueLeftBg;
            _coloredRightBg = redRightBg;
        }

        // Stops value tweens still running on this object from an earlier show, so an old fade
        // cannot lower the alpha that is restored to 1 just below.
        iTween.Stop(gameObject);
        _coloredLeftBg.color = new Color(1, 1, 1, 1);
        _coloredLeftBg.gameObject.SetActive(true);

        _coloredRightBg.color = new Color(1, 1, 1, 1);
        _coloredRightBg.gameObject.SetActive(true);
    }

    private void ResetGameObjects()
	{
        // Hides the texts the coroutines activate so the next show starts with them hidden. It
        // also restores full alpha on the left texts, which ShowRightTextAnimation fades to 0; the
        // right texts need no reset because that coroutine sets their alpha itself.
        vsTxt.gameObject.SetActive(false);

        rightUnitTxt.gameObject.SetActive(false);
        rightRankTxt.gameObject.SetActive(false);

        resultTxt.gameObject.SetActive(false);

        leftUnitTxt.GetComponent<Text>().color = new Color(1, 1, 1, 1);
        leftRankTxt.GetComponent<Text>().color = new Color(1, 1, 1, 1);
    }

    private IEnumerator DelayedAttackAnimation(GameObject unitGO, int result, bool initiator, int currentRank, int enemyRank)
    {
        // The 0.76 s delay lets the 0.53 s appear animation finish first; 0.9 s after the attack
        // animation starts, ShowWinnerBackground runs, once for each unit that was spawned.
        yield return new WaitForSeconds(0.76f);
        unitGO.GetComponent<UnitAnimationScript>().SetAnimation(result, initiator, currentRank, enemyRank);

        yield return new WaitForSeconds(0.9f);
        ShowWinnerBackground();
    }

    private IEnumerator ShowTextAnimation(UnitScript initiatingUnit, int result)
    {
        yield return new WaitForSeconds(0.2f);
        vsTxt.gameObject.SetActive(true);
        vsTxt.ShowTextWithIds("VS", null);
        // VS starts at zero scale and pops to full size with an overshooting ease.
        vsTxt.transform.localScale = new Vector3(0, 0, 1);
        Hashtable _objTable = new Hashtable();
        _objTable.Add("scale", Vector3.one);
        _objTable.Add("time", 0.23f);
        _objTable.Add("easetype", iTween.EaseType.easeOutBack);
        iTween.ScaleTo(vsTxt.gameObject, _objTable);

        yield return new WaitForSeconds(1.5f);
        resultTxt.gameObject.SetActive(true);

        // Here result equals _result[3], and 0 shows result_0. result_1 is shown when the human
        // initiated with outcome 1 or the other player initiated with outcome 2; a human initiator
        // with outcome 2 falls through to result_2.
        if (result == 0)
        {
            resultTxt.ShowTextWithIds("result_" + result, null);
        }
        else if ((initiatingUnit.infoObject.playerId == GameModel.Instance.HumanPlayerId && _result[3] == 1) || (initiatingUnit.infoObject.playerId != GameModel.Instance.HumanPlayerId && _result[3] == 2))
        {
            resultTxt.ShowTextWithIds("result_" + 1, null);
        }
        else
        {
            resultTxt.ShowTextWithIds("result_" + 2, null);
        }

        resultTxt.transform.localScale = new Vector3(0, 0, 1); ;
        _objTable = new Hashtable();
        _objTable.Add("scale", Vector3.one);
        _objTable.Add("time", 0.2f);
        _objTable.Add("easetype", iTween.EaseType.easeOutBack);
        iTween.ScaleTo(resultTxt.gameObject, _objTable);
    }

    private IEnumerator ShowRightTextAnimation(int rank)
    {
        yield return new WaitForSeconds(0.53f);

        rightUnitTxt.gameObject.SetActive(true);
        rightRankTxt.gameObject.SetActive(true);

        // ShowAttackAnimation already set this text; here it is made visible but fully
        // transparent, then faded in over 0.23 s through tweenRightTextOnUpdateCallBack.
        rightUnitTxt.ShowTextWithIds("UNIT_" + rank, new LanguageObject(true, string.Empty, string.Empty));
        _rightTextColor.a = 0;
        rightUnitTxt.GetComponent<Text>().color = _rightTextColor;

        if (rank != 11 && (int)rank != 0 && (int)rank != 1)
        {
            rightRankTxt.ShowTextWithIds("RANK_ID", new LanguageObject(true, "[rankid]", StrategoUtil.GetRankLabel(rank)));
        }
        else
        {
            rightRankTxt.ShowText(string.Empty);
        }
        _rightTextBottomColor.a = 0;
        rightRankTxt.GetComponent<Text>().color = _rightTextBottomColor;

        // iTween calls the named method on this object by string each frame with the interpolated
        // value, so renaming a callback breaks the tween without a compile error.
        iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", 0.23f,
        "onupdatetarget", gameObject, "onupdate", "tweenRightTextOnUpdateCallBack",
        "easetype", iTween.EaseType.linear));

        yield return new WaitForSeconds(0.33f);

        iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", 0.23f,
        "onupdatetarget", gameObject, "onupdate", "tweenRightTextBottomOnUpdateCallBack",
        "easetype", iTween.EaseType.linear));

        // oriPos is read before the move, so the rank line starts 45 units above its resting place
        // and slides back to that exact spot while it fades in.
        Vector3 oriPos = rightRankTxt.transform.localPosition;
        Vector3 newPos = rightRankTxt.transform.localPosition;
        newPos.y += 45;
        rightRankTxt.transform.localPosition = newPos;
        Hashtable item = new Hashtable();
        item.Add("position", oriPos);
        item.Add("time", 0.23f);
        item.Add("islocal", true);
        item.Add("easetype", iTween.EaseType.linear);
        iTween.MoveTo(rightRankTxt.gameObject, item);

        yield return new WaitForSeconds(0.75f);

        // After 0.75 s all four side texts fade out together, including the left ones that were
        // shown at full alpha.
        iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, "to", 0.0f, "time", 0.23f,
        "onupdatetarget", gameObject, "onupdate", "tweenRightTextOnUpdateCallBack",
        "easetype", iTween.EaseType.linear));

        iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, "to", 0.0f, "time", 0.23f,
        "onupdatetarget", gameObject, "onupdate", "tweenRightTextBottomOnUpdateCallBack",
        "easetype", iTween.EaseType.linear));

        iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, "to", 0.0f, "time", 0.23f,
        "onupdatetarget", gameObject, "onupdate", "tweenLeftTextOnUpdateCallBack",
        "easetype", iTween.EaseType.linear));

        iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, "to", 0.0f, "time", 0.23f,
        "onupdatetarget", gameObject, "onupdate", "tweenLeftTextBottomOnUpdateCallBack",
        "easetype", iTween.EaseType.linear));
    }

    /// <summary>
    /// Each text has its own stored color, so the name and rank lines on each side fade
    /// independently.
    /// </summary>
    private void tweenRightTextOnUpdateCallBack(float newValue)
    {
        _rightTextColor.a = newValue;
        rightUnitTxt.GetComponent<Text>().color = _rightTextColor;
    }

    private void tweenRightTextBottomOnUpdateCallBack(float newValue)
    {
        _rightTextBottomColor.a = newValue;
        rightRankTxt.GetComponent<Text>().color = _rightTextBottomColor;
    }

    private void tweenLeftTextOnUpdateCallBack(float newValue)
    {
        _leftTextColor.a = newValue;
        leftUnitTxt.GetComponent<Text>().color = _leftTextColor;
    }

    private void tweenLeftTextBottomOnUpdateCallBack(float newValue)
    {
        _leftTextBottomColor.a = newValue;
        leftRankTxt.GetComponent<Text>().color = _leftTextBottomColor;
    }

    private IEnumerator CloseAttackMenu()
    {
        // 2.3 s after the winner fade starts, the menu shrinks to zero over 0.15 s, and iTween
        // then calls ClosePressed on this object by name.
        yield return new WaitForSeconds(2.3f);
        Hashtable _objTable = new Hashtable();
        _objTable.Add("scale", new Vector3(0.0f, 0.0f, 1.0f));
        _objTable.Add("time", 0.15f);
        _objTable.Add("oncomplete", "ClosePressed");
        _objTable.Add("oncompletetarget", gameObject);
        _objTable.Add("easetype", iTween.EaseType.easeInBack);
        iTween.ScaleTo(menu, _objTable);
        SoundEngine.Instance.PlayAudio("BattleUnitDisappears");
    }

    private void ShowWinnerBackground()
    {
        // Outcome 0 skips the fade and leaves both side backgrounds opaque; the close is scheduled
        // in either case.
        if (_result[3] != 0)
        {
            _color.a = 1.0f;

            iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, "to", 0.0f, "time", 0.3f,
                "onupdatetarget", gameObject, "onupdate", "tweenOnUpdateCallBack",
                "easetype", iTween.EaseType.linear));
        }

        StartCoroutine(CloseAttackMenu());
    }

    /// <summary>
    /// Writes the same alpha into both chosen side images, so they fade in step.
    /// </summary>
    private void tweenOnUpdateCallBack(float newValue)
    {
        _color.a = newValue;
        _coloredLeftBg.color = _color;
        _coloredRightBg.color = _color;
    }
}
