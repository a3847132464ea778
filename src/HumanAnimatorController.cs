using System;
using System.Collections.Generic;
using ParkingGame.Levels;
using UnityEngine;

/// <summary>
/// Sends a pose mode for a human figure to its Animator's integer parameter "Mode" at Start, and
/// saves and loads that mode as a level element parameter.
/// </summary>
public class HumanAnimatorController : LevelElement{
    [Serializable]
    public enum Mode{
        T_Pose,
        Sunbathing,
        Sunbathing_Chair,
        Sitting,
        In_Water_Close,
        In_Water_Far,
        Yoga,
        Emergency_Water,
        Emergency_Land
    }

    public Mode mode;

    private Animator animator;

    private void Start()
    {
        animator = GetComponent<Animator>();

        if(animator != null){
            // Sends the enum's position, 0 for T_Pose up to 8 for Emergency_Land.
            animator.SetInteger("Mode", (int)mode);
        }
    }

    protected override void ElementParametersLoaded()
    {
        base.ElementParametersLoaded();
        mode = (Mode)elementParameters["Mode"];
    }

    protected override void ElementParametersSaving()
    {
        base.ElementParametersSaving();

        if (elementParameters == null)
        {
            elementParameters = new Dictionary<object, object>();
        }

        // The mode is stored as an int, and the unboxing cast in ElementParametersLoaded turns it
        // back into a Mode.
        elementParameters["Mode"] = (int)mode;
    }


    
}
