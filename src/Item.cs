/*
 * Base item parsed from JSON: UserItemId, ItemTypeId and Cost are required and truncated to int,
 * while Invisible and IntValue are optional, falling back to false and an amount of 1.
 */
using System;

public class Item {

    public int itemId;
    public int amount = 1;
    public int cost;
    public int itemType;

    public bool owned;
    public bool isDefault;

    public bool invisible;

    public DateTime expireDate; 

    public Item(JSONObject jsonObject) {
        itemId = (int)jsonObject["UserItemId"].n;
        itemType = (int)jsonObject["ItemTypeId"].n;
        cost = (int)jsonObject["Cost"].n;
        invisible = jsonObject.HasField("Invisible") ? jsonObject["Invisible"].b : false;
        amount = jsonObject.HasField("IntValue") ? (int)jsonObject["IntValue"].n : 1;
    }

    public Item() {
    }
}
