/*
 * Holds the table of named operations that the parser and evaluator look up, filled once in the
 * static constructor. Each entry carries either a plain function of its arguments or one that also
 * takes a Random. Whether the plain function is present is what marks an entry deterministic. Args
 * gives each function a bounds-checked, read-only window onto the evaluation stack.
 */
using System;
using System.Collections.Generic;

namespace Ralbevel.MathExprs {

using DeterministicFunc = Func<MathExprOperations.Args, double>;
using NondeterministicFunc =
  Func<Random, MathExprOperations.Args, double>;

internal static class MathExprOperations {
  internal struct Args {
    private double[] stack;
    private int offset;
    public readonly int length;

    public Args(double[] stack, int offset, int length) {
      this.stack = stack;
      this.offset = offset;
      this.length = length;
    }

    public double this[int i] {
      get {
        // Reading past the window throws, so a binary operation given one argument fails. Extra
        // arguments beyond those it reads are ignored.
        if (i < 0 || i >= length) {
          throw new KeyNotFoundException();
        }
        return stack[offset + i];
      }
    }
  }

  private static Dictionary<string, OperationImpl> all =
    new Dictionary<string, OperationImpl>();

  static MathExprOperations() {
    Add("+", args => args[0] + args[1]);
    Add("-", args => args[0] - args[1]);
    Add("*", args => args[0] * args[1]);
    Add("/", args => args[0] / args[1]);
    Add("^", args => Math.Pow(args[0], args[1]));

    Add("min", Min);
    Add("max", Max);
    Add("floor", args => Math.Floor(args[0]));
    Add("ceil", args => Math.Ceiling(args[0]));
    Add("round", args => Math.Round(args[0]));
    Add("clamp", Clamp);

    AddNondet("randomUniform", RandomUniform);
    AddNondet("randomGaussian", RandomGaussian);
  }

  /// <summary>
  /// An unknown name throws KeyNotFoundException from the dictionary.
  /// </summary>
  internal static OperationImpl Get(string name) {
    return all[name];
  }

  /// <summary>
  /// Registering the same name twice throws, because Dictionary.Add rejects duplicate keys.
  /// </summary>
  private static void Add(string name, DeterministicFunc func) {
    all.Add(name, new OperationImpl(name, func));
  }
  private static void AddNondet(string name, NondeterministicFunc func) {
    all.Add(name, new OperationImpl(name, func));
  }

  internal struct OperationImpl {
    public readonly string name;
    public readonly DeterministicFunc deterministicFunc;
    public readonly NondeterministicFunc nondeterministicFunc;

    public OperationImpl(string name, DeterministicFunc deterministicFunc) {
      this.name = name;
      this.deterministicFunc = deterministicFunc;
      this.nondeterministicFunc = null;
    }
    public OperationImpl(string name, NondeterministicFunc nondeterministicFunc) {
      this.name = name;
      this.deterministicFunc = null;
      this.nondeterministicFunc = nondeterministicFunc;
    }

    public bool isDeterministic { get { return deterministicFunc != null; } }
  }

  private static double Min(Args args) {
    if (args.length == 0) {
      throw new Exception("min() requires at least one argument");
    }
    double min = args[0];
    for (int i = 1; i < args.length; ++i) {
      var v = args[i];
      if (v < min) {
        min = v;
      }
    }
    return min;
  }
  private static double Max(Args args) {
    if (args.length == 0) {
      throw new Exception("max() requires at least one argument");
    }
    double max = args[0];
    for (int i = 1; i < args.length; ++i) {
      var v = args[i];
      if (v > max) {
        max = v;
      }
    }
    return max;
  }
  /// <summary>
  /// Returns args[1] when args[0] is below it and args[2] when above: clamp(5, 0, 3) gives 3 and
  /// clamp(-1, 0, 3) gives 0. The lower bound is checked first, so when min is greater than max, a
  /// value below min returns min.
  /// </summary>
  private static double Clamp(Args args) {
    if (args.length != 3) {
      throw new Exception("clamp() requires exactly three arguments");
    }
    var value = args[0];
    var min = args[1];
    var max = args[2];
    if (value < min) {
      return min;
    }
    if (value > max) {
      return max;
    }
    return value;
  }

  /// <summary>
  /// Scales a draw in [0, 1) into [min, max): with min 2, max 4 and a draw of 0.25, the result is
  /// 2.5. PreviousDouble(max) is the largest double below max.
  /// </summary>
  private static double RandomUniform(Random rng, Args args) {
    var min = args[0];
    var max = args[1];
    var ret = min + rng.NextDouble() * (max - min);
    // NextDouble is inclusive of 0.0 but exclusive of 1.0.
    // However, floating point rounding errors might mean that we're at
    // exactly 'max', so fix that.
    if (ret < min) {
      return min;
    }
    if (ret >= max) {
      return MathUtils.PreviousDouble(max);
    }
    return ret;
  }

  // Box-Muller transform
  private static double RandomGaussian(Random rng, Args args) {
    var mean = args[0];
    var stdDev = args[1];

    var u1 = rng.NextDouble();
    // A zero draw is redrawn because Math.Log(0) is negative infinity.
    while (u1 <= 0.0) {
      u1 = rng.NextDouble();
    }
    var u2 = rng.NextDouble();
    // Only the sine half of the transform is used, giving one standard normal value that is then
    // scaled: with mean 10 and stdDev 2, a value of 1 maps to 12.
    var ret1 = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2);
    return mean + stdDev * ret1;
  }
}

}
