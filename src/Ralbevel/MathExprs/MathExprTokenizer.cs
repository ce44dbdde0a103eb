/*
 * Splits an expression string into tokens lazily, skipping whitespace and matching one token at a
 * time at the current position. A number is unsigned digits with an optional fraction, and an
 * identifier is letters, digits and underscores not starting with a digit. The operator characters
 * come out as IDENTIFIER tokens so that the parser can look them up by name. The sequence always
 * ends with an END token whose text is null, and errors surface only while it is being enumerated.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Ralbevel.MathExprs {

[VisibleForTests]
public static class MathExprTokenizer {
  public enum TokenType {
    NUMBER,
    IDENTIFIER,
    OPEN_PAREN,
    CLOSE_PAREN,
    COMMA,
    END,
  }

  public struct Token {
    public TokenType type;
    public string str;

    public Token(TokenType type, string str) {
      this.type = type;
      this.str = str;
    }

    public override string ToString() {
      return "Token(" + type + ", \"" + str + "\")";
    }
  }

  /// <summary>
  /// No sign is part of a number: "-3" yields "-" and then "3", and "1." fails at the dot.
  /// </summary>
  private static readonly Regex tokenRegex = new Regex(
    @"(?: ([0-9]+(?:\.[0-9]+)?) | ([(),+*/^-]) | ([a-zA-Z_][a-zA-Z0-9_]*) )",
    RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

  public static IEnumerable<Token> Tokenize(string str) {
    int pos = 0;
    while (pos < str.Length) {
      while (pos < str.Length && char.IsWhiteSpace(str[pos])) {
        ++pos;
      }
      if (pos >= str.Length) {
        break;
      }

      var m = tokenRegex.Match(str, pos);
      // Match scans ahead, so a match found later in the string still means the current character
      // does not start a token.
      if (!m.Success || m.Index != pos) {
        throw new Exception("Failed to tokenize math expression at position " + pos + ": " + str);
      }

      if (m.Groups[1].Success) {  // number
        yield return new Token(TokenType.NUMBER, m.Groups[1].Value);
      } else if (m.Groups[2].Success) {  // punctuation
        if (m.Groups[2].Value == "(") {
          yield return new Token(TokenType.OPEN_PAREN, m.Groups[2].Value);
        } else if (m.Groups[2].Value == ")") {
          yield return new Token(TokenType.CLOSE_PAREN, m.Groups[2].Value);
        } else if (m.Groups[2].Value == ",") {
          yield return new Token(TokenType.COMMA, m.Groups[2].Value);
        } else {
          yield return new Token(TokenType.IDENTIFIER, m.Groups[2].Value); // "identifier" means "operation" here
        }
      } else if (m.Groups[3].Success) {  // alphanumeric token
        yield return new Token(TokenType.IDENTIFIER, m.Groups[3].Value);
      } else {
        throw new Exception("Internal error: no regex group matched?");
      }
      pos += m.Length;
    }
    yield return new Token(TokenType.END, null);
  }
}

}
