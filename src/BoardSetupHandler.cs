/*
 * Keeps the user's list of saved board setups, sized to their SetupSlots, with empty
 * BoardSetupItem placeholders (itemId -1, isNew) in unused slots. Load, save and delete calls are
 * queued and sent one at a time. HandleRequestQueue starts the oldest request only when none is
 * active, and each service response handler clears _activeRequest and calls it again. A response
 * is applied to whichever request is active, checked only by its type. Results update the slot
 * list and raise OnBoardSetupListChanged or OnSetupLoaded, and the list getter hands out copies.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;
using System;

public class BoardSetupHandler : Singleton<BoardSetupHandler> {

    // Delegate types
    public delegate void BoardSetupListChangedDelegate(List<BoardSetupItem> boardSetupList);
    public delegate void LoadSetupDelegate(BoardSetupItem boardSetupItem, List<UnitInfoObject> unitList);
    public delegate void LoadingSetupDelegate();

    // Delegates
    public LoadSetupDelegate OnSetupLoaded;
    public LoadingSetupDelegate OnSetupLoading;
    public BoardSetupListChangedDelegate OnBoardSetupListChanged;

    /// <summary>
    /// The request sent to the service and not yet answered; null lets the queue send the next one.
    /// </summary>
    private BoardSetupRequest _activeRequest;
    private List<BoardSetupRequest> _boardSetupRequestList = new List<BoardSetupRequest>();
    private List<BoardSetupItem> _boardSetups = new List<BoardSetupItem>();

    public override void SingletonAwake() {
        Services.Instance.OnSetupDeleted += SetupDeleted;
        Services.Instance.OnSetupLoaded += SetupLoaded;
        Services.Instance.OnSetupSaved += SetupSaved;
        Services.Instance.OnLoginCompleted += OnLoginCompleted;
        Services.Instance.OnItemBought += ItemBought;
    }

    /// <summary>
    /// Grows the slot list after a purchase to the new SetupSlots count with placeholders; it never
    /// shrinks the list. With 3 items and SetupSlots 5, two placeholders are added. With SetupSlots
    /// 3 or less, nothing changes and no event is raised.
    /// </summary>
    private void ItemBought(JSONObject BuyUserItemsResult) {
        
        JSONObject userObject = BuyUserItemsResult["User"];
        int setupSlots = (int)userObject["SetupSlots"].n;
        
        int n = _boardSetups.Count;
        
        if(setupSlots <= n) {
            return;
        }
        
        for(int a=n;a<setupSlots;a++) {
            _boardSetups.Add(new BoardSetupItem());
        }
        
        if (OnBoardSetupListChanged != null) {
            OnBoardSetupListChanged(BoardSetupList);
        }
    }

    private void Reset() {
        _boardSetups = new List<BoardSetupItem>();
    }

    void Update() {
    }

    /// <summary>
    /// Returns copies, so a caller changing an item does not change the stored list.
    /// </summary>
    public List<BoardSetupItem> BoardSetupList {
        get {
            List<BoardSetupItem> boardSetupList =  new List<BoardSetupItem>();
            for(int i=0;i<_boardSetups.Count;i++) {
                boardSetupList.Add(BoardSetupItem.Copy(_boardSetups[i]));
            }
            return boardSetupList;
        }    
    }

    /// <summary>
    /// Rebuilds the list from login data without raising OnBoardSetupListChanged. Setups saved for
    /// QUICK_BATTLE are added and also queued for deletion, so they stay listed until SetupDeleted
    /// swaps them for a placeholder. Placeholders then fill up to SetupSlots, counting every entry,
    /// quick ones included: 2 entries and 5 slots give 3 placeholders.
    /// </summary>
    private void OnLoginCompleted(JSONObject result) {
        Reset();
        
        List<JSONObject> boardSetupJsonList = result["BoardSetupsList"].list;
        
        for(int i=0;i<boardSetupJsonList.Count;i++) {
            // An entry without GameVariationId counts as variation 0, which matches neither id in
            // GameVariationId.
            int variationId = boardSetupJsonList[i].HasField("GameVariationId") ? (int)boardSetupJsonList[i]["GameVariationId"].n : 0;
            
            BoardSetupItem boardSetupItem = new BoardSetupItem(boardSetupJsonList[i]);
            
            _boardSetups.Add(boardSetupItem);
            
            if (variationId == GameVariationId.QUICK_BATTLE) {
                Debug.Log("#### delete quick slot");
                BoardSetupHandler.Instance.DeleteBoardSetup(boardSetupItem);
            }
        }
        
        JSONObject userObject = result["User"];
        int setupSlots = (int)userObject["SetupSlots"].n;
        int usedSlots = boardSetupJsonList.Count;

        for(int j=usedSlots;j<setupSlots;j++) {
            _boardSetups.Add(new BoardSetupItem());
        }
    }

    /// <summary>
    /// Removes the first item whose itemId matches and appends a placeholder, so the slot count
    /// stays the same. If nothing matches, the list is unchanged but listeners are still told.
    /// </summary>
    private void BoardSetupDeleted(BoardSetupItem boardSetupItem) {
        bool addNewItem = false;
        
        Debug.Log("ItemHandler; OnBoardSetupDeleted; " + boardSetupItem.itemId);
        
        for(int i=0;i<_boardSetups.Count;i++) {
            if(boardSetupItem.itemId == _boardSetups[i].itemId) {
                _boardSetups.RemoveAt(i);
                Debug.Log("ItemHandler; OnBoardSetupDeleted; removed");
                addNewItem = true;
                break;
            }
        }
        
        if(addNewItem) {
            Debug.Log("ItemHandler; OnBoardSetupDeleted; new added");
            _boardSetups.Add(new BoardSetupItem());
        }
        
        if (OnBoardSetupListChanged != null) {
            OnBoardSetupListChanged(BoardSetupList);
        }
    }

    /// <summary>
    /// For a new setup, the first placeholder (isNew) is replaced; otherwise the item with the same
    /// itemId is. The stored value is a copy. If no item qualifies, nothing is replaced, yet the
    /// change event still fires.
    /// </summary>
    private void BoardSetupSaved(BoardSetupItem boardSetupItem, bool wasNew) {
        Debug.Log("BoardSetupSaved boardSetupItem name= " + boardSetupItem.name + " id= " + boardSetupItem.itemId +" new= " + wasNew);
        for(int i=0;i<_boardSetups.Count;i++) {
            if(wasNew) {
                if(_boardSetups[i].isNew) {
                    _boardSetups[i] = BoardSetupItem.Copy(boardSetupItem);
                    break;
                }
            }
            else {
                if(boardSetupItem.itemId == _boardSetups[i].itemId) {
                Debug.Log("BoardSetupSaved boardSetupItem= " + boardSetupItem.name);
                    _boardSetups[i] = BoardSetupItem.Copy(boardSetupItem);
                    break;
                }
            }
        }
        
        for(int i=0;i<_boardSetups.Count;i++) {
            Debug.Log("_boardSetups   " + _boardSetups[i].name + " itemId= " + _boardSetups[i].itemId);
        }
        
        if (OnBoardSetupListChanged != null) {
            OnBoardSetupListChanged(BoardSetupList);
        }
    }

    /// <summary>
    /// Queues a LOAD of the given item. A placeholder is answered locally with a random setup; any
    /// other item goes through the service.
    /// </summary>
    public void GetBoardSetups(BoardSetupItem boardSetupItem) {
        AddRequestToQueue(boardSetupItem, BoardSetupRequestType.LOAD);
        HandleRequestQueue();
    }

    /// <summary>
    /// Queues a SAVE; the units are turned into XML only when this request reaches the front of the
    /// queue.
    /// </summary>
    public void SaveBoardSetup(BoardSetupItem boardSetupItem, List<UnitInfoObject> unitSetupList) {
        AddRequestToQueue(boardSetupItem, BoardSetupRequestType.SAVE, unitSetupList);
        HandleRequestQueue();
    }

    public void DeleteBoardSetup(BoardSetupItem boardSetupItem) {
        AddRequestToQueue(boardSetupItem, BoardSetupRequestType.DELETE);
        HandleRequestQueue();
    }

    /////////////////////////////////////////////////////////////////////////////////
    // Handlers
    /////////////////////////////////////////////////////////////////////////////////

    private void SetupSaved(JSONObject obj) {
        // Only a response with a BoardSetupID, arriving while a SAVE is active, is applied. Any
        // other response still clears the active request so the queue moves on.
        if(obj.HasField("SaveBoardSetupResult")) {
            JSONObject saveBoardSetupResult = obj["SaveBoardSetupResult"];
            if(saveBoardSetupResult.HasField("BoardSetups")) {
                JSONObject boardSetups = saveBoardSetupResult["BoardSetups"];
                if(boardSetups.HasField("BoardSetupID")) {
                    if(_activeRequest != null) {
                        if (_activeRequest.requestType == BoardSetupRequestType.SAVE) {
                            BoardSetupItem boardSetupItem = BoardSetupItem.Copy(_activeRequest.boardSetupItem);
                            bool wasNew = boardSetupItem.isNew;

                            if (wasNew) {
                                // A new setup takes the id the server assigned; an existing one
                                // keeps its own.
                                boardSetupItem.itemId = (int)boardSetups["BoardSetupID"].n;
                            }

                            boardSetupItem.isNew = false;

                            Debug.Log("BoardSetupHandler; SetupSaved name= " + boardSetupItem.name);
                            BoardSetupSaved(boardSetupItem, wasNew);
                        }
                    }
                }
            }
        }

        _activeRequest = null;
        HandleRequestQueue();
    }

    private void SetupLoaded(JSONObject obj) {
        if(obj.HasField("BoardSetups")) {
            JSONObject boardSetups = obj["BoardSetups"];
            if(boardSetups.HasField("BoardContent") && boardSetups.HasField("BoardSetupID")) {
                // Backslashes are stripped from the stored XML text before parsing.
                string boardContent = boardSetups["BoardContent"].str.Replace("\\", string.Empty);
                XElement xElement = XElement.Parse(boardContent);
                List<UnitInfoObject> unitInfoList = BoardXMLConverter.ConvertToList(xElement);
                
                // The parsed units go out with a copy of the requested item, and only if the
                // active request is a LOAD.
                if(_activeRequest != null) {
                    if (_activeRequest.requestType == BoardSetupRequestType.LOAD) {
                        OnSetupLoaded(BoardSetupItem.Copy(_activeRequest.boardSetupItem), unitInfoList);
                    }
                }
            }
        }

        _activeRequest = null;
        HandleRequestQueue();
    }

    /// <summary>
    /// The delete response carries no data, so the deleted item is taken from the active request,
    /// which must be a DELETE.
    /// </summary>
    private void SetupDeleted() {
        Debug.Log("SetupDeleted a ");
        if(_activeRequest != null && _activeRequest.requestType == BoardSetupRequestType.DELETE) {
            Debug.Log("SetupDeleted b ");
            BoardSetupDeleted(BoardSetupItem.Copy(_activeRequest.boardSetupItem));
        }

        _activeRequest = null;
        HandleRequestQueue();
    }
    /////////////////////////////////////////////////////////////////////////////////
    // Request queue
    /////////////////////////////////////////////////////////////////////////////////

    private void AddRequestToQueue(BoardSetupItem boardSetupItem, string requestType, List<UnitInfoObject> unitSetupList = null) {
        // The item is copied when queued, so later changes by the caller do not alter the request;
        // the unit list is stored as the same list object.
        BoardSetupRequest boardSetupRequest = new BoardSetupRequest();
        boardSetupRequest.requestType = requestType;
        boardSetupRequest.boardSetupItem = BoardSetupItem.Copy(boardSetupItem);
        boardSetupRequest.unitSetupList = unitSetupList;

        _boardSetupRequestList.Add(boardSetupRequest);
    }

    /// <summary>
    /// Does nothing while a request is active or the queue is empty. Otherwise it takes the oldest
    /// request, makes it active and sends it.
    /// </summary>
    private void HandleRequestQueue() {
        Debug.Log("HandleRequestQueue 1 " + _activeRequest);
        if(_activeRequest != null) {
            Debug.Log("_activeRequest = " + _activeRequest.requestType);
            return;
        }

        Debug.Log("HandleRequestQueue 2");
        if(_boardSetupRequestList.Count == 0) {
            return;
        }

        Debug.Log("HandleRequestQueue 3");
        _activeRequest = _boardSetupRequestList[0];
        _boardSetupRequestList.RemoveAt(0);

        Debug.Log("HandleRequestQueue " + _activeRequest.requestType);
        switch(_activeRequest.requestType) {
            case BoardSetupRequestType.SAVE:
                // A placeholder still has itemId -1 when sent; SetupSaved later stores the id the
                // server returns.
                Services.Instance.SaveBoardSetup(_activeRequest.boardSetupItem.itemId, BoardXMLConverter.ConvertToXML(_activeRequest.unitSetupList), _activeRequest.boardSetupItem.name, Profiles.Instance.UserProfileData.userToken);
                break;
            case BoardSetupRequestType.DELETE:
                Services.Instance.DeleteBoardSetups(_activeRequest.boardSetupItem.itemId, Profiles.Instance.UserProfileData.userToken);
                break;
            case BoardSetupRequestType.LOAD:
                // Loading a placeholder needs no server call. A random setup goes to OnSetupLoaded
                // with a fresh BoardSetupItem, the request ends at once, and the queue continues
                // by recursion.
                if(_activeRequest.boardSetupItem.isNew) {
                    List<UnitInfoObject> rndUnitList = UnitSetupGenerator.Instance.GetRandomSetup();
                    if (OnSetupLoaded != null) {
                        OnSetupLoaded(new BoardSetupItem(), rndUnitList);
                    }
                    _activeRequest = null;
                    HandleRequestQueue();
                    return;
                }
                if (OnSetupLoading != null) {
                    OnSetupLoading();
                }
                Services.Instance.GetBoardSetup(_activeRequest.boardSetupItem.itemId, Profiles.Instance.UserProfileData.userToken);
                break;
        }
    }
}

/////////////////////////////////////////////////////////////////////////////////
// Request objects
/////////////////////////////////////////////////////////////////////////////////
class BoardSetupRequest {
    /// <summary>
    /// One queued operation; unitSetupList is set only for SAVE.
    /// </summary>
    public string requestType = string.Empty;
    public BoardSetupItem boardSetupItem;
    public List<UnitInfoObject> unitSetupList;
}

/// <summary>
/// String tags compared in HandleRequestQueue and in the response handlers.
/// </summary>
class BoardSetupRequestType {
    public const string SAVE = "save";
    public const string DELETE = "delete";
    public const string LOAD = "load";
}
