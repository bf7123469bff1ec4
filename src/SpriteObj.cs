/*
 * Serializable pair that ties a string id to a sprite so both can be set in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class SpriteObj{    
    #region properties
    public string id;
    public Sprite sprite;
    #endregion
}
