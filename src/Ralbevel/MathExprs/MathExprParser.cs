/*
 * Turns an expression string into a MathExpr tree by recursive descent over a queue of tokens.
 * Precedence rises from Expr (+ and -) through Term (* and /), Factor (unary minus) and
 * PositiveFactor (^) to Subfactor (parentheses, numbers, variables and calls). The whole input
 * must be consumed up to the END token. Operators and function names are resolved through
 * MathExprOperations during parsing, so an unknown name fails here rather than at evaluation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ralbevel.MathExprs {

internal class MathExprParser {
  private MathExprParser(Queue<MathExprTokenizer.Token> tokens) {
    this.tokens = tokens;
  }

  public static MathExpr Parse(string expr) {
    var tokenQueue = new Queue<MathExprTokenizer.Token>();
    foreach (var token in MathExprTokenizer.Tokenize(expr)) {
      tokenQueue.Enqueue(token);
    }
    var parser = new MathExprParser(tokenQueue);
    return parser.ExactlyOneExpr();
  }

  private Queue<MathExprTokenizer.Token> tokens;

  /// <summary>
  /// Peeking is safe during parsing because the tokenizer always ends the stream with END, and only
  /// the final Require dequeues it.
  /// </summary>
  private MathExprTokenizer.TokenType NextType {
    get { return tokens.Peek().type; }
  }
  private string Next {
    get { return tokens.Peek().str; }
  }

  private string Require(MathExprTokenizer.TokenType t) {
    if (NextType != t) {
      throw Unexpected();
    }
    return tokens.Dequeue().str;
  }

  private MathExpr ExactlyOneExpr() {
    var ret = Expr();
    Require(MathExprTokenizer.TokenType.END);
    return ret;
  }

  private MathExpr Expr() {
    return Infix("+-", Term, Term);
  }
  private MathExpr Term() {
    return Infix("*/", Factor, Factor);
  }
  /// <summary>
  /// Unary minus becomes multiplication by -1 and binds more loosely than ^, so "-2^2" evaluates to
  /// -4.
  /// </summary>
  private MathExpr Factor() {
    if (Next == "-") {
      tokens.Dequeue();
      return new MathExpr.Operation(MathExprOperations.Get("*"), new MathExpr[]{
        new MathExpr.Const(-1),
        PositiveFactor(),
      });
    } else {
      return PositiveFactor();
    }
  }
  /// <summary>
  /// The right side is a full Factor, so ^ groups from the right: "2^3^2" is 2^(3^2) = 512.
  /// </summary>
  private MathExpr PositiveFactor() {
    return Infix("^", Subfactor, Factor);
  }

  private MathExpr Infix(
      string allowedOpChars,
      Func<MathExpr> parseLeft,
      Func<MathExpr> parseRight) {
    // Groups from the left: a-b-c is (a-b)-c. Where parseRight takes the whole chain
    // (as Factor does for ^), it groups from the right.
    var left = parseLeft();
    // END is tested first because its text is null. The length check limits matches to single
    // characters, since Contains would otherwise match any substring of allowedOpChars.
    while (NextType != MathExprTokenizer.TokenType.END &&
        Next.Length == 1 &&
        allowedOpChars.Contains(Next)) {
      var opStr = tokens.Dequeue().str;
      var right = parseRight();
      left = new MathExpr.Operation(
        MathExprOperations.Get(opStr),
        new MathExpr[]{ left, right });
    }
    return left;
  }

  private MathExpr Subfactor() {
    if (NextType == MathExprTokenizer.TokenType.OPEN_PAREN) {
      tokens.Dequeue();
      var ret = Expr();
      Require(MathExprTokenizer.TokenType.CLOSE_PAREN);
      return ret;
    }

    if (NextType == MathExprTokenizer.TokenType.NUMBER) {
      // Number text is parsed with the invariant culture, so '.' is the decimal separator
      // regardless of the system locale.
      return new MathExpr.Const(double.Parse(tokens.Dequeue().str, CultureInfo.InvariantCulture));
    }

    if (NextType == MathExprTokenizer.TokenType.IDENTIFIER) {
      var name = tokens.Dequeue();
      if (NextType == MathExprTokenizer.TokenType.OPEN_PAREN) {
        // operation
        var requestedParams = ParameterList();
        return new MathExpr.Operation(MathExprOperations.Get(name.str), requestedParams);
      } else {
        // variable
        return new MathExpr.Var(name.str);
      }
    }

    throw Unexpected();
  }

  /// <summary>
  /// Accepts an empty list, as in "f()", and also accepts a trailing comma before ')'. Arguments
  /// not separated by a comma throw.
  /// </summary>
  private MathExpr[] ParameterList() {
    Require(MathExprTokenizer.TokenType.OPEN_PAREN);

    List<MathExpr> ret = new List<MathExpr>();
    while (NextType != MathExprTokenizer.TokenType.CLOSE_PAREN) {
      ret.Add(Expr());
      if (NextType != MathExprTokenizer.TokenType.COMMA &&
          NextType != MathExprTokenizer.TokenType.CLOSE_PAREN) {
        throw Unexpected();
      }
      if (NextType == MathExprTokenizer.TokenType.COMMA) {
        tokens.Dequeue();
      }
    }

    Require(MathExprTokenizer.TokenType.CLOSE_PAREN);

    return ret.ToArray();
  }

  private Exception Unexpected() {
    return new Exception("Unexpected token: " + tokens.Peek());
  }
}

}
