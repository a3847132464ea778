/// <summary>
/// The recorded values of one object, one ValueChangeTracker per value.
/// </summary>
public interface IObjectState
{
}

/// <summary>
/// An object whose state GameStateRecorder records each frame of play and rewinds: StartRewind at
/// the current time, SetFrame for each time passed on the way back, StopRewind at the time reached.
/// </summary>
public interface IObjectStateRecorder
{
	void InitObject(float bufferLengthSeconds);
	void RecordFrame(float time);
	void SetFrame(float time);
	void StartRewind(float time);
	void StopRewind(float time);
	void Reset();
}
