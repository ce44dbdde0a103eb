/*
 * Computes its value by calling the given getter on every read and stores nothing.
 */
using System;

public class StatelessMetric : Metric
{
	readonly Func<long> getter;

	public StatelessMetric(string name, Func<long> getter) : base(name)
	{
		this.getter = getter;
	}

	public override long value {
		get {
			return getter();
		}
	}
}
