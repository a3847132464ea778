using ParkingGame.Waypoints;
using UnityEngine;

/// <summary>
/// A place worth a look: the vehicle entering its trigger marks it visited. Each change of IsVisited
/// (a rewind sets it back) is reported through PointsOfInterestManager.
/// </summary>
public class PointOfInterest : MonoBehaviour
{
	private bool isVisited;

	public bool IsVisited
	{
		get { return isVisited; }
		set
		{
			if (isVisited != value)
			{
				isVisited = value;
				PointsOfInterestManager.Instance.OnPointOfInterestVisited(this);
			}
		}
	}

	private void OnTriggerEnter(Collider collider)
	{
		if (collider.gameObject.layer == LayerMask.NameToLayer("Vehicle"))
		{
			IsVisited = true;
		}
	}
}
