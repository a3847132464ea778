using UnityEngine;

using ParkingGame.Gameplay;

/// <summary>
/// Toggles the display of a game object if a certain condition is met.
/// Currently only the Binoculars condition is supported.
/// </summary>
public class HideWhenBinocularsActive : MonoBehaviour
{
    /// <summary>
    /// What state the child of this object should be set to when the binoculars is active.
    /// </summary>
    public bool showWhenBinocularsActive = false;

    /// <summary>
    /// Whether colliders on the child should be toggled as well.
    /// </summary>
    public bool includeColliders = false;

    /// <summary>
    /// All the colliders existing on the child.
    /// </summary>
    private Collider[] colliders;

    void Start()
    {
        GameManager.Instance.LevelLoaded += HandleLevelLoaded;

        if (includeColliders)
        {
            colliders = GetComponentsInChildren<Collider>();
        }
    }

    private void HandleLevelLoaded()
    {
        if (SteeringOptionsManager.Instance != null)
        {
            if (SteeringOptionsManager.Instance.CurrentSteeringSetup.setupName == SteeringSetupName.Binoculars)
            {
                this.transform.GetChild(0).gameObject.SetActive(this.showWhenBinocularsActive);
                if (includeColliders)
                {
                    for (int i = 0; i < this.colliders.Length; i++)
                    {
                        this.colliders[i].enabled = this.showWhenBinocularsActive;
                    }
                }
            }
            else
            {
                this.transform.GetChild(0).gameObject.SetActive(!this.showWhenBinocularsActive);
                if (includeColliders)
                {
                    for (int i = 0; i < this.colliders.Length; i++)
                    {
                        this.colliders[i].enabled = !this.showWhenBinocularsActive;
                    }
                }
            }
        }
    }

    void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.LevelLoaded -= HandleLevelLoaded;
        }
    }
}
