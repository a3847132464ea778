/*
 * Fades every AudioSource in the scene while Pause is set. Update lowers a shared fade factor by
 * unscaled time, so the fade runs even when game time is stopped. ApplyFade multiplies each
 * source's first-seen volume by that factor and pauses the sources once it reaches zero. Clearing
 * Pause restores and unpauses the remembered sources and forgets them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ParkingGame.Gameplay
{
    /// <summary>
    /// Pauses and resumes the scene's sounds. Setting Pause fades them out over fadeDuration real
    /// seconds and then pauses them; PauseImmediate silences and pauses them at once. Clearing
    /// Pause resumes them at their own volumes.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager Instance { get; private set; }

        public float fadeDuration = 0.5f;

        private bool pause;
        private float fade = 1;
        /// <summary>
        /// Volumes are stored at a source's first fade step, so later steps scale from the full
        /// volume instead of compounding.
        /// </summary>
        private readonly Dictionary<AudioSource, float> fullVolumes = new Dictionary<AudioSource, float>();

        public bool Pause
        {
            get { return pause; }
            set
            {
                pause = value;
                if (!pause)
                {
                    fade = 1;
                    foreach (KeyValuePair<AudioSource, float> source in fullVolumes)
                    {
                        if (source.Key != null)
                        {
                            source.Key.volume = source.Value;
                            source.Key.UnPause();
                        }
                    }
                    // Clearing the dictionary makes the next pause capture the volumes again.
                    fullVolumes.Clear();
                }
            }
        }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void PauseImmediate()
        {
            pause = true;
            fade = 0;
            ApplyFade();
        }

        private void Update()
        {
            if (pause && fade > 0)
            {
                // With fadeDuration 0.5 and 0.1 s unscaled frames, fade drops by 0.2 each frame
                // and reaches zero after five frames.
                fade = Mathf.Max(0, fade - Time.unscaledDeltaTime / fadeDuration);
                ApplyFade();
            }
        }

        private void ApplyFade()
        {
            foreach (AudioSource source in FindObjectsOfType<AudioSource>())
            {
                // A source first seen mid-fade stores its current volume as its full volume.
                if (!fullVolumes.ContainsKey(source))
                {
                    fullVolumes[source] = source.volume;
                }
                source.volume = fullVolumes[source] * fade;
                if (fade == 0)
                {
                    source.Pause();
                }
            }
        }
    }
}
