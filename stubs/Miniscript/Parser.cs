// A small replacement of the MiniScript interpreter, written for this project from its callers
// (see README, "Stand-ins"). This file: a recursive-descent parser from tokens to the tree in
// Ast.cs.
using System;
using System.Collections.Generic;

namespace Miniscript
{
    /// <summary>The text ends inside an open block; the REPL waits for more lines.</summary>
    class IncompleteException : Exception { }

    class Parser
    {
        readonly List<Token> tokens;
        int pos;
        int loopDepth;

        public Parser(List<Token> tokens) { this.tokens = tokens; }

        Token Peek { get { return tokens[pos]; } }
        Token PeekAt(int k) { return tokens[Math.Min(pos + k, tokens.Count - 1)]; }
        Token Next() { Token t = tokens[pos]; if (pos < tokens.Count - 1) pos++; return t; }
        bool IsOp(string s) { return Peek.kind == TokenKind.Operator && Peek.text == s; }
        bool IsKw(string s) { return IsKw(Peek, s); }
        static bool IsKw(Token t, string s) { return t.kind == TokenKind.Keyword && t.text == s; }
        bool AtLineEnd { get { return Peek.kind == TokenKind.EOL || Peek.kind == TokenKind.EOF; } }

        CompilerException Error(string message) { return new CompilerException(message, Peek.line); }

        void ExpectOp(string s)
        {
            if (!IsOp(s)) throw Error("got " + Peek + " where '" + s + "' is required");
            Next();
        }

        void ExpectKw(string s)
        {
            if (!IsKw(s)) throw Error("got " + Peek + " where '" + s + "' is required");
            Next();
        }

        void ExpectLineEnd()
        {
            if (!AtLineEnd) throw Error("got " + Peek + " where end of line is required");
        }

        void ExpectEnd(string what)
        {
            if (!IsKw("end") || !IsKw(PeekAt(1), what)) throw Error("got " + Peek + " where 'end " + what + "' is required");
            Next();
            Next();
        }

        public List<Stmt> ParseProgram()
        {
            return ParseBlock(true);
        }

        /// <summary>
        /// Statements up to 'else' or 'end' (inside a block) or to the end of the text (top level).
        /// </summary>
        List<Stmt> ParseBlock(bool top)
        {
            var list = new List<Stmt>();
            while (true)
            {
                if (Peek.kind == TokenKind.EOL)
                {
                    Next();
                    continue;
                }
                if (Peek.kind == TokenKind.EOF)
                {
                    if (top) return list;
                    throw new IncompleteException();
                }
                if (!top && (IsKw("else") || IsKw("end"))) return list;
                list.Add(ParseStatement(top));
                ExpectLineEnd();
            }
        }

        Stmt ParseStatement(bool top)
        {
            int line = Peek.line;
            if (IsKw("if"))
            {
                Next();
                Expr cond = ParseExpr();
                ExpectKw("then");
                if (AtLineEnd) return ParseIfBlock(cond, line);
                var one = new If { line = line, cond = cond, then = new List<Stmt> { ParseSimple(false) } };
                if (IsKw("else"))
                {
                    Next();
                    one.otherwise = new List<Stmt> { ParseSimple(false) };
                }
                return one;
            }
            if (IsKw("while"))
            {
                Next();
                var w = new While { line = line, cond = ParseExpr() };
                ExpectLineEnd();
                w.body = ParseLoopBody();
                ExpectEnd("while");
                return w;
            }
            if (IsKw("for"))
            {
                Next();
                if (Peek.kind != TokenKind.Identifier) throw Error("got " + Peek + " where a variable name is required");
                var f = new For { line = line, variable = Next().text };
                ExpectKw("in");
                f.sequence = ParseExpr();
                ExpectLineEnd();
                f.body = ParseLoopBody();
                ExpectEnd("for");
                return f;
            }
            return ParseSimple(top);
        }

        List<Stmt> ParseLoopBody()
        {
            loopDepth++;
            List<Stmt> body = ParseBlock(false);
            loopDepth--;
            return body;
        }

        /// <summary>After "if cond then" and the line end: the body, any else if / else, end if.</summary>
        If ParseIfBlock(Expr cond, int line)
        {
            var node = new If { line = line, cond = cond, then = ParseBlock(false) };
            if (IsKw("else"))
            {
                Next();
                if (IsKw("if"))
                {
                    int line2 = Peek.line;
                    Next();
                    Expr cond2 = ParseExpr();
                    ExpectKw("then");
                    ExpectLineEnd();
                    node.otherwise = new List<Stmt> { ParseIfBlock(cond2, line2) };
                    return node;
                }
                ExpectLineEnd();
                node.otherwise = ParseBlock(false);
            }
            ExpectEnd("if");
            return node;
        }

        /// <summary>Assignment, expression, command call ("f a, b"), break or continue.</summary>
        Stmt ParseSimple(bool top)
        {
            int line = Peek.line;
            if (IsKw("break") || IsKw("continue"))
            {
                if (loopDepth == 0) throw Error("'" + Peek.text + "' without open loop block");
                return Next().text == "break" ? (Stmt)new Break { line = line } : new Continue { line = line };
            }
            if (Peek.kind == TokenKind.Keyword && (Peek.text == "else" || Peek.text == "end" || Peek.text == "then" || Peek.text == "in"))
            {
                throw Error("unexpected " + Peek);
            }
            if (Peek.kind == TokenKind.Identifier && StartsCommandArgument(PeekAt(1), PeekAt(2)))
            {
                var call = new Call { line = line, name = Next().text };
                call.args.Add(ParseExpr());
                while (IsOp(","))
                {
                    Next();
                    call.args.Add(ParseExpr());
                }
                return new ExprStmt { line = line, expr = call, implicitOutput = top };
            }
            Expr e = ParseExpr();
            if (IsOp("="))
            {
                if (!(e is Var || e is Index || e is Dot)) throw Error("can't assign to this expression");
                Next();
                return new Assign { line = line, target = e, value = ParseExpr() };
            }
            return new ExprStmt { line = line, expr = e, implicitOutput = top };
        }

        /// <summary>
        /// After a statement's first name: does this token begin the arguments of "f a, b"? A
        /// "[" or "-" counts only with a blank before it and (for "-") none after it.
        /// </summary>
        static bool StartsCommandArgument(Token t, Token after)
        {
            if (!t.spaceBefore) return false;
            switch (t.kind)
            {
                case TokenKind.Number:
                case TokenKind.String:
                case TokenKind.Identifier:
                    return true;
                case TokenKind.Keyword:
                    return t.text == "null" || t.text == "true" || t.text == "false" || t.text == "not";
                case TokenKind.Operator:
                    return t.text == "[" || t.text == "{" || (t.text == "-" && !after.spaceBefore);
                default:
                    return false;
            }
        }

        public Expr ParseExpr()
        {
            return ParseOr();
        }

        Expr ParseOr()
        {
            Expr e = ParseAnd();
            while (IsKw("or"))
            {
                int line = Next().line;
                e = new Binary { line = line, op = "or", left = e, right = ParseAnd() };
            }
            return e;
        }

        Expr ParseAnd()
        {
            Expr e = ParseNot();
            while (IsKw("and"))
            {
                int line = Next().line;
                e = new Binary { line = line, op = "and", left = e, right = ParseNot() };
            }
            return e;
        }

        Expr ParseNot()
        {
            if (IsKw("not"))
            {
                int line = Next().line;
                return new Unary { line = line, op = "not", operand = ParseNot() };
            }
            return ParseComparison();
        }

        Expr ParseComparison()
        {
            Expr e = ParseSum();
            while (Peek.kind == TokenKind.Operator && Array.IndexOf(new[] { "==", "!=", "<", ">", "<=", ">=" }, Peek.text) >= 0)
            {
                Token t = Next();
                e = new Binary { line = t.line, op = t.text, left = e, right = ParseSum() };
            }
            return e;
        }

        Expr ParseSum()
        {
            Expr e = ParseProduct();
            while (IsOp("+") || IsOp("-"))
            {
                Token t = Next();
                e = new Binary { line = t.line, op = t.text, left = e, right = ParseProduct() };
            }
            return e;
        }

        Expr ParseProduct()
        {
            Expr e = ParseUnaryMinus();
            while (IsOp("*") || IsOp("/") || IsOp("%"))
            {
                Token t = Next();
                e = new Binary { line = t.line, op = t.text, left = e, right = ParseUnaryMinus() };
            }
            return e;
        }

        Expr ParseUnaryMinus()
        {
            if (IsOp("-"))
            {
                int line = Next().line;
                return new Unary { line = line, op = "-", operand = ParseUnaryMinus() };
            }
            return ParsePower();
        }

        /// <summary>'^' binds tighter than unary minus and groups to the right: 2^3^2 is 2^9.</summary>
        Expr ParsePower()
        {
            Expr e = ParsePostfix();
            if (IsOp("^"))
            {
                int line = Next().line;
                e = new Binary { line = line, op = "^", left = e, right = ParseUnaryMinus() };
            }
            return e;
        }

        Expr ParsePostfix()
        {
            Expr e = ParsePrimary();
            while (true)
            {
                int line = Peek.line;
                if (IsOp("("))
                {
                    var v = e as Var;
                    // In this stub only a bare name can be called, so m.f(1) or l[0](1) is an
                    // error; MiniScript also calls function values reached through '.' or an
                    // index.
                    if (v == null) throw Error("only a function name can be called");
                    Next();
                    var call = new Call { line = line, name = v.name };
                    if (!IsOp(")"))
                    {
                        call.args.Add(ParseExpr());
                        while (IsOp(","))
                        {
                            Next();
                            call.args.Add(ParseExpr());
                        }
                    }
                    ExpectOp(")");
                    e = call;
                }
                else if (IsOp("["))
                {
                    Next();
                    // This stub takes one key only. MiniScript also takes slices such as s[1:3];
                    // here ParseExpr stops at ':' and ExpectOp("]") throws.
                    e = new Index { line = line, target = e, key = ParseExpr() };
                    ExpectOp("]");
                }
                else if (IsOp("."))
                {
                    Next();
                    if (Peek.kind != TokenKind.Identifier) throw Error("got " + Peek + " where a key name is required after '.'");
                    e = new Dot { line = line, target = e, key = Next().text };
                }
                else
                {
                    return e;
                }
            }
        }

        Expr ParsePrimary()
        {
            Token t = Peek;
            switch (t.kind)
            {
                case TokenKind.Number:
                    Next();
                    return new Literal { line = t.line, value = new ValNumber(Lexer.ParseNumber(t.text)) };
                case TokenKind.String:
                    Next();
                    return new Literal { line = t.line, value = new ValString(t.text) };
                case TokenKind.Identifier:
                    Next();
                    return new Var { line = t.line, name = t.text };
            }
            if (IsKw("null") || IsKw("true") || IsKw("false"))
            {
                Next();
                Value v = t.text == "null" ? null : new ValNumber(t.text == "true" ? 1 : 0);
                return new Literal { line = t.line, value = v };
            }
            if (IsOp("("))
            {
                Next();
                Expr e = ParseExpr();
                ExpectOp(")");
                return e;
            }
            if (IsOp("["))
            {
                Next();
                var list = new ListLiteral { line = t.line };
                if (!IsOp("]"))
                {
                    list.items.Add(ParseExpr());
                    while (IsOp(","))
                    {
                        Next();
                        list.items.Add(ParseExpr());
                    }
                }
                ExpectOp("]");
                return list;
            }
            if (IsOp("{"))
            {
                Next();
                var map = new MapLiteral { line = t.line };
                while (!IsOp("}"))
                {
                    if (map.keys.Count > 0) ExpectOp(",");
                    map.keys.Add(ParseExpr());
                    ExpectOp(":");
                    map.values.Add(ParseExpr());
                }
                Next();
                return map;
            }
            throw Error("got " + t + " where an expression is required");
        }
    }
}
