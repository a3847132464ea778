using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Each update, raises every listed float parameter by the frame's delta time, clamped to 0–1.
/// </summary>
public class UpdateParam : StateMachineBehaviour {
    public List<string> floatParamsToUpdate = new List<string>();
    
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        for (int i = 0; i < floatParamsToUpdate.Count;i++ ) {
            // A value starting at 0 reaches 1 after one second in the state, and a negative value
            // is clamped to 0 on the first step.
            animator.SetFloat(floatParamsToUpdate[i], Mathf.Clamp01(animator.GetFloat(floatParamsToUpdate[i]) + Time.deltaTime));
        }
    }
}
