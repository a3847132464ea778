using System;
using System.Collections.Generic;
using ParkingGame.Gameplay;
using UnityEngine;

namespace ParkingGame.Waypoints
{
	/// <summary>
	/// The level's waypoints in load order. The first one not visited is the active one: when the game
	/// starts and after each visit only it is shown, the others are hidden.
	/// </summary>
	public class WaypointManager : MonoBehaviour
	{
		public static WaypointManager Instance { get; private set; }

		public List<Waypoint> Waypoints { get; } = new List<Waypoint>();

		public int Count
		{
			get { return Waypoints.Count; }
		}

		public Waypoint ActiveWaypoint
		{
			get { return Waypoints.Find(x => !x.IsVisited); }
		}

		public bool VisitedAll
		{
			get { return ActiveWaypoint == null; }
		}

		public event Action<Waypoint, bool> WaypointVisited;

		private void Awake()
		{
			Instance = this;
		}

		private void Start()
		{
			GameManager.Instance.GameStarted += ShowActiveWaypoint;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
			if (GameManager.Instance != null)
			{
				GameManager.Instance.GameStarted -= ShowActiveWaypoint;
			}
		}

		private void ShowActiveWaypoint()
		{
			Waypoint active = ActiveWaypoint;
			foreach (Waypoint waypoint in Waypoints)
			{
				waypoint.SetActive(waypoint == active ? 1f : 0f);
			}
		}

		public void OnWaypointVisited(Waypoint waypoint)
		{
			ShowActiveWaypoint();
			if (WaypointVisited != null)
			{
				WaypointVisited(waypoint, waypoint.IsVisited);
			}
		}
	}
}
