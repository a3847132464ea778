using UnityEngine;

using ParkingGame;
using ParkingGame.Levels;
using ParkingGame.Vehicles;
using ParkingGame.Gameplay;

using System.Collections.Generic;

/// <summary>
/// Switches an EndGameTrigger on/off, depending on the steering type of the car
/// </summary>
public class EndGameTriggerSwitcher : NestedLevelElement
{
    /// <summary>
    /// The default state of the trigger
    /// </summary>
    public bool switchTo = true;

    /// <summary>
    /// Steering to trigger if changed. Except for Native behaviour.
    /// </summary>
    public SteeringSetupName steeringToTrigger = SteeringSetupName.Native;

    /// <summary>
    /// Wait time in seconds before end game when the trigger it's first hit with this switcher.
    /// Usefull for creating delayed triggers.
    /// </summary>
    public float changeTriggerTimeTo = 0.5f;

    /// <summary>
    /// Reference to the trigger's end game trigger script.
    /// </summary>
    private EndGameTrigger myEndGameTrigger;

    /// <summary>
    /// Reference to the trigger's collider.
    /// </summary>
    private Collider myCollider;

    /// <summary>
    /// Reference to the colliders movement helper script.
    /// </summary>
    private ColliderMovementHelper colliderMovementHelper;

    // Use this for initialization
	void Start ()
    {
        myEndGameTrigger = GetComponent<EndGameTrigger>();

        myCollider = GetComponent<Collider>();
        colliderMovementHelper = GetComponent<ColliderMovementHelper>();

        myEndGameTrigger.waitTimeBeforeGameEnd = changeTriggerTimeTo;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.LevelLoaded += HandleLevelLoaded;
        }

        if (steeringToTrigger == SteeringSetupName.Native)
        {
            colliderMovementHelper.gizmoColorBase = Color.blue;
        }
        else if (steeringToTrigger == SteeringSetupName.Boat)
        {
            colliderMovementHelper.gizmoColorBase = Color.green;
        }
	}

    void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.LevelLoaded -= HandleLevelLoaded;
        }
    }

    private void HandleLevelLoaded()
    {
        if (SteeringOptionsManager.Instance != null)
        {
            if (SteeringOptionsManager.Instance.CurrentSteeringSetup.setupName == steeringToTrigger)
            {
                myCollider.enabled = switchTo;
            }
            else
            {
                myCollider.enabled = !switchTo;
            }
        }
    }

    #region LevelElement Members

    protected override void ElementParametersLoaded()
    {
        base.ElementParametersLoaded();

        this.switchTo = (bool)this.elementParameters["switchTo"];
        this.steeringToTrigger = (SteeringSetupName)(int)this.elementParameters["steeringToTrigger"];
        this.changeTriggerTimeTo = (float)this.elementParameters["changeTriggerTimeTo"];
    }

    protected override void ElementParametersSaving()
    {
        base.ElementParametersSaving();

        if (this.elementParameters == null)
        {
            this.elementParameters = new System.Collections.Generic.Dictionary<object, object>();
        }

        this.elementParameters["switchTo"] = this.switchTo;
        this.elementParameters["steeringToTrigger"] = (int)this.steeringToTrigger;
        this.elementParameters["changeTriggerTimeTo"] = this.changeTriggerTimeTo;
    }

    #endregion
}
