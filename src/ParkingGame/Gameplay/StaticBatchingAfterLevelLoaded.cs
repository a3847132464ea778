using UnityEngine;

namespace ParkingGame.Gameplay {
	/// <summary>
	/// At Start, combines this GameObject's children into static batches by calling
	/// HandleLevelLoaded.
	/// </summary>
	public class StaticBatchingAfterLevelLoaded : MonoBehaviour {

		// Use this for initialization
		void Start () {
			HandleLevelLoaded();
		}

		void HandleLevelLoaded() {
			StaticBatchingUtility.Combine(gameObject);
		}
	}
}
