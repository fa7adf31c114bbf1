using System.Collections.Generic;
using Xunit;

namespace NVMeConsole.Tests
{
    /// <summary>
    /// The script language, driven through REPL with the same output delegates ZalmetraConsole uses.
    /// </summary>
    public class InterpreterTests
    {
        readonly List<string> output = new List<string>();
        readonly List<string> errors = new List<string>();
        readonly Miniscript.Interpreter repl;

        public InterpreterTests()
        {
            repl = new Miniscript.Interpreter(null, null, output.Add, errors.Add);
            repl.implicitOutput = output.Add;
            repl.clearScreen = null;
        }

        void Run(params string[] lines)
        {
            foreach (string line in lines) repl.REPL(line, 1000);
        }

        [Fact]
        public void ExpressionsFollowPrecedence()
        {
            Run("x = 6", "x * 7", "\"ab\" + \"c\"", "1 + 2 * 3 ^ 2", "-2 ^ 2", "(1 + 2) * 3 % 4", "not 1 < 2 or 3 >= 3 and 2 != 2", "4294967295", "7 / 2");
            Assert.Equal(new[] { "42", "abc", "19", "-4", "1", "0", "4294967295", "3.5" }, output);
            Assert.Empty(errors);
        }

        [Fact]
        public void ListsAndMapsReadAndAssign()
        {
            Run("[1,2,3][1]", "m = {\"a\": 1}", "m.a = 5", "m[\"a\"]", "l = [1, 2, 3]", "l[-1] = 9", "l", "len(l) + len(m)", "str(12) + \"\"\"\"");
            Assert.Equal(new[] { "2", "5", "[1, 2, 9]", "4", "12\"" }, output);
            Assert.Empty(errors);
        }

        [Fact]
        public void IfElseWaitsForEndIf()
        {
            Run("x = 6", "if x > 5 then");
            Assert.True(repl.NeedMoreInput());
            Run("print \"big\"", "end if");
            Assert.False(repl.NeedMoreInput());
            Run("if x > 9 then", "print \"big\"", "else if x > 7 then", "print \"mid\"", "else", "print \"small\"", "end if", "if x then print \"one-line\"");
            Assert.Equal(new[] { "big", "small", "one-line" }, output);
        }

        [Fact]
        public void WhileStopsAtBreak()
        {
            Run("i = 0", "while true");
            Assert.True(repl.NeedMoreInput());
            Run("i = i + 1", "if i == 4 then break", "end while", "i");
            Assert.Equal(new[] { "4" }, output);
        }

        [Fact]
        public void ForOverRangeSums()
        {
            Run("s = 0", "for i in range(1, 3)");
            Assert.True(repl.NeedMoreInput());
            Run("s = s + i", "end for", "s");
            Assert.Equal(new[] { "6" }, output);
        }

        [Fact]
        public void MultiLineTextRunsInOneCall()
        {
            Run("// counts\nn = 0\nfor c in \"abc\"\n  if c == \"b\" then continue\n  n = n + 1\nend for\nprint n\nn * 10");
            Assert.False(repl.NeedMoreInput());
            Assert.Equal(new[] { "2", "20" }, output);
        }

        [Fact]
        public void UndefinedIdentifierIsReportedAndNextLineWorks()
        {
            Run("y + 1", "1 + 1");
            Assert.Equal(new[] { "Runtime Error: Undefined Identifier: 'y' is unknown in this context [line 1]" }, errors);
            Assert.Equal(new[] { "2" }, output);
        }

        [Fact]
        public void MissingMapKeyIsKeyNotFound()
        {
            Run("m = {\"a\": 1}", "m.zz");
            Assert.Equal(new[] { "Runtime Error: Key Not Found: 'zz' not found in map [line 1]" }, errors);
        }

        [Fact]
        public void SyntaxErrorIsCompilerError()
        {
            Run("x = (", "x = 3", "x");
            Assert.Single(errors);
            Assert.StartsWith("Compiler Error: ", errors[0]);
            Assert.EndsWith("[line 1]", errors[0]);
            Assert.Equal(new[] { "3" }, output);
        }

        [Fact]
        public void TimeLimitStopsEndlessLoop()
        {
            repl.REPL("while true\nend while", 1);
            Assert.Single(errors);
            Assert.StartsWith("Runtime Error: ", errors[0]);
        }
    }
}
