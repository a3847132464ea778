/*
 * Each time its animator state is entered, writes a random value from 0 to 1 into the named float
 * parameter.
 */
using UnityEngine;

public class AnimatorRandom : StateMachineBehaviour
{
    public string outputParameterName;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetFloat(outputParameterName, Random.Range(0.0f, 1000.0f) / 1000);
    }
}
