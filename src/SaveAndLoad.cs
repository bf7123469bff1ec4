/*
 * Singleton that stores settings and battle formation through the storage API under two fixed
 * keys. Saving turns each part into JSON text. Loading asks the storage API and receives values
 * through its OnDataLoaded event in LoadCompleted, which hands parsed JSON to the owning model.
 * The first instance registers that listener and starts loading in Awake.
 */
using UnityEngine;

public class SaveAndLoad : MonoBehaviour
{
    #region properties
    private static bool created = false;    
    private static SaveAndLoad m_Singleton;    

    public static SaveAndLoad Instance
    {
        get { return m_Singleton; }
    }
    #endregion

    #region external interface

    protected void Awake()
    {
        // The static flag keeps only the first instance while it lives; later copies, for example
        // after a scene reload, are destroyed.
        if (!created || m_Singleton == null) {
            m_Singleton = this;
            created = true;

            // The listener is attached before LoadAll so a value reported during the load call
            // reaches LoadCompleted.
            HandleListeners(true);
            LoadAll();
        }
        else {
            // OnDestroy still runs for this discarded copy, so it also calls SaveAll.
            Destroy(transform.gameObject);
        }
    }

    private void HandleListeners(bool add)
    {
        if (add) {
            ApiManager.StorageAPI.OnDataLoaded += LoadCompleted;
        }
        else {
            ApiManager.StorageAPI.OnDataLoaded -= LoadCompleted;
        }
    }

    public void SaveAll()
    {
        Save ("SaveKeySettings");
        Save ("SaveKeyBattleFormation");
    }

    public void Save(string key)
    {
        JSONObject save = null;
        // An unknown key leaves save null, so nothing is written.
        switch (key) {
        case "SaveKeySettings":
            save = GameModel.Instance.GetSettingsSaveData();
            break;
        case "SaveKeyBattleFormation":
            save = UnitSetupGenerator.Instance.GetDataToSave();
            break;
        }

        if (save != null) {
            ApiManager.StorageAPI.SaveData(key, save.ToString());
        }
    }

    public void LoadAll()
    {
        Load("SaveKeySettings");
        Load("SaveKeyBattleFormation");
    }

    public void Load(string saveType)
    {
        ApiManager.StorageAPI.LoadData(saveType);
    }
                    
    private void LoadCompleted(string key, string value)
    {
        // Values for any other key are ignored.
        switch (key) {
        case "SaveKeySettings":
            GameModel.Instance.SetSettingsSaveData(new JSONObject(value));
            break;
        case "SaveKeyBattleFormation":
            UnitSetupGenerator.Instance.SetSavedData(new JSONObject(value));
            break;
        }
    }

    public bool HasKey(string key)
    {
        return ApiManager.StorageAPI.HasData(key);
    }

    public void ResetAll()
    {        
        Reset ("SaveKeySettings");
        Reset ("SaveKeyBattleFormation");
    }

    public void Reset(string key)
    {
        Debug.Log("Reset key = " + key);
        ApiManager.StorageAPI.ResetData(key);
        // After clearing storage, an empty value is passed to the owning model in place of stored
        // data, so the reset also reaches the live state.
        LoadCompleted(key, string.Empty);
    }

    /// <summary>
    /// The settings and the formation are saved on destroy.
    /// </summary>
    void OnDestroy()
    {
        SaveAll();
        HandleListeners(false);
    }
    #endregion
}
