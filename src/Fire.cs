/*
 * Sizes a fire element: on Start every direct child is scaled to the size vector, and a sound clip
 * is chosen to match that size, played, and given a wider reach. The size travels through the
 * element parameters as a three-float array under Size.
 */
using UnityEngine;

using ParkingGame.Levels;
using ParkingGame.Vehicles;

public class Fire : LevelElement
{
    /// <summary>  
    /// Depending on this size the model of the fire will increase in size
    /// </summary>
    public Vector3 size;

    private AudioSource audioSource;

    public AudioClip smallFireSund;

    public AudioClip mediumFireSund;

    public AudioClip bigFireSund;

    // Use this for initialization
    void Start()
    {
        audioSource = this.GetComponent<AudioSource>();
        SetAudio();

        for (int i = 0; i < this.transform.childCount; i++)
        {
            this.transform.GetChild(i).localScale = this.size;
        }
    }

    private void SetAudio()
    {
        if (audioSource != null)
        {
            // Only size.x picks the clip: 2 or less is small, above 2 up to 4 is medium, above 4
            // is big, so size.x 3 gives medium.
            if (this.size.x <= 2)
            {
                audioSource.clip = smallFireSund;
            }
            else if (this.size.x <= 4)
            {
                audioSource.clip = mediumFireSund;
            }
            else
            {
                audioSource.clip = bigFireSund;
            }
            audioSource.Play();

            // Both distances scale by the vector's length, so size (1,1,1), length about 1.73,
            // turns a min distance of 1 into about 1.73.
            audioSource.minDistance *= this.size.magnitude;
            audioSource.maxDistance *= this.size.magnitude;
        }
    }

    #region LevelElement Members

    protected override void ElementParametersLoaded()
    {
        base.ElementParametersLoaded();

        // Needs a float[] of at least three values under Size, in x, y, z order as saved below.
        float[] values = (float[])this.elementParameters["Size"];
        this.size = new Vector3(values[0], values[1], values[2]);
    }

    protected override void ElementParametersSaving()
    {
        base.ElementParametersSaving();

        if (this.elementParameters == null)
        {
            this.elementParameters = new System.Collections.Generic.Dictionary<object, object>();
        }

        this.elementParameters["Size"] = new float[] { this.size.x, this.size.y, this.size.z };
    }

    #endregion
}
