using UnityEngine;

/// <summary>
/// Each update, moves the animator's Steer and Throttle parameters toward steerInput and
/// throttleInput by a fixed step without overshooting.
/// </summary>
public class SmoothInput : StateMachineBehaviour {
    public float speed;
    public bool useDeltaTime = true;

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        float steer = animator.GetFloat("Steer");
        float throttle = animator.GetFloat("Throttle");

        float steerInput = animator.GetFloat("steerInput");

        float throttleInput = animator.GetFloat("throttleInput");

        // With useDeltaTime, speed is units per second; without it, speed is units per frame.
        float smoothValueSteer = useDeltaTime ? Time.deltaTime * speed : speed;
        float smoothValueThrottle = useDeltaTime ? Time.deltaTime * speed : speed;

        // Example: Steer 0, target 1, speed 2, frame time 0.02 gives a step of 0.04, so Steer
        // becomes 0.04.
        float newSteer = GetValue(steer, steerInput, smoothValueSteer);
        float newThrottle = GetValue(throttle, throttleInput, smoothValueThrottle);

 

        animator.SetFloat("Steer", newSteer);
        animator.SetFloat("Throttle", newThrottle);
        
    }

    /// <summary>
    /// Steps currentValue toward targetValue by smoothValue and snaps to the target when a step
    /// would pass it; for example, 0.98 toward 1 with step 0.04 returns 1.
    /// </summary>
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
