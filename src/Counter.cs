/*
 * Counts occurrences: Increment raises the value held by the StatefulMetric base by one.
 */
using UnityEngine;
using Ralbevel;

public class Counter : StatefulMetric
{
    public Counter(string name) : base(name) {}

    public void Increment()
    {
        SetValue(value + 1);
    }
}
