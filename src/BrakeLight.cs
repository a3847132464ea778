using UnityEngine;

public class BrakeLight : MonoBehaviour {

    public CarController car;

    // Update is called once per frame
    void Update () {
	
	}
}
