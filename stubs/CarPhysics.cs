// Stands in for the car physics asset: the drivetrains, wheels, skidmarks and car cameras that the
// game's scripts call (driving itself is the engine's part here).
using System.Collections;
using UnityEngine;

public class CarController : MonoBehaviour
{
}

public class Drivetrain : MonoBehaviour
{
    /// <summary>0 is reverse, 1 neutral, 2 and up the forward gears.</summary>
    public int gear = 1;

    // Restarted by GameManager after the upgraded settings are loaded: the car starts in neutral.
    IEnumerator Start()
    {
        gear = 1;
        yield break;
    }
}

public class BikeDrivetrain : MonoBehaviour
{
    // Restarted by GameManager like the car's; the bike keeps no state that the game reads.
    IEnumerator Start()
    {
        yield break;
    }
}

public class Skidmarks : MonoBehaviour
{
}

public class Wheel : MonoBehaviour
{
    public Skidmarks skidmarks;

    public void SetSkidmarks(Skidmarks skidmarks)
    {
        this.skidmarks = skidmarks;
    }
}

public class BikeWheel : MonoBehaviour
{
    public Skidmarks skidmarks;

    public void SetSkidmarks(Skidmarks skidmarks)
    {
        this.skidmarks = skidmarks;
    }
}

/// <summary>The orbit camera around the car: its current and its nearest distance to the car.</summary>
public class CarCameras : MonoBehaviour
{
    public float distance = 5f;
    public float distanceMin = 5f;
}
