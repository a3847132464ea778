using UnityEngine;

/// <summary>
/// Plays the attached AudioSource again after a random pause of 0 to 10 seconds each time it has
/// stopped.
/// </summary>
public class AudioRandomPlay : MonoBehaviour {

    AudioSource audioSource;

    float audioTimer;
	// Use this for initialization
	void Start () {
        audioSource = GetComponent<AudioSource>();
    }

    void LateUpdate()
    {
        if (audioSource.isPlaying)
        {
            // The delay is re-rolled on every frame while the sound plays, so the value from the
            // last playing frame becomes the pause.
            audioTimer = Random.Range(0.0f, 10.0f);
        }
        else {
            // The timer starts at 0, so a source that isn't playing at start plays on the first
            // LateUpdate.
            audioTimer -= Time.deltaTime;

            if (audioTimer <= 0) {
                audioSource.Play();
            }
        }
    }
}
