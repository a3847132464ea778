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
			string alias;
			// With no alias, alias stays null and the enum member name is shown.
			SetGarageVehicleName.aliases.TryGetValue(vehicle, out alias);
			
			if (alias != null) {
				label.Text = alias;
			} else {
				label.Text = vehicle.ToString();
			}
		}
	}
}
