/*
 * Holds a value that starts at zero and raises onChange only when SetValue gets a different
 * number. By default, lower values count as worse.
 */
using System;

public class StatefulMetric : Metric
{
	long _value = 0;
	public override long value {
		get {
			return _value;
		}
	}

	public StatefulMetric(string name) : base(name)
	{
	}

	public event Action onChange = () => {};

	public virtual void SetValue(long newValue)
	{
		if (newValue != _value) {
			_value = newValue;
			onChange();
		}
	}

	public virtual bool IsWorseThan(long otherValue)
	{
		return value < otherValue;
	}
}
