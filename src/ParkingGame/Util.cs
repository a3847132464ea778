using System.Collections;
using UnityEngine;

namespace ParkingGame
{
	public static class Util
	{
		public static IEnumerator WaitForFrames(int frames)
		{
			for (int i = 0; i < frames; i++)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Waits the seconds of game time a frame at a time; it takes no frame for zero or less.
		/// </summary>
		public static IEnumerator WaitForGameSeconds(float seconds)
		{
			for (float time = 0; time < seconds; time += Time.deltaTime)
			{
				yield return null;
			}
		}

		/// <summary>
		/// The world bounds of all the object's renderers; an object without renderers gives empty
		/// bounds at its position.
		/// </summary>
		public static Bounds CalculateObjectBounds(GameObject obj)
		{
			Bounds bounds = new Bounds(obj.transform.position, Vector3.zero);
			bool first = true;
			foreach (Renderer renderer in obj.GetComponentsInChildren<Renderer>())
			{
				if (first)
				{
					bounds = renderer.bounds;
					first = false;
				}
				else
				{
					bounds.Encapsulate(renderer.bounds);
				}
			}
			return bounds;
		}

		public static void MoveToLayer(Transform root, int layer)
		{
			root.gameObject.layer = layer;
			foreach (Transform child in root)
			{
				MoveToLayer(child, layer);
			}
		}
	}
}
