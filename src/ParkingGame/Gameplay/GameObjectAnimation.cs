using UnityEngine;

namespace ParkingGame.Gameplay
{
	/// <summary>
	/// A two-pose animation of its object: over duration seconds its local pose goes from the one it
	/// had on Awake (time 0) to the end pose (time 1), or back with PlayReverse. Play(t) jumps to time t
	/// first. It stops by itself at either end.
	/// </summary>
	public class GameObjectAnimation : MonoBehaviour
	{
		public float duration = 1f;

		public Vector3 endPosition;

		public Vector3 endRotation;

		public Vector3 endScale = Vector3.one;

		private Vector3 startPosition;

		private Quaternion startRotation;

		private Vector3 startScale;

		private float time;

		private float direction;

		public bool IsPlaying
		{
			get { return direction != 0f; }
		}

		private void Awake()
		{
			startPosition = transform.localPosition;
			startRotation = transform.localRotation;
			startScale = transform.localScale;
		}

		public void Play()
		{
			direction = 1f;
		}

		public void Play(float t)
		{
			time = t;
			Apply();
			Play();
		}

		public void PlayReverse()
		{
			direction = -1f;
		}

		public void Stop()
		{
			direction = 0f;
		}

		private void Update()
		{
			if (IsPlaying)
			{
				time = Mathf.Clamp01(time + direction * Time.deltaTime / duration);
				Apply();
				if (time == 0f || time == 1f)
				{
					Stop();
				}
			}
		}

		private void Apply()
		{
			transform.localPosition = Vector3.Lerp(startPosition, endPosition, time);
			transform.localRotation = Quaternion.Lerp(startRotation, Quaternion.Euler(endRotation), time);
			transform.localScale = Vector3.Lerp(startScale, endScale, time);
		}
	}
}
