/*
 * Records the visited flag of a PointOfInterest on the same object as a change-tracked timeline,
 * so GameStateRecorder can replay it by time. Registration is delayed by a coroutine that checks
 * at each end of frame until GameStateRecorder.Instance exists. InitObject must run before
 * recording, because it creates the state. RecordFrame stores a change only when the flag differs
 * from the cached value. SetFrame restores the flag for a given time and updates that cache, so
 * the restored value is not recorded as a new change.
 */
using System.Collections;
using ParkingGame.Levels;
using UnityEngine;

public class PointOfInterestRecorder : MonoBehaviour, IObjectStateRecorder
{
    private PointOfInterestState pointState;

    /// point component. 
    private PointOfInterest point;

    private bool isVisited;

    public IObjectState ObjectState
    {
        get { return pointState; }
    }

    public float BufferLengthSeconds { get; private set; }


    private void Awake()
    {
        if (GameStateRecorder.Instance != null)
        {
            Init();
        }
        else
        {
            StartCoroutine("WaitForGameStateRecorder");
        }
    }

    IEnumerator WaitForGameStateRecorder()
    {
        while (GameStateRecorder.Instance == null)
        {
            yield return new WaitForEndOfFrame();
        }
        Init();
    }

    private void Init()
    {
        point = GetComponent<PointOfInterest>();
        GameStateRecorder.Instance.RegisterRecorder(this);
    }

    public void InitObject(float bufferLengthSeconds)
    {
        BufferLengthSeconds = bufferLengthSeconds;
        pointState = new PointOfInterestState();
        pointState.wasPointVisited = new ValueChangeTracker<bool>(point.IsVisited);
        isVisited = point.IsVisited;
    }

    public void RecordFrame(float time)
    {
        if (isVisited != point.IsVisited)
        {
            pointState.wasPointVisited.AddChange(time, point.IsVisited);
            isVisited = point.IsVisited;
        }
    }

    public void Reset()
    {
        isVisited = false;
        // The state is null until InitObject has run.
        if (pointState != null)
        {
            pointState.wasPointVisited.RemoveToTime(0);
        }
    }

    public void SetFrame(float time)
    {
        point.IsVisited = pointState.wasPointVisited.GetValue(time);
        isVisited = point.IsVisited;
    }

    public void StartRewind(float time)
    {
        // Records when a rewind starts or stops, so a change made since the last recorded frame is
        // captured.
        RecordFrame(time);
    }

    public void StopRewind(float time)
    {
        RecordFrame(time);
    }
}

public class PointOfInterestState : IObjectState
{
    public ValueChangeTracker<bool> wasPointVisited;

}
