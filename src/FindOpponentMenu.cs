/*
 * Waiting screen shown while matchmaking. It closes itself when the battle service raises its
 * game-init event, and closing it by hand returns to MPMainMenu through the OnLoadLevel listener.
 */
using UnityEngine.UI;
using UnityEngine;

public class FindOpponentMenu : MenuBase
{
    public delegate void LoadLevelDelegate(string levelName);
    public LoadLevelDelegate OnLoadLevel;

    public Image icon;

    void Awake()
    {
        MultiplayerManager.Battle.OnInitGame += OnInitGame;
    }

    void OnDestroy()
    {
        MultiplayerManager.Battle.OnInitGame -= OnInitGame;
    }

    private void OnInitGame(BattleInitObj battleInitObj)
    {
        Close();
    }

    public void Show()
    {

        Open();

    }

    public override void ClosePressed()
    {
        Close();
        OnLoadLevel("MPMainMenu");

    }

    void FixedUpdate()
    {
        if (gameObject.activeInHierarchy == false)
        {
            return;
        }
        Vector3 iconRotation = icon.transform.eulerAngles;
        // Spins the icon at -200 degrees per second. Inside FixedUpdate, Time.deltaTime is the
        // fixed step, so a 0.02 s step turns the icon 4 degrees.
        iconRotation.z += -200 * Time.deltaTime;
        icon.transform.eulerAngles = iconRotation;
    }
}
