using UnityEngine;

namespace ParkingGame.Gameplay
{
	/// <summary>
	/// Marks an object whose renderers' visibility a follow level watches.
	/// </summary>
	public class RendererVisibleCheck : MonoBehaviour
	{
	}
}
