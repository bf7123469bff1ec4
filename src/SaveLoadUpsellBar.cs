using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds information in the upsell bar for buying more save slots.
/// </summary>
public class SaveLoadUpsellBar : MonoBehaviour {

    /// <summary>
    /// Filled in by the load/save menu after it creates the bar.
    /// </summary>
    public MultiLanguageComponent UpsellText;
    public Text buttonText;

    /// <summary>
    /// The item bought when the upsell button is pressed.
    /// </summary>
    public Item item;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
