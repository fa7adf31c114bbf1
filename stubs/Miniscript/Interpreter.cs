// A small replacement of the MiniScript interpreter, written for this project from its callers
// (see README, "Stand-ins"). This file: the REPL entry point the console drives.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zalmetra.Core.Hardware;

namespace Miniscript
{
    /// <summary>
    /// Takes source a line (or a whole text) at a time, gathers lines while a block is open, then
    /// parses and runs them. Errors are written to errorOutput and never end the program;
    /// variables persist across REPL calls.
    /// </summary>
    public class Interpreter
    {
        public TextOutputMethod standardOutput;
        public TextOutputMethod errorOutput;
        public TextOutputMethod implicitOutput;
        public ClearScreenMethod clearScreen;

        internal readonly Dictionary<string, Value> globals = new Dictionary<string, Value>();
        string pending = "";
        int line;
        Stopwatch clock;
        double timeLimit;

        /// <summary>source is not run; everything runs through REPL.</summary>
        public Interpreter(string source, NVMeDevice device, TextOutputMethod standardOutput, TextOutputMethod errorOutput)
        {
            HostInfo.device = device;
            this.standardOutput = standardOutput;
            this.errorOutput = errorOutput;
            HostIntrinsics.InitIfNeeded();
        }

        /// <summary>True while the lines given so far leave a block (if, while, for) open.</summary>
        public bool NeedMoreInput()
        {
            return pending.Length > 0;
        }

        public void REPL(string source, double timeLimit = 60)
        {
            string text = pending + (source ?? "") + "\n";
            List<Stmt> program;
            try
            {
                program = new Parser(Lexer.Tokenize(text)).ParseProgram();
            }
            catch (IncompleteException)
            {
                pending = text;
                return;
            }
            catch (CompilerException e)
            {
                pending = "";
                ReportError("Compiler Error: " + e.Message + " [line " + e.line + "]");
                return;
            }
            pending = "";
            this.timeLimit = timeLimit;
            clock = Stopwatch.StartNew();
            line = 1;
            try
            {
                Stmt.Run(program, this);
            }
            catch (Exception e)
            {
                ReportError("Runtime Error: " + e.Message + " [line " + line + "]");
            }
        }

        void ReportError(string message)
        {
            if (errorOutput != null) errorOutput(message);
        }

        /// <summary>Called before each statement and loop pass: notes the line, enforces the time limit.</summary>
        internal void Step(int line)
        {
            this.line = line;
            if (clock.Elapsed.TotalSeconds > timeLimit) throw new RuntimeException("Time limit exceeded (" + timeLimit + " s)");
        }

        /// <summary>A variable's value (it takes no arguments), else the named function's result.</summary>
        internal Value Call(string name, List<Value> args)
        {
            Value v;
            if (globals.TryGetValue(name, out v))
            {
                if (args.Count > 0) throw new RuntimeException("Too Many Arguments");
                return v;
            }
            Intrinsic f = Intrinsic.Find(name);
            if (f == null) throw new UndefinedIdentifierException(name);
            return f.Invoke(this, args);
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(string message, Exception inner) : base(message, inner) { }
    }
}
