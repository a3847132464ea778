using UnityEngine;

/// <summary>
/// Drives a steering animation from the animator's steerInput parameter by writing steerSign and
/// reverse each frame.
/// </summary>
public class FrontTurn : StateMachineBehaviour {

    float steerInput=0;
    float idleTime=0;
    public bool inverse=false;
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        steerInput = animator.GetFloat("steerInput");
        if (steerInput==0) {
            // With no steering input the sign is -1, which pushes the animation back toward its
            // start.
            SetSteerSign(-1, animator, stateInfo);
        }
        else {
            SetSteerSign(inverse? -steerInput:steerInput, animator, stateInfo);
        }
        
        if (stateInfo.normalizedTime < 0.1f){
            animator.SetBool("reverse", false);
            idleTime += Time.deltaTime;
        }
        // Idle fires once idleTime reaches half a second. That only happens while SetSteerSign
        // takes its zero branch, since its other branches reset idleTime every frame.
        if (idleTime >= 0.5f)
        {
            animator.SetTrigger("Idle");
            animator.SetBool("reverse", false);
        }
    }

    void SetSteerSign(float value, Animator animator, AnimatorStateInfo stateInfo) {
        // A positive sign applies only before the clip's end (normalizedTime below 1), and a
        // negative sign only after its start (above 0). At either end the sign becomes 0, so the
        // animation stops instead of going past it.
        if (value > 0 && stateInfo.normalizedTime < 1.0f){
            animator.SetFloat("steerSign", value);
            animator.SetBool("reverse", true);
            idleTime = 0;
        }
        else if (value < 0 && stateInfo.normalizedTime > 0.0f){
            animator.SetFloat("steerSign", value);
            animator.SetBool("reverse", true);
            idleTime = 0;
        }
        else {
            animator.SetFloat("steerSign", 0);
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // Sets the playback speed back to 1 when the state exits.
        animator.speed = 1;
    }

}
