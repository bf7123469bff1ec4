/*
 * Level manager for a quick online battle. On start it fixes both setup ids, then searches for an
 * opponent or requests battle init for a challenge, unless the game state says an opponent was
 * already found. OnInitGame sets player info and, on the first call only, starts the board from a
 * setup the battle already holds or generates a random setup for the human.
 * OnSetupGeneratedHumanPlayer sends the human's setup to the battle and marks it ready. On each
 * unit move it stops level events once a win or tie state is reached.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuickBattleManager : LevelManager
{
    protected override void StartLevel()
    {
        // Both players use the same setup id here.
        GameModel.Instance.SetupIdPlayer1 = "10_1";
        GameModel.Instance.SetupIdPlayer2 = "10_1";

        ResetLevelEvents();

        Debug.Log("QuickBattleManager; GameState= " + GameState.State + " ChallangeType = " + MultiplayerManager.Battle.ChallangeType);
        // Once the state is opponentFound, a repeated start sends neither a search nor an init
        // request.
        if (GameState.State != "opponentFound")
        {
            if (MultiplayerManager.Battle.ChallangeType == ChallangeTypes.NONE)
            {
                interfaceManager.ShowStartBattleLoader(StartBattleLoader.Fase.searching);
                MultiplayerManager.Battle.FindQuickBattleOppenent();
            }
            else
            {
                MultiplayerManager.Battle.RequestInitBattle();
            }
        }
    }

    public override void OnInitGame(BattleInitObj battleInitObj)
    {
        Debug.Log("QuickBattleManager; OnInitGame; initialized = " + initialized);
        // initialized guards the one-time setup and is set only at the end, so a repeated init
        // just refreshes names and times.
        if (!initialized)
        {
            GameState.SetState("opponentFound");

            // An opponent found within 300 seconds of install is also tracked as a
            // first-five-minutes event.
            if (Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300f)
            {
                ApiManager.AnalyticsAPI.Track("FIRST5MIN_FoundOpponent");
            }

            ApiManager.AnalyticsAPI.Track("FoundOpponent");

            interfaceManager.InitTopbar(humanPlayer, onlinePlayer);

            humanPlayer.SetInfo(LanguageManager.Instance.GetText("YOU"),
                                battleInitObj.humanTimePerMove,
                                battleInitObj.humanPlayerTime
            );

            onlinePlayer.SetInfo(battleInitObj.opponentName,
                                 battleInitObj.onlineTimePerMove,
                                 battleInitObj.onlinePlayerTime
            );

            // If the battle already holds a board setup, the board is built from it and the game
            // starts directly; otherwise a random setup is generated for the human.
            if (MultiplayerManager.Battle.BoardSetup != null)
            {
    			BoardSetupObj boardSetup = MultiplayerManager.Battle.BoardSetup;

    			OnSetupBoard(boardSetup.startingPlayerId, boardSetup.yourPlayerId, boardSetup.setup, boardSetup.owners);
                OnGameStarted();
            }
            else{
                UnitSetupGenerator.Instance.GenerateRandomSetupForHuman(10, true);
            }
        }
        else
        {
            Debug.Log("QuickBattleManager; OnInitGame; set player info");
            humanPlayer.SetInfo(LanguageManager.Instance.GetText("YOU"),
                                          battleInitObj.humanTimePerMove,
                                          battleInitObj.humanPlayerTime
            );

            onlinePlayer.SetInfo(battleInitObj.opponentName,
                                          battleInitObj.onlineTimePerMove,
                                          battleInitObj.onlinePlayerTime
            );
        }

        // The battle is told initialization happened on every call, first or repeated.
        MultiplayerManager.Battle.BattleInitialized(11);

        initialized = true;
    }

	protected override void OnSetupGeneratedHumanPlayer(string unitSetupId, bool originalSetup, List<UnitInfoObject> unitInfoListPlayer)
	{
        // Switches the loader to opponent found, then sends the setup before marking ready, in
        // that order.
        interfaceManager.ShowStartBattleLoader(StartBattleLoader.Fase.opponentFound);

        MultiplayerManager.Battle.SetupBoard(unitInfoListPlayer);
        MultiplayerManager.Battle.SetReady();
	}

	protected override void OnUnitMoved()
	{
        // End states stop level events, and the won and tie branches do nothing more here; any
        // other state goes to the base handling.
        switch (levelState) {
		case "player1Won":
		case "player2Won":
		case "tie":

			if ( (GameModel.Instance.HumanPlayerId == 1 && levelState == "player1Won")
			     || (GameModel.Instance.HumanPlayerId == 2 && levelState == "player2Won") )
			{
				//Won
			}
			else if (levelState == "tie")
			{
				//NO winning human
			}

            ResetLevelEvents();
			break;

		default:
			base.OnUnitMoved();
			break;
		}
	}
}
