/*
 * Dot that starts empty on Awake and switches to its filled look on FillDot; it has no call that
 * empties it again.
 */
using UnityEngine;

public class ProgressDot : MonoBehaviour {

    public GameObject EmptyDot;
    public GameObject FilledDot;

    void Awake() {
        FilledDot.SetActive(false);
        EmptyDot.SetActive(true);
    }

    public void FillDot() {
        FilledDot.SetActive(true);
        EmptyDot.SetActive(false);
    }
}
