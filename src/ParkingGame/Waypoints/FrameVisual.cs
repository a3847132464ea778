using UnityEngine;

namespace ParkingGame.Waypoints
{
	/// <summary>
	/// An outline around a parking place: its renderers take Color (defaultColor at first), and it is
	/// hidden at Visibility 0.
	/// </summary>
	public class FrameVisual : MonoBehaviour
	{
		public Color defaultColor = Color.white;

		private Color color;

		public Color Color
		{
			get { return color; }
			set
			{
				color = value;
				foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
				{
					renderer.material.color = value;
				}
			}
		}

		public float Visibility
		{
			set
			{
				foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
				{
					renderer.enabled = value > 0f;
				}
			}
		}

		public Vector3 Size
		{
			set { transform.localScale = value; }
		}

		private void Awake()
		{
			Color = defaultColor;
		}
	}
}
