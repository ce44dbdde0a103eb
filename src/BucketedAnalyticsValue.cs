/*
 * Groups numeric analytics values into labelled, contiguous ranges. A Bucketer holds an ordered
 * run of Bucket ranges that must cover every double from negative to positive infinity with no
 * gaps, and its factory methods build that run from break points and generate the labels.
 * BucketedAnalyticsValue pairs a raw double with a Bucketer, so ToString yields the range label
 * and ToUnbucketedString yields the raw number, and each backend picks the form it sends.
 */
using System;

internal class BucketedAnalyticsValue : AnalyticsValue
{
    internal BucketedAnalyticsValue(double value, Bucketer bucketer)
    {
        this.value = value;
        this.bucketer = bucketer;
    }

    public override string ToUnbucketedString()
    {
        return value.ToString();
    }

    public override string ToString()
    {
        return bucketer.GetBucket(value).ToString();
    }

    public double value;
    public Bucketer bucketer;
}

public class Bucketer
{
    /// <summary>
    /// Rejects bucket arrays that leave gaps: the first must start at negative infinity, the last
    /// must end at positive infinity, and each maxExclusive must equal the next minInclusive.
    /// GetBucket relies on this to place every value in exactly one bucket.
    /// </summary>
    public Bucketer(Bucket[] sortedBuckets)
    {
        this.sortedBuckets = sortedBuckets;
        if (sortedBuckets.Length == 0)
        {
            throw new ArgumentException("Need at least 1 bucket");
        }
        if (!double.IsNegativeInfinity(sortedBuckets[0].minInclusive))
        {
            throw new ArgumentException(
                "Firsts bucket (the underflow bucket) must start with negative infinity");
        }
        if (!double.IsPositiveInfinity(sortedBuckets[sortedBuckets.Length - 1].maxExclusive))
        {
            throw new ArgumentException(
                "Firsts bucket (the underflow bucket) must start with negative infinity");
        }
        for (int i = 0; i < sortedBuckets.Length - 1; ++i)
        {
            if (sortedBuckets[i].maxExclusive != sortedBuckets[i + 1].minInclusive)
            {
                throw new ArgumentException("Bucket min/max don't match at " + i);
            }
        }
    }

    /// <summary>
    /// Linear scan that returns the first bucket whose exclusive upper bound is above the value,
    /// which contiguity makes the bucket containing it. Only NaN and positive infinity fail every
    /// comparison; they are logged and reported as the first bucket.
    /// </summary>
    public Bucket GetBucket(double value)
    {
        for (int i = 0; i < sortedBuckets.Length; ++i)
        {
            if (value < sortedBuckets[i].maxExclusive)
            {
                return sortedBuckets[i];
            }
        }
        UnityEngine.Debug.LogError("No bucket found for value " + value);
        return sortedBuckets[0];
    }

    /// <summary>
    /// Builds one bucket per break plus a trailing overflow bucket. For breaks (10,"10") and
    /// (20,"20") the buckets are [-inf,10) "&lt;10", [10,20) "10-20" and [20,+inf) "&gt;20". An
    /// empty array throws at breaks[0]. Equal neighbouring breaks pass the ordering check, but the
    /// Bucket constructor then throws.
    /// </summary>
    public static Bucketer OfDoubles(params LabeledNumber[] breaks)
    {
        Bucket[] buckets = new Bucket[breaks.Length + 1];

        LabeledNumber first = breaks[0];
        LabeledNumber last = breaks[breaks.Length - 1];
        LabeledNumber lastBreak = new LabeledNumber(double.NegativeInfinity, "...");
        for (int i = 0; i < breaks.Length; ++i)
        {
            if (breaks[i].num < lastBreak.num)
            {
                throw new ArgumentException("breaks must be in increasing order");
            }
            string label = i == 0 ? "<" + first.label : lastBreak.label + "-" + breaks[i].label;
            buckets[i] = new Bucket(lastBreak.num, breaks[i].num, label);
            lastBreak = breaks[i];
        }
        buckets[buckets.Length - 1] = new Bucket(
            last.num, double.PositiveInfinity, ">" + last.label);
        return new Bucketer(buckets);
    }

    /// <summary>
    /// Integer variant whose labels name the integers inside each range. For breaks 1, 2, 5 the
    /// buckets are "&lt;1", then "1" for the one-integer range [1,2), then "2-4" for [2,5), then
    /// "&gt;=5".
    /// </summary>
    public static Bucketer OfInts(params int[] breaks)
    {
        Bucket[] buckets = new Bucket[breaks.Length + 1];
        double lastBreak = double.NegativeInfinity;
        for (int i = 0; i < breaks.Length; ++i)
        {
            if (breaks[i] < lastBreak)
            {
                throw new ArgumentException("breaks must be in increasing order");
            }
            string label;
            if (i == 0)
            {
                label = "<" + breaks[0];
            }
            else
            {
                if (breaks[i - 1] + 1 == breaks[i])
                {
                    label = "" + breaks[i - 1];
                }
                else
                {
                    label = breaks[i - 1] + "-" + (breaks[i] - 1);
                }
            }
            double nextBreak = breaks[i];
            buckets[i] = new Bucket(lastBreak, nextBreak, label);
            lastBreak = breaks[i];
        }
        int last = breaks[breaks.Length - 1];
        buckets[buckets.Length - 1] = new Bucket(last, double.PositiveInfinity, ">=" + last);
        return new Bucketer(buckets);
    }

    /// <summary>
    /// Makes one bucket per integer from first to last-1, plus "&lt;first" and "&gt;=last"; for
    /// 1..3 the labels are "&lt;1", "1", "2" and "&gt;=3". If last is below first, the array size
    /// is zero or negative and an exception follows.
    /// </summary>
    public static Bucketer OfAllIntsInRange(int first, int last)
    {
        int[] values = new int[last - first + 1];
        for (int i = first; i <= last; ++i)
        {
            values[i - first] = i;
        }
        return OfInts(values);
    }

    readonly Bucket[] sortedBuckets;
}

public struct Bucket
{
    public Bucket(double minInclusive, double maxExclusive, string asString)
    {
        // Rejects empty or reversed ranges, which also catches duplicate breaks passed to the
        // factory methods.
        if (minInclusive >= maxExclusive)
        {
            throw new ArgumentException("minInclusive must be strictly less than maxExclusive");
        }
        this.minInclusive = minInclusive;
        this.maxExclusive = maxExclusive;
        this.asString = asString;
    }

    public override string ToString()
    {
        return asString;
    }

    public readonly double minInclusive;
    public readonly double maxExclusive;
    public readonly string asString;
}

public struct LabeledNumber
{
    public LabeledNumber(double num, string label)
    {
        this.num = num;
        this.label = label;
    }

    public readonly double num;
    public readonly string label;
}
