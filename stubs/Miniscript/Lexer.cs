// A small replacement of the MiniScript interpreter, written for this project from its callers
// (see README, "Stand-ins"). This file: splitting source text into tokens.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Miniscript
{
    enum TokenKind { Number, String, Identifier, Keyword, Operator, EOL, EOF }

    class Token
    {
        public TokenKind kind;
        public string text;
        public int line;
        /// <summary>True when blanks come right before the token (tells "f [1]" from "l[1]").</summary>
        public bool spaceBefore;

        public override string ToString()
        {
            switch (kind)
            {
                case TokenKind.EOL: return "end of line";
                case TokenKind.EOF: return "end of input";
                case TokenKind.String: return "string \"" + text + "\"";
                default: return "'" + text + "'";
            }
        }
    }

    /// <summary>A syntax error, reported as "Compiler Error: ... [line N]".</summary>
    class CompilerException : Exception
    {
        public int line;
        public CompilerException(string message, int line) : base(message) { this.line = line; }
    }

    static class Lexer
    {
        /// <summary>
        /// Unlike MiniScript, which also reserves function, return, new, isa and repeat, this stub
        /// reads those words as identifiers, so scripts that define functions or use them fail
        /// later in parsing or running.
        /// </summary>
        static readonly HashSet<string> keywords = new HashSet<string>
        {
            "if", "then", "else", "end", "while", "for", "in", "break", "continue",
            "and", "or", "not", "null", "true", "false"
        };

        /// <summary>
        /// MiniScript also has the '@' operator; this stub has no entry for it, so '@' raises
        /// "unexpected character".
        /// </summary>
        static readonly string[] operators =
        {
            "==", "!=", "<=", ">=", "+", "-", "*", "/", "%", "^", "(", ")", "[", "]", "{", "}",
            ",", ":", ".", "=", "<", ">"
        };

        public static List<Token> Tokenize(string s)
        {
            var tokens = new List<Token>();
            int i = 0, line = 1;
            bool space = false;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                TokenKind kind;
                if (c == ' ' || c == '\t' || c == '\r')
                {
                    i++;
                    space = true;
                    continue;
                }
                if (c == '/' && i + 1 < s.Length && s[i + 1] == '/')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    continue;
                }
                if (c == '\n' || c == ';')
                {
                    i++;
                    tokens.Add(new Token { kind = TokenKind.EOL, text = "", line = line });
                    if (c == '\n') line++;
                    space = false;
                    continue;
                }
                string text;
                if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    while (i < s.Length && char.IsDigit(s[i])) i++;
                    if (i + 1 < s.Length && s[i] == '.' && char.IsDigit(s[i + 1]))
                    {
                        i++;
                        while (i < s.Length && char.IsDigit(s[i])) i++;
                    }
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
                    {
                        int j = i + 1;
                        if (j < s.Length && (s[j] == '+' || s[j] == '-')) j++;
                        if (j < s.Length && char.IsDigit(s[j]))
                        {
                            i = j;
                            while (i < s.Length && char.IsDigit(s[i])) i++;
                        }
                    }
                    kind = TokenKind.Number;
                    text = s.Substring(start, i - start);
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
                    text = s.Substring(start, i - start);
                    kind = keywords.Contains(text) ? TokenKind.Keyword : TokenKind.Identifier;
                }
                else if (c == '"')
                {
                    var sb = new System.Text.StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= s.Length || s[i] == '\n') throw new CompilerException("missing closing quote (\")", line);
                        if (s[i] == '"')
                        {
                            if (i + 1 < s.Length && s[i + 1] == '"')
                            {
                                sb.Append('"');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        sb.Append(s[i++]);
                    }
                    kind = TokenKind.String;
                    text = sb.ToString();
                }
                else
                {
                    text = Array.Find(operators, op => string.CompareOrdinal(s, i, op, 0, op.Length) == 0);
                    if (text == null) throw new CompilerException("unexpected character '" + c + "'", line);
                    i += text.Length;
                    kind = TokenKind.Operator;
                }
                tokens.Add(new Token { kind = kind, text = text, line = line, spaceBefore = space });
                space = false;
            }
            tokens.Add(new Token { kind = TokenKind.EOF, text = "", line = tokens.Count > 0 ? tokens[tokens.Count - 1].line : 1 });
            return tokens;
        }

        public static double ParseNumber(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
