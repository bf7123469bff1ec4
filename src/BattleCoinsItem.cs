/// <summary>
/// Purchase option parsed without the base Item parser: itemId and purchaseOptionId both come from
/// PurchaseOptionId, amount from ItemAmount, and Price is read unconditionally, while the broker
/// fields and ProductId fall back to 0 or an empty string when absent.
/// </summary>
public class BattleCoinsItem : Item {
    
	public int brokerMethodId;
	public int purchaseOptionId;
	public string brokerName;
	public string price;
	public string comment;
	public string productId;

	public BattleCoinsItem(JSONObject jsonObject) {
        itemId = (int)jsonObject["PurchaseOptionId"].n;
		itemType = (int)jsonObject["ItemTypeId"].n;
        amount = (int)jsonObject["ItemAmount"].n;
        brokerMethodId = jsonObject.HasField("BrokerMethodId") ? (int)jsonObject["BrokerMethodId"].n : 0;
        purchaseOptionId = jsonObject.HasField("PurchaseOptionId") ? (int)jsonObject["PurchaseOptionId"].n : 0;
        brokerName = jsonObject.HasField("BrokerName") ? jsonObject["BrokerName"].str : string.Empty;
        price = jsonObject["Price"].str;
		productId = jsonObject.HasField("ProductId") ? jsonObject["ProductId"].str : string.Empty;
    }
}
