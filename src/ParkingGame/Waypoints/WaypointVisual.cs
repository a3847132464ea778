using UnityEngine;

namespace ParkingGame.Waypoints
{
	/// <summary>
	/// The look of a waypoint: its object scaled to Size and placed at Position, shown while Enabled,
	/// its renderers' alpha set by Visibility.
	/// </summary>
	public class WaypointVisual : MonoBehaviour
	{
		private Vector3 size;

		public Vector3 Size
		{
			get { return size; }
			set
			{
				size = value;
				transform.localScale = value;
			}
		}

		public Vector3 Position
		{
			set { transform.position = value; }
		}

		public bool Enabled
		{
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		public float Visibility
		{
			set
			{
				foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
				{
					Color color = renderer.material.color;
					color.a = value;
					renderer.material.color = color;
				}
			}
		}
	}
}
