using UnityEngine;

namespace ParkingGame.Vehicles
{
	/// <summary>
	/// Marks a trigger collider as a level's end zone. A vehicle or trailer that enters it reports
	/// the entry after waitTimeBeforeGameEnd seconds, if it is still inside.
	/// </summary>
	public class EndGameTrigger : MonoBehaviour
	{
		public float waitTimeBeforeGameEnd = 0f;
	}
}
