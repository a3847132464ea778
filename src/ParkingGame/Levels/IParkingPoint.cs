namespace ParkingGame.Levels
{
	/// <summary>
	/// A place where the vehicle parks: how precisely it stands (0 to 1) against the precision it needs.
	/// </summary>
	public interface IParkingPoint
	{
		float ParkingPrecision { get; }

		float RequiredPrecision { get; }
	}
}
