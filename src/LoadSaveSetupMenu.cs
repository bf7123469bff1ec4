/*
 * Runs the load/save setup menu, which has one row per board setup from the setup handler, a bar
 * that sells more slots, and a list of slot shop items. Show(Mode, ...) sets the mode, the id of
 * the row to preselect and, for saving, the unit setup. It then calls OnDataUpdate to rebuild and
 * reselect the rows, and ShowSlotShopItems to open the menu. Row clicks, clears and name edits
 * arrive through static events on LoadSaveSetupMenuItem, and selection and name validity decide
 * whether the submit button is interactable. OnSubmit loads or saves the selected row through the
 * setup handler and closes the menu.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Controls the loading and saving of setups together with the load/save menu UI
/// </summary>
public class LoadSaveSetupMenu : ScrollAbleMenuBase {


    #region Delegates

    /// <summary>
    /// Raised with the item of a pressed shop row or of the upsell bar. Nothing happens when no
    /// listener is attached.
    /// </summary>
    public delegate void ItemPressedDelegate(Item item);
    public ItemPressedDelegate OnItemPressed;

    public delegate void LoadSaveMenuCloseDelegate();
    public LoadSaveMenuCloseDelegate OnLoadSaveMenuClose;

    #endregion
    public enum Mode
    {
        Load,
        Save
    }

    /// <summary>
    /// Set only by Show(Mode, ...). OnObjectSelected and OnSubmit branch on it.
    /// </summary>
    private Mode CurrentMode;

    [SerializeField]
    private Text noResults;
    [SerializeField]
    private Button InviteButton;
    [SerializeField]
    private Text InviteButtonText;
    [SerializeField]
    private Text TimerText; 
    [SerializeField]
    private Text Title;
    [SerializeField]
    private Sprite InviteButtonActive;
    [SerializeField]
    private Sprite InviteButtonInActive;


    [SerializeField]
    protected Transform scrollContentShopItems;

    public SaveLoadUpsellBar UpsellBar;
    private SaveLoadUpsellBar newUpsellBar;

    private LoadSaveSetupMenuItem Selected;
    /// <summary>
    /// Unit setup handed to Show in Save mode and passed on to SaveBoardSetup. Load mode leaves the
    /// previous value in place.
    /// </summary>
    private List<UnitInfoObject> unitSetup; 

    // the setup the player is currently playing on
    private int currentSelectedID;
   
    private bool _initialized = false;

    protected override void Awake()
    {
        base.Awake();
        // The row events are static, so every row reports to this menu. They are removed again in
        // OnDestroy so that a destroyed menu is no longer called.
        LoadSaveSetupMenuItem.onClicked += OnObjectSelected;
        LoadSaveSetupMenuItem.onClear += onClearSlot;
        LoadSaveSetupMenuItem.onInputfieldEditEnd += LoadSaveSetupMenuItem_onInputfieldEditEnd;
        LoadSaveSetupMenuItem.onInputfieldValueChanged += LoadSaveSetupMenuItem_onInputfieldValueChanged;
    }

    // Use this for initialization
    void Start () {
        // Any change to the handler's setup list rebuilds the rows through
        // OnBoardSetupListChanged.
        MultiplayerManager.BoardSetupHanlder.OnBoardSetupListChanged += OnBoardSetupListChanged;
    }
	

    public void OnDestroy()
    {
        LoadSaveSetupMenuItem.onClicked -= OnObjectSelected;
        LoadSaveSetupMenuItem.onClear -= onClearSlot;
        LoadSaveSetupMenuItem.onInputfieldEditEnd -= LoadSaveSetupMenuItem_onInputfieldEditEnd;
        LoadSaveSetupMenuItem.onInputfieldValueChanged -= LoadSaveSetupMenuItem_onInputfieldValueChanged;
        MultiplayerManager.BoardSetupHanlder.OnBoardSetupListChanged -= OnBoardSetupListChanged;

        _Debug.NLog(this, "OBJECT DESTORED!", _Debug.Level.Info);
    }

    private void OnBoardSetupListChanged(List<BoardSetupItem> boardSetupList)
    {
        OnDataUpdate();
    }
   

    // Update is called once per frame
    public void Update ()
    {
        // Redrawn every frame from the battle's setup timer. The time left is truncated to an int
        // before it is formatted.
        TimerText.text = util.StringUtils.timeString((int)MultiplayerManager.Battle.setupTimer.GetTimeLeft());
    }

    public override void Show()
    {
        // Rows are rebuilt before the menu is shown, so it opens with current data.
        OnDataUpdate();
        base.Show();
        ApiManager.AnalyticsAPI.Track("Flow:SetupSlotShopMenu:Show",1);
    }

    protected void ShopItemPressed(Item item)
    {
        Debug.Log("ShopItemPressed; id = " + item.itemId);
        if (OnItemPressed != null)
        {
            OnItemPressed(item);
        }
    }

    public void OnDataUpdate()
    {
        Debug.Log("OnDataUpdate LoadSaveMenu");
        // An empty or null setup list leaves the menu untouched: the rows, the selection and the
        // no-results text all keep their previous state.
        if (MultiplayerManager.BoardSetupHanlder.BoardSetupList != null && MultiplayerManager.BoardSetupHanlder.BoardSetupList.Count != 0)
        {
            List<BoardSetupItem> itemData = MultiplayerManager.BoardSetupHanlder.BoardSetupList;
            if (itemData == null)
            {
                noResults.gameObject.SetActive(true);
                return;
            }
            noResults.gameObject.SetActive(false);

            // Every pooled row is parked in the inactive container first, and AddNewObject then
            // takes parked rows back one at a time. With 3 pooled rows and 2 setups, two rows are
            // reused and one stays parked.
            foreach (LoadSaveSetupMenuItem item in ObjectsPool)
            {
                item.transform.SetParent(InactiveContainer, false);
            }

            if (newUpsellBar != null)
            {
                // The old upsell bar is destroyed after a delay. AddUpsellBar at the end puts a
                // new one under the active container.
                Destroy(newUpsellBar.gameObject, 0.1f);
            }

            for (int i = 0; i < itemData.Count; i++)
            {
                AddNewObject(itemData[i]);
            }

            // Reapplies the selection by row id with forceUpdate, so a reused row still ends up
            // selected. An id of -1 means there is no row to preselect, and the selection is
            // cleared.
            if (currentSelectedID != -1)
            {
                for (int i = 0; i < itemData.Count; i++)
                {
                    if (currentSelectedID == ObjectsPool[i].id)
                    {
                        OnObjectSelected((LoadSaveSetupMenuItem)ObjectsPool[i], true);
                    }
                }
            }
            else
            {
                OnObjectSelected(null, true);
            }

            // Rows still parked were not needed for this data, so they leave the pool and are
            // destroyed after 0.1 seconds. Because the destroy is deferred, the children stay in
            // the container during the loop and the indices stay valid.
            for (int i = 0; i < InactiveContainer.childCount; i++)
            {
                ObjectsPool.Remove(InactiveContainer.GetChild(i).GetComponent<LoadSaveSetupMenuItem>());
                Destroy(InactiveContainer.GetChild(i).gameObject, 0.1f);
            }

            AddUpsellBar();
            
        }
    }

    /// <summary>
    /// Reuses the first parked row of the pool when there is one (a row dropped from the pool waits
    /// there for its delayed destroy); only a new instance is added to the pool, since a reused row
    /// is already in it.
    /// </summary>
    protected void AddNewObject(BoardSetupItem d)
    {
        GameObject NewObject;
        LoadSaveSetupMenuItem lObject;
        Transform parked = InactiveContainer.Cast<Transform>().FirstOrDefault(t => ObjectsPool.Contains(t.GetComponent<LoadSaveSetupMenuItem>()));
        if (parked == null)
        {
            NewObject = Instantiate(ItemParent);
            NewObject.transform.SetParent(ActiveContainer, false);
            NewObject.SetActive(true);
            lObject = NewObject.GetComponent<LoadSaveSetupMenuItem>();
            //set content of each object;
            lObject.UpdateItems(d, d.name, d.isNew, d.itemId);
            ObjectsPool.Add(lObject);
        }
        else
        {
            NewObject = parked.gameObject;
            NewObject.transform.SetParent(ActiveContainer, false);
            lObject = NewObject.GetComponent<LoadSaveSetupMenuItem>();
            lObject.UpdateItems(d, d.name, d.isNew, d.itemId);
        }
    }


    private void AddUpsellBar()
    {
        // The bar is parented after the setup rows, so it sits last under the active container.
        newUpsellBar = Instantiate(UpsellBar);
      
        newUpsellBar.transform.SetParent(ActiveContainer, false);
        newUpsellBar.gameObject.SetActive(true);

        List<BoardSetupSlotItem> boardSetupSlotItems = ItemHandler.Instance.SlotItems;
        // An empty SlotItems list makes this index throw. The bar's button shows this item's cost.
        Item item = boardSetupSlotItems[0]; // because we only have one item

        newUpsellBar.item = item;
        newUpsellBar.buttonText.text = item.cost.ToString();
    }

    public void OnUpsellButtonClicked()
    {
        // Before any rebuild has created a bar, the click is ignored.
        if (newUpsellBar != null)
        {
            ShopItemPressed(newUpsellBar.item);
        }
        
    }

    public void OnSubmit()
    {
        Debug.Log("<color=#cyan>!!SUBMIT PRESSED!!</color>");
        // Submit only logs when no row is selected.
        if (Selected)
        {
            // Load mode passes the selected row's setup item to GetBoardSetups, and Save mode
            // passes it together with the unit setup given to Show. Both then close the menu,
            // which raises OnLoadSaveMenuClose.
            if (CurrentMode == Mode.Load)
            {
                Debug.Log("loaded a setup");
                MultiplayerManager.BoardSetupHanlder.GetBoardSetups(Selected.boardSetupItem);
                Close();
            }
            else if (CurrentMode == Mode.Save)
            {
                Debug.Log("Saved Setup named: " + Selected.boardSetupItem.name + " id= " + Selected.boardSetupItem.itemId);
                MultiplayerManager.BoardSetupHanlder.SaveBoardSetup(Selected.boardSetupItem, unitSetup);
                Close();
            }
            else
            {
                _Debug.NLog(this, "no currentmode!!", _Debug.Level.Info);
            }
        }
        else
        {
            _Debug.NLog(this, "No Selected Object", _Debug.Level.Info);
        }
    }

    #region UPSELL BAR
    // shows the list with the slot shop items
    public void ShowSlotShopItems()
    {
        // The shop rows are built once per menu instance. Later calls only open the menu, so
        // changes to SlotItems after the first call are not shown.
        if (!_initialized)
        {
            int counter = 0; // to know how many items are added 
            List<BoardSetupSlotItem> newItems = ItemHandler.Instance.SlotItems;

            for (int x = 0; x < newItems.Count; x++)
            {
                // Only slot items with an amount above 1 are listed. The loop index is passed as
                // the image id, and the cost is passed as the button text.
                if (newItems[x].amount > 1)
                {
                    AddShopItem(newItems[x], x.ToString(), newItems[x].amount.ToString(), string.Empty, newItems[x].cost.ToString(), string.Empty); 
                    counter++;
                }
            }
            SetScrollSize(counter);
            _initialized = true;
        }
        Open();
    }

    // adding items to the scrollllist
    private void AddShopItem(Item item, string itemImageId, string amount = "", string description = "", string buttonText = "",
        string bottomText = "", bool clickable = true)
    {
        GameObject clone;
        // set all parents and set inactive to true ( going to scroll pool)
        clone = (GameObject)Instantiate(Resources.Load("Menus/ShopMenus/ShopMenuItem"));
        ShopMenuItem item2 = clone.GetComponent<ShopMenuItem>();
        item2.gameObject.SetActive(true);
        item2.transform.SetParent(scrollContentShopItems, false);
        item2.Init(item, itemImageId, amount, description, buttonText, bottomText, clickable);
        item2.OnPressed += ShopItemPressed;
    }

    // sets ups the scroll view size
    protected void SetScrollSize(int itemCount)
    {
        RectTransform contentRT = scrollContentShopItems.GetComponent<RectTransform>();
        // The content height is one row per three items, rounded up. For example, 4 items give
        // ceil(4/3) = 2 rows and 2 × 336 = 672, while 0 items give a height of 0.
        int rows = Mathf.CeilToInt(((float)itemCount / 3)) * 336;
        contentRT.sizeDelta = new Vector2(contentRT.sizeDelta.x, rows);
        fakeScrollBar.MinItmemsNeedToEnableScrollBar = 3; // as this is rows = 3 units
        SetViewLocation(1f);
    }
    #endregion UPSELL

    public void Show(Mode currentMode, int currentSelected = -1, List<UnitInfoObject> unitSetup = null)
    {
        this.CurrentMode = currentMode;
        // The base Show is called here, not this class's override, so OnDataUpdate runs only once
        // below, after the mode and the preselected id are set.
        base.Show();
        if (currentMode == Mode.Load)
        {
            InviteButtonText.text = "LOAD";
            Title.text = "LOAD SETUP";
            currentSelectedID = currentSelected;
            
        }
        else if (currentMode == Mode.Save)
        {
            InviteButtonText.text = "SAVE";
            Title.text = "SAVE SETUP";
            currentSelectedID = currentSelected;
            this.unitSetup = unitSetup;
        }

        OnDataUpdate();
        // ShowSlotShopItems ends by calling Open.
        ShowSlotShopItems();

    }

    private void OnObjectSelected(LoadSaveSetupMenuItem context, bool forceUpdate = false)
    {
        // Every row is unselected first. In Save mode editing is also switched off on every row,
        // which puts back each row's original name.
        foreach (LoadSaveSetupMenuItem item in ObjectsPool)
        {
            item.IsSelected = false;
            if (CurrentMode == Mode.Save)
            {
                item.editAble = false;
            }
        }

        // Instance ids are compared so that a click on the selected row unselects it; a rebuilt
        // list (forceUpdate) selects its row even when it reuses the selected row object.
        if (context && (forceUpdate || !Selected || context.GetInstanceID() != Selected.GetInstanceID()))
        {
            if (CurrentMode == Mode.Save)
            {
                context.editAble = true;
                context.IsSelected = true;

                // In Save mode the submit button follows the name check. In Load mode any selected
                // row can be submitted.
                if (NameIsValid(context))
                {
                    SetSubmitButtonState(true);
                }
                else
                {
                    SetSubmitButtonState(false);
                }
            }
            else if (CurrentMode == Mode.Load)
            {
                context.IsSelected = true;
                SetSubmitButtonState(true);
            }
            
            Selected = context;
        }
        else
        {
            SetSubmitButtonState(false);
            Selected = null;
        }
    }

    private void onClearSlot(LoadSaveSetupMenuItem context, bool forceUpdate = false)
    {
        // Deletes the row's setup through the handler. This method does not rebuild the rows
        // itself.
        MultiplayerManager.BoardSetupHanlder.DeleteBoardSetup(context.boardSetupItem);
    }

    private void LoadSaveSetupMenuItem_onInputfieldValueChanged(LoadSaveSetupMenuItem context, bool forceUpdate = false)
    {
        // Runs on each keystroke, after the row has already copied the text into its setup name,
        // so the check sees the typed name.
        if (NameIsValid(context))
        {
            SetSubmitButtonState(true);
            context.TextIsValid = true;
        }
        else
        {
            context.TextIsValid = false;
            SetSubmitButtonState(false);
        }
    }

    private void LoadSaveSetupMenuItem_onInputfieldEditEnd(LoadSaveSetupMenuItem context, bool forceUpdate = false)
    {
        // this does nothing.
    }

    private void SetSubmitButtonState(bool value)
    {
        // When the button reference is missing, it is looked up again from a child named
        // "Load-Save".
        if (!InviteButton)
        {
            _Debug.NLog(this, "Invite button got deleted OR! unasigned for no reason...", _Debug.Level.Error);
            InviteButton = transform.FindChild("Load-Save").gameObject.GetComponent<Button>(); // Temporary ugly fix for bug.
            
        }
        InviteButton.interactable = value;
    }


    private bool NameIsValid(LoadSaveSetupMenuItem context)
    {
        // A name is invalid when it is empty or equals the name of any other pooled row. With rows
        // named A and B, typing A into B's field fails. Working on a copy lets the row itself be
        // removed without touching the pool.
        List<ScrollableMenuItemBase> objects = new List<ScrollableMenuItemBase>(ObjectsPool);
        objects.Remove(context);
        
        if (objects.Select(p => ((LoadSaveSetupMenuItem)p).boardSetupItem.name).ToList().Contains(context.boardSetupItem.name) ||
            context.boardSetupItem.name == string.Empty)
        {
            return false;
        }
 

        return true;
    }

    public override void Close()
    {
        // Listeners are told before the base close runs.
        if (OnLoadSaveMenuClose != null)
        {
            OnLoadSaveMenuClose();
        }
        base.Close();
    }

}
