/// <summary>
/// Adds no fields; the base constructor parses all JSON fields.
/// </summary>
public class BackgroundItem : Item {

    public BackgroundItem(JSONObject jsonObject) : base(jsonObject) {
    }
}
