/*
 * Turns its GameObject on or off according to the device performance class. The decision is made
 * at Start if DevicePerformance is already initialized, and otherwise when its
 * PerformanceInitialized event fires.
 */
using UnityEngine;
using Performance;

// Set object inactive based on DevicePerformance
public class SetActiveBasedOnDevicePerformance : MonoBehaviour {

	public DevicePerformanceClass performance;
	public bool SetTo;

	private void Start() {
		DevicePerformance.Instance.PerformanceInitialized += HandlePerformanceInitialized;
		if (DevicePerformance.Instance.IsInitialized) {
			DecideIfActive();
		}
	}

	private void OnDestroy() {
		if (DevicePerformance.Instance != null) {
			DevicePerformance.Instance.PerformanceInitialized -= HandlePerformanceInitialized;
		}
	}

	private void HandlePerformanceInitialized() {
		DecideIfActive();
	}

	private void DecideIfActive() {
		// When ClassSlowerEqual(performance) is true the object gets SetTo, otherwise the
		// opposite.
		if (DevicePerformance.Instance.ClassSlowerEqual(performance)) {
			gameObject.SetActive (SetTo);
		} else {
			gameObject.SetActive (!SetTo);
		}
	}
}
