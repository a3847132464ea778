using UnityEngine;

namespace ParkingGame.Waypoints
{
	/// <summary>
	/// Where a Checkpoint wants the vehicle: vehiclePlacement holds the outlines, cabOutline marks the
	/// cab and trailerOutlines the trailers in index order.
	/// </summary>
	public class VehicleVisualPlacement : MonoBehaviour
	{
		public GameObject vehiclePlacement;

		public GameObject cabOutline;

		public GameObject[] trailerOutlines;
	}
}
