/// <summary>
/// Item parsed from JSON, or built empty with default field values.
/// </summary>
public class CategoryItem : Item {

    public CategoryItem(JSONObject jsonObject) : base(jsonObject) {
    }

    public CategoryItem() {
    }
}
