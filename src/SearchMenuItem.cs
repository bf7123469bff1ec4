/*
 * A country row whose selection lives in a toggle.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Held information about each country to search for.
/// </summary>
public class SearchMenuItem : ScrollableMenuItemBase {

    [SerializeField]
    private Toggle Selector;

    public bool IsSelected
    {
        get
        {
          return  Selector.isOn;
        }
        set
        {
            Selector.isOn = value;
        }
    } 

    public delegate void voidDelegate(SearchMenuItem context);
    public static event voidDelegate onvalueChanged;


    public override void Update_Name(string Name)
    {
        base.Update_Name(Name);
        // Each name update replaces all click listeners with one that raises the static
        // onvalueChanged for this row.
        ButtonObject.onClick.RemoveAllListeners();
        ButtonObject.onClick.AddListener(() =>
        {
            onvalueChanged(this);
        });
    }
}
