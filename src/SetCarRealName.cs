using UnityEngine;

public class SetCarRealName : MonoBehaviour {
	// This script is used to set the texts on the cars to show their names.

	public VehicleType vehicle;
	public Label label; 	// Normal label script

	// Use this for initialization
	void Start () {
		if (label == null) {
			label = GetComponent<Label>();
		}
		
		if (label != null) {
			// Assign names based on the alias dictionary in SetGarageVehicleName
			string name;
			// With no alias, name stays null and the enum member name is shown.
			SetGarageVehicleName.aliases.TryGetValue(vehicle, out name);
			
			if (name != null) {
				label.Text = name;
			} else {
				label.Text = vehicle.ToString();
			}
		}
	}
}
