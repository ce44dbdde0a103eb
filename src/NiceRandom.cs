using System;
using System.Collections.Generic;
using UnityEngine;

public class NiceRandom
{
	private readonly System.Random rng;

	public NiceRandom ()
		: this (new System.Random ())
	{
	}

	public NiceRandom (int seed)
		: this (new System.Random (seed))
	{
	}

	public NiceRandom (System.Random rng)
	{
		this.rng = rng;
	}

	public bool Bool ()
	{
		return rng.Next () % 2 == 0;
	}

	public float Float01 ()
	{
		return (float)rng.NextDouble ();
	}

	public float GaussianFloat ()
	{
		return (float)GaussianDouble ();
	}

	public float GaussianFloat (float mean, float standardDeviation)
	{
		return (float)(GaussianDouble () * standardDeviation + mean);
	}

	/// <summary>
	/// Return a number with a normal distribution with mean of 0 and variance of 1
	/// </summary>
	public double GaussianDouble ()
	{
		while (true) {
			double x1 = 2 * rng.NextDouble () - 1;
			double x2 = 2 * rng.NextDouble () - 1;
			double s = x1 * x1 + x2 * x2;
			if (s > 1e-06 && s < 1) {
				return x1 * System.Math.Sqrt (-2 * System.Math.Log (s, Math.E) / s);
			}
		}
	}

	/// <summary>
	/// Returns random number in range [0, max)
	/// </summary>
	public float Range0 (float max)
	{
		return Float01 () * max;
	}

	/// <summary>
	/// Returns a random float in [min, max].
	/// 
	/// Note that both endpoint have a chance of actually being rolled.
	/// </summary>
	public float Range (float min, float max)
	{
		var r = min + Float01 () * (max - min);
		// Because of rounding, there is a small risk that the result would be outside the range [min, max]
		return Mathf.Clamp (r, min, max);
	}

	/// <summary>
	/// Returns random int in range [min, max). Behaves exactly like System.Random.Next().
	/// </summary>
	public int IntRange (int min, int max)
	{
		// Note: could also return max since Random.Range on ints is max exclusive, but that would make behavior inconsistent with System.Random
		// (see e.g. IntRange0)
		return rng.Next (min, max);
	}

	/// <summary>
	/// Returns random int in range [0, max). Behaves exactly like System.Random.Next(max). ("Range0" instead of "Range" to avoid overload ambiguity)
	/// </summary>
	public int IntRange0 (int max)
	{
		return rng.Next (max);
	}

	/// <summary>
	/// Returns a random point in the unit circle (uniform)
	/// </summary>
	public Vector2 PointOnDisc (float radius)
	{
		float rSquared = Range0 (radius * radius);
		float r = Mathf.Sqrt (rSquared);
		float theta = Float01 () * Mathf.PI * 2;
		float x = r * Mathf.Sin (theta);
		float y = r * Mathf.Cos (theta);
		return new Vector2 (x, y);
	}

	public T FromList<T> (List<T> list)
	{
		if (list.Count == 0) {
			throw new System.Exception ("Empty list");
		}
		return list [IntRange (0, list.Count)];
	}

	public T FromListOrDefault<T> (List<T> list)
	{
		if (list.Count == 0) {
			return default(T);
		}
		return list [IntRange (0, list.Count)];
	}

	public void Shuffle<T> (T[] array)
	{
		// Fisher–Yates shuffle
		int remaining = array.Length;
		while (remaining > 1) {
			int i = rng.Next (remaining);
			remaining--;
			T tmp = array [i];
			array [i] = array [remaining];
			array [remaining] = tmp;
		}
	}

	public System.Random UnderlyingSystemRandom {
		get {
			return rng;
		}
	}
}
