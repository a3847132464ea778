/*
 * Runs a child Animator's sinking animation during play and fails the level once its current state
 * reaches normalized time 1. The speed parameter stays at zero until GameStarted sets it to the
 * reciprocal of the level's target time, and restart sets it back to zero. Two static fields carry
 * the animation state and position from a destroyed instance to the next one, so entering a step
 * level resumes the sinking where it was; finishing or restarting clears them.
 */
using UnityEngine;

using ParkingGame;
using ParkingGame.Levels;
using ParkingGame.Vehicles;
using ParkingGame.Gameplay;

public class ShipSinking : LevelElement
{
    /// <summary>
    /// Shared by all instances and kept across their destruction; a hash of 0 means no position is
    /// saved.
    /// </summary>
    private static int animationStateHash = 0;
    private static float animationNormalizedTime = 0;

    private Animator animator;
    private bool hasLevelFinished;

    private float sinkingAnimationSpeed;

    #region MonoBehaviour members

    // Use this for initialization
    void Start()
    {
        GameManager.Instance.GameFinished += HandleFinish;
        GameManager.Instance.GameRestart += HandleRestart;
        GameManager.Instance.GameStarted += HandleGameStarted;

        animator = this.GetComponentInChildren<Animator>();
        // A target time of 60 gives a speed of about 0.0167.
        sinkingAnimationSpeed = 1.0f / GameManager.Instance.CurrentLevelSettings.TargetTime;

        if (animator != null)
        {
            animator.SetFloat("AnimationSpeed", 0.0f);

            //try to pass the last position when we are going into a step so we are at the same place before we entered
            if (animationStateHash == 0 || GameManager.Instance.CurrentLevelSettings.IsStep == false)
            {
                // Outside a step, or with nothing saved, the starting position is recorded instead
                // of restored.
                animationNormalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
                animationStateHash = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
            }
            else
            {
                animator.Play(animationStateHash, 0, animationNormalizedTime);
            }
        }
    }

    private void LateUpdate()
    {
        if (this.animator != null)
        {
            // Fails the level once: the end animation clears IsGameStarted.
            if (GameManager.Instance.IsGameStarted && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
            {
                GameManager.Instance.PlayEndGameAnimation(GameResult.Failed);
            }
        }
    }

    void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.GameFinished -= HandleFinish;
            GameManager.Instance.GameRestart -= HandleRestart;
            GameManager.Instance.GameStarted -= HandleGameStarted;
        }

        //stores the current sinkind process timer
        if (hasLevelFinished == false && this.animator != null)
        {
            // Saved only when the level has not finished, so the values HandleFinish zeroed
            // survive to the next Start.
            animationNormalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            animationStateHash = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
        }

    }

    #endregion

    #region ShipSinking members

    private void HandleGameStarted()
    {
        animator.SetFloat("AnimationSpeed", sinkingAnimationSpeed);
    }

    private void HandleFinish()
    {
        hasLevelFinished = true;

        animationNormalizedTime = 0;
        animationStateHash = 0;
    }

    private void HandleRestart()
    {
        hasLevelFinished = false;

        animationNormalizedTime = 0;
        animationStateHash = 0;

        animator.SetFloat("AnimationSpeed", 0.0f);
    }

    #endregion
}
