using UnityEngine;

namespace ParkingGame.Gameplay {
	public class RuntimeBatching : MonoBehaviour {
	
		// Use this for initialization
		void Start () {
			StaticBatchingUtility.Combine(gameObject);
		}
	}
}
