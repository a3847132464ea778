using System.Collections.Generic;

/// <summary>
/// Keeps a value's changes over time: the value at a time is the last change made at or before it,
/// or the initial value. A change added at an earlier time than the recorded ones replaces them,
/// so recording after a rewind continues from the rewound time.
/// </summary>
public class ValueChangeTracker<T>
{
	private readonly T initialValue;
	private readonly List<float> times = new List<float>();
	private readonly List<T> values = new List<T>();

	public ValueChangeTracker(T initialValue)
	{
		this.initialValue = initialValue;
	}

	public void AddChange(float time, T value)
	{
		RemoveToTime(time);
		if (!EqualityComparer<T>.Default.Equals(GetValue(time), value))
		{
			times.Add(time);
			values.Add(value);
		}
	}

	public T GetValue(float time)
	{
		for (int i = times.Count - 1; i >= 0; i--)
		{
			if (times[i] <= time)
			{
				return values[i];
			}
		}
		return initialValue;
	}

	/// <summary>
	/// Drops the changes made after the time, going back to the value it had then.
	/// </summary>
	public void RemoveToTime(float time)
	{
		int firstLater = times.FindIndex(t => t > time);
		if (firstLater >= 0)
		{
			times.RemoveRange(firstLater, times.Count - firstLater);
			values.RemoveRange(firstLater, values.Count - firstLater);
		}
	}
}
