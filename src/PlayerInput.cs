using UnityEngine;

/// <summary>
/// The driver's controls as the game reads them: throttle and brakes from 0 to 1, steering from -1
/// (left) to 1 (right). UseRemote tells that the vehicle takes its input from the remote control
/// instead of the driver. The controls (here the host) set the values.
/// </summary>
public class PlayerInput : MonoBehaviour
{
    public static PlayerInput Instance { get; private set; }

    public float Throttle { get; set; }
    public float Brakes { get; set; }
    public float Steer { get; set; }
    public bool UseRemote { get; set; }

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
}
