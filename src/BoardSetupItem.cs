/*
 * Describes one board-setup slot. The JSON constructor builds a setup already saved on the server
 * (isNew false). The default constructor builds an unsaved placeholder with itemId -1. Copy
 * duplicates an item field by field.
 */
using UnityEngine;

public class BoardSetupItem : Item {
    public string name;
    public bool isNew = true;


    public BoardSetupItem(JSONObject jsonObject) {
        itemId = (int)jsonObject["BoardSetupID"].n;
        itemType = 100;
        cost = (int)jsonObject["Cost"].n;
        owned = true;
        isNew = false;
        name = jsonObject["Name"].str;
    }

    public BoardSetupItem() {
        itemId = -1;
        itemType = 100;
        owned = true;
    }

    public static BoardSetupItem Copy(BoardSetupItem boardSetupItem) {
        return new BoardSetupItem {
            itemId = boardSetupItem.itemId,
            itemType = boardSetupItem.itemType,
            cost = boardSetupItem.cost,
            owned = boardSetupItem.owned,
            isNew = boardSetupItem.isNew,
            name = boardSetupItem.name
        };
    }
}
