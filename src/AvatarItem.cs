/*
 * Item whose image id copies the item id, flagged Facebook when ImagePath contains "facebook".
 */
using System;

public class AvatarItem : Item {

    public string avatarImageId = "0";
    public bool isFacebookAvatar;

    public AvatarItem(JSONObject jsonObject) : base(jsonObject) {
        avatarImageId = itemId.ToString();
        isFacebookAvatar = jsonObject["ImagePath"].str.Contains("facebook") ? true : false;
    }
}
