/*
 * Runs a scripted tutorial match between a human player 1 and an AI player 2 by walking through a
 * fixed table of steps, where each row either opens a story panel or forces one specific move.
 * StartLevel loads predefined setups for both sides and starts row 0. StartTutorialStep then shows
 * the row's story, highlights or darkens board tiles and activates the side whose turn it is. A
 * row advances when a story session ends, when the board reports a finished move, or at once for
 * rows listed in moveNeededStep. Selection and move requests are overridden so that the move
 * actually made always comes from the current row. Passing the last row loads the level GameModel
 * stores for after the tutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TutorialManager : SPLevelManager
{
    public StoryManager _storyManager;

    public ProgressDot[] ProgressDots;

    /// <summary>
    /// Row index into TutorialConfigObject. Only AdvanceTutorial increments it, and it runs from 0
    /// up to the row count of 53, at which point the tutorial quits.
    /// </summary>
    private int _currTutorialStep = 0;
    /// <summary>
    /// Index of the progress dot to fill when the next story row starts. The value -1 means no
    /// story has been shown yet, so the first story fills nothing.
    /// </summary>
    private int dotIndex = -1;

    //Steps, where no move is needed
    private int[] moveNeededStep = { 2, 6, 13, 18, 27, 34, 41, 45 };

    //Steps, where user cannot select any unit
    private int[] dontSelectUnits = { 9, 11, 17, 22, 24, 31, 33, 38, 44, 49, 51 };

    /// <summary>
    /// Each row is one step, and its turn value maps to players as the row comments show: 2
    /// activates player1 (human) and 1 activates player2 (AI). The "From" pair becomes the last two
    /// MoveUnit arguments. Story rows have -1 in every move column, and move rows have story -1.
    /// For example, row 3 {2, 8, 4, 6, -1, -1, -1} lets player 1 move unit 8 to (4, 6). There are
    /// 53 rows, and the last one, row 52, shows story 16.
    /// </summary>
    int[,] TutorialConfigObject =   {   // Player turn (1,2,-1)
                                        //  Selected Unit Id (0...15,-1)
                                        //   Selected Unit X     (0...7,-1)
                                        //      Selected Unit Y      (0...7,-1)
                                        //       From X                 (0...7,-1)
                                        //        From Y                     (0...7,-1)
                                        //         Story Id                    (0...17,-1)
        //Id 0
        { -1, -1, -1, -1, -1, -1, 0 },
        { -1, -1, -1, -1, -1, -1, 1 },
        { -1, -1, -1, -1, -1, -1, 2 },
        { 2, 8, 4, 6, -1, -1, -1 },     //player 1
        { -1, -1, -1, -1, -1, -1, 3 },
        { -1, -1, -1, -1, -1, -1, 4 },
        { -1, -1, -1, -1, -1, -1, 5 },
        { 2, 6, 2, 6, -1, -1, -1 },   //player 1
        { 1, 12, 1, 7, -1, -1, -1 },      //player 2 
        { 2, 6, 3, 6, -1, -1, -1 }, //player 1
        { 1, 12, 1, 6, -1, -1, -1 },      //player 2 
        { 2, 6, 3, 7, 2, 13, -1 }, //player 1
        { -1, -1, -1, -1, -1, -1, 6 },    //player 1
        { -1, -1, -1, -1, -1, -1, 7 },    //player 1
        { 1, 12, 1, 5, -1, -1, -1 },      //player 2
        { 2, 8, 3, 6, -1, -1, -1 }, //player 1
        { 1, 14, 4, 6, -1, -1, -1 },      //player 2
        { 2, 8, 3, 7, 1, 13, -1 }, //player 1
        { -1, -1, -1, -1, -1, -1, 8 },    //player 1
        { 1, 12, 1, 6, -1, -1, -1 },      //player 2
        { 2, 9, 5, 6, -1, -1, -1 }, //player 1
        { 1, 20, 4, 7, -1, -1, -1 },      //player 2
        { 2, 9, 6, 6, -1, -1, -1 }, //player 1
        { 1, 21, 4, 8, -1, -1, -1 },      //player 2
        { 2, 9, 6, 7, 0, 16, -1 }, //player 1
        { -1, -1, -1, -1, -1, -1, 9 },  //player 1
        { -1, -1, -1, -1, -1, -1, 10 },   //player 1
        { -1, -1, -1, -1, -1, -1, 11 },   //player 1
        { 1, 18, 2, 7, -1, -1, -1 },      //player 2
        { 2, 0, 2, 6, -1, -1, -1 }, //player 1
        { 1, 14, 4, 5, -1, -1, -1 },      //player 2
        { 2, 0, 7, 6, -1, -1, -1 }, //player 1
        { 1, 20, 4, 6, -1, -1, -1 },      //player 2
        { 2, 0, 7, 7, 2, 17, -1 }, //player 1
        { -1, -1, -1, -1, -1, -1, 12 },   //player 1
        { 1, 21, 4, 7, -1, -1, -1 },      //player 2
        { 2, 11, 7, 6, -1, -1, -1 }, //player 1
        { 1, 19, 4, 8, -1, -1, -1 },     //player 2
        { 2, 11, 7, 7, 1, 17, -1 }, //player 1
        { 1, 23, 7, 7, 1, 11, -1 }, //player 2
        { -1, -1, -1, -1, -1, -1, 13 },  //player 1
        { -1, -1, -1, -1, -1, -1, 14 },  //player 1
        { 2, 10, 6, 6, -1, -1, -1 }, //player 1
        { 1, 23, 7, 6, -1, -1, -1 },     //player 2
        { 2, 10, 7, 6, 1, 23, -1 }, //player 1
        { -1, -1, -1, -1, -1, -1, 15 },  //player 1
        { 1, 15, 5, 6, -1, -1, -1 },     //player 2
        { 2, 10, 7, 7, -1, -1, -1 }, //player 1
        { 1, 15, 5, 7, -1, -1, -1 },      //player 2
        { 2, 10, 7, 8, -1, -1, -1 }, //player 1
        { 1, 15, 6, 7, -1, -1, -1 },      //player 2
        { 2, 10, 6, 8, 1, 22, -1 }, //player 1
        { -1, -1, -1, -1, -1, -1, 16 },   //player 1
    };

    /// <summary>
    /// The tutorial shows only the quit button and keeps the pause and graveyard buttons hidden for
    /// the whole level.
    /// </summary>
    private void Start()
    {
        interfaceManager.ShowQuitButton(true);
        interfaceManager.ShowPauseButton(false);
        interfaceManager.ShowGraveyardButton(false);
    }

    /// <summary>
    /// Handles listeners for level manager events
    /// </summary>
    /// <param name="add"></param>
    protected override void HandleListeners(bool add)
    {
        // The StoryManager is looked up in the scene when none is assigned in the inspector. If
        // none is found, the end of a story session can never advance the tutorial.
        if (_storyManager == null)
        {
            _storyManager = FindObjectOfType<StoryManager>();
        }
        // The add branch and the remove branch mirror each other handler for handler, so removing
        // detaches everything an earlier add attached. Unsubscribing the story event with a new
        // delegate works because C# delegates compare equal by target and method.
        if (add == true)
        {
            if (_storyManager != null)
                _storyManager.OnStorySessionEnded += new StoryManager.StoryEndedDelegate(StorySessionEnded);

            player1.OnMoveRequest += OnPlayerMoveRequest;
            player2.OnMoveRequest += OnPlayerMoveRequest;

            player1.OnAllowInput += OnPlayerAllowInput;
            player2.OnAllowInput += OnPlayerAllowInput;

            UnitSetupGenerator.Instance.OnSetupGeneratedPlayer1 += OnSetupGeneratedHumanPlayer;
            UnitSetupGenerator.Instance.OnSetupGeneratedBothPlayers += OnSetupGeneratedBothPlayers;

            boardManager.OnUnitMoved += OnUnitMoved;
            boardManager.OnMoveSelected += OnMoveSelected;
            boardManager.OnUnitSelected += OnUnitSelected;
            boardManager.OnUnitSwapped += OnUnitSwapped;

            interfaceManager.OnLoadLevel += LoadLevel;
            interfaceManager.OnStartBattle += StartBattle;
            interfaceManager.OnQuit += QuitTutorial;
        }
        else
        {
            if (_storyManager != null)
                _storyManager.OnStorySessionEnded -= new StoryManager.StoryEndedDelegate(StorySessionEnded);

            player1.OnMoveRequest -= OnPlayerMoveRequest;
            player2.OnMoveRequest -= OnPlayerMoveRequest;

            player1.OnAllowInput -= OnPlayerAllowInput;
            player2.OnAllowInput -= OnPlayerAllowInput;

            UnitSetupGenerator.Instance.OnSetupGeneratedPlayer1 -= OnSetupGeneratedHumanPlayer;
            UnitSetupGenerator.Instance.OnSetupGeneratedBothPlayers -= OnSetupGeneratedBothPlayers;

            boardManager.OnUnitMoved -= OnUnitMoved;
            boardManager.OnMoveSelected -= OnMoveSelected;
            boardManager.OnUnitSelected -= OnUnitSelected;
            boardManager.OnUnitSwapped -= OnUnitSwapped;

            interfaceManager.OnLoadLevel -= LoadLevel;
            interfaceManager.OnStartBattle -= StartBattle;
            interfaceManager.OnQuit -= QuitTutorial;
        }
    }

    /// <summary>
    /// Initializes players
    /// </summary>
    protected override void InitPlayers()
    {
        // The human is player 1 and the AI is player 2, which matches the table, where turn value
        // 2 activates player1.
        GameModel.Instance.HumanPlayerId = 1;
        player1 = new HumanPlayer(1);
        player2 = new AiPlayer(2);
    }

    /// <summary>
    /// Used by subclasses to start the level. Called after all prepations
    /// like Intro, Countdown and Board initialization.
    /// </summary>
    protected override void StartLevel()
    {
        // GA Event Open Tutorial
        ApiManager.AnalyticsAPI.Track("Game:Tutorial:Start", 1f);

        // mark that the tutorial has been played
        GameModel.Instance.PlayedTutorial = true;

        // Both sides get setups chosen by id rather than random ones, so the unit ids and tiles
        // named in the table point to the same units on every run.
        GameModel.Instance.SetupIdPlayer1 = "tutorial_red_0";
        GameModel.Instance.SetupIdPlayer2 = "tutorial_blue_0";

        UnitSetupGenerator.Instance.GenerateDefinedSetupForBothPlayers(GameModel.Instance.SetupIdPlayer1, GameModel.Instance.SetupIdPlayer2);



        // Row 0 is a story row, so the tutorial opens with story 0.
        StartTutorialStep(_currTutorialStep);
    }

    private void StorySessionEnded()
    {
        // For story rows not listed in moveNeededStep, the end of the story panel is the only
        // thing that moves the tutorial on to the next row.
        AdvanceTutorial();
    }

    private void AdvanceTutorial()
    {
        // After row 52 (story 16) the counter reaches 53, which equals GetLength(0), so
        // QuitTutorial runs instead of reading past the table.
        _currTutorialStep++;
        // After the last step's story the tutorial is over.
        if (_currTutorialStep >= TutorialConfigObject.GetLength(0))
        {
            QuitTutorial();
            return;
        }
        StartTutorialStep(_currTutorialStep);
    }

    /// <summary>
    /// Every caller passes _currTutorialStep. The table lookups read the field, while the list
    /// checks and the switch read the parameter, so the two must stay equal.
    /// </summary>
    private void StartTutorialStep(int _tutorialStep)
    {
        UnityEngine.Debug.Log("StartTutorialStep = " + _tutorialStep);
        // Each story row fills the dot of the previous story. On the first story, dotIndex -1
        // fills nothing and then becomes 0; on the second, dot 0 is filled and the index becomes
        // 1. Indexes past ProgressDots.Length are skipped while counting continues.
        if(TutorialConfigObject[_currTutorialStep,6] != -1) {
            _storyManager.ShowStoryMenu(TutorialConfigObject[_currTutorialStep, 6]);

            if(dotIndex > -1 && dotIndex < ProgressDots.Length) {
                ProgressDots[dotIndex].FillDot();
            }
            dotIndex++;
        }

        // Rows in moveNeededStep advance right after their story opens, without waiting for the
        // story to end or for a move. The nested AdvanceTutorial starts the next row. The return
        // keeps this call from also applying this row's highlight, board case and activation. For
        // example, row 2 shows story 2 and row 3 starts at once, highlighting unit 8.
        bool moveNeeded = false;
        int moveNeededAmount = moveNeededStep.Length;
        for (int i = 0; i < moveNeededAmount; i++) {
            if (_tutorialStep == moveNeededStep[i]) {
                moveNeeded = true;
            }
        }

        if (moveNeeded == true) {
            AdvanceTutorial();
            return;
        }

        // A row listed in dontSelectUnits only skips the automatic highlight of its unit;
        // OnUnitSelected still limits which moves are shown. For example, row 9 moves unit 6 to
        // (3, 6) without highlighting it.
        bool dontSelect = false;
        int dontSelectAmount = dontSelectUnits.Length;
        for(int i=0; i < dontSelectAmount; i++) {
            if(_tutorialStep == dontSelectUnits[i]) {
               dontSelect = true; 
            }
        }

        // Only rows for player 1 (turn value 2) highlight their unit. AI rows never do.
        if(TutorialConfigObject[_currTutorialStep, 0]==2 && dontSelect == false) {
            boardManager.HighlightUnit(TutorialConfigObject[_currTutorialStep, 1]);
        }

        // Board dressing is keyed by row index. Most cases call UndarkenField before passing
        // DarkenField a new tile set, and rows without a case leave the board as the last case set
        // it. Because moveNeededStep rows return earlier, they never reach this switch.
        switch (_tutorialStep)
        {
            // Units are set inactive when the board is initialised, and row 1 is the first place
            // they are switched on.
            case 1:
                boardManager.SetUnitsActive(true, true);
                break;
            case 3:
                boardManager.HighlightUnit(8);
                boardManager.DarkenField(new GridObject[]{
                    new GridObject(4,5),
                    new GridObject(4,6),
                });
                break;
            case 4:
                boardManager.UndarkenField();
                boardManager.HighlightUnit(3);
                boardManager.HighlightUnit(4);
                boardManager.DarkenField(new GridObject[]{
                    new GridObject(5, 4),
                    new GridObject(6,4),
                });
                break;
            case 5:
                boardManager.UndarkenField();
                // From row 5 on, units use SetUnitsActive(true, false) instead of the (true, true)
                // that row 1 set.
                boardManager.SetUnitsActive(true, false);
                boardManager.UnhighlightUnit(3);
                boardManager.UnhighlightUnit(4);
                break;
            case 6:

                break;
            case 7:
                boardManager.DarkenField(new GridObject[]{
                    new GridObject(2,5),
                    new GridObject(2,6),
                    new GridObject(3,6),
                    new GridObject(3,7)
                });
                break;
            case 8:
                boardManager.UndarkenField();
                boardManager.DarkenField(new GridObject[] {
                    new GridObject(2,6),
                    new GridObject(3,6),
                    new GridObject(3,7)
                });
                break;
            case 10:
                boardManager.UndarkenField();
                boardManager.DarkenField(new GridObject[] {
                    new GridObject(3,6),
                    new GridObject(3,7)
                });
                break;
            case 12:
                boardManager.UndarkenField();
                break;
            case 14:
                boardManager.DarkenField(new GridObject[] {
                    new GridObject(4,6),
                    new GridObject(3,6),
                    new GridObject(3,7)
                });
                break;
            case 16:
                boardManager.UndarkenField();
                boardManager.DarkenField(new GridObject[] {
                    new GridObject(3,6),
                    new GridObject(3,7)
                });
                break;
            case 19:
                boardManager.UndarkenField();
                boardManager.DarkenField(new GridObject[] {
                    new GridObject(5,5),
                    new GridObject(5,6),
                    new GridObject(6,6),
                    new GridObject(6,7)
                });
                break;
            case 20:
                // Unlike its neighbours, row 20 darkens its tiles without calling UndarkenField
                // first.
                boardManager.DarkenField(new GridObject[] {
                    new GridObject(5,5),
                    new GridObject(5,6),
                    new GridObject(6,6),
                    new GridObject(6,7)
                });
                break;
            case 21:
                boardManager.UndarkenField();
                boardManager.DarkenField(new GridObject[] {
                    new GridObject(5,6),
                    new GridObject(6,6),
                    new GridObject(6,7)
                });
                break;
            case 23:
                boardManager.UndarkenField();
                boardManager.DarkenField(new GridObject[] {
                    new GridObject(6,6),
                    new GridObject(6,7)
                });
                break;
            case 25:
                boardManager.UndarkenField();
                break;
            case 26:
                boardManager.HighlightUnit(0);
                boardManager.HighlightUnit(10);
                boardManager.HighlightUnit(11);

                boardManager.DarkenField(new GridObject[]{
                    new GridObject(2,4),
                    new GridObject(6,5),
                    new GridObject(7,5),
                });
                break;
            case 28:
                boardManager.UndarkenField();
                boardManager.UnhighlightUnit(10);
                boardManager.UnhighlightUnit(11);
                boardManager.DarkenField(new GridObject[]{
                    new GridObject(2,4),
                    new GridObject(2,5),
                    new GridObject(2,6),
                    new GridObject(3,6),
                    new GridObject(4,6),
                    new GridObject(5,6),
                    new GridObject(6,6),
                    new GridObject(7,6),
                    new GridObject(7,7),
                });
                break;
            case 30:
                boardManager.UndarkenField();
                boardManager.DarkenField(new GridObject[]{
                    new GridObject(2,6),
                    new GridObject(3,6),
                    new GridObject(4,6),
                    new GridObject(5,6),
                    new GridObject(6,6),
                    new GridObject(7,6),
                    new GridObject(7,7),
                });
                break;
            case 32:
                boardManager.UndarkenField();
                boardManager.DarkenField(new GridObject[]{
                    new GridObject(7,6),
                    new GridObject(7,7),
                });
                break;
            case 35:
                boardManager.UndarkenField();
                boardManager.DarkenField(new GridObject[]{
                    new GridObject(7,5),
                    new GridObject(7,6),
                    new GridObject(7,7),
                });
                break;
            case 37:
                boardManager.UndarkenField();
                boardManager.DarkenField(new GridObject[]{
                    new GridObject(7,6),
                    new GridObject(7,7),
                });
                break;
            case 39:
                boardManager.UndarkenField();
                break;
            case 42:
                boardManager.DarkenField(new GridObject[]{
                    new GridObject(6,5),
                    new GridObject(6,6),
                    new GridObject(6,7),
                    new GridObject(7,7),
                });
                break;
            case 44:
                boardManager.UndarkenField();
                // Besides swapping the darkened tiles, row 44 clears the tile highlight at (7, 7).
                boardManager.UnhighlightTile(7, 7);
                boardManager.DarkenField(new GridObject[]{
                    new GridObject(6,6),
                    new GridObject(7,6)
                });
                break;
            case 46:
                boardManager.UndarkenField();
                boardManager.DarkenField(new GridObject[]{
                    new GridObject(7,6),
                    new GridObject(7,7),
                    new GridObject(7,8),
                    new GridObject(6,8),
                });
                break;
            case 48:
                boardManager.UndarkenField();
                boardManager.DarkenField(new GridObject[]{
                    new GridObject(7,7),
                    new GridObject(7,8),
                    new GridObject(6,8),
                });
                break;
            case 50:
                boardManager.UndarkenField();
                boardManager.DarkenField(new GridObject[]{
                    new GridObject(7,8),
                    new GridObject(6,8),
                });
                break;
            case 52:
                boardManager.UndarkenField();
                break;
        }

        // Story rows (turn -1) leave the active player as it was. Move rows activate exactly one
        // side: turn 2 activates player1 and turn 1 activates player2.
        if(TutorialConfigObject[_currTutorialStep, 0] != -1)
        {
            if (TutorialConfigObject[_currTutorialStep, 0] == 2)
            {
                player1.Activate(true);
                player2.Activate(false);
            }
            else
            {
                player1.Activate(false);
                player2.Activate(true);
            }
        }
    }

    /// <summary>
    /// Raised when levelgenerator has generated a level for both players
    /// </summary>
    /// <param name="unitAmount">Unit amount per player</param>
    /// <param name="unitInfoListPlayer1"></param>
    /// <param name="unitInfoListPlayer2"></param>
    /// <param name="savedData"></param>
    protected virtual void OnSetupGeneratedBothPlayers(int unitAmount, List<UnitInfoObject> unitInfoListPlayer1, List<UnitInfoObject> unitInfoListPlayer2, bool savedData = false)
    {
        // make unit ids unique
        // increasing unique unit id with each new unit
        int currId = 0;
        // Ids are numbered one after another across both lists, player 1 first. With 3 and 2
        // units, player 1 gets 0, 1, 2 and player 2 gets 3, 4, so no id repeats between sides.
        int amount = unitInfoListPlayer1.Count;
        UnitInfoObject unitInfo;
        for (int i = 0; i < amount; i++)
        {
            unitInfo = unitInfoListPlayer1[i];
            unitInfo.unitId = currId;
            currId++;
        }
        amount = unitInfoListPlayer2.Count;
        for (int i = 0; i < amount; i++)
        {
            unitInfo = unitInfoListPlayer2[i];
            unitInfo.unitId = currId;
            currId++;
        }

        // send init board request
        OnInitBoardRequest(true, unitInfoListPlayer1, unitInfoListPlayer2);
		// The board is flagged as a tutorial board and all units start inactive until row 1
		// switches them on.
		boardManager.IsTutorial = true;
        boardManager.SetUnitsActive(false, false);
    }

    /// <summary>
    /// Called when a unit is selected and start selecting a move
    /// </summary>
    /// <param name="player">Player</param>
    /// <param name="unitId">Unit id</param>
    /// <param name="targetX">Unit x tile</param>
    /// <param name="targetY">Unit y tile</param>
    protected virtual void OnUnitSelected(int player, int unitId, int targetX, int targetY)
    {
        // Selecting the current row's unit shows only that row's target tile as a possible move,
        // and any other unit is shown an empty list. For example, on row 3, selecting unit 8
        // offers only (4, 6).
        if (unitId == TutorialConfigObject[_currTutorialStep, 1])
        {
            GridObject selectedMove = new GridObject(TutorialConfigObject[_currTutorialStep, 2], TutorialConfigObject[_currTutorialStep, 3]);

            List<GridObject> possibleMoves = new List<GridObject>();
            possibleMoves.Add(selectedMove);

            // Rows 29 and 31 show extra tiles next to the target: row 29 adds (2, 5) beside (2,
            // 6), and row 31 adds (3, 6) through (6, 6) beside (7, 6). These tiles are only
            // displayed, because OnMovesRequest always moves to the row's target.
            if (_currTutorialStep == 29)
            {
                possibleMoves.Add(new GridObject(2, 5));
            }

            if (_currTutorialStep == 31)
            {
                possibleMoves.Add(new GridObject(3, 6));
                possibleMoves.Add(new GridObject(4, 6));
                possibleMoves.Add(new GridObject(5, 6));
                possibleMoves.Add(new GridObject(6, 6));
            }

            boardManager.ShowPossibleMoves(player, unitId, possibleMoves);
        }
        else
        {
            boardManager.ShowPossibleMoves(player, unitId, new List<GridObject>() { });
        }
    }

    /// <summary>
    /// Called when a player requests a move
    /// </summary>
    /// <param name="playerType"></param>
    /// <param name="player"></param>
    /// <param name="unitId"></param>
    /// <param name="targetX"></param>
    /// <param name="targetY"></param>
    protected virtual void OnPlayerMoveRequest(PlayerTypes playerType, int player, int unitId = -1, int targetX = -1, int targetY = -1)
    {
        // The incoming move data is dropped. A human request is forwarded as player 2 and an AI
        // request as player 1, with every other argument set to -1, because OnMovesRequest takes
        // the move from the table.
        switch (playerType)
        {
            case PlayerTypes.HUMAN: OnMovesRequest(true, 2, -1, -1, -1, -1, -1, -1, -1, -1, -1); break;
            case PlayerTypes.AI: OnMovesRequest(true, 1, -1, -1, -1, -1, -1, -1, -1, -1, -1); break;
        }
    }

    protected override void OnMovesRequest(bool success, int player, int unitId, int unitRank, int fromX, int fromY, int targetX, int targetY, int result, int targetUnitId, int targetUnitRank)
    {
        // Rows without a target tile, which are the story rows, make no move and leave the turn
        // unchanged.
        if (TutorialConfigObject[_currTutorialStep, 2] == -1 || TutorialConfigObject[_currTutorialStep, 3] == -1)
        {
            return;
        }
        
        // The move is built entirely from the current row's turn, unit, target and from columns,
        // whatever values the request carried.
        if(TutorialConfigObject[_currTutorialStep, 0] == 2)
        {
            boardManager.MoveUnit(TutorialConfigObject[_currTutorialStep, 0], TutorialConfigObject[_currTutorialStep, 1], TutorialConfigObject[_currTutorialStep, 2], TutorialConfigObject[_currTutorialStep, 3], TutorialConfigObject[_currTutorialStep, 4], TutorialConfigObject[_currTutorialStep, 5]);
        } 
        else if (TutorialConfigObject[_currTutorialStep, 0] == 1)
        {
            boardManager.MoveUnit(TutorialConfigObject[_currTutorialStep, 0], TutorialConfigObject[_currTutorialStep, 1], TutorialConfigObject[_currTutorialStep, 2], TutorialConfigObject[_currTutorialStep, 3], TutorialConfigObject[_currTutorialStep, 4], TutorialConfigObject[_currTutorialStep, 5]);
        }
        
        // From row 5 on, the turn goes to the opposite of the player argument, so a human request
        // (forwarded as player 2) gives SetPlayerTurn(1). Rows 0 to 4 always set turn 2, and row 3
        // is the only move among them.
        if (_currTutorialStep > 4)
        {
            SetPlayerTurn(player == 1 ? 2 : 1);
        }
        else
        {
            SetPlayerTurn(2);
        }
    }

    /// <summary>
    /// Advancing before calling the base handler means the next row's highlight, board case and
    /// activation are applied before the base class handles the finished move.
    /// </summary>
    protected virtual void OnUnitMoved()
    {
        AdvanceTutorial();
        base.OnUnitMoved();
    }

    /// <summary>
    /// Turns are never switched automatically. Only the activation in StartTutorialStep and the
    /// SetPlayerTurn call in OnMovesRequest decide who plays.
    /// </summary>
    protected override void SwitchPlayer(bool player1IsActive)
    {
         //no auto switch on 1st tutorial level
    }

    /// <summary>
    /// This is reached both by running past the last row and through the interface's quit event.
    /// Either way it loads the level GameModel holds for after the tutorial.
    /// </summary>
    private void QuitTutorial()
    {
        LoadLevel(GameModel.Instance.LevelToLoadAfterTutorial);
    }

}
