/*
 * One row of the load/save setup list, tied to a BoardSetupItem. UpdateItems sets the row up as
 * either a new empty slot or a named setup, and remembers the name the setup had. editAble shows
 * the text field and toggles the labels, and turning it off restores that remembered name. Input
 * changes write straight into the setup item's name and, like clicks and clears, are reported
 * through static events that the menu listens to.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Holds information about each object inside the load/save menu.
/// </summary>
public class LoadSaveSetupMenuItem : ScrollableMenuItemBase {

    [SerializeField]
    private Button clearSlotButton;
    [SerializeField]
    private Text newSlot;

    [SerializeField]
    private Text[] ValidationText;

    [SerializeField]
    private Color validTextColor;

    [SerializeField]
    private Color InvalidTextColor;

    [SerializeField]
    private InputFieldActiveFix input;

    public BoardSetupItem boardSetupItem;

    /// <summary>
    /// Name of the setup when UpdateItems ran. Turning editing off restores it, and ending an edit
    /// does not change it.
    /// </summary>
    private string orignalName;

    private bool _selected;

    private bool _isNewSlot;

    private bool _editAble;

    private bool _TextIsValid;

    public bool IsSelected
    {
        get
        {
            return _selected;

        }
        set
        {
            _selected = value;
            UseAlt = value;
        }
    }

    /// <summary>
    /// Turning editing off puts the original name back, on the label and in the setup data, and
    /// clears the field. Turning it on for a new slot focuses the field at once so the player can
    /// type.
    /// </summary>
    public bool editAble
    {
        get
        {
            return _editAble;
        }

        set
        {
            _editAble = value;
            input.gameObject.SetActive(value);
            // The field starts from the label text. Turning editing off then clears it, so the
            // checks below see an empty field for a new slot.
            input.text = Name.text;
            if (!value) // value is false meaning it should not be editable
            {
                Update_Name(orignalName);
                boardSetupItem.name = orignalName;
                input.text = string.Empty;
            }

            if (value && _isNewSlot)
            {
                Selectable field = input.GetComponent<Selectable>();
                EventSystem.current.SetSelectedGameObject(field.gameObject);
                field.Select();
                InputField clickfield = field as InputField;
                if (clickfield != null)
                {
                    clickfield.OnPointerClick(new PointerEventData(EventSystem.current));
                }

            }

            // A new slot with nothing typed shows the new-slot label while it is not being edited,
            // and hides the name. Otherwise the name label is visible only when not editing.
            if (_isNewSlot && input.text == string.Empty)
            {
                newSlot.gameObject.SetActive(!value);
                Name.gameObject.SetActive(false);
            }
            else
            {
                newSlot.gameObject.SetActive(false);
                Name.gameObject.SetActive(!value);
            }
        }
    }

    public bool TextIsValid
    {
        set
        {
            // Every validation text takes the valid or invalid color.
            _TextIsValid = value;
            for (int i = 0; i < ValidationText.Length; i++)
            {
                if (value)
                {
                    ValidationText[i].color = validTextColor;
                }
                else
                {
                   ValidationText[i].color = InvalidTextColor;
                }
                
            }
        }
    }

    public bool isNewSlot
    {
        get { return _isNewSlot; }
    }

    public delegate void voidDelegate(LoadSaveSetupMenuItem context, bool forceUpdate = false);
    /// <summary>
    /// These events are static, so one subscriber hears every row, and each row passes itself as
    /// context.
    /// </summary>
    public static event voidDelegate onInputfieldValueChanged;
    public static event voidDelegate onInputfieldEditEnd;

    public static event voidDelegate onClicked;

    public static event voidDelegate onClear;


    public void Awake()
    {
        input.onEditEnd += input_onEditEnd;
        input.onValueChanged += input_onValueChanged;
        // The valid color is taken from the first validation text, so at least one must be
        // assigned. This overwrites the serialized valid color.
        validTextColor = ValidationText[0].color; // select the color text
    }

    public void OnDestroy()
    {
        input.onEditEnd -= input_onEditEnd;
        input.onValueChanged -= input_onValueChanged;
    }

    public void UpdateItems(BoardSetupItem boardSetupItem, string Name, bool isNewSlot, int id = -1)
    {
        this.boardSetupItem = boardSetupItem;
        // The remembered name comes from the setup item, not from the Name argument.
        orignalName = boardSetupItem.name;
        _isNewSlot = isNewSlot;

        if (isNewSlot)
        {
            // A new slot shows an empty label and no clear button. editAble is set before the
            // labels, so its own label toggling is overridden here.
            Update_Name(string.Empty);
            Update_Id(id);
            editAble = false;
            clearSlotButton.gameObject.SetActive(false);
            newSlot.gameObject.SetActive(true);
            this.Name.gameObject.SetActive(false);
        }
        else
        {
            Update_Name(Name);
            Update_Id(id);
            editAble = false;
            clearSlotButton.gameObject.SetActive(true);
            newSlot.gameObject.SetActive(false);
            this.Name.gameObject.SetActive(true);
        }
    }

    public override void Update_Name(string Name)
    {
        base.Update_Name(Name);
    }

    public void onButtonPressed()
    {
        if (onClicked != null)
        {
            onClicked(this);
        }
        
    }

    public void OnClearPressed()
    {
        if (onClear != null)
        {
            onClear(this);
        }

    }

    private void input_onValueChanged()
    {
        // Writing on each change lets the menu's name check see the text as it is typed.
        boardSetupItem.name = input.text;
        Debug.Log("input_onValueChanged; name = " + boardSetupItem.name);

        onInputfieldValueChanged(this);  // update save button
    }

    private void input_onEditEnd() // when clicking other places control switches back here
    {
        // Ending an edit commits the text to both the label and the setup item.
        Update_Name(input.text);
        boardSetupItem.name = input.text;

        onInputfieldEditEnd(this);
    }

}
