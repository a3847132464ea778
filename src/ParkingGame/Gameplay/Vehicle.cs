using System;
using System.Collections;
using ParkingGame.Vehicles;
using UnityEngine;

namespace ParkingGame.Gameplay
{
	/// <summary>
	/// The player's vehicle. It reports solid collisions while it can collide, and entering or
	/// leaving an EndGameTrigger; an entry is reported after the trigger's wait time, unless the
	/// vehicle left before. Its pose is recorded for rewinds through GameStateRecorder.
	/// </summary>
	public class Vehicle : MonoBehaviour, IObjectStateRecorder
	{
		public UnityVehicleType vehicleType = UnityVehicleType.CAR;

		/// <summary>
		/// Collisions are reported only while this is true.
		/// </summary>
		public bool cancollide = true;

		/// <summary>
		/// The largest angle between the vehicle's and the entered trigger's forward directions that
		/// still counts as a correct approach.
		/// </summary>
		[SerializeField] private float maxApproachAngle = 90f;

		private bool engineStopped;
		private Transform endGameTrigger;
		private Coroutine enterRoutine;
		private VehicleState vehicleState;

		public Rigidbody Rigidbody { get; private set; }

		public bool CanDrive
		{
			get { return !engineStopped; }
		}

		/// <summary>
		/// The speed in units per second.
		/// </summary>
		public float Velocity
		{
			get { return Rigidbody.velocity.magnitude; }
		}

		/// <summary>
		/// True outside end triggers, and inside one while the vehicle faces the trigger's way.
		/// </summary>
		public bool CorrectApproachAngle
		{
			get { return endGameTrigger == null || Vector3.Angle(transform.forward, endGameTrigger.forward) <= maxApproachAngle; }
		}

		private void Awake()
		{
			Rigidbody = GetComponent<Rigidbody>();
		}

		private void Start()
		{
			if (GameStateRecorder.Instance != null)
			{
				GameStateRecorder.Instance.RegisterRecorder(this);
			}
		}

		private void OnDestroy()
		{
			if (GameStateRecorder.Instance != null)
			{
				GameStateRecorder.Instance.DeregisterRecorder(this);
			}
		}

		/// <summary>
		/// Stops the vehicle where it is; it cannot drive afterwards.
		/// </summary>
		public void StopEngine()
		{
			engineStopped = true;
			Rigidbody.velocity = Vector3.zero;
		}

		private void OnCollisionEnter(Collision collision)
		{
			if (cancollide && VehicleCollision != null)
			{
				VehicleCollision(collision);
			}
		}

		private void OnTriggerEnter(Collider other)
		{
			EndGameTrigger trigger = other.GetComponent<EndGameTrigger>();
			if (trigger != null)
			{
				enterRoutine = StartCoroutine(EnterEndGameTrigger(trigger));
			}
		}

		private IEnumerator EnterEndGameTrigger(EndGameTrigger trigger)
		{
			yield return Util.WaitForGameSeconds(trigger.waitTimeBeforeGameEnd);

			endGameTrigger = trigger.transform;
			if (EndGameTriggerEntered != null)
			{
				EndGameTriggerEntered(endGameTrigger);
			}
		}

		private void OnTriggerExit(Collider other)
		{
			if (other.GetComponent<EndGameTrigger>() == null)
			{
				return;
			}
			if (enterRoutine != null)
			{
				StopCoroutine(enterRoutine);
			}
			if (endGameTrigger != null)
			{
				endGameTrigger = null;
				if (EndGameTriggerExited != null)
				{
					EndGameTriggerExited(other.transform);
				}
			}
		}

		public event Action<Collision> VehicleCollision;
		public event Action<Transform> EndGameTriggerEntered;
		public event Action<Transform> EndGameTriggerExited;

		#region IObjectStateRecorder members

		public void InitObject(float bufferLengthSeconds)
		{
			vehicleState = new VehicleState();
			vehicleState.position = new ValueChangeTracker<Vector3>(transform.position);
			vehicleState.rotation = new ValueChangeTracker<Quaternion>(transform.rotation);
		}

		public void RecordFrame(float time)
		{
			vehicleState.position.AddChange(time, transform.position);
			vehicleState.rotation.AddChange(time, transform.rotation);
		}

		/// <summary>
		/// Puts the vehicle at its recorded pose, standing still.
		/// </summary>
		public void SetFrame(float time)
		{
			transform.position = vehicleState.position.GetValue(time);
			transform.rotation = vehicleState.rotation.GetValue(time);
			Rigidbody.velocity = Vector3.zero;
		}

		public void StartRewind(float time)
		{
			RecordFrame(time);
		}

		public void StopRewind(float time)
		{
			SetFrame(time);
		}

		public void Reset()
		{
			vehicleState.position.RemoveToTime(0f);
			vehicleState.rotation.RemoveToTime(0f);
		}

		#endregion
	}

	public class VehicleState
	{
		public ValueChangeTracker<Vector3> position;
		public ValueChangeTracker<Quaternion> rotation;
	}
}
