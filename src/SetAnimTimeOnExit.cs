using UnityEngine;

/// <summary>
/// When its state exits, writes the state's normalized time into the float parameter; for example,
/// 2.25 means two full loops and a quarter.
/// </summary>
public class SetAnimTimeOnExit : StateMachineBehaviour
{
    public string paramName= "animNormalizedTime";
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetFloat(paramName, stateInfo.normalizedTime);
    }
}
