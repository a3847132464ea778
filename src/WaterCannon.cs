/*
 * Turns a water cannon toward the emergency object of whichever checkpoint starts its action,
 * spraying while it works. When the action stops or finishes, the cannon stops spraying and eases
 * back to its rest pose. The checkpoint events are static, so the subscriptions made in Start are
 * removed in OnDestroy.
 */
using UnityEngine;

public class WaterCannon : MonoBehaviour {

    public ParticleSystem particle;
    public float rotationSpeed;
    private Transform target;
    
    void Start()
    {
        // The spray stays off until a checkpoint action starts.
        particle.Stop();

        EmergencyCheckpoint.ActionStarted += StartParticle;
        EmergencyCheckpoint.ActionStopped += StopParticle;
        EmergencyCheckpoint.ActionFinished += StopParticle;
        GameStateRecorder.Instance.StateChanged += HandleRecorderState;
    }

    void OnDestroy()
    {
        EmergencyCheckpoint.ActionStarted -= StartParticle;
        EmergencyCheckpoint.ActionStopped -= StopParticle;
        EmergencyCheckpoint.ActionFinished -= StopParticle;
        // The recorder may already be gone during teardown, so its handler is removed only when an
        // instance still exists.
        if (GameStateRecorder.Instance != null)
        {
            GameStateRecorder.Instance.StateChanged -= HandleRecorderState;
        }
    }

    void StartParticle(EmergencyCheckpoint emCheckpoint){
        particle.Play();
        target = emCheckpoint.emergencyObject;
    }

    void StopParticle(EmergencyCheckpoint emCheckpoint){
        particle.Stop();
        target = null;
    }

    private void HandleRecorderState(GameStateRecorder.RecorderState state)
    {
        // Any recorder state change wipes the particles already in the air, but a playing system
        // keeps emitting.
        if (particle.isPlaying)
        {
            particle.Clear();
        }
    }

    void LateUpdate(){
        if(target != null){
            // Only yaw is kept, because zeroing x and z makes the cannon turn just around the
            // vertical axis. With rotationSpeed 10 at 60 fps, the blend factor is about 0.017 per
            // frame.
            Vector3 targetRotation = Quaternion.LookRotation (target.position - transform.position).eulerAngles;
            targetRotation.x = 0;
            targetRotation.z = 0;
		    transform.rotation = Quaternion.Lerp(transform.rotation,Quaternion.Euler (targetRotation), Time.deltaTime*rotationSpeed*0.1f);
        }else{
            // With no target, the cannon eases back to its local rest rotation at the same rate.
            transform.localRotation = Quaternion.Lerp (transform.localRotation, Quaternion.identity, Time.deltaTime * rotationSpeed * 0.1f);
        }
    }
}
