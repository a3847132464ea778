namespace ParkingGame.Levels
{
	/// <summary>
	/// A place where the vehicle parks.
	/// </summary>
	public interface IParkingPoint
	{
	}
}
