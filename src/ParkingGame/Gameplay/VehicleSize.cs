using UnityEngine;

namespace ParkingGame.Gameplay
{
	/// <summary>
	/// The vehicle's measured bounds, taken by GameManager in an unrotated frame: the cab, each
	/// trailer by index, and the total enclosing them all.
	/// </summary>
	public class VehicleSize
	{
		public Bounds cabBounds;
		public Bounds[] trailersBounds;
		public Bounds totalBounds;
	}
}
