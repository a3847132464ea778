using UnityEngine;

namespace ParkingGame.Levels
{
	/// <summary>
	/// Draws the object's collider in the editor, in gizmoColorBase, so it can be seen while moving it.
	/// </summary>
	public class ColliderMovementHelper : MonoBehaviour
	{
		public Color gizmoColorBase = Color.white;

		void OnDrawGizmos()
		{
			Gizmos.color = gizmoColorBase;
			Bounds bounds = GetComponent<Collider>().bounds;
			Gizmos.DrawWireCube(bounds.center, bounds.size);
		}
	}
}
