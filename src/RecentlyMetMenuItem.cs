/*
 * A row for a recently met player whose selection lives in a toggle. UpdateItems clears the
 * selection, fills the name and image with an empty message, then sets the country flag from
 * FlagLibrary and the league from the Elo rating.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Holds information about each player icon displayed on the recently met menu.
/// </summary>

public class RecentlyMetMenuItem : ScrollableMenuItemBase {

    [SerializeField]
    private starLeagues stars;
    [SerializeField]
    private Image flag;
    [SerializeField]
    private Toggle Selector;

    public bool IsSelected
    {
        get
        {
            return Selector.isOn;
        }
        set
        {
           Selector.isOn = value;
        }
    } 

    public delegate void voidDelegate(RecentlyMetMenuItem context);
    public static event voidDelegate onvalueChanged;

    public void UpdateItems(string Name, int ELORating, string MainImageID, int CountryID)
    {
        IsSelected = false;

        UpdateItems(Name, string.Empty, MainImageID);
        Update_Flag(CountryID);
        stars.league = ELORating;

    }


    public void Update_Flag(int id)
    {
        flag.sprite = Singleton<FlagLibrary>.Instance.GetSprite(id);
    }

    public override void Update_Name(string Name)
    {
        base.Update_Name(Name);
        // Listeners are cleared before adding, so repeated name updates leave exactly one handler.
        // A click raises the static onvalueChanged with this row.
        ButtonObject.onClick.RemoveAllListeners();
        ButtonObject.onClick.AddListener(() =>
        {
            onvalueChanged(this);
        });
    }

}
