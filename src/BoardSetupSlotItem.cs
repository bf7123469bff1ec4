/// <summary>
/// Adds nothing to Item; the base constructor parses the JSON.
/// </summary>
public class BoardSetupSlotItem : Item {

    public BoardSetupSlotItem(JSONObject jsonObject) : base(jsonObject) {
    }
}
