using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// On entering its state, resets each listed animator parameter to its zero value.
/// </summary>
public class RestetParams : StateMachineBehaviour
{
    public List<AnimatorParams> paramsToReset = new List<AnimatorParams>();

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        for(int i=0;i< paramsToReset.Count;i++){

            switch (paramsToReset[i].paramType)
            {
                // Bool parameters become false, and int and float parameters become 0.
                case ParamTypes.Bool:
                    animator.SetBool(paramsToReset[i].paramName, false);
                    break;
                case ParamTypes.Int:
                    animator.SetInteger(paramsToReset[i].paramName, 0);
                    break;
                case ParamTypes.Float:
                    animator.SetFloat(paramsToReset[i].paramName, 0);
                    break;
                // Triggers are left unchanged; nothing resets them here.
                case ParamTypes.Trigger:
                    break;
                default:
                    break;
            }
        }
    }

    [System.Serializable]
    public class AnimatorParams {
        public string paramName;
        public ParamTypes paramType;   
    }

    [System.Serializable]
    public enum ParamTypes {
        Bool,
        Int,
        Float,
        Trigger
    }
}
