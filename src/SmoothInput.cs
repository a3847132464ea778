using UnityEngine;

public class SmoothInput : StateMachineBehaviour {
    public float speed;
    public bool useDeltaTime = true;

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        float Steer = animator.GetFloat("Steer");
        float Throttle = animator.GetFloat("Throttle");

        float steerInput = animator.GetFloat("steerInput");

        float throttleInput = animator.GetFloat("throttleInput");

        float smoothValueSteer = useDeltaTime ? Time.deltaTime * speed : speed;
        float smoothValueThrottle = useDeltaTime ? Time.deltaTime * speed : speed;

        float result1 = GetValue(Steer, steerInput, smoothValueSteer);
        float result2 = GetValue(Throttle, throttleInput, smoothValueThrottle);

 

        animator.SetFloat("Steer", result1);
        animator.SetFloat("Throttle", result2);
        
    }

    private float GetValue(float currentValue, float targetValue, float smoothValue){
        if (currentValue > targetValue)
        {
            if (currentValue - smoothValue < targetValue)
            {
                return targetValue;
            }
            else
            {
                return currentValue - smoothValue;
            }
        }
        else if (currentValue < targetValue)
        {
            if (currentValue + smoothValue > targetValue)
            {
                return targetValue;
            }
            else
            {
                return currentValue + smoothValue;
            }
        }
        else {
        
            return currentValue;
        }
    }
}
