// A small replacement of the MiniScript interpreter, written for this project from its callers
// (see README, "Stand-ins"). This file: global functions (intrinsics), their call context, and
// the built-ins print, range, len and str.
using System;
using System.Collections.Generic;

namespace Miniscript
{
    /// <summary>
    /// A global function. Create registers it by name (a second Create with the same name
    /// replaces the first); AddParam lists its parameters in call order.
    /// </summary>
    public class Intrinsic
    {
        public string name;
        public IntrinsicCode code;
        internal readonly List<KeyValuePair<string, Value>> parameters = new List<KeyValuePair<string, Value>>();

        static readonly Dictionary<string, Intrinsic> all = new Dictionary<string, Intrinsic>();

        static Intrinsic()
        {
            AddBuiltins();
        }

        public static Intrinsic Create(string name)
        {
            var f = new Intrinsic { name = name };
            all[name] = f;
            return f;
        }

        internal static Intrinsic Find(string name)
        {
            Intrinsic f;
            return all.TryGetValue(name, out f) ? f : null;
        }

        public void AddParam(string name, Value defaultValue = null)
        {
            parameters.Add(new KeyValuePair<string, Value>(name, defaultValue));
        }

        public void AddParam(string name, double defaultValue)
        {
            AddParam(name, new ValNumber(defaultValue));
        }

        /// <summary>
        /// Calls the code once with the arguments bound to the parameters (missing ones take
        /// their default); a null Result counts as null.
        /// </summary>
        internal Value Invoke(Interpreter vm, List<Value> args)
        {
            if (args.Count > parameters.Count) throw new RuntimeException("Too Many Arguments");
            var context = new TAC.Context(vm);
            for (int i = 0; i < parameters.Count; i++)
            {
                context.vars[parameters[i].Key] = i < args.Count ? args[i] : parameters[i].Value;
            }
            Result r = code == null ? null : code(context, null);
            return r == null ? null : r.result;
        }

        public class Result
        {
            public Value result;
            public Result(Value result) { this.result = result; }
            public Result(double result) { this.result = new ValNumber(result); }
            public Result(string result) { this.result = new ValString(result); }
            public static Result Null { get { return new Result((Value)null); } }
        }

        static void AddBuiltins()
        {
            var f = Create("print");
            f.AddParam("s", new ValString(""));
            f.code = (context, partial) =>
            {
                Value s = context.GetVar("s");
                TextOutputMethod output = context.interpreter == null ? null : context.interpreter.standardOutput;
                if (output != null) output(s == null ? "null" : s.ToString());
                return Result.Null;
            };

            f = Create("range");
            f.AddParam("from", 0);
            f.AddParam("to", 0);
            f.AddParam("step");
            f.code = (context, partial) =>
            {
                double from = context.GetVar("from").DoubleValue();
                double to = context.GetVar("to").DoubleValue();
                Value stepValue = context.GetVar("step");
                double step = stepValue == null ? (to >= from ? 1 : -1) : stepValue.DoubleValue();
                if (step == 0) throw new RuntimeException("range() error (step==0)");
                var list = new ValList();
                for (double x = from; step > 0 ? x <= to : x >= to; x += step)
                {
                    list.values.Add(new ValNumber(x));
                }
                return new Result(list);
            };

            f = Create("len");
            f.AddParam("self");
            f.code = (context, partial) =>
            {
                Value v = context.GetVar("self");
                if (v is ValString s) return new Result(s.value.Length);
                if (v is ValList l) return new Result(l.values.Count);
                if (v is ValMap m) return new Result(m.map.Count);
                return Result.Null;
            };

            f = Create("str");
            f.AddParam("self");
            f.code = (context, partial) =>
            {
                Value v = context.GetVar("self");
                return new Result(v == null ? "" : v.ToString());
            };
        }
    }

    public static class TAC
    {
        /// <summary>
        /// What an intrinsic's code sees: its parameters, and the interpreter running it.
        /// </summary>
        public class Context
        {
            public Interpreter interpreter;
            internal readonly Dictionary<string, Value> vars = new Dictionary<string, Value>();

            public Context() { }
            public Context(Interpreter interpreter) { this.interpreter = interpreter; }

            /// <summary>
            /// The parameter's value: the argument given, or the parameter's default.
            /// </summary>
            public Value GetVar(string name)
            {
                Value v;
                if (!vars.TryGetValue(name, out v)) throw new UndefinedIdentifierException(name);
                return v;
            }
        }
    }
}
