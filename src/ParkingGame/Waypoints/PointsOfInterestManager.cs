/*
 * Finds the level's points of interest by searching the scene on each call, and passes each change
 * of a point's visited state on to subscribers through PointOfInterestVisited.
 */
using System;
using UnityEngine;

namespace ParkingGame.Waypoints
{
	/// <summary>
	/// The level's points of interest; reports each change of a point's visited state.
	/// </summary>
	public class PointsOfInterestManager : MonoBehaviour
	{
		public static PointsOfInterestManager Instance { get; private set; }

		public bool POIAvalable
		{
			// Runs a full scene search on every read.
			get { return GetAllPoints().Length > 0; }
		}

		/// <summary>
		/// Also raised when a point goes back to unvisited, so handlers must read point.IsVisited.
		/// </summary>
		public event Action<PointOfInterest> PointOfInterestVisited;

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

		public PointOfInterest[] GetAllPoints()
		{
			return FindObjectsOfType<PointOfInterest>();
		}

		public void OnPointOfInterestVisited(PointOfInterest point)
		{
			if (PointOfInterestVisited != null)
			{
				PointOfInterestVisited(point);
			}
		}
	}
}
