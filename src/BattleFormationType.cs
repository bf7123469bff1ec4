/*
 * String constants naming the formation types, joined with a numeric suffix in BattleFormationMenu
 * except CUSTOM.
 */
using UnityEngine;

public class BattleFormationType
{
    public const string AGGRESSIVE = "AGGRESSIVE";
    public const string BALANCED = "BALANCED";
    public const string DEFENSIVE = "DEFENSIVE";
    public const string CUSTOM = "CUSTOM";
}
