/*
 * Ids of the two game variations checked by battle and setup code.
 */
using UnityEngine;

public class GameVariationId {
    public const int QUICK_BATTLE = 11;
    public const int BATTLE = 9;
}
