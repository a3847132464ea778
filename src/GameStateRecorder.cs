using System;
using System.Collections;
using System.Collections.Generic;
using ParkingGame.Gameplay;
using UnityEngine;

/// <summary>
/// Records every registered object's state each frame while the game is playing, on its own clock
/// that starts again with each loaded level, and rewinds them all on request.
/// </summary>
public class GameStateRecorder : MonoBehaviour
{
	public enum RecorderState
	{
		Recording,
		Rewinding
	}

	public static GameStateRecorder Instance { get; private set; }

	[SerializeField] private bool recordingEnabled = true;
	[SerializeField] private float bufferLengthSeconds = 10f;

	private readonly List<IObjectStateRecorder> recorders = new List<IObjectStateRecorder>();
	private float recordTime;
	private RecorderState state = RecorderState.Recording;

	public bool RecordingEnabled
	{
		get { return recordingEnabled; }
	}

	public bool HasRecording
	{
		get { return recordTime > 0; }
	}

	public RecorderState State
	{
		get
		{
			return state;
		}
		private set
		{
			state = value;
			if (StateChanged != null)
			{
				StateChanged(value);
			}
		}
	}

	public event Action<RecorderState> StateChanged;

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		if (GameManager.Instance != null)
		{
			GameManager.Instance.LevelLoaded += HandleLevelLoaded;
		}
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
		if (GameManager.Instance != null)
		{
			GameManager.Instance.LevelLoaded -= HandleLevelLoaded;
		}
	}

	private void HandleLevelLoaded()
	{
		recordTime = 0;
		foreach (IObjectStateRecorder recorder in recorders.ToArray())
		{
			recorder.Reset();
		}
	}

	public void RegisterRecorder(IObjectStateRecorder recorder)
	{
		recorder.InitObject(bufferLengthSeconds);
		recorders.Add(recorder);
	}

	public void DeregisterRecorder(IObjectStateRecorder recorder)
	{
		recorders.Remove(recorder);
	}

	private void LateUpdate()
	{
		if (recordingEnabled && State == RecorderState.Recording && GameManager.Instance != null && GameManager.Instance.GameState == GameState.Playing)
		{
			recordTime += Time.deltaTime;
			foreach (IObjectStateRecorder recorder in recorders.ToArray())
			{
				recorder.RecordFrame(recordTime);
			}
		}
	}

	/// <summary>
	/// Plays the recording backwards, one frame's time per frame, for the given seconds (at most
	/// back to its start), and goes on recording from there.
	/// </summary>
	public IEnumerator Rewind(float seconds)
	{
		float targetTime = Mathf.Max(0, recordTime - seconds);
		State = RecorderState.Rewinding;

		foreach (IObjectStateRecorder recorder in recorders.ToArray())
		{
			recorder.StartRewind(recordTime);
		}
		for (float time = recordTime; time > targetTime; time -= Time.deltaTime)
		{
			foreach (IObjectStateRecorder recorder in recorders.ToArray())
			{
				recorder.SetFrame(time);
			}
			yield return null;
		}
		foreach (IObjectStateRecorder recorder in recorders.ToArray())
		{
			recorder.SetFrame(targetTime);
			recorder.StopRewind(targetTime);
		}

		recordTime = targetTime;
		State = RecorderState.Recording;
	}
}
