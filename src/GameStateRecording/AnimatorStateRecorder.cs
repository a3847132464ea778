/*
 * Records an Animator's layer-0 state, and optionally its transform, into value trackers so the
 * object can be rewound and replayed. In Awake the component registers with GameStateRecorder,
 * either at once or after waiting for its instance, and it deregisters on destroy. InitObject must
 * run after Init, because it reads the animator that Init fetches. It must also run before
 * RecordFrame, SetFrame, StartRewind, StopRewind or Reset, because those use the trackers it
 * creates.
 */
using System.Collections;
using UnityEngine;

namespace GameStateRecording
{
	public class AnimatorStateRecorder: MonoBehaviour, IObjectStateRecorder
	{
		AnimatorState animatorState;
		Animator animator;
		Transform objectTransform;
		
		/// <summary>
		/// When true, RecordFrame and SetFrame also store and restore position, rotation and local
		/// scale.
		/// </summary>
		public bool recordTransform = false;
		
		public IObjectState ObjectState
		{
			get
			{
				return animatorState;
			}
		}
		
		public float BufferLengthSeconds { get; private set; }
		
		void Awake ()
		{
			objectTransform = transform;
			if (GameStateRecorder.Instance != null && GameStateRecorder.Instance.RecordingEnabled)
			{
				Init ();
			}
			else
			{
				StartCoroutine ("WaitForGameStateRecorder");
			}
		}
		
		/// <summary>
		/// Polls at each frame end until the singleton exists, then registers; it does not wait for
		/// RecordingEnabled.
		/// </summary>
		IEnumerator WaitForGameStateRecorder ()
		{
			while (GameStateRecorder.Instance == null)
			{
				yield return new WaitForEndOfFrame ();
			}
			
			Init ();
		}
		
		private void Init ()
		{
			animator = GetComponent<Animator> ();
			GameStateRecorder.Instance.RegisterRecorder (this);
		}
		
		void OnDestroy ()
		{
			if (GameStateRecorder.Instance != null)
			{
				GameStateRecorder.Instance.DeregisterRecorder (this);
			}
		}
		
		/// <summary>
		/// Only the state-hash and normalized-time trackers are trimmed with RemoveToTime(0); the
		/// transform trackers are left unchanged.
		/// </summary>
		public void Reset ()
		{
			animatorState.stateHash.RemoveToTime (0f);
			animatorState.stateNormalizedTime.RemoveToTime (0f);
		}
		
		public void InitObject (float bufferLengthSeconds)
		{
			BufferLengthSeconds = bufferLengthSeconds;
			animatorState = new AnimatorState ();
			// The trackers start from the current layer-0 state hash, a normalized time of zero
			// and the present transform.
			animatorState.stateHash = new ValueChangeTracker<int> (animator.GetCurrentAnimatorStateInfo (0).fullPathHash);
			animatorState.stateNormalizedTime = new ValueChangeTracker<float> (0f);
			animatorState.position = new ValueChangeTracker<Vector3> (objectTransform.position);
			animatorState.rotation = new ValueChangeTracker<Quaternion> (objectTransform.rotation);
			animatorState.scale = new ValueChangeTracker<Vector3> (objectTransform.localScale);
		}
		
		public void StartRewind (float time)
		{
			animator.StopPlayback ();
			// Samples the current state at the time the rewind starts.
			RecordFrame (time);
		}
		
		public void StopRewind (float time)
		{
			// The animator is cycled off and on, then Play resumes layer 0 at the state and
			// normalized time stored for this time.
			animator.enabled = false;
			animator.enabled = true;
			animator.Play (animatorState.stateHash.GetValue (time), 0, animatorState.stateNormalizedTime.GetValue (time));
		}
		
		public void RecordFrame (float time)
		{
			if (animator != null)
			{
				AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo (0);
				animatorState.stateHash.AddChange (time, info.fullPathHash);
				animatorState.stateNormalizedTime.AddChange (time, info.normalizedTime);
				
				if (recordTransform)
				{
					animatorState.position.AddChange (time, objectTransform.position);
					animatorState.rotation.AddChange (time, objectTransform.rotation);
					animatorState.scale.AddChange (time, objectTransform.localScale);
				}
			}
		}
		
		public void SetFrame (float time)
		{
			animator.Play (animatorState.stateHash.GetValue (time), 0, animatorState.stateNormalizedTime.GetValue (time));
			// Play only takes effect on the animator's next update, so a manual 0.01 s Update
			// applies the pose now, leaving it slightly past the stored normalized time.
			animator.Update (0.01f);
			if (recordTransform)
			{
				objectTransform.position = animatorState.position.GetValue (time);
				objectTransform.rotation = animatorState.rotation.GetValue (time);
				objectTransform.localScale = animatorState.scale.GetValue (time);
			}
		}
	}
}
