/*
 * Groups value trackers for an object's animator state hash, normalized time, position, rotation
 * and scale.
 */
using UnityEngine;

public class AnimatorState: IObjectState
{
	public ValueChangeTracker<float> stateNormalizedTime;
	public ValueChangeTracker<int> stateHash;
	public ValueChangeTracker<Vector3> position;
	public ValueChangeTracker<Quaternion> rotation;
	public ValueChangeTracker<Vector3> scale;
}
