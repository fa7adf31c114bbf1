using System;
using System.Collections.Generic;
using Zalmetra.Core.Hardware;

namespace Miniscript
{
    // Placeholder until the interpreter issue lands.
    public class Interpreter
    {
        public TextOutputMethod standardOutput;
        public TextOutputMethod errorOutput;
        public TextOutputMethod implicitOutput;
        public ClearScreenMethod clearScreen;

        public Interpreter(string source, NVMeDevice device, TextOutputMethod standardOutput, TextOutputMethod errorOutput)
        {
            HostInfo.device = device;
            this.standardOutput = standardOutput;
            this.errorOutput = errorOutput;
            HostIntrinsics.InitIfNeeded();
        }

        public bool NeedMoreInput() { throw new NotImplementedException(); }
        public void REPL(string source, double timeLimit = 60) { throw new NotImplementedException(); }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The base of the script's values.</summary>
    public abstract class Value
    {
        public virtual double DoubleValue() { throw new NotImplementedException(); }
        public virtual int IntValue() { return (int)DoubleValue(); }
        public virtual uint UIntValue() { return (uint)DoubleValue(); }
        public virtual bool BoolValue() { throw new NotImplementedException(); }
    }

    public class ValNumber : Value
    {
        public double value;
        public ValNumber(double value) { this.value = value; }
    }

    public class ValString : Value
    {
        public string value;
        public ValString(string value) { this.value = value; }
    }

    public class ValList : Value
    {
        public List<Value> values;
        public ValList(List<Value> values = null) { this.values = values ?? new List<Value>(); }
    }

    public class ValMap : Value
    {
        public Dictionary<Value, Value> map = new Dictionary<Value, Value>();
        public Value this[string key]
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public bool ContainsKey(string key) { throw new NotImplementedException(); }
    }

    public class Intrinsic
    {
        public string name;
        public IntrinsicCode code;

        public static Intrinsic Create(string name) { throw new NotImplementedException(); }
        public void AddParam(string name, Value defaultValue = null) { throw new NotImplementedException(); }
        public void AddParam(string name, double defaultValue) { throw new NotImplementedException(); }

        public class Result
        {
            public Value result;
            public Result(Value result) { this.result = result; }
            public Result(double result) { this.result = new ValNumber(result); }
            public Result(string result) { this.result = new ValString(result); }
            public static Result Null { get { return new Result((Value)null); } }
        }
    }

    public static class TAC
    {
        public class Context
        {
            public Value GetVar(string name) { throw new NotImplementedException(); }
        }
    }
}
