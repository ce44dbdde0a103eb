/*
 * Represents a parsed arithmetic expression as a tree of constants, variables and named
 * operations, and evaluates it against a Context. The Context holds variable values, an optional
 * random generator and a fixed 16-slot stack shared by the whole evaluation. An Operation
 * evaluates its arguments left to right and pushes each result. It then calls its implementation
 * on a view of the top slots and pops them. On any failure it restores the stack length and
 * rethrows with its name prefixed, so a nested failure reads as a chain of operation names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralbevel.MathExprs {

public abstract class MathExpr {
  public static MathExpr Parse(string expr) {
    return MathExprParser.Parse(expr);
  }

  protected MathExpr() {}

  public abstract bool IsDeterministic();
  public abstract double Evaluate(Context ctx);

  /// <summary>
  /// Limits how many argument values can be pending at once across nested operations. A single min
  /// call with seventeen arguments, or nesting that leaves seventeen values pending, overflows.
  /// </summary>
  private static readonly int maxStackSize = 16;
  public class Context {
    private Dictionary<string, double> vars = new Dictionary<string, double>();
    private double[] stack = new double[maxStackSize];
    internal int stackLength = 0;
    private System.Random rngOrNull;

    public Context() {}

    internal void Push(double x) {
      if (stackLength == stack.Length) {
        throw new Exception("Stack overflow");
      }

      stack[stackLength] = x;
      ++stackLength;
    }
    internal void Pop(MathExprOperations.Args args) {
      if (args.length > stackLength) {
        throw new Exception("Stack underflow");
      }

      stackLength -= args.length;
    }
    /// <summary>
    /// Returns a view of the top count slots without removing them: with stackLength 5 and count 2,
    /// the view covers slots 3 and 4.
    /// </summary>
    internal MathExprOperations.Args GetStackArgs(int count) {
      if (count > stackLength) {
        throw new Exception("Too few arguments");
      }

      return new MathExprOperations.Args(stack, stackLength - count, count);
    }

    public double this[string name] {
      get {
        try {
          return vars[name];
        }
        catch (KeyNotFoundException) {
          throw new KeyNotFoundException("Variable not found: " + name);
        }
      }
      set {
        vars[name] = value;
      }
    }
    public void SetRng(System.Random rng) {
      this.rngOrNull = rng;
    }
    /// <summary>
    /// Non-deterministic operations call this, so evaluating one without calling SetRng first
    /// throws.
    /// </summary>
    public System.Random GetRng() {
      if (rngOrNull == null) {
        throw new Exception("No RNG. Non-deterministic functions not allowed.");
      }
      return rngOrNull;
    }
  }

  public class Const : MathExpr {
    private readonly double value;

    public Const(double value) {
      this.value = value;
    }
    public override string ToString() { return "" + value; }
    public override bool IsDeterministic() { return true; }
    public override double Evaluate(Context ctx) { return value; }
  }
  public class Var : MathExpr {
    private readonly string name;

    public Var(string name) {
      this.name = name;
    }
    public override string ToString() { return name; }
    public override bool IsDeterministic() { return true; }
    public override double Evaluate(Context ctx) { return ctx[name]; }
  }
  public class Operation : MathExpr {
    private readonly MathExprOperations.OperationImpl impl;
    public readonly MathExpr[] argExprs;

    internal Operation(MathExprOperations.OperationImpl impl, MathExpr[] args) {
      this.impl = impl;
      this.argExprs = args;
    }

    public string name { get { return impl.name; } }
    public override string ToString() {
      return name + "(" + string.Join(", ", argExprs.Select(a => a.ToString()).ToArray()) + ")";
    }
    /// <summary>
    /// True only when this operation and all of its arguments, checked recursively, need no random
    /// generator.
    /// </summary>
    public override bool IsDeterministic() {
      if (!impl.isDeterministic) {
        return false;
      }
      for (int i = 0; i < argExprs.Length; ++i) {
        if (!argExprs[i].IsDeterministic()) {
          return false;
        }
      }
      return true;
    }
    public override double Evaluate(Context ctx) {
      int stackLengthBefore = ctx.stackLength;
      try {
        double result = EvaluateImpl(ctx);
        // Every operation's result is checked, so "1/0" fails at the division that produced the
        // infinity rather than further up the tree.
        if (double.IsInfinity(result)) {
          throw new Exception("Intermediate result was an infinity");
        }
        if (double.IsNaN(result)) {
          throw new Exception("Intermediate result was a NaN");
        }
        return result;
      }
      catch (Exception e) {
        ctx.stackLength = stackLengthBefore; // what the failed evaluation pushed goes
        throw new Exception("While evaluating " + name + ": " + e.Message, e);
      }
    }
    private double EvaluateImpl(Context ctx) {
      for (int i = 0; i < argExprs.Length; ++i) {
        ctx.Push(argExprs[i].Evaluate(ctx));
      }
      var args = ctx.GetStackArgs(argExprs.Length);
      double result;
      if (impl.isDeterministic) {
        result = impl.deterministicFunc(args);
      } else {
        result = impl.nondeterministicFunc(ctx.GetRng(), args);
      }
      ctx.Pop(args);
      return result;
    }
  }
}

}
