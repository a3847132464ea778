/*
 * Switches the shared game configuration to reversed-time scoring, a decreasing clock and
 * end-of-game on timeout while this element exists, after first saving the three previous settings
 * so OnDestroy can write them back. Its one parameter, the IsTsunami flag, is read from and
 * written to the element-parameter dictionary, and each load broadcasts the flag to any listeners
 * on the static TsunamiAvailble action.
 */
using UnityEngine;

using ParkingGame.Levels;
using ParkingGame.Vehicles;
using ParkingGame.GameConfiguration;
using System;

public class DownTimer : Obstacle
{
    public bool isTsunamiTimer = false;
    private ParkingGame.GameConfiguration.ScoringMode originalScoringMode;
    private ParkingGame.GameConfiguration.TimeFlow originalTimeFlow;
    private ParkingGame.GameConfiguration.TimeoutBehaviour originalTimeOutBehaviour;

    /// <summary>
    /// Static, so one subscription hears every instance; it stays null until something subscribes,
    /// which OnTsunamiAvailable checks before invoking.
    /// </summary>
    public static Action<bool> TsunamiAvailble;

    #region MonoBehaviour members

    void Awake()
    {
        base.Awake();
        // The originals must be read before the overwrites below, or OnDestroy would restore the
        // timer settings instead of the previous ones.
        originalScoringMode = GameConfigDataManager.Instance.Config.ScoringMode;
        originalTimeFlow = GameConfigDataManager.Instance.Config.TimeSettings.TimeFlow;
        originalTimeOutBehaviour = GameConfigDataManager.Instance.Config.TimeSettings.TimeoutBehaviour;

        GameConfigDataManager.Instance.Config.ScoringMode = ScoringMode.ReversedTime;
        GameConfigDataManager.Instance.Config.TimeSettings.TimeFlow = TimeFlow.Decrease;
        GameConfigDataManager.Instance.Config.TimeSettings.TimeoutBehaviour = TimeoutBehaviour.EndGame;
    }

    void OnDestroy()
    {
        // If the config manager is already gone, the saved settings are not written back.
        if (GameConfigDataManager.Instance != null)
        {
            GameConfigDataManager.Instance.Config.ScoringMode = originalScoringMode;
            GameConfigDataManager.Instance.Config.TimeSettings.TimeFlow = originalTimeFlow;
            GameConfigDataManager.Instance.Config.TimeSettings.TimeoutBehaviour = originalTimeOutBehaviour;
        }
    }
    #endregion

    #region LevelElement Members

    protected override void ElementParametersLoaded()
    {
        base.ElementParametersLoaded();

        // With no IsTsunami key the field keeps its current value, and that value is still
        // broadcast.
        if (this.elementParameters.ContainsKey("IsTsunami"))
        {
            this.isTsunamiTimer = (bool)this.elementParameters["IsTsunami"];
        }

        OnTsunamiAvailable(isTsunamiTimer);
    }

    protected override void ElementParametersSaving()
    {
        base.ElementParametersSaving();

        if (this.elementParameters == null)
        {
            this.elementParameters = new System.Collections.Generic.Dictionary<object, object>();
        }

        this.elementParameters["IsTsunami"] = this.isTsunamiTimer;
    }

    #endregion

    #region DownTimer members

    private void OnTsunamiAvailable(bool isAvailable)
    {
        if (TsunamiAvailble != null)
        {
            TsunamiAvailble(isAvailable);
        }
    }
    #endregion
}
