/*
 * Shows the time left before the tsunami as a growing bar, with scream sounds along the way. The
 * bar sits on an invisible GUI layer, with only the time value showing, until DownTimer reports
 * the tsunami as available. The two then swap layers, and a coroutine follows GameManager's
 * TimeLeft against TimeLimit. Preloading a level stops the coroutine and restores the hidden
 * state.
 */
using System.Collections;
using ParkingGame;
using ParkingGame.Gameplay;
using UnityEngine;

public class TsunamiBar : MonoBehaviour {

    public Transform bar;
    public Transform timeValue;
    public AudioClip[] screamSounds;
    public AudioSource audioSource;
    public float amoutOfScreamsPerLevel;
    IEnumerator activeCoroutine;
    private const string invisibleLayer = "GUIInvisible";
    private const string visibleLayer = "GUI";

	void Start () {
        GameManager.Instance.LevelPreload += HandleLevelPreloaded;
        DownTimer.TsunamiAvailble += HandleTsunamiAvalable;
        // The time value is moved after the root, so it ends on the visible layer even if it sits
        // under this transform.
        Util.MoveToLayer(transform, LayerMask.NameToLayer(invisibleLayer));
        Util.MoveToLayer(timeValue, LayerMask.NameToLayer(visibleLayer));
	}

    void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.LevelPreload -= HandleLevelPreloaded;
        }
        DownTimer.TsunamiAvailble -= HandleTsunamiAvalable;
        StopCurrentCoroutie();
        Util.MoveToLayer(timeValue, LayerMask.NameToLayer(visibleLayer));
    }

    void HandleLevelPreloaded(){
        StopCurrentCoroutie();
        Util.MoveToLayer(transform, LayerMask.NameToLayer(invisibleLayer));
        Util.MoveToLayer(timeValue, LayerMask.NameToLayer(visibleLayer));
    }

    void HandleTsunamiAvalable(bool isAvailable){
        // A false notice is ignored; the bar is hidden again only on a level preload.
        if (isAvailable)
        {
            Util.MoveToLayer(transform, LayerMask.NameToLayer(visibleLayer));
            Util.MoveToLayer(timeValue, LayerMask.NameToLayer(invisibleLayer));
            StopCurrentCoroutie();
            activeCoroutine = UpdateBar();
            StartCoroutine(activeCoroutine);
        }
    }

    void StopCurrentCoroutie(){
        if(activeCoroutine != null){
            StopCoroutine (activeCoroutine);
        }
    }

    IEnumerator UpdateBar(){
        Vector3 targetScale = Vector3.one;
        float timePercent = GameManager.Instance.TimeLeft/ GameManager.Instance.TimeLimit;
        // The scream threshold starts one step of 1/amoutOfScreamsPerLevel below full and drops
        // one step per scream.
        float screamThreshold = 1f/amoutOfScreamsPerLevel;
        while(GameManager.Instance.GameState != GameState.EndGameAnimation){
            timePercent = GameManager.Instance.TimeLeft/ GameManager.Instance.TimeLimit;
            // The width is the used share: 30 of 120 seconds left gives 0.25 remaining and an x
            // scale of 0.75.
            targetScale.x = 1 - timePercent ;
            bar.localScale = targetScale;
            // With amoutOfScreamsPerLevel 4, the threshold starts at 0.25. Once less than a
            // quarter of the time is left, a scream is tried and the threshold falls to 0. The
            // threshold drops even when PlayScream skips.
            if(screamThreshold > timePercent){
                screamThreshold -= 1f/amoutOfScreamsPerLevel;
                PlayScream();
            }
            yield return new WaitForEndOfFrame ();
        }
    }

    void PlayScream(){
        // Nothing plays when there is no source, a clip is still playing, or there are no clips.
        if(audioSource != null && ! audioSource.isPlaying && screamSounds.Length>0){
            audioSource.clip = screamSounds[Random.Range (0,screamSounds.Length)];
            audioSource.Play ();
        }
    }
}
