/*
 * Shows a shrinking bar while an emergency checkpoint action runs. A started action opens the
 * border animation and starts a coroutine that scales the bar from the checkpoint's progress.
 * Stopping or finishing closes the border and ends that coroutine. The checkpoint events are
 * subscribed only after a level has loaded.
 */
using System.Collections;
using ParkingGame.Gameplay;
using UnityEngine;

public class FireBar : MonoBehaviour {

    public Transform bar;
    public GameObjectAnimation graphicsAnimation;
    IEnumerator activeCoroutine;
    EmergencyCheckpoint emCheckpoint;

	void Start () {
        GameManager.Instance.LevelLoaded += HandleLevelLoaded;
	}

    void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.LevelLoaded -= HandleLevelLoaded;
        }
        EmergencyCheckpoint.ActionStarted -= HandleActionStarted;
        EmergencyCheckpoint.ActionFinished -= HandleActionStopped;
        EmergencyCheckpoint.ActionStopped -= HandleActionStopped;
        StopCurrentCoroutie();
    }

    void HandleLevelLoaded(){
        // Calling Play(0) and then Stop() at once leaves the border stopped before any action
        // starts.
        graphicsAnimation.Play(0);
        graphicsAnimation.Stop();
        EmergencyCheckpoint.ActionStarted -= HandleActionStarted;
        EmergencyCheckpoint.ActionFinished -= HandleActionStopped;
        EmergencyCheckpoint.ActionStopped -= HandleActionStopped;
        EmergencyCheckpoint.ActionStarted += HandleActionStarted;
        EmergencyCheckpoint.ActionFinished += HandleActionStopped;
        EmergencyCheckpoint.ActionStopped += HandleActionStopped;
    }

    void HandleActionStarted(EmergencyCheckpoint em){
        AnimateBorder(true);
        // This must run before emCheckpoint is set, because it clears emCheckpoint.
        StopCurrentCoroutie();
        emCheckpoint = em;
        activeCoroutine = UpdateBar();
        StartCoroutine(activeCoroutine);
    }

    void HandleActionStopped(EmergencyCheckpoint em){
        AnimateBorder(false);
        StopCurrentCoroutie();
    }

    /// <summary>
    /// Any running border animation is stopped first, so opening and closing never overlap.
    /// </summary>
    void AnimateBorder(bool open){
        if(graphicsAnimation.IsPlaying){
            graphicsAnimation.Stop();
        }
        if(open){
            graphicsAnimation.Play();
        }else{
            graphicsAnimation.PlayReverse();
        }
    }

    void StopCurrentCoroutie(){
        if(activeCoroutine != null){
            StopCoroutine (activeCoroutine);
        }
        // Clearing the checkpoint also ends the UpdateBar loop at its next check.
        emCheckpoint = null;
    }

    IEnumerator UpdateBar(){
        Vector3 targetScale = Vector3.one;
        while(emCheckpoint != null){
            // The width is the share still to do: percentFinished 0.25 gives an x scale of 0.75,
            // while y and z stay 1.
            targetScale.x = 1 - emCheckpoint.percentFinished ;
            bar.localScale = targetScale;
            yield return new WaitForEndOfFrame ();
        }
    }
}
