/*
 * Wraps each parameter value so it can be rendered raw or bucketed; the factories and the implicit
 * string conversion choose the subclass.
 */
using UnityEngine;

public abstract class AnalyticsValue
{
    public abstract string ToUnbucketedString();
    /// <summary>
    /// Declared abstract so that every subclass must supply its own bucketed text.
    /// </summary>
    public abstract override string ToString();

    public static AnalyticsValue Unbucketed<T>(T value)
    {
        return new SimpleAnalyticsValue<T>(value);
    }

    public static AnalyticsValue Bucketed(double value, Bucketer bucketer)
    {
        return new BucketedAnalyticsValue(value, bucketer);
    }

    public static implicit operator AnalyticsValue(string s)
    {
        return new SimpleAnalyticsValue<string>(s);
    }
}

/// <summary>
/// Has no bucket, so both methods return the same value.ToString() text.
/// </summary>
class SimpleAnalyticsValue<T> : AnalyticsValue
{
    public readonly T value;

    internal SimpleAnalyticsValue(T value)
    {
        this.value = value;
    }

    public override string ToUnbucketedString()
    {
        return value.ToString();
    }

    public override string ToString()
    {
        return ToUnbucketedString();
    }
}
