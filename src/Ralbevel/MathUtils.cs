/*
 * Small numeric helpers for easing, rounding and stepping to the adjacent representable float or
 * double.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Ralbevel {

public static class MathUtils {
  /// <summary>
  /// Returns start at t = 0 and moves toward target as t grows: with start 10, target 0 and weight
  /// 1, the result is 5 at t = 1 and about 0.91 at t = 10.
  /// </summary>
  public static float InverseAsymptoticApproach(float start, float target, float t, float weight = 1.0f) {
    var delta = start - target;
    return target + weight * delta / (t + weight);
  }

  /// <summary>
  /// Example: factor 0.5 and x 1.3 give Mathf.Round(2.6) * 0.5 = 1.5.
  /// </summary>
  public static float RoundToNearestMultipleOf(float factor, float x) {
    return Mathf.Round(x / factor) * factor;
  }

  /// <summary>
  /// Math.Round rounds halves to the even neighbor, so 2.5 gives 2.
  /// </summary>
  public static int RoundToInt(double x) {
    return (int) Math.Round(x);
  }
  public static long RoundToLong(double x) {
    return (long) Math.Round(x);
  }

  // https://stackoverflow.com/a/6264861
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static float NextFloat(float x) {
    if (float.IsInfinity(x) || float.IsNaN(x)) {
      return x;
    }
    int asInt;
    unsafe {
      asInt = *((Int32*)(&x));
    }
    if (x > 0) {
      asInt += 1;
    } else if (x < 0) {
      asInt -= 1;
    } else if (x == 0.0) {
      return float.Epsilon;
    }
    float output;
    unsafe {
      output = *((float*)(&asInt));
    }
    return output;
  }

  // https://stackoverflow.com/a/9315609
  public static double PreviousDouble(double x) {
    if (double.IsInfinity(x) || double.IsNaN(x)) {
      return x;
    }
    long collapsed = BitConverter.DoubleToInt64Bits(x);
    if (x > 0) {
      collapsed -= 1;
    } else if (x < 0) {
      collapsed += 1;
    } else {
      return -double.Epsilon;
    }
    return BitConverter.Int64BitsToDouble(collapsed);
  }
}

}
