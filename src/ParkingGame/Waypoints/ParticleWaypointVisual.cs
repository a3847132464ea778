namespace ParkingGame.Waypoints
{
	/// <summary>
	/// A waypoint visual drawn by particle systems, which scale with its object.
	/// </summary>
	public class ParticleWaypointVisual : WaypointVisual
	{
	}
}
