using UnityEngine;

/// <summary>
/// Marks a garage object with the vehicle type it shows.
/// </summary>
public class GarageVehicleTypeID : MonoBehaviour
{
	public VehicleType vehicleType;
}
