/*
 * Loads a board style prefab, lays its tiles out on an integer grid keyed "_x_y", and places unit
 * objects from lists of unit info. Mouse and touch input become drag highlights, taps and short
 * swipes that select units and pick target tiles. Choices leave through the delegate fields, and
 * the caller answers with ShowPossibleMoves, MoveUnit, InitBoard and AllowInput. A move runs as a
 * half-second tween ending in MoveUnitCompleted; a battle then waits for the interface manager's
 * attack menu to close before OnAttackMenuClosed removes the losers. Grid rows are mirrored
 * against screen rows for human player 2 outside setup mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class BoardManager : MonoBehaviour {

    /// <summary>
    /// Raised by OnTileClicked with the highlighted unit's id, its current grid position and the
    /// tapped tile's grid position, after the tile passed the highlight and swipe-direction checks.
    /// </summary>
    public delegate void UnitMoveSelectedDelegate(int unitId, int fromX, int fromY, int targetX, int targetY);
    public UnitMoveSelectedDelegate OnMoveSelected;

    /// <summary>
    /// Raised when a move onto an empty square finishes, when the attack menu closes after a
    /// battle, and when InitBoard runs while a move is still flagged as running.
    /// </summary>
    public delegate void UnitMovedDelegate();
    public UnitMovedDelegate OnUnitMoved;

    /// <summary>
    /// SelectUnit invokes this directly, with no null check, whenever a unit is selected outside
    /// setup mode, so a handler must be attached before play input is allowed.
    /// </summary>
    public delegate void UnitSelectedDelegate(int player, int unitId, int targetX, int targetY);
    public UnitSelectedDelegate OnUnitSelected;

    /// <summary>
    /// Raised after a setup-mode swap of two units of different rank, and by InitBoard when
    /// originalSetup is false.
    /// </summary>
    public delegate void UnitSwappedDelegate();
    public UnitSwappedDelegate OnUnitSwapped;

// PUBLIC PROPERTIES
    public float tileWidth = 0;
    /// <summary>
    /// tileWidth and tileHeight give one grid cell's size in holder-local units; OrganizeLevel
    /// divides tile positions by them, so both must be set above zero before the board is
    /// organized.
    /// </summary>
    public float tileHeight = 0;
    /// <summary>
    /// These z values are written into every tile's and unit's local position, so units at 100 sit
    /// nearer the camera than tiles at 200.
    /// </summary>
    public float tileZPos = 200f;
    public float unitZPos = 100f;

    public GameObject AttackPopup;

    /// <summary>
    /// Chooses the startup path in Awake, suppresses the one-time tip menus and is passed on to the
    /// attack animation.
    /// </summary>
    public bool IsTutorial;

// PRIVATE PROPERTIES

    // grid
    private float _contentZeroX = 0;
    /// <summary>
    /// Holder-local position of grid cell (0,0); GridPosToScreenPos adds whole multiples of the
    /// tile size to it, and OrganizeLevel sets it from the lowest tile.
    /// </summary>
    private float _contentZeroY = 0;

    // units
    private int _highlightedUnit = -1;
    /// <summary>
    /// _highlightedUnit holds the selected unit's id, or -1 when none. _lastSelectedUnit outlives
    /// deselection so AllowInput can reselect it; it is cleared on Reset and when that unit dies in
    /// battle.
    /// </summary>
    private UnitScript _lastSelectedUnit;
    [SerializeField]
    private GameObject _unitHolder;
    /// <summary>
    /// Maps unitId to its unit script. PlaceUnit fills it with Add, so ids must be unique, and most
    /// lookups use the indexer, which throws for an id that is not present.
    /// </summary>
    private Dictionary<int, UnitScript> _unitsDict = new Dictionary<int, UnitScript>();

    // tiles
    private bool _lockBoard;
    /// <summary>
    /// _setupMode is true while units are arranged before play: it changes click handling in
    /// OnUnitClicked, disables drag highlighting and swipe detection in Update, and turns off row
    /// mirroring in GetGridY.
    /// </summary>
    private bool _setupMode;
    private InterfaceManager _interfaceManager;
    private GameObject _tilesHolder;
    private TileScript _highlightedTile;
    /// <summary>
    /// Tiles keyed by grid position as "_" + x + "_" + y; the cell at column 3, row 7 is "_3_7".
    /// </summary>
    private Dictionary<string, TileScript> _tilesDict = new Dictionary<string, TileScript>();
    private float _touchStartTime;
    /// <summary>
    /// _fastSwipeTiming is in seconds and _minMoveDist in screen pixels: a release within 0.4 s of
    /// the press after more than 10 pixels of travel on either axis counts as a swipe.
    /// </summary>
    private float _fastSwipeTiming = 0.4f;
    private Vector2 _mouseDownPos;
    private float _minMoveDist = 10;
    private TileScript _lastHighlightedTile;
    /// <summary>
    /// Holds "none", "left", "right", "up" or "down"; set on each play-mode release, compared by
    /// CheckMoveCorrect and set back to "none" after every tile click.
    /// </summary>
    private string _lastMoveDirection = "none";
    /// <summary>
    /// True from a play-mode press until its release; only while it is set does Update light the
    /// tile under the pointer.
    /// </summary>
    private bool _downEvtRecieved;
    /// <summary>
    /// True only while AllowInput runs, so ShowPossibleMoves skips its selection sound for a
    /// reselect that AllowInput triggers.
    /// </summary>
    private bool _playerActivating = false;
    private GameObject _lastMoveArrow;
    /// <summary>
    /// Ids of enemy units revealed after a battle; each one stays visible for _visibleMoves calls
    /// of MoveUnit, counted down in HideUnits.
    /// </summary>
    private List<int> _visibleEnemyUnits = new List<int>();
    private int _visibleMoves = 2;
    /// <summary>
    /// Tiles lit as move targets or shown in red by ShowPossibleMoves; DeactivateTiles turns them
    /// all off and starts a new list.
    /// </summary>
    private List<TileScript> _activeTiles = new List<TileScript>();
    /// <summary>
    /// Grid positions of tiles marked Blocked; rebuilt on each OrganizeLevel.
    /// </summary>
    private List<GridObject> _blockedTiles = new List<GridObject>();
    private GameObject _boardStyle;
    /// <summary>
    /// Set by MoveUnit and cleared by MoveUnitCompleted, or by InitBoard when it arrives first.
    /// </summary>
    private bool _unitIsMoving = false;
    /// <summary>
    /// Holds the offset of the old tile holder's parent across a style reload, so the coroutine can
    /// put the new board where the old one was moved to.
    /// </summary>
    private bool _hasPreviousTileHolderPos = false;
    private Vector3 _previousTileHolderPos = Vector3.zero;

    /// <summary>
    /// The tutorial uses a board already present in the scene; otherwise the style prefab is loaded
    /// synchronously here, so tiles and grid origin exist before Start and the first Update.
    /// </summary>
    void Awake()
    {
        _interfaceManager = GameObject.FindObjectOfType<InterfaceManager>();
        Debug.Log("BoardManager Awake");
        if (IsTutorial == false)  {
            UpdateBoardStyle(true);
        }
        else
        {
            SetTileHolder();
            OrganizeLevel();
        }
    }

    void Start()
    {
        if (_interfaceManager != null) 
        {
            // Battle results come back through this event after the attack menu closes; OnDestroy
            // removes the same handler.
            _interfaceManager.OnAttackMenuClosed += new InterfaceManager.OnAttackMenuClosedDelegate(OnAttackMenuClosed);
        }
    }

    /// <summary>
    /// Finds the board by its "board" tag and copies its local position to the unit holder, so
    /// units and tiles share the local frame that GridPosToScreenPos computes in.
    /// </summary>
    private void SetTileHolder() {
        _tilesHolder = GameObject.FindGameObjectWithTag("board");
        // Set unit holder in same pos as tile holder
        _unitHolder.transform.localPosition = _tilesHolder.transform.localPosition;
    }

    /// <summary>
    /// Reparents every registered unit under the given transform and logs each move.
    /// </summary>
    private void SetUnitsParent(Transform parent)
    {
        foreach (KeyValuePair<int, UnitScript> item in _unitsDict)
        {
            UnitScript unit = item.Value;
            Debug.Log("SetUnitsParent UnitName= " + unit.name + " parentName= " + parent.name);
            unit.transform.parent = parent;
        }
    }

    /// <summary>
    /// Rebuilds the board when the profile's style id differs from the loaded one: old tiles are
    /// unhooked and the old style destroyed, then the new one is loaded at once on startup or one
    /// frame later through LoadBoardStyle.
    /// </summary>
    public void UpdateBoardStyle (bool startingUp = false) {
        Debug.Log("UpdateStyles");

        string styleId = Singleton<Profiles>.Instance.UserProfileData.boardStyleId.ToString();
        string styleName = "BoardStyle_" + styleId;
        // The path combines the current scene name and the style id; style id 3 gives
        // "BoardStyles/" + scene name + "/BoardStyle_3".
        string assetPath = "BoardStyles/" + Application.loadedLevelName + "/" + styleName;

        // only reload if the style has changed
        if (_boardStyle == null || !_boardStyle.name.Contains(styleName)) {
            _tilesDict = new Dictionary<string, TileScript>();
            _previousTileHolderPos = Vector3.zero;
            _hasPreviousTileHolderPos = false;

            if (_tilesHolder != null) {
                // Saves the offset applied by MoveBoard, which lives on the tile holder's parent,
                // so LoadBoardStyle can restore it.
                _previousTileHolderPos = _tilesHolder.transform.parent.localPosition;
                _hasPreviousTileHolderPos = true;
                // Remove all old tiles events
                for (int i = 0; i < _tilesHolder.transform.childCount; i++) {
                    Transform currTile = _tilesHolder.transform.GetChild(i);
                    TileScript tileScript = currTile.GetComponent<TileScript> ();
                    if (tileScript != null) {
                        tileScript.OnTileClicked = null;
                    }
                }
            }

            _tilesHolder = null;

            if (_boardStyle != null) {
                // Detaching takes the old style out of this object's hierarchy at once, so child
                // searches such as AllowInput's collider scan stop finding it before the deferred
                // destroy.
                _boardStyle.transform.parent = null;
                GameObject.Destroy(_boardStyle);
            }

            // Startup loads synchronously; later changes go through a coroutine that waits until
            // the end of the frame before loading.
            if (!startingUp) {
                StartCoroutine(LoadBoardStyle(assetPath, styleName));
            } else {
                _boardStyle = Singleton<ResourcePool>.Instance.Load(assetPath);

                _boardStyle.transform.parent = this.transform;
                _boardStyle.name = styleName;

                SetTileHolder();
                OrganizeLevel();
            }
        }
    }

    /// <summary>
    /// Loads and parents the new style, then rebuilds the tile map; the setup mode is saved around
    /// OrganizeLevel, which always sets it to false.
    /// </summary>
    private IEnumerator LoadBoardStyle(string path, string boardStyleName) {
        // Wait until the frame is rendered.
        yield return new WaitForEndOfFrame();

        bool lastSetupMode = _setupMode;
        _boardStyle = Singleton<ResourcePool>.Instance.Load(path);

        _boardStyle.transform.parent = this.transform;
        _boardStyle.name = boardStyleName;
        
        SetTileHolder();
        OrganizeLevel();
        _setupMode = lastSetupMode;

        // Restores the saved offset on the new holder's parent; without it the new board would
        // appear at its prefab position rather than where MoveBoard had moved the old one.
        if (_hasPreviousTileHolderPos) {
            _tilesHolder.transform.parent.localPosition = _previousTileHolderPos;
        }
    }

    /// <summary>
    /// Shifts the parents of both holders by the same vector so tiles and units stay aligned.
    /// </summary>
    public void MoveBoard(Vector3 vector)
    {
        _tilesHolder.transform.parent.localPosition += vector;
        _unitHolder.transform.parent.localPosition += vector;
    }

    void Update () {

        // The q key runs BeforeDestroy, which resets the board and despawns all units; it is
        // checked before the lock, so it works while the board is locked.
        if (Input.GetKeyDown("q"))
        {
            BeforeDestroy();
        }

        if (LockBoard)
            return;

        bool touchedUI = false;

        // A nonzero UIClickCount counts as touching UI. Otherwise pointer id -1 checks the mouse
        // and 0 up to the touch count minus one are checked as touch ids, and any pointer over a
        // UI object blocks board input for this frame.
        if (InterfaceManager.UIClickCount == 0)
        {
            for (int n = -1; n < Input.touches.Length; ++n)
            {
                if (EventSystem.current.IsPointerOverGameObject(n))
                {
                    touchedUI = true;
                }
            }
        }
        else
        {
            touchedUI = true;
        }

        if (!touchedUI)
        {
            // highlight possible moves
            if (_highlightedUnit != -1 && _downEvtRecieved && _setupMode == false)
            {
                Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                // A raycast with a zero direction returns the collider lying at the world point
                // under the pointer.
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(mousePos), new Vector2(0, 0));
                if (hit)
                {
                    TileScript currTile = hit.transform.gameObject.GetComponent<TileScript>();
                    
                    if (_highlightedTile)
                    {
                        _highlightedTile.HideTouchLight();
                    }

                    if (currTile)
                    {
                        bool success = currTile.ShowTouchLight();
                        if (success)
                        {
                            _highlightedTile = currTile;
                            _lastHighlightedTile = currTile;
                        }
                    }
                }
                else
                {
                    if (_highlightedTile)
                    {
                        _highlightedTile.HideTouchLight();
                    }
                }
            }


            // remember touch position
            if (Input.GetMouseButtonDown(0) && _setupMode == false)
            {
                // A press resets the swipe direction and records time and screen position for the
                // release; a unit under the press is notified at once.
                _lastMoveDirection = "none";
                _downEvtRecieved = true;
                _touchStartTime = Time.time;
                _mouseDownPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(_mouseDownPos), new Vector2(0, 0));
                if (hit.transform != null)
                {
                    UnitScript unit = hit.transform.GetComponent<UnitScript>();

                    if (unit)
                    {
                        unit.OnTouch();
                    }
                }
    
            }
    
            // touch has been released
            if (Input.GetMouseButtonUp(0) && _setupMode == false)
            {
                // Classifies the gesture by its dominant axis. For example, a press at (100,100)
                // and release at (130,95) gives dx 30 and dy 5, so the direction is "right"; under
                // 10 pixels on both axes it stays "none".
                _downEvtRecieved = false;

                float touchEndTime = Time.time;
                float touchTime = touchEndTime - _touchStartTime;
                
                Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
    
                float moveDiffX = Mathf.Abs(_mouseDownPos.x - mousePos.x);
                float moveDiffY = Mathf.Abs(_mouseDownPos.y - mousePos.y);
    
                if (moveDiffX > _minMoveDist || moveDiffY > _minMoveDist)
                {
                    if (moveDiffX > moveDiffY)
                    {
                        if (_mouseDownPos.x > mousePos.x)
                        {
                            _lastMoveDirection = "left";
                        }
                        else
                        {
                            _lastMoveDirection = "right";
                        }
                    }
                    else
                    {
                        if (_mouseDownPos.y > mousePos.y)
                        {
                            _lastMoveDirection = "down";
                        }
                        else
                        {
                            _lastMoveDirection = "up";
                        }
                    }
                }
                else
                {
                    _lastMoveDirection = "none";
                }
    
                // Fast releases may be swipes; slow releases, and fast ones that moved too little,
                // tap whatever tile lies under the release point.
                if (touchTime < _fastSwipeTiming)
                {
                    if (moveDiffX > _minMoveDist || moveDiffY > _minMoveDist)
                    {
                        // this is a swipe!
                        
                        // get unit that has initially been touched
                        UnitScript firstUnit = null;
    
                        // A swipe only becomes a move when both the press and the release raycasts
                        // hit the same unit; otherwise the tile last lit during the drag is tapped
                        // with its click sound suppressed.
                        RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(_mouseDownPos), new Vector2(0, 0));
                        if (hit)
                        {
                            firstUnit = hit.transform.gameObject.GetComponent<UnitScript>();
                        }
    
                        // get unit that was last touched
                        UnitScript lastUnit = null;
    
                        RaycastHit2D hitSecond = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(mousePos), new Vector2(0, 0));
                        if (hitSecond)
                        {
                            lastUnit = hitSecond.transform.gameObject.GetComponent<UnitScript>();
                        }
                        
                        // touch has started on same pice
                        if (firstUnit && lastUnit && firstUnit == lastUnit)
                        {
                            // The target is the neighbouring cell in the unit's own grid
                            // coordinates. A unit at (4,2) swiped right targets (5,2) and taps the
                            // tile keyed "_5_2" if it exists.
                            Vector2 targetPos = new Vector2();
    
                            if (moveDiffX > moveDiffY)
                            {
                                // x
                                if (_mouseDownPos.x - mousePos.x < 0)
                                {
                                    // left to right
                                    targetPos.x = lastUnit.infoObject.x + 1;
                                    targetPos.y = lastUnit.infoObject.y;
                                }
                                else
                                {
                                    // right to left
                                    targetPos.x = lastUnit.infoObject.x - 1;
                                    targetPos.y = lastUnit.infoObject.y;
                                }
                            }
                            else
                            {
                                // y
                                if (_mouseDownPos.y - mousePos.y < 0)
                                {
                                    // bottom to top
                                    targetPos.x = lastUnit.infoObject.x;
                                    targetPos.y = lastUnit.infoObject.y + 1;
                                }
                                else
                                {
                                    // top to bottom
                                    targetPos.x = lastUnit.infoObject.x;
                                    targetPos.y = lastUnit.infoObject.y - 1;
                                }
                            }
                            SendTouchToTile(targetPos, true);
                        }
                        else if(_lastHighlightedTile)
                        {
                            // click last touch
                            _lastHighlightedTile.OnTouch(true);
                        }
                       
                    }
                    else
                    {
                        // this is just a short touch
                        RaycastHit2D hitSecond = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(mousePos), new Vector2(0, 0));
                        // A quick tap that barely moved is handled like a normal click on the tile
                        // under the release point.
                        if (hitSecond)
                        {
                            TileScript currTile = hitSecond.transform.gameObject.GetComponent<TileScript>();
                            if (currTile)
                            {
                                currTile.OnTouch();
                            }
                        }
                    }
                }
                else
                {
                    // normal click
                    RaycastHit2D hitSecond = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(mousePos), new Vector2(0, 0));
                    // Held longer than 0.4 s, the release taps the tile under the pointer whatever
                    // the travel distance.
                    if (hitSecond)
                    {
                        TileScript currTile = hitSecond.transform.gameObject.GetComponent<TileScript>();
                        if (currTile)
                        {
                            currTile.OnTouch();
                        }
                    }
                }
                
            }
            else if (Input.GetMouseButtonUp(0))
            {
                // single touch
                Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                // In setup mode only releases are handled: a tile under the pointer is tapped
                // first, and otherwise a unit there is notified.
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(mousePos), new Vector2(0, 0));
                if (hit)
                {
                    TileScript currTile = hit.transform.gameObject.GetComponent<TileScript>();
                    if (currTile)
                    {
                        currTile.OnTouch();
                    }
                    else
                    {
                        UnitScript unit = hit.transform.gameObject.GetComponent<UnitScript>();
                        if(unit)
                        {
                            unit.OnTouch();
                        }
                    }
                }
                
            }
        }
    }

    /// <summary>
    /// Builds the key from float coordinates; whole floats print without a decimal part, so (5,2)
    /// gives "_5_2" like the integer keys. Positions outside the board are ignored.
    /// </summary>
    void SendTouchToTile (Vector2 tileGridPos, bool noClickSound = false)
    {
        string tileKey = "_" + tileGridPos.x + "_" + tileGridPos.y;
        if (_tilesDict.ContainsKey(tileKey))
        {
            TileScript tileScript = _tilesDict[tileKey];
            if (tileScript)
            {
                tileScript.OnTouch(noClickSound);
            }
        }
    }

    /// <summary>
    /// Shows or hides every unit that does not belong to the human player; the human's own units
    /// are left unchanged.
    /// </summary>
    void RevealUnits(bool show)
    {
        foreach (KeyValuePair<int, UnitScript> item in _unitsDict)
        {
            UnitScript currUnitScript = item.Value;

            if (currUnitScript.infoObject.playerId == GameModel.Instance.HumanPlayerId)
            {
                continue;
            }

            if (show == true)
            {
                currUnitScript.ShowUnit();
            }
            else
            {
                currUnitScript.HideUnit();
            }
        }
    }

    /// <summary>
    /// Clears tile highlights, resets each unit and returns it to the pool, then empties the unit
    /// map and the reveal list.
    /// </summary>
    public void Reset()
    {
        DeactivateTiles();
        foreach (KeyValuePair<int, UnitScript> item in _unitsDict)
        {
            UnitScript unitScript = item.Value.GetComponent<UnitScript>();
            unitScript.Reset();
            Singleton<ResourcePool>.Instance.Despawn(unitScript.gameObject);
        }
        // The deselect still reads the highlighted unit from the map, so it must run before the
        // map is replaced.
        if (_highlightedUnit != -1)
        {
            DeSelectUnit (_unitsDict[_highlightedUnit]);
        }
        _lastSelectedUnit = null;
        _unitsDict = new Dictionary<int, UnitScript>();
        _visibleEnemyUnits = new List<int>();
    }

    /// <summary>
    /// Assigns each tile a grid cell from its authored position, snaps it onto the exact grid,
    /// registers it and hooks its click handler, records blocked tiles, then centres both holders
    /// on the laid-out board.
    /// </summary>
    public void OrganizeLevel ()
    {
        _tilesDict = new Dictionary<string, TileScript>();
        _blockedTiles = new List<GridObject>();
        _setupMode = false;
        _lockBoard = false;

        Debug.Log("OrganizeLevelOrganizeLevel " + this.transform.childCount);

        if (_tilesHolder == null) {
            SetTileHolder();
        }

        Vector2 bottomCorner = GetBottomCorner(_tilesHolder);
        // The lowest tile is column and row 0. After the holder is centred, the corner is read
        // again at the end of the method.
        _contentZeroX = bottomCorner.x;
        _contentZeroY = bottomCorner.y;

        int i;
        // maxX and maxY track the largest snapped tile position and are used to centre the board
        // afterwards.
        int numTiles = _tilesHolder.transform.childCount;
        float maxX = 0;
        float maxY = 0;
        for (i = 0; i < numTiles; i++)
        {
            
            Transform currTile = _tilesHolder.transform.GetChild(i);

            GridScript gridScript = currTile.GetComponent<GridScript>();
            if (gridScript)
            {
                // calculate grid pos
                int gridX = (int)((currTile.localPosition.x - _contentZeroX + (tileWidth * 0.5f)) / tileWidth);
                int gridY = (int)((currTile.localPosition.y - _contentZeroY + (tileHeight * 0.5f)) / tileHeight);
                gridScript.gridX = gridX;

                // Row numbers are stored mirrored when the human is not player 1, so row 2 from
                // the bottom becomes gridY 7.
                if (GameModel.Instance.HumanPlayerId == 1)
                {
                    gridScript.gridY = gridY;
                }
                else
                {
                    gridScript.gridY = 9 - gridY;
                }

                // set screen position
                Vector3 tilePos = GridPosToScreenPos (gridScript.gridX, gridScript.gridY);
                tilePos.z = tileZPos;
                currTile.transform.localPosition = tilePos;

                if (tilePos.x > maxX)
                {
                    maxX = tilePos.x;
                }
                if (tilePos.y > maxY)
                {
                    maxY = tilePos.y;
                }

                TileScript tileScript = currTile.GetComponent<TileScript>();
                if (tileScript != null)
                {
                    tileScript.OnTileClicked += new TileScript.TileClickedDelegate(OnTileClicked);

                    tileScript.gridX = gridScript.gridX;
                    tileScript.gridY = gridScript.gridY;

                    string tileKey = "_" + tileScript.gridX + "_" + tileScript.gridY;
                    // Dictionary.Add throws if two tiles round to the same cell, so authored tiles
                    // must be less than half a tile off their cells.
                    _tilesDict.Add(tileKey, tileScript);

                    // Blocked tiles are hidden and recorded; each call to OrganizeLevel records them
                    // anew.
                    if(tileScript.Blocked)
                    {
                        GridObject BlockedTile = new GridObject(gridScript.gridX, gridScript.gridY, true);
                        _blockedTiles.Add(BlockedTile);
                        tileScript.gameObject.SetActive(false);
                    }
                }
            }
        }

        // compensate level position
        Vector3 levelOffset = new Vector3();
        // Moves the holders back by half the largest tile position. With maxX 9 and maxY 9 the
        // holders go to (-4.5, -4.5, 100).
        levelOffset.x = -(maxX/2);
        levelOffset.y = -(maxY/2);
 
        levelOffset.z = 100;
        _tilesHolder.transform.localPosition = levelOffset;
        _unitHolder.transform.localPosition = levelOffset;

        bottomCorner = GetBottomCorner(_tilesHolder);
        _contentZeroX = bottomCorner.x;
        _contentZeroY = bottomCorner.y;
    }

    /// <summary>
    /// Returns the list itself; the next OrganizeLevel replaces the field with a new list, leaving
    /// earlier references unchanged.
    /// </summary>
    public List<GridObject> GetBlockedTiles()
    {
        return _blockedTiles;
    }

    public bool LockBoard
    {
        get {return _lockBoard;}
        set {_lockBoard = value;}
    }

    /// <summary>
    /// Returns the smallest local x and y over all children of the holder, taken independently, so
    /// they may come from different tiles. With no children the result is the (40000, 40000)
    /// starting value.
    /// </summary>
    Vector2 GetBottomCorner (GameObject parent)
    {
        Vector2 corner = new Vector2(40000, 40000);
        int i;
        int numTiles = parent.transform.childCount;
        for (i = 0; i < numTiles; i++)
        {
            Transform currTile = parent.transform.GetChild(i);
            if (currTile.transform.localPosition.x < corner.x)
            {
                corner.x = currTile.transform.localPosition.x;
            }
            if (currTile.transform.localPosition.y < corner.y)
            {
                corner.y = currTile.transform.localPosition.y;
            }
        }
        return corner;
    }


    /// <summary>
    /// One list, with the other null, starts setup mode for the listed units and opens their input.
    /// Two lists rebuild the full board for play, and unit colliders stay disabled there until
    /// AllowInput is called.
    /// </summary>
    public void InitBoard (List<UnitInfoObject> unitInfoListPlayer1, List<UnitInfoObject> unitInfoListPlayer2 = null, bool originalSetup = true)
    {
        if (unitInfoListPlayer1 == null || unitInfoListPlayer2 == null)
        {
            // The list that is not null is used, whichever side it belongs to.
            List<UnitInfoObject> unitInfoList = (unitInfoListPlayer1 != null) ? unitInfoListPlayer1 : unitInfoListPlayer2;
            if(unitInfoListPlayer1 != null)
                Debug.Log("BOARDMANAGER: InitBoard 2 " + unitInfoListPlayer1.Count);

            Reset();
            _setupMode = true;

            int listSize = unitInfoList.Count;
            int i;
            for (i = 0; i < listSize; i++)
            {
                UnitInfoObject currUnit = unitInfoList[i];
                PlaceUnit (currUnit);
            }

            // PlaceUnit disables every unit collider, so this turns the human's units back on
            // together with tile colliders.
            AllowInput(true, GameModel.Instance.HumanPlayerId);
        }
        else
        {
            Debug.Log("Boardmanager remove all units!");
            Reset();
            _setupMode = false;

            int listSize = unitInfoListPlayer1.Count;
            int i;
            for (i = 0; i < listSize; i++)
            {
                UnitInfoObject currUnit = unitInfoListPlayer1[i];
                PlaceUnit (currUnit);
            }

            if (unitInfoListPlayer2 != null)
            {
                listSize = unitInfoListPlayer2.Count;
                for (i = 0; i < listSize; i++)
                {
                    UnitInfoObject currUnit = unitInfoListPlayer2[i];
                    PlaceUnit (currUnit);
                }
            }
        }

        // Passing originalSetup as false signals that the layout was changed by a swap.
        if (!originalSetup)
        {
            if (OnUnitSwapped != null)
            {
                OnUnitSwapped();
            }
        }

        // When a board rebuild arrives while a move is still flagged, the flag is cleared and
        // OnUnitMoved raised here, so listeners waiting for the move still get their signal.
        if (_unitIsMoving)
        {
            _unitIsMoving = false;
            if (OnUnitMoved != null)
            {
                OnUnitMoved();
            }
        }

        // New units need depth sorting after placement.
        UpdateDepth();
    }

    /// <summary>
    /// Searches the unit components under this object, which skips inactive objects, so units
    /// hidden with SetUnitsActive(false) are left out.
    /// </summary>
    public List<UnitInfoObject> GetPlayerUnits(int playerId)
    {
        UnitScript[] allUnits = this.GetComponentsInChildren<UnitScript>();
        int numChildren = allUnits.Length;
        int i = 0;
        UnitScript currUnit;
        List<UnitInfoObject> retList = new List<UnitInfoObject>();
        for (i = 0; i < numChildren; i++)
        {
            currUnit = allUnits[i];
            if (currUnit.infoObject.playerId == playerId)
            {
                retList.Add(currUnit.infoObject);
            }
        }

        return retList;
    }

    /// <summary>
    /// Creates the unit object for the rank and colour, puts it under the unit holder at its grid
    /// position, wires its click handler, shows or hides it by owner and registers it by unitId.
    /// The unit requires a GridScript, UnitScript and BoxCollider2D.
    /// </summary>
    GameObject PlaceUnit (UnitInfoObject currUnit)
    {
        GameObject currUnitGO = StrategoUtil.GetUnit(currUnit.rank, currUnit.color, true);
        // Passing false keeps the prefab's local values rather than its world position, and the
        // scale is then reset to one.
        currUnitGO.transform.SetParent( _unitHolder.transform, false );
        currUnitGO.transform.localScale = new Vector3 (1f, 1f, 1f);
        
        GridScript currGrid = currUnitGO.GetComponent<GridScript> ();
        if (currGrid)
        {
            currGrid.gridX = currUnit.x;
            currGrid.gridY = currUnit.y;
        }
        else
        {
        	Debug.LogError ("BoardManager; PlaceUnit; no Grid found for " + currUnit.unitId + ", " + currUnit.rank);
        }
        Vector3 unitPos =  GridPosToScreenPos (currGrid.gridX, currGrid.gridY);
        unitPos.z = unitZPos;
        currUnitGO.transform.localPosition = unitPos;
        BoxCollider2D bc = currUnitGO.GetComponent<BoxCollider2D>();
        // Units start without input; AllowInput turns colliders on for the side allowed to act.
        bc.enabled = false;

        UnitScript currUnitScript = currUnitGO.GetComponent<UnitScript> ();
        if (currUnitScript)
        {
            currUnitScript.infoObject = currUnit;
            currUnitScript.OnUnitClicked += new UnitScript.UnitClickedDelegate(OnUnitClicked);
            if (currUnitScript.infoObject.playerId != GameModel.Instance.HumanPlayerId)
            {
                // hide opponents units
                currUnitScript.HideUnit();
            }
            else
            {
                // show your units
                currUnitScript.ShowUnit();
            }

            // Adding it to the unitsDict
            _unitsDict.Add(currUnit.unitId, currUnitScript);
        }
        else
        {
            Debug.LogError ("BoardManager; PlaceUnit; no UnitScript found for " + currUnit.unitId + ", " + currUnit.rank);
        }

        return currUnitGO;
    }

    /// <summary>
    /// Enables or disables colliders: those on units only for the given player, every other
    /// collider such as tiles regardless of player. Inactive objects, including blocked tiles, are
    /// not found and keep their state.
    /// </summary>
    public void AllowInput(bool allowInput, int player)
    {
        _playerActivating = true;

        BoxCollider2D[] allDolliders = this.GetComponentsInChildren<BoxCollider2D>();
        int numChildren = allDolliders.Length;
        int i = 0;
        for (i = 0; i < numChildren; i++)
        {
            BoxCollider2D bc2D = allDolliders[i];
            UnitScript currentScript = bc2D.GetComponent<UnitScript>();
            if (currentScript)
            {
                if (currentScript.infoObject.playerId == player)
                {
                    bc2D.enabled = allowInput;
                }
            }
            else
            {
                bc2D.enabled = allowInput;
            }
        }

        // When input comes back, the last selected unit is clicked again so its selection and
        // possible moves are restored.
        if (allowInput == true && _lastSelectedUnit != null)
        {
            OnUnitClicked(_lastSelectedUnit);
        }

        _playerActivating = false;
    }

    /// <summary>
    /// In setup mode the first click selects, a second click on the same unit deselects, and a
    /// click on another unit swaps the two when their ranks differ, then clears both. In play mode
    /// a click on another unit moves the selection to it, and clicking the selected unit keeps it.
    /// </summary>
    void OnUnitClicked (UnitScript unitScript, bool clicked = false)
    {
        if (_setupMode == true)
        {
            if (_highlightedUnit != -1)
            {
                if (_highlightedUnit == unitScript.infoObject.unitId)
                {
                    // is selected allready, deselect it
                    DeSelectUnit (unitScript);
                }
                else
                {
                    UnitScript activeUnitScript = _unitsDict[_highlightedUnit];
                    // Units of equal rank are not swapped, since the layout would look unchanged;
                    // both are still deselected.
                    if (activeUnitScript.infoObject.rank != unitScript.infoObject.rank)
                    {
                        // additionally change pos
                        SwitchPices(activeUnitScript, unitScript);
                        OnUnitSwapped();
                    }
                    DeSelectUnit(activeUnitScript);
                    DeSelectUnit(unitScript);
                }
            }
            else
            {
                SelectUnit (unitScript);
            }
        }
        else
        {
            if (_highlightedUnit != -1)
            {
                if (_highlightedUnit == unitScript.infoObject.unitId)
                {
                    // is selected allready, keep it
                }
                else
                {
                    DeSelectUnit(_unitsDict[_highlightedUnit]);
                    SelectUnit (unitScript, clicked);
                }
            }
            else
            {
                SelectUnit (unitScript, clicked);
            }
        }
    }

    /// <summary>
    /// Exchanges the grid cells and local positions of two units while keeping each unit's own z,
    /// then plays the swap sound.
    /// </summary>
    void SwitchPices(UnitScript unit1, UnitScript unit2)
    {
        GridScript gridUnit1 = unit1.GetComponent<GridScript>();
        GridScript gridUnit2 = unit2.GetComponent<GridScript>();
        
        int x = gridUnit1.gridX;
        int y = gridUnit1.gridY;
        int rank = unit1.infoObject.rank;
        
        int x2 = gridUnit2.gridX;
        int y2 = gridUnit2.gridY;
        int rank2 = unit2.infoObject.rank;
        
        // Screen positions are taken before SetGridPos changes the grid values, so each unit
        // receives the other's old place.
        Vector3 pos1 = GridPosToScreenPos(gridUnit1.gridX, gridUnit1.gridY);
        pos1.z = unit1.transform.localPosition.z;
        Vector3 pos2 = GridPosToScreenPos(gridUnit2.gridX, gridUnit2.gridY);
        pos2.z = unit2.transform.localPosition.z;

        unit1.SetGridPos(x2, y2);
        unit2.SetGridPos(x, y);

        unit1.transform.localPosition = pos2;
        unit2.transform.localPosition = pos1;

        SoundEngine.Instance.PlayAudio("BattleSwapUnits");
    }

    /// <summary>
    /// Records the unit as last selected, starts its highlight animation and stores its id; outside
    /// setup mode OnUnitSelected is raised with its owner, id and grid cell.
    /// </summary>
    void SelectUnit (UnitScript unitScript, bool clicked = false)
    {
        _lastSelectedUnit = unitScript;
        unitScript.GetComponent<UnitAnimationScript>().HighlightPice();
        _highlightedUnit = unitScript.infoObject.unitId;
        Vector2 birdPos = unitScript.GetGridPos();
        if (_setupMode == false)
        {
            OnUnitSelected(unitScript.infoObject.playerId, unitScript.infoObject.unitId, (int)birdPos.x, (int)birdPos.y);
        }
    }

    /// <summary>
    /// Clears the selection, returns the unit to its idle animation and turns off all lit tiles.
    /// </summary>
    public void DeSelectUnit (UnitScript unitScript)
    {
        _highlightedUnit = -1;
        unitScript.GetComponent<UnitAnimationScript>().SetToIdle();

        DeactivateTiles();
    }

    /// <summary>
    /// An empty list deselects the current unit. Otherwise allowed cells are lit as move targets
    /// and disallowed ones shown in red. Every cell in the list must exist in the tile map, since
    /// the indexer throws for an unknown key.
    /// </summary>
    public void ShowPossibleMoves(int player, int unitId, List<GridObject> possibleMoves)
    {
        int numUnits = possibleMoves.Count;

        if (numUnits < 1)
        {
            if (_highlightedUnit != -1)
            {
                DeSelectUnit (_unitsDict[_highlightedUnit]);
            }
        }
        else
        {
            GridObject currGrid;
            string tileKey;
            TileScript tileScript;

            for (int i = 0; i < numUnits; i++)
            {
                currGrid = possibleMoves[i];
                tileKey = "_" + currGrid.gridX + "_" + currGrid.gridY;
                if (currGrid.moveAllowed)
                {
                    tileScript = _tilesDict[tileKey];
                    tileScript.ActivateTile();
                    _activeTiles.Add(tileScript);
                }
                else
                {
                    tileScript = _tilesDict[tileKey];
                    tileScript.ShowRedHighlight(true);
                    _activeTiles.Add(tileScript);

                    // The explanation for disallowed moves is shown once, and GameModel keeps the
                    // flag, outside the tutorial.
                    if (GameModel.Instance.TipShownRepeatingMoves == false && IsTutorial == false)
                    {
                        _interfaceManager.ShowDefaultMenu("TIP_MOVE_NOT_ALLOWED_TITLE", "TIP_MOVE_NOT_ALLOWED_TEXT");
                        GameModel.Instance.TipShownRepeatingMoves = true;
                    }
                }
            }
        }

        // sounds
        if (!_playerActivating && numUnits > 0)
        {
            // Ranks 10, 3 and 1 each have their own selection sound, and all other ranks share
            // one; it is skipped during AllowInput's reselect and when no moves were shown.
            if (_highlightedUnit != -1)
            {
                UnitScript unitScript = _unitsDict[_highlightedUnit];
                switch(unitScript.infoObject.rank)
                {
                    case 10:
                        SoundEngine.Instance.PlayAudio("BattleSelectMarshal");
                        break;
                    case 3:
                        SoundEngine.Instance.PlayAudio("BattleSelectMiner");
                        break;
                    case 1:
                        SoundEngine.Instance.PlayAudio("BattleSelectSpy");
                        break;
                    default:
                        SoundEngine.Instance.PlayAudio("BattleSelectUnit");
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Turns off every tile listed by ShowPossibleMoves and hides the drag light, so no highlight
    /// remains after a selection ends.
    /// </summary>
    void DeactivateTiles ()
    {
        int numTiles = _activeTiles.Count;
        TileScript tileScript;
        for (int i = 0; i < numTiles; i++)
        {
            tileScript = _activeTiles[i];
            tileScript.DeactivateTile();
        }
        _activeTiles = new List<TileScript>();

        if (_highlightedTile)
        {
            _highlightedTile.HideTouchLight();
        }
        _highlightedTile = null;
    }

    /// <summary>
    /// A tap on a lit tile in the swiped direction sends the move out and then locks the board by
    /// disabling every collider until AllowInput runs again. Any other tap cancels the selection.
    /// </summary>
    void OnTileClicked(TileScript tileScript)
    {
        // The && short-circuits, so CheckMoveCorrect, which reads the selected unit, only runs for
        // a lit tile.
        if (tileScript.Highlighted && CheckMoveCorrect(tileScript))
        {
            UnitScript unitScript = _unitsDict[_highlightedUnit];
            OnMoveSelected(_highlightedUnit, (int)unitScript.GetGridPos().x, (int)unitScript.GetGridPos().y, tileScript.gridX, tileScript.gridY);
            DeSelectUnit(_unitsDict[_highlightedUnit]);
            DeactivateTiles();

            DeactivateAllBoxColliders();
            _lastMoveDirection = "none";
        }
        else 
        {
            if (_highlightedUnit != -1)
            {
                DeSelectUnit(_unitsDict[_highlightedUnit]);
            }
            DeactivateTiles();
            _lastMoveDirection = "none";
        }
    }

    /// <summary>
    /// A plain tap, with direction "none", accepts any lit tile; a swipe only accepts the tile
    /// lying in the swiped direction.
    /// </summary>
    private bool CheckMoveCorrect (TileScript tileScript)
    {
        if (_lastMoveDirection == "none")
        {
            // swiping not in use
            return true;
        }

        UnitScript unitScript = _unitsDict[_highlightedUnit];

        Vector2 unitPos = unitScript.GetGridPos();

        // Horizontal difference is tested before vertical, and rows go through GetGridY so "up"
        // means up on screen. For player 2 in play, a unit at gridY 6 and a tile at gridY 5 map to
        // rows 3 and 4, giving "up".
        string moveDir = "none";
        if (tileScript.gridX > unitPos.x)
        {
            moveDir = "right";
        }
        else if (tileScript.gridX < unitPos.x)
        {
            moveDir = "left";
        }
        else if (GetGridY(tileScript.gridY) > GetGridY((int)unitPos.y))
        {
            moveDir = "up";
        }
        else if (GetGridY(tileScript.gridY) < GetGridY((int)unitPos.y))
        {
            moveDir = "down";
        }

        if (_lastMoveDirection != moveDir)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// A rank of -1 or an unchanged rank is ignored. Otherwise the unit object is destroyed and
    /// rebuilt with the new rank through PlaceUnit, which also rewires clicks, sets visibility by
    /// owner and leaves its collider disabled.
    /// </summary>
    public void UpdateUnitRank(int unitId, int unitRank)
    {
        if (unitRank == -1)
        {
            return;
        }

        GameObject unitGO = _unitsDict[unitId].gameObject;
        UnitScript unitScript = unitGO.GetComponent<UnitScript>();
        UnitInfoObject currUnit = unitScript.infoObject;
        if (currUnit.rank == unitRank)
        {
            return;
        }

        GameObject.Destroy(unitGO);
        _unitsDict.Remove(unitId);

        currUnit.rank = unitRank;
        GameObject currUnitGO = PlaceUnit(currUnit);
    }

    /// <summary>
    /// result -1 means the target square was empty, while 0, 1 and 2 are battle outcomes resolved
    /// after the attack menu. The tween's completion calls MoveUnitCompleted with unitId, targetX,
    /// targetY, result and targetUnitId in that order.
    /// </summary>
    public void MoveUnit(int player, int unitId, int targetX, int targetY, int result, int targetUnitId)
    {
        _unitIsMoving = true;
        // Each move counts down the reveal time of enemy units shown after earlier battles.
        HideUnits();
        GameObject unitGO = _unitsDict[unitId].gameObject;
        GridScript currUnitScript = unitGO.GetComponent<GridScript>();

        Vector3 endPos = GridPosToScreenPos(targetX, targetY);
        // Shifts z by the change in row: from gridY 3 to 4 at z 100 the end z is 101, keeping draw
        // order tied to the row.
        endPos.z = unitGO.transform.localPosition.z - currUnitScript.gridY + targetY;
        Hashtable args = new Hashtable();
        args.Add("position", endPos);
        args.Add("islocal", true);
        args.Add("time", 0.5f);
        args.Add("oncomplete", "MoveUnitCompleted");
        args.Add("oncompletetarget", this.gameObject);
        args.Add("oncompleteparams", new int[]{unitId, targetX, targetY, result, targetUnitId});
        args.Add("easetype", iTween.EaseType.easeOutSine);
        UnitScript unitScript = unitGO.GetComponent<UnitScript>();

        // Sounds
        SoundEngine.Instance.PlayAudio("BattleUnitMoves");

        // The arrow is placed before the grid cell changes, so it marks the square the unit
        // leaves.
        ShowLastMoveIndicator(unitGO, targetX, targetY);

        // set new grid coordinates for Unit for proper redraw of bird depth
        if (result == -1)
        {
            // Only a move onto an empty square updates the grid cell now; after battles
            // OnAttackMenuClosed sets the survivor's cell.
            UnitScript unit = _unitsDict[unitId];
            unit.SetGridPos(targetX, targetY);
        }

        iTween.MoveTo(unitGO, args);
    }

    /// <summary>
    /// Reads the array built in MoveUnit. A move onto an empty square is finished at once and
    /// announced; a battle opens the attack animation, and the end is announced later from
    /// OnAttackMenuClosed.
    /// </summary>
    void MoveUnitCompleted (int[] args)
    {
        UnitScript motorUnit = null;
        UnitScript targetUnit = null;

        _unitIsMoving = false;
        
        // remove unit from place or remove target unit
        switch (args[3]) // result
        {
            case 0: // both died
            case 1: // target died
            case 2: // motor died
                motorUnit = _unitsDict[args[0]]; // unitId
                targetUnit = _unitsDict[args[4]]; // targetUnitId
                break;
            case -1: // target was empty
                motorUnit = _unitsDict[args[0]]; // unitId

                if (OnUnitMoved != null)
                {
                    OnUnitMoved();
                }
                break;
        }

        if (args[3] != -1) // not empty
        {
            // open windows with movie
            _interfaceManager.ShowAttackAnimation(motorUnit, targetUnit, args, IsTutorial);
        }

        UpdateDepth();
    }

    /// <summary>
    /// One arrow object is spawned once and reused, so only the latest move is marked. It is
    /// parented to the tile under the unit's current cell, tinted by colour at alpha 120/255, and
    /// turned and offset toward the target.
    /// </summary>
    private void ShowLastMoveIndicator(GameObject unitGO, int targetX, int targetY)
    {
        if (_lastMoveArrow == null)
        {
            _lastMoveArrow = Singleton<ResourcePool>.Instance.Spawn("LastMoveArrow");
        }
        UnitScript unitScript = unitGO.GetComponent<UnitScript>();

        // This is the unit's cell before MoveUnit updates it, so the arrow sits on the origin
        // tile.
        Vector2 gridPos = unitScript.GetGridPos();
        string tileKey = "_" + gridPos.x + "_" + gridPos.y;
        TileScript currTile = _tilesDict[tileKey];

        _lastMoveArrow.transform.SetParent(currTile.gameObject.transform, false);

        // Set Color
        if (unitScript.infoObject.color == "red")
        {
            // Only "red" and "blue" set a tint; any other colour keeps the tint from the previous
            // move.
            _lastMoveArrow.GetComponent<SpriteRenderer>().color = new Color(216f/255f, 33f/255f, 25f/255f, 120f/255f);
        }
        if (unitScript.infoObject.color == "blue")
        {
            _lastMoveArrow.GetComponent<SpriteRenderer>().color = new Color(2.1f/255f, 88f/255f, 199f/255f, 120f/255f);
        }
        

        // Set orientation
        string moveDir = "none";
        // Uses the same direction order as CheckMoveCorrect: horizontal first, then mirrored rows.
        if (targetX > gridPos.x)
        {
            moveDir = "right";
        }
        else if (targetX < gridPos.x)
        {
            moveDir = "left";
        }
        else if (GetGridY(targetY) > GetGridY((int)gridPos.y))
        {
            moveDir = "up";
        }
        else if (GetGridY(targetY) < GetGridY((int)gridPos.y))
        {
            moveDir = "down";
        }

        // z -51 lifts the arrow in front of its tile. "Down" keeps rotation 0, and "right" for
        // example gives x +0.21 and rotation 90.
        Vector3 posOffset = new Vector3();
        posOffset.z = -51f;
        Vector3 arrowRotation = new Vector3();
        switch (moveDir)
        {
            case "right":
                posOffset.x = 0.21f;
                arrowRotation.z = 90;
                break;
            case "left":
                posOffset.x = -0.21f;
                arrowRotation.z = 270;
                break;
            case "up":
                posOffset.y = 0.45f;
                arrowRotation.z = 180;
                break;
            case "down":
                posOffset.y = -0.44f;
                break;
        }

        _lastMoveArrow.transform.localPosition = posOffset;
        _lastMoveArrow.transform.localEulerAngles = arrowRotation;
    }

    /// <summary>
    /// Applies the battle result after the attack menu closes, using the same array layout as
    /// MoveUnitCompleted. Losers are destroyed and removed from the unit map and reveal list, and a
    /// surviving attacker takes the target cell.
    /// </summary>
    void OnAttackMenuClosed (int[] result)
    {
        UnitScript motorUnit = null;
        UnitScript targetUnit = null;
        // remove unit (depending on battle result)

        switch(result[3]) // result
        {
            case 1: // motor won
                motorUnit = _unitsDict[result[0]];
                targetUnit = _unitsDict[result[4]];

                // Clearing the last selection stops AllowInput from reselecting a unit that is
                // being destroyed.
                if (_lastSelectedUnit == targetUnit)
                {
                    _lastSelectedUnit = null;
                }

                // remove target unit
                GameObject.Destroy(targetUnit.gameObject);
                _unitsDict.Remove(result[4]);

                _visibleEnemyUnits.Remove(result[4]);

                // reveal if its my unit
                if (targetUnit.infoObject.playerId == GameModel.Instance.HumanPlayerId)
                {
                    // When the human's unit lost, the winner is revealed for _visibleMoves moves
                    // through ShowUnit.
                    ShowUnit(result[0]);
                }

                // set new grid coordinates
                motorUnit.SetGridPos(result[1], result[2]);

                break;
            case 2: // target won
            
                motorUnit = _unitsDict[result[0]];
                targetUnit = _unitsDict[result[4]];

                if (_lastSelectedUnit == motorUnit)
                {
                    _lastSelectedUnit = null;
                }

                // remove motor unit
                GameObject.Destroy(motorUnit.gameObject);
                _unitsDict.Remove(result[0]);

                _visibleEnemyUnits.Remove(result[0]);

                // reveal if its my unit
                if (motorUnit.infoObject.playerId == GameModel.Instance.HumanPlayerId)
                {
                    ShowUnit(result[4]);
                }

                // set new grid coordinates
                targetUnit.SetGridPos(result[1], result[2]);

                break;
            case 0: // both died
                
                // Both units are removed; each id is also dropped from the reveal list, whichever
                // side it was on.
                motorUnit = _unitsDict[result[0]];
                targetUnit = _unitsDict[result[4]];

                if (_lastSelectedUnit == motorUnit || _lastSelectedUnit == targetUnit)
                {
                    _lastSelectedUnit = null;
                }

                GameObject.Destroy(motorUnit.gameObject);
                GameObject.Destroy(targetUnit.gameObject);

                _unitsDict.Remove(result[0]);
                _visibleEnemyUnits.Remove(result[4]);
                _unitsDict.Remove(result[4]);
                _visibleEnemyUnits.Remove(result[0]);

                break;
        }

        // The destroyed units' scripts are still referenced here, so their ranks can be read to
        // show each rank 10 against rank 1 tip once outside the tutorial.
        if (GameModel.Instance.TipShownMarshelBeatSpy == false && motorUnit != null && targetUnit != null && motorUnit.infoObject.rank == 10 && targetUnit.infoObject.rank == 1 && IsTutorial == false)
        {
            _interfaceManager.ShowDefaultMenu("TIP_MARSHEL_BEAT_SPY_TITLE", "TIP_MARSHEL_BEAT_SPY_TEXT");
            GameModel.Instance.TipShownMarshelBeatSpy = true;
        }

        if (GameModel.Instance.TipShownSpyBeatMarshel == false && motorUnit != null && targetUnit != null && motorUnit.infoObject.rank == 1 && targetUnit.infoObject.rank == 10 && IsTutorial == false)
        {
            _interfaceManager.ShowDefaultMenu("TIP_SPY_BEAT_MARSHEL_TITLE", "TIP_SPY_BEAT_MARSHEL_TEXT");
            GameModel.Instance.TipShownSpyBeatMarshel = true;
        }

        // Raised for every battle outcome, after the board matches the result.
        if (OnUnitMoved != null)
        {
            OnUnitMoved();
        }
    }

    /// <summary>
    /// Asks each DepthSorter under this object to re-sort, after units are placed or moved.
    /// </summary>
    private void UpdateDepth()
    {
        DepthSorter[] allHoldersScripts = this.GetComponentsInChildren<DepthSorter>();
        int numChildren = allHoldersScripts.Length;
        int i = 0;
        for (i = 0; i < numChildren; i++)
        {
            DepthSorter currHolderScript = allHoldersScripts[i];
            currHolderScript.SortDepth();
        }
    }
    
    /// <summary>
    /// Decrements each revealed enemy's counter and hides it at zero. With _visibleMoves 2, a unit
    /// revealed in battle stays shown through one more move and is hidden when the second one
    /// starts. Ids no longer in the map are skipped.
    /// </summary>
    private void HideUnits()
    {
        int numUnits = _visibleEnemyUnits.Count;
        int i = 0;
        UnitScript unitScript;
        List<int> toBeRemoved = new List<int>();
        for (i = 0; i < numUnits; i++)
        {
            if (!_unitsDict.ContainsKey(_visibleEnemyUnits[i]))
                continue;

            unitScript = _unitsDict[_visibleEnemyUnits[i]];
            unitScript.MovesVisible--;
            if (unitScript.MovesVisible <= 0)
            {
                toBeRemoved.Add(_visibleEnemyUnits[i]);
                unitScript.HideUnit();
            }
        }

        // Removal happens after the loop so the list is not changed while it is being indexed.
        numUnits = toBeRemoved.Count;
        for (i = numUnits-1; i >= 0; i--)
        {
            _visibleEnemyUnits.Remove(toBeRemoved[i]);
        }
    }

    /// <summary>
    /// A unit already revealed only gets its counter refreshed; otherwise it is added to the reveal
    /// list, given the full count and shown.
    /// </summary>
    private void ShowUnit(int unitId)
    {
        UnitScript unitScript = _unitsDict[unitId];

        if (_visibleEnemyUnits.Contains(unitId))
        {
            unitScript.MovesVisible = _visibleMoves;
        }
        else
        {
            _visibleEnemyUnits.Add(unitId);
            unitScript.MovesVisible = _visibleMoves;
            unitScript.ShowUnit();
        }
    }

    /// <summary>
    /// Disables every collider under this object, tiles and units alike, so no board input arrives
    /// until AllowInput.
    /// </summary>
    public void DeactivateAllBoxColliders()
    {
        BoxCollider2D[] allDolliders = this.GetComponentsInChildren<BoxCollider2D>();
        int numChildren = allDolliders.Length;
        int i = 0;
        for (i = 0; i < numChildren; i++)
        {
            BoxCollider2D bc2D = allDolliders[i];
            bc2D.enabled = false;
        }
    }
    
    /// <summary>
    /// Mirrors rows 0 to 9 for human player 2 outside setup mode: 0 becomes 9 and 3 becomes 6. In
    /// setup mode rows are left as they are.
    /// </summary>
    int GetGridY(int y)
    {
        if (_setupMode == false && GameModel.Instance.HumanPlayerId == 2)
        {
            return 9 - y;
        }
        else
        {
            return y;
        }
    }

    /// <summary>
    /// Returns a position in holder-local coordinates with z 0, which callers overwrite. With the
    /// origin at (-4.5, -4.5), tile size 1 and player 1, cell (2,3) gives (-2.5, -1.5, 0).
    /// </summary>
    public Vector3 GridPosToScreenPos (int gridX, int gridY)
    {
        Vector3 pos = new Vector3 (0, 0, 0);
        pos.x = _contentZeroX + (gridX * tileWidth);
        pos.y = _contentZeroY + (GetGridY(gridY) * tileHeight);

        return pos;
    }

    /// <summary>
    /// Toggles all registered units, or only the human's when onlyOwnUnits is set.
    /// </summary>
    public void SetUnitsActive (bool active = true, bool onlyOwnUnits = false)
    {
        foreach (UnitScript unit in _unitsDict.Values)
        {
            if (onlyOwnUnits == false)
            {
                unit.gameObject.SetActive(active);
            }
            else 
            {
                if (unit.infoObject.playerId == GameModel.Instance.HumanPlayerId)
                {
                    unit.gameObject.SetActive(active);
                }
            }
        }
    }

    /// <summary>
    /// -1 means no unit and is ignored; any other id must be registered.
    /// </summary>
    public void HighlightUnit(int unitId)
    {
        if (unitId == -1)
        {
            return;
        }

        UnitScript unitScript = _unitsDict[unitId];
        unitScript.GetComponent<UnitAnimationScript>().ShowGlowPulse();
    }

    /// <summary>
    /// -1 in either coordinate is ignored; other cells must exist in the tile map.
    /// </summary>
    public void HighlightTile (int gridX, int gridY)
    {
        if (gridX == -1 || gridY == -1)
        {
            return;
        }

        string tileKey = "_" + gridX + "_" + gridY;
        TileScript currTile = _tilesDict[tileKey];
        currTile.ShowHighlight();
    }

    public void UnhighlightTile (int gridX, int gridY)
    {
        if (gridX == -1 || gridY == -1)
        {
            return;
        }

        string tileKey = "_" + gridX + "_" + gridY;
        TileScript currTile = _tilesDict[tileKey];
        currTile.HideHighlight();
    }

    public void UnhighlightUnit(int unitId)
    {
        if (unitId == -1)
        {
            return;
        }

        UnitScript unitScript = _unitsDict[unitId];
        unitScript.GetComponent<UnitAnimationScript>().SetToIdle();
    }

    /// <summary>
    /// Darkens every tile whose GridScript cell matches none of the exceptions; each tile is
    /// compared with the whole exception list.
    /// </summary>
    public void DarkenField(GridObject[] exeptions)
    {
        TileScript currTile;
        foreach (KeyValuePair<string, TileScript> item in _tilesDict)
        {
            currTile = item.Value;
            
            GridScript grid = currTile.GetComponent<GridScript>();

            int numExceptions = exeptions.Length;

            int i = 0;
            GridObject exception;
            bool exceptionFound = false;
            for (i = 0; i < numExceptions; i++)
            {
                exception = exeptions[i];
                if (exception.gridX == grid.gridX && exception.gridY == grid.gridY)
                {
                    exceptionFound = true;
                }
            }

            if (exceptionFound == false)
            {
                currTile.ShowDarkOverlay(true);
            }

        }
    }

    /// <summary>
    /// Removes the dark overlay from every tile in the map.
    /// </summary>
    public void UndarkenField()
    {
        TileScript currTile;
        foreach (KeyValuePair<string, TileScript> item in _tilesDict)
        {
            currTile = item.Value;
            currTile.ShowDarkOverlay(false);

        }
    }

    /// <summary>
    /// Removing a new delegate instance works because delegates are matched by target and method,
    /// so this detaches the handler added in Start.
    /// </summary>
    void OnDestroy ()
    {
        if (_interfaceManager)
        {
            _interfaceManager.OnAttackMenuClosed -= new InterfaceManager.OnAttackMenuClosedDelegate(OnAttackMenuClosed);
        }
    }

    /// <summary>
    /// Public entry that resets the board before the object goes away.
    /// </summary>
    public void BeforeDestroy ()
    {
        Reset();
    }
}
