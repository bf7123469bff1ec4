using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;

public class RemoveAdsItem : Item
{
    public RemoveAdsItem(JSONObject jsonObject) :base(jsonObject)
    {
        ;
    }
}
public class UnitItem : Item
{
    public UnitItem(JSONObject jsonObject)
        : base(jsonObject)
    {
        invisible = false;
    }
}
public class ItemHandler : Singleton<ItemHandler>
{
    public delegate void BattleCoinDelegate(int battleCoins);
    public delegate void ItemBoughtDelegate(Item item);
    public delegate void NotEnoughCoinsDelegate(Item item);

    public const int CATEGORY_START_ID = 0;
    public NotEnoughCoinsDelegate OnNotEnoughCoins;
    public ItemBoughtDelegate OnItemBought;

    private Services _services;

    public BattleCoinDelegate OnBattleCoinsUpdated;
    private int _battleCoins = 0;

    private List<CategoryItem> _categoryItems = new List<CategoryItem>();
    private List<AvatarItem> _avatarItems         = new List<AvatarItem>();
    private List<BoardSetupSlotItem> _slotItems   = new List<BoardSetupSlotItem>();
    private List<BattleCoinsItem> _battleCoinsItems = new List<BattleCoinsItem>();
    private List<RemoveAdsItem> _removeAdsItems   = new List<RemoveAdsItem>();
    private List<UnitItem> _unitItems = new List<UnitItem>();
    private List<BackgroundItem> _backgroundItems = new List<BackgroundItem>();

    public override void SingletonAwake()
    {
        _services = Singleton<Services>.Instance;
        Singleton<LoginHandler>.Instance.OnLoginComplete += OnLoginCompleted;
        _services.OnItemBought += ItemBought;
        _services.OnPaymentCompleted += PaymentCompleted;
    }

    void Start() {
        MultiplayerManager.Service.OnAssetsLoaded += InitAssets;
        ApiManager.PurchaseAPI.OnBuyCompleted += VerifyPayment;
        MultiplayerManager.Service.OnPurchaseOptionsReceived += PurchaseOptionsReceived;
    }

    void Update() {

    }

    private void Reset()
    {        
        _categoryItems.Clear();
        _avatarItems.Clear();
        _unitItems.Clear();
        _backgroundItems.Clear();
        _slotItems.Clear();
        _removeAdsItems.Clear();

        SetBattleCoins(0);
    }
    private void GetPurchaseOptions() {
        switch (GameModel.Instance.PlatformType)
        {
            case PlatformTypes.IOS:
                MultiplayerManager.Service.GetITunesPurchaseOptions();
                break;
            case PlatformTypes.GOOGLE_PLAY:
                break;
        }
    }
    private void InitAssets(JSONObject items)
    {
        List<JSONObject> list = items["UserItemList"].list;
        Reset();
        AddCategoryItem(6);
        for (int i = 0; i < list.Count; i++)
        {
            AddItem(list[i], "UserItemList");
        }
    }

    private void OnLoginCompleted(JSONObject result)
    {
        if (result.HasField("PlayerUserItemObjectList"))
        {
            List<JSONObject> userItems = result["PlayerUserItemObjectList"].list;
            for (int i = 0; i < userItems.Count; i++)
            {
                int itemid = (int)userItems[i]["UserItemId"].n;
                Item item = GetItem(itemid);
                if (item != null)
                {
                    int timeLeft = (int)userItems[i]["TimeLeft"].n;
                    item.expireDate = DateTime.UtcNow.AddSeconds(timeLeft);
                    item.owned = true;
                    if ((item.itemType == ItemConstants.AVATAR_TYPEID
                        || item.itemType == ItemConstants.UNIT_TYPEID
                        || item.itemType == ItemConstants.BACKGROUND_TYPEID)
                    )
                    {
                        item.cost = 0;
                    }                                      

                }
            }
        }

        if (result.HasField("PurchaseOptionsList"))
        {
            List<JSONObject> PurchaseOptionsList = result["PurchaseOptionsList"].list;
            AddPurchaseItems(PurchaseOptionsList);
        }

        SetBattleCoins(result["User"]);
        GetPurchaseOptions();

        _categoryItems = _categoryItems.OrderBy(o => o.cost).ToList();
        SortList(ItemConstants.AVATAR_TYPEID);
        SortList(ItemConstants.BOARD_SLOTS_TYPEID);
        SortList(ItemConstants.REMOVE_ADS_TYPEID);
        SortList(ItemConstants.UNIT_TYPEID);
        SortList(ItemConstants.BACKGROUND_TYPEID);
    }

    private void PurchaseOptionsReceived(JSONObject obj)
    {
        _battleCoinsItems.Clear();
        Debug.Log("PurchaseOptionsReceived " + obj);
        List<JSONObject> PurchaseOptionsList = obj.list;
        AddPurchaseItems(PurchaseOptionsList);
    }

    private void AddPurchaseItems(List<JSONObject> purchaseOptionsList)
    {
        for (int k = 0; k < purchaseOptionsList.Count; k++)
        {
            int brokerMethodId = (int)purchaseOptionsList[k]["BrokerMethodId"].n;

            if (BrokerMethods.IsBattlecoinPackAllowed(brokerMethodId))
            {
                AddItem(purchaseOptionsList[k], "PurchaseOptionsList");
            }
        }

        if (_battleCoinsItems.Count == 0)
        {
            return;
        }

        List<string> productIds = new List<string>();
        for (int l = 0; l < _battleCoinsItems.Count; l++)
        {
            productIds.Add(_battleCoinsItems[l].productId);
        }

        ApiManager.PurchaseAPI.Init(productIds, null);
        SortList(ItemConstants.PREMIUM_TYPEID);
    }

    private void AddItem(JSONObject item, string listName)
    {
        int itemType = (int)item["ItemTypeId"].n;

        //all battlecoins comes from PurchaseOptionsList, which should contain only iAP's and no premium item
        if (itemType == ItemConstants.PREMIUM_TYPEID && listName != "PurchaseOptionsList")
        {
            return;
        }
        switch (itemType)
        {
            case ItemConstants.AVATAR_TYPEID:
                AddCategoryItem(itemType);
                _avatarItems.Add(new AvatarItem(item));
                break;
            case ItemConstants.BOARD_SLOTS_TYPEID:
                AddCategoryItem(itemType);
                _slotItems.Add(new BoardSetupSlotItem(item));
                break;
            case ItemConstants.PREMIUM_TYPEID:
                AddCategoryItem(itemType);
                if (!CheckBattleCoinsAlreadyContainsItem(item["ProductId"].str))
                {
                    _battleCoinsItems.Add(new BattleCoinsItem(item));
                }
                break;
            case ItemConstants.REMOVE_ADS_TYPEID:
                AddCategoryItem(itemType);
                _removeAdsItems.Add(new RemoveAdsItem(item));
                break;
            case ItemConstants.UNIT_TYPEID:
                AddCategoryItem(itemType);
                _unitItems.Add(new UnitItem(item));
                break;
            case ItemConstants.BACKGROUND_TYPEID:
                int[] removedBackgrounds = { 62, 72, 75, 63 };
                int itemId = (int)item["UserItemId"].n;

                
                if (!removedBackgrounds.Contains(itemId))
                {
                    break;
                }
                AddCategoryItem(itemType);
                _backgroundItems.Add(new BackgroundItem(item));
                break;
        }
    }

    private bool CheckBattleCoinsAlreadyContainsItem(string _productId)
    {
        int count = _battleCoinsItems.Count;
        for (int i = 0; i < count; i++)
        {
            if (_battleCoinsItems[i].productId == _productId)
            {
                return true;
            }
        }
        return false;
    }

    private void AddCategoryItem(int itemType)
    {
        int itemId = CATEGORY_START_ID + itemType;
        if (IsCategoryAvailable(itemId) == true)
        {
            return;
        }

        CategoryItem item = new CategoryItem();
        item.itemType = ItemConstants.CATEGORY_TYPEID;
        item.itemId = itemId;
        item.amount = 1;
        _categoryItems.Add(item);
    }

    private void SortList(int itemTypeId)
    {
        switch (itemTypeId)
        {
            case ItemConstants.AVATAR_TYPEID:
                _avatarItems = _avatarItems.OrderBy(o => o.cost).ToList();
                break;
            case ItemConstants.BOARD_SLOTS_TYPEID:
                _slotItems = _slotItems.OrderBy(o => o.cost).ToList();
                break;
            case ItemConstants.PREMIUM_TYPEID:
                _battleCoinsItems = _battleCoinsItems.OrderBy(o => o.amount).ToList();
                break;
            case ItemConstants.REMOVE_ADS_TYPEID:
                _removeAdsItems = _removeAdsItems.OrderBy(o => o.cost).ToList();
                break;
            case ItemConstants.UNIT_TYPEID:
                _unitItems = _unitItems.OrderBy(o => o.cost).ToList();
                break;
            case ItemConstants.BACKGROUND_TYPEID:
                _backgroundItems = _backgroundItems.OrderBy(o => o.cost).ToList();
                break;
        }
    }

    

    

    private bool IsCategoryAvailable(int itemId)
    {
        int count = _categoryItems.Count;
        for (int i = 0; i < count; i++)
        {
            if (_categoryItems[i].itemId == itemId)
            {
                return true;
            }
        }
        return false;
    }

    public bool UserHasItem(int itemId)
    {
        Item item = GetItem(itemId);
        if (item != null)
        {
            if (item.owned || item.cost <= 0)
            {
                return true;
            }
        }
        return false;
    }

    public int GetDefaultUnitStyle()
    {
        for(int i = 0; i < _unitItems.Count; i++)
        {
            if(_unitItems[i].isDefault)
            {
                return _unitItems[i].itemId;
            }
        }
        return 229;
    }

    public Item GetItem(int itemId)
    {
        for (int i = 0; i < _avatarItems.Count; i++)
        {
            if (_avatarItems[i].itemId == itemId)
            {
                return _avatarItems[i];
            }
        }

        for (int i = 0; i < _slotItems.Count; i++)
        {
            if (_slotItems[i].itemId == itemId)
            {
                return _slotItems[i];
            }
        }

        for (int i = 0; i < _removeAdsItems.Count; i++)
        {
            if (_removeAdsItems[i].itemId == itemId)
            {
                return _removeAdsItems[i];
            }
        }

        for (int i = 0; i < _unitItems.Count; i++)
        {
            if (_unitItems[i].itemId == itemId)
            {
                return _unitItems[i];
            }
        }

        for (int i = 0; i < _backgroundItems.Count; i++)
        {
            if (_backgroundItems[i].itemId == itemId)
            {
                return _backgroundItems[i];
            }
        }

        return null;
    }
    #region Getters
    public List<CategoryItem> CategoryItems
    {
        get {
            return _categoryItems;
        }
    }
    public List<AvatarItem> AvatarItems
    {
        get {
            return _avatarItems;
        }
    }
    public List<BoardSetupSlotItem> SlotItems
    {
        get {
            return _slotItems;
        }
    }
    public List<BattleCoinsItem> BattleCoinsItems
    {
        get {
            return _battleCoinsItems;
        }
    }
    public List<RemoveAdsItem> RemoveAdsItems
    {
        get {
            return _removeAdsItems;
        }
    }
    public List<UnitItem> UnitItems
    {
        get {
            return _unitItems;
        }
    }
    public List<BackgroundItem> BackgroundItems
    {
        get {
            return _backgroundItems;
        }
    }

    public RemoveAdsItem PlayerHasRemoveAdsItem()
    {
        for (int i = 0; i < _removeAdsItems.Count; i++)
        {
            if(_removeAdsItems[i].expireDate > DateTime.UtcNow)
            {
                return _removeAdsItems[i];
            }
        }
        return null;
    }
    #endregion
    private BattleCoinsItem GetBattleCoinsItem(string productId)
    {
        int count = _battleCoinsItems.Count;
        for (int i = 0; i < count; i++)
        {
            if (_battleCoinsItems[i].productId == productId)
            {
                return _battleCoinsItems[i];
            }
        }
        return null;
    }

    private void ItemBought(JSONObject BuyUserItemsResult)
    {        
        SetBattleCoins(BuyUserItemsResult["User"]);
        Debug.Log("ItemBought; battlecoins= " + _battleCoins);
        List<JSONObject> boughtItems = BuyUserItemsResult["UserItemList"].list;

        for (int i = 0; i < boughtItems.Count; i++)
        {
            int itemId = (int)boughtItems[i]["UserItemId"].n;
            Item item = GetItem(itemId);

            if (item != null && item.itemType != ItemConstants.BOARD_SLOTS_TYPEID) {
                item.owned = true;
                if ((item.itemType == ItemConstants.AVATAR_TYPEID
                || item.itemType == ItemConstants.UNIT_TYPEID
                || item.itemType == ItemConstants.BACKGROUND_TYPEID)
                ) {
                    item.cost = 0;
                }

                if (item.itemType == ItemConstants.REMOVE_ADS_TYPEID) {
                    item.expireDate = DateTime.UtcNow.AddDays(item.amount);
                }
            }            

            if (item != null)
            {
                string itemTypeStr = string.Empty;
                switch (item.itemType)
                {
                    case ItemConstants.AVATAR_TYPEID:
                        itemTypeStr = "Avatar";
                        ApiManager.AnalyticsAPI.Track("BoughtItem_Avatar", new Dictionary<string, object>() {
                            {"itemId_str", "itemId_"+item.itemId}
                        });
                        break;
                    case ItemConstants.BOARD_SLOTS_TYPEID:
                        itemTypeStr = "BoardSetupSlots";
                        ApiManager.AnalyticsAPI.Track("BoughtItem_SetupSlots", new Dictionary<string, object>() {
                            {"itemId_str", "itemId_"+item.itemId}
                        });
                        break;
                    case ItemConstants.REMOVE_ADS_TYPEID:
                        itemTypeStr = "RemoveAds";
                        ApiManager.AnalyticsAPI.Track("BoughtItem_RemoveAds", new Dictionary<string, object>() {
                            {"itemId_str", "itemId_"+item.itemId}
                        });
                        break;
                    case ItemConstants.UNIT_TYPEID:
                        itemTypeStr = "Unit";
                        ApiManager.AnalyticsAPI.Track("BoughtItem_Units", new Dictionary<string, object>() {
                            {"itemId_str", "itemId_"+item.itemId}
                        });
                        break;
                    case ItemConstants.BACKGROUND_TYPEID:
                        itemTypeStr = "Background";
                        ApiManager.AnalyticsAPI.Track("BoughtItem_Battlegrounds", new Dictionary<string, object>() {
                            {"itemId_str", "itemId_"+item.itemId}
                        });
                        break;
                }
            
                ApiManager.AnalyticsAPI.Track("BoughtItem", new Dictionary<string, object>() {
                    {"Type", itemTypeStr},
                    {"Cost", item.cost},
                    {"Amount", item.amount},
                    {"itemId", item.itemId}
                });
            }
            

            if (item != null)
            {
                SortList(item.itemType);
            }

            if (item != null && this.OnItemBought != null)
            {
                this.OnItemBought(item);
            }
        }
    }

    private void PaymentCompleted(JSONObject obj)
    {
        SetBattleCoins(obj["User"]);
    }

    private void VerifyPayment(bool succes, string productId, string receipt, string paymentSignature)
    {
        if(succes)
        {
            BattleCoinsItem battleCoinsItem = GetBattleCoinsItem(productId);
            switch (GameModel.Instance.PlatformType)
            {
                case PlatformTypes.GOOGLE_PLAY:                    
                        Debug.Log("ItemHandler; CheckPurchaseWithServer GOOGLE_PLAY; checking productId = " + productId);
                        JSONObject jsonReceipt = JSONObject.Create(receipt);
                        string orderId = jsonReceipt.HasField("orderId") ? jsonReceipt["orderId"].str : "orderId";

                        Singleton<Services>.Instance.GooglePlayPaymentRequest(Singleton<Profiles>.Instance.UserProfileData.userToken, productId, orderId, receipt, paymentSignature);
                    break;
                case PlatformTypes.IOS:
                    #if !UNITY_EDITOR
                    string receiptJson = string.Concat(receipt.Split());                                               
                    Singleton<Services>.Instance.ITunesPaymentRequest(Singleton<Profiles>.Instance.UserProfileData.userToken, battleCoinsItem.purchaseOptionId, paymentSignature, receiptJson, "itunes_appstore");
                    #endif
                    break;
                default:
                    Debug.LogWarning("ItemHandler; CheckPurchaseWithServer; bying an item with something other than Android, your purchase should go through the server");
                    break;
            }            
        }
        else
        {
            Debug.LogError("Purchase Failed; productId = " + productId);
        }
    }
    public void BuyItem(Item item)
    {
        Debug.Log("BuyItem; battlecoins= "+_battleCoins+ " cost= "+item.cost);
        if (item.cost > _battleCoins)
        {
            if (this.OnNotEnoughCoins != null)
            {
                this.OnNotEnoughCoins(item);
            }
        }
        else
        {
            _services.BuyUserItems(item.itemType, item.itemId, item.cost, item.isDefault, Singleton<Profiles>.Instance.UserProfileData.userToken);        
        }
    }

    private void SetBattleCoins(JSONObject userObject)
    {
        if (userObject == null)
        {
            return;
        }
        
        _battleCoins = (int)userObject["BattleCoins"].n;

        SetBattleCoins(_battleCoins);
    }

    private void SetBattleCoins(int battleCoins)
    {
        _battleCoins = battleCoins;
        if (this.OnBattleCoinsUpdated != null)
        {
            OnBattleCoinsUpdated(_battleCoins);
        }
    }

    public int BattleCoins
    {
        get
        {
            return _battleCoins;
        }
    }   
}
