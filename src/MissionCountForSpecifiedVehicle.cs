/*
 * Shows, on a garage vehicle entry, how many of that vehicle's five levels are passed in the
 * current mode and difficulty, or a locked state if its store item isn't owned. The vehicle type
 * comes from SetGarageVehicle or from a GarageVehicleTypeID on this object or a parent. Refresh
 * picks the locked or unlocked child. When unlocked, a coroutine waits for the shared level list
 * and then counts the levels. Mode, difficulty and purchase events all rerun Refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ParkingGame;
using ParkingGame.GameConfiguration;
using UnityEngine;
using ParkingGame.Scoring;
using Settings;
using IAP;

public class MissionCountForSpecifiedVehicle : MonoBehaviour
{ 
    public GameObject stateUnlocked;
    public GameObject stateLocked;
    public exSpriteFont spriteText;


    /// <summary>
    /// Picks a block of five entries in the sorted level list: index 2 covers positions 10 through
    /// 14.
    /// </summary>
    public int VehicleIndex;
    private int passedLevels;
    private int totalLevels;

    /// <summary>
    /// -1 marks the type as not set, so Start looks it up from components only if SetGarageVehicle
    /// has not already assigned it.
    /// </summary>
    private VehicleType vehicleType = (VehicleType)(-1);
    private List<int> LevelstoDel = new List<int>();


    /// <summary>
    /// -1 is not a defined item, which Refresh treats as needing no purchase.
    /// </summary>
    private IAPItemID iap = (IAPItemID) (-1);

    private void Awake()
    {

        
        // These handlers are removed again in OnDestroy, so the singletons stop calling back into
        // a destroyed object.
        GameSettings.Instance.levelSettings.GameModeChanged += HandleGameModeChanged;
        GameSettings.Instance.levelSettings.GameDifficultyChanged += HandleGameDifficultyChanged;

        StoreManager.Instance.InAppPurchuaseSuccess += HandleInAppPurchuaseSuccess;       

    }

    // Use this for initialization
    void Start ()
	{
        if (vehicleType == (VehicleType) (-1) && GetComponent<GarageVehicleTypeID>())
        {
            vehicleType = GetComponent<GarageVehicleTypeID>().vehicleType;
        }
	    if (vehicleType == (VehicleType) (-1) && transform.GetComponentInParent<GarageVehicleTypeID>())
	    {
	       vehicleType = GetComponentInParent<GarageVehicleTypeID>().vehicleType;
	    }
	    IAPStoreData.vehiclesToIAPsMap.TryGetValue(vehicleType, out iap);

        Refresh();
    }

    public void SetGarageVehicle(VehicleType vt)
    {
        vehicleType = vt;
        Refresh();
    }

    void Refresh()
    {
        // Unlocked when the vehicle has no defined store item, or when the item or its
        // dependencies are purchased.
        if (!Enum.IsDefined(typeof(IAPItemID), iap) || StoreManager.Instance.ItemOrDependenciesPurchaseCheck(iap))
        {
            StartCoroutine("WaitForSubLevelsDone");
            // Shows the counts from the last Calculate at once, and the coroutine overwrites them
            // when it finishes.
            spriteText.text = passedLevels + "/" + totalLevels;
            spriteText.Commit();

            stateLocked.SetActive(false);
            stateUnlocked.SetActive(true);
        }
        else
        {
            stateUnlocked.SetActive(false);
            stateLocked.SetActive(true);
        }    
        
    }


 
    private void Calculate()
    {
        totalLevels = 0;
        passedLevels = 0; 

        var allConfigs = LevelScoreDataManager.Instance.LoadModeScores(
                Settings.GameSettings.Instance.levelSettings.GameMode, Settings.GameSettings.Instance.levelSettings.GameDifficulty, vehicleType).ToArray();

        // Sorts the shared list in place by key, and allConfigs is read at the same position i as
        // this sorted list.
        Array.Sort(ListManager.levelsWithousSubs, delegate(KeyValuePair<string, ModeLevelConfig> x, KeyValuePair<string, ModeLevelConfig> y)
        {
            return x.Key.CompareTo(y.Key);
        }
        );

        for (int i = VehicleIndex * 5; i <= VehicleIndex * 5 + 4; i++)
        {
            int levelNumber;
            // "level7" becomes "7" and counts toward the total, while a key whose remainder is not
            // a number is left out of both counts.
            if (int.TryParse(ListManager.levelsWithousSubs[i].Key.Replace("level", string.Empty), out levelNumber))
            {
                totalLevels++;
                // A level counts as passed only when it is not locked and has at least one star.
                if (allConfigs[i].LevelState != LevelState.Locked && allConfigs[i].StarCount > 0)
                    passedLevels++;
            }
        }        
    }


    private IEnumerator WaitForSubLevelsDone()
    {
        // Checks once per frame until the shared level list is built, because Calculate reads it.
        while (!ListManager.LevelsWithoutSubsDone)
        {
            yield return new WaitForEndOfFrame();
            Debug.LogError("waiting");
        }

        Calculate();
        spriteText.text = passedLevels + "/" + totalLevels;
        spriteText.Commit();
    }

    private void HandleGameDifficultyChanged(GameDifficulty difficulty)
    {
        Refresh();
    }

    private void HandleGameModeChanged(GameMode mode)
    {
        Refresh();
    }

    private void HandleInAppPurchuaseSuccess(string obj)
    {
        Refresh();
    }

    private void OnDestroy()
    {

        StoreManager.Instance.InAppPurchuaseSuccess -= HandleInAppPurchuaseSuccess;
        GameSettings.Instance.levelSettings.GameDifficultyChanged -= HandleGameDifficultyChanged;
        GameSettings.Instance.levelSettings.GameModeChanged -= HandleGameModeChanged;
        
    }
}
