using UnityEngine;

namespace ParkingGame.Cameras
{
	/// <summary>
	/// Turns the player's drag over the screen into the rotation of the active binoculars, within
	/// their angle limits; releasing the drag stops the turn where the camera is.
	/// </summary>
	public class BinocularsCameraCollider : MonoBehaviour
	{
		public static BinocularsCameraCollider Instance { get; private set; }

		Binoculars binoculars;
		Camera binocularsCamera;
		Vector3 lastMousePosition;
		bool dragging;

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		public void InitBinoculars(Binoculars binoculars, Camera binocularsCamera)
		{
			this.binoculars = binoculars;
			this.binocularsCamera = binocularsCamera;
		}

		public void DisableBinoculars()
		{
			binoculars = null;
			dragging = false;
		}

		void Update()
		{
			if (binoculars == null)
			{
				return;
			}

			if (Input.GetMouseButton(0))
			{
				if (dragging)
				{
					// A drag over the screen's height turns the view by the camera's field of view.
					Vector3 delta = (Input.mousePosition - lastMousePosition) * binocularsCamera.fieldOfView / Screen.height;
					Vector3 origin = binoculars.origRot.eulerAngles;
					binoculars.rotX = Mathf.Clamp(binoculars.rotX - delta.y, origin.x - binoculars.maxXAngle, origin.x + binoculars.maxXAngle);
					binoculars.rotY = Mathf.Clamp(binoculars.rotY + delta.x, origin.y - binoculars.maxYAngle, origin.y + binoculars.maxYAngle);
					binoculars.CalculateRotationDestination();
				}
				lastMousePosition = Input.mousePosition;
				dragging = true;
			}
			else if (dragging)
			{
				dragging = false;
				binoculars.StopRotation();
			}
		}
	}
}
