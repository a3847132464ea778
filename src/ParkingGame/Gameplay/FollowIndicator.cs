using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace ParkingGame.Gameplay
{
	/// <summary>
	/// The follow levels' GUI: a bar showing how close the followed car is (Progress 1 at the nearest
	/// end, 0 at the farthest), the marker over that car (carIndicator) and a warning countdown. The
	/// bar's zone gives the distance bracket; a change of bracket raises WarningDistanceChanged, and a
	/// countdown that runs out raises DistanceTimePassed.
	/// </summary>
	public class FollowIndicator : MonoBehaviour
	{
		public enum DistanceBracket
		{
			TooFar,
			JustRight,
			TooClose
		}

		[Serializable]
		public class ColorZone
		{
			public float changeValue;
		}

		/// <summary>
		/// Each change value, measured from the bar's full end, starts the next zone; zone 0 is the empty
		/// end. The fill is scaled to the value and takes its zone's colour.
		/// </summary>
		[Serializable]
		public class ProgressBar
		{
			public Renderer fill;

			public Color[] zoneColors = { Color.red, Color.green, Color.red };

			public ColorZone[] colorZones = { new ColorZone(), new ColorZone() };

			public float value;

			public int zone { get; private set; }

			public void InitColorZones()
			{
				zone = colorZones.Count(x => 1f - value < x.changeValue);
				if (fill != null)
				{
					fill.transform.localScale = new Vector3(Mathf.Clamp01(value), 1f, 1f);
					fill.material.color = zoneColors[zone];
				}
			}
		}

		public static FollowIndicator Instance { get; private set; }

		public ProgressBar barProgress = new ProgressBar();

		public TranslatePosition carIndicator;

		public exSpriteFont distanceTimer;

		private IEnumerator distanceTimerCoroutine;

		public bool IsEnabled { get; private set; }

		public DistanceBracket distance
		{
			get { return (DistanceBracket)barProgress.zone; }
		}

		public float Progress
		{
			get { return barProgress.value; }
			set
			{
				DistanceBracket lastDistance = distance;
				barProgress.value = value;
				barProgress.InitColorZones();
				if (distance != lastDistance)
				{
					OnWarningDistanceChanged(distance);
				}
			}
		}

		public event Action<DistanceBracket> WarningDistanceChanged;

		public event Action DistanceTimePassed;

		public event Action VisibilityTimePassed;

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		public void ShowIndicator()
		{
			IsEnabled = true;
			carIndicator.gameObject.SetActive(true);
		}

		/// <summary>
		/// Starts the countdown again from the given seconds.
		/// </summary>
		public void ShowDistanceTimer(float seconds)
		{
			HideDistanceTimer();
			distanceTimerCoroutine = CountDown(seconds);
			StartCoroutine(distanceTimerCoroutine);
		}

		public void HideDistanceTimer()
		{
			if (distanceTimerCoroutine != null)
			{
				StopCoroutine(distanceTimerCoroutine);
				distanceTimerCoroutine = null;
			}
			distanceTimer.text = string.Empty;
			distanceTimer.Commit();
		}

		private IEnumerator CountDown(float seconds)
		{
			while (seconds > 0f)
			{
				distanceTimer.text = Mathf.CeilToInt(seconds).ToString();
				distanceTimer.Commit();
				yield return null;
				seconds -= Time.deltaTime;
			}
			distanceTimerCoroutine = null;
			distanceTimer.text = string.Empty;
			distanceTimer.Commit();
			if (DistanceTimePassed != null)
			{
				DistanceTimePassed();
			}
		}

		private void OnWarningDistanceChanged(DistanceBracket distanceBracket)
		{
			if (WarningDistanceChanged != null)
			{
				WarningDistanceChanged(distanceBracket);
			}
		}
	}
}
