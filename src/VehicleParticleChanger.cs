/*
 * Picks a ground-dependent particle effect and skidmark for the wheel this sits on. At a
 * frame-counted interval, LateUpdate casts a short ray down and matches the hit renderer's shared
 * materials against the configured lists. It passes the ground type to SetParticle, which swaps
 * the running effect and gives the new skidmark to whichever wheel component Start found. Recorder
 * state events pause the effect during rewind and restart it afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

public class VehicleParticleChanger : MonoBehaviour
{
	public enum GroundType
	{
		None,
		Asphalt,
		Sand,
		Gravel,
		Grass,
		Water
	}

	[System.Serializable]
	public class GroundTypeParticle
	{
		public GroundType groundType;
		public Skidmarks skidmark;
		public ParticleSystem particle;
	}

	[System.Serializable]
	public class GroundTypeMaterial
	{
		public GroundType groundTye;
		public List<Material> materials;
	}

	public List<GroundTypeMaterial> groundTypeMaterials = new List<GroundTypeMaterial>();
	public List<GroundTypeParticle> useParticles = new List<GroundTypeParticle>();

	/// <summary>
	/// Frames skipped between raycasts after a hit; with 30, the ground is checked again about
	/// every thirtieth frame.
	/// </summary>
	private int framesPerRaycast = 30;

	public LayerMask checkMask;

	private int timeUntilRaycast;

	private Wheel wheel;
	private BikeWheel bikeWheel;

	private bool useBikeWheel;

	/// <summary>
	/// Object of the last hit collider; hitting the same object again skips the whole material
	/// lookup.
	/// </summary>
	private GameObject lastChacekdObject;

	private GroundTypeParticle lastUsedParticle;

	// Use this for initialization
	void Start ()
	{
		wheel = GetComponent<Wheel> ();

		// Without a Wheel it falls back to BikeWheel, and useBikeWheel chooses which one
		// SetParticle updates.
		if (wheel == null)
		{
			bikeWheel = GetComponent<BikeWheel> ();

			useBikeWheel = true;
		}

		timeUntilRaycast = 0;

		GameStateRecorder.Instance.StateChanged += OnRewindEnded;
	}

	private void OnDestroy()
	{
		if(GameStateRecorder.Instance != null)
			GameStateRecorder.Instance.StateChanged -= OnRewindEnded;
	}





	private void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;

		Gizmos.DrawRay(transform.position, -transform.up * 1f);
	}



	void LateUpdate()
	{
		if (timeUntilRaycast <= 0)
		{
			RaycastHit hit;



			if (Physics.Raycast(transform.position, -transform.up, out hit, 1f, checkMask.value))
			{
				if (hit.collider.gameObject != lastChacekdObject)
				{
					lastChacekdObject = hit.collider.gameObject;

					Renderer hitRenderer = hit.collider.gameObject.GetComponent<Renderer>();

					if (hitRenderer != null)
					{
						for (int mate = 0; mate < hitRenderer.sharedMaterials.Length; mate++)
						{
							for (int i = 0; i < groundTypeMaterials.Count; i++)
							{
								// Every renderer material is checked against every group, so
								// several matches call SetParticle several times and the last one
								// wins.
								if (groundTypeMaterials[i].materials.Contains(hitRenderer.sharedMaterials[mate]))
								{
									SetParticle(groundTypeMaterials[i].groundTye);
								}
							}
						}
					}
				}

				// The counter resets only on a hit; a miss leaves it at zero, so the ray is cast
				// again next frame.
				timeUntilRaycast = framesPerRaycast;
			}
		}
		else
		{
			timeUntilRaycast--;
		}

		// The effect is stopped each frame while rewinding; OnRewindEnded plays it again on any
		// recorder state change.
		if (GameStateRecorder.Instance.State == GameStateRecorder.RecorderState.Rewinding)
		{
			if (lastUsedParticle != null && lastUsedParticle.particle != null)
				lastUsedParticle.particle.Stop();
		}
	}

	void OnRewindEnded (GameStateRecorder.RecorderState state)
	{
		if (lastUsedParticle != null && lastUsedParticle.particle != null)
			lastUsedParticle.particle.Play();
	}

	void SetParticle(GroundType ground)
	{
		if (lastUsedParticle != null && lastUsedParticle.particle != null)
			lastUsedParticle.particle.Stop();

		// The first entry for this ground type becomes current, so later duplicates in
		// useParticles are ignored.
		lastUsedParticle = useParticles.Find(x => x.groundType == ground);

		if (useBikeWheel)
		{
			bikeWheel.SetSkidmarks(lastUsedParticle.skidmark);
		}
		else
		{
			wheel.SetSkidmarks(lastUsedParticle.skidmark);
		}


		if (lastUsedParticle.particle != null)
			lastUsedParticle.particle.Play();
	}
}
