using ParkingGame.Cameras;
using UnityEngine;

namespace ParkingGame.Gameplay
{
	/// <summary>
	/// Keeps a GUI object over a world target: the target point (with the offset for the current camera
	/// type) is projected through worldCam and placed guiCamDepthOffset in front of guiCam. With
	/// scaleWithDistance the object shrinks as the target gets farther than 10 units.
	/// </summary>
	public class TranslatePosition : MonoBehaviour
	{
		public Camera guiCam;

		public Camera worldCam;

		public Transform worldTarget;

		public Vector3 targetOffsetCabCam;

		public Vector3 targetOffsetOutsideCam;

		public bool scaleWithDistance;

		public float guiCamDepthOffset;

		private Vector3 scale;

		private void Awake()
		{
			scale = transform.localScale;
		}

		private void LateUpdate()
		{
			if (worldTarget == null || worldCam == null || guiCam == null)
			{
				return;
			}

			bool cabin = CameraSettingsManager.Instance.CurrentType == CameraType.Cabin;
			Vector3 screenPoint = worldCam.WorldToScreenPoint(worldTarget.position + (cabin ? targetOffsetCabCam : targetOffsetOutsideCam));
			transform.position = guiCam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, guiCamDepthOffset));
			if (scaleWithDistance)
			{
				transform.localScale = scale * Mathf.Min(1f, 10f / screenPoint.z);
			}
		}
	}
}
