// A small replacement of the MiniScript interpreter, written for this project from its callers
// (see README, "Stand-ins"). This file: the parsed tree, evaluated by walking it.
using System;
using System.Collections.Generic;

namespace Miniscript
{
    abstract class Expr
    {
        public int line;
        public abstract Value Eval(Interpreter vm);
    }

    class Literal : Expr
    {
        public Value value;
        public override Value Eval(Interpreter vm) { return value; }
    }

    /// <summary>A name: a variable, else a function called with no arguments.</summary>
    class Var : Expr
    {
        public string name;
        public override Value Eval(Interpreter vm) { return vm.Call(name, new List<Value>()); }
    }

    class Call : Expr
    {
        public string name;
        public List<Expr> args = new List<Expr>();

        public override Value Eval(Interpreter vm)
        {
            return vm.Call(name, args.ConvertAll(a => a.Eval(vm)));
        }
    }

    class Index : Expr
    {
        public Expr target, key;

        public override Value Eval(Interpreter vm)
        {
            Value t = target.Eval(vm), k = key.Eval(vm);
            if (t is ValMap m)
            {
                Value v;
                if (k == null || !m.map.TryGetValue(k, out v)) throw new KeyException(k == null ? "null" : k.ToString());
                return v;
            }
            if (t is ValList l) return l.values[Ops.ListIndex(l.values.Count, k)];
            if (t is ValString s) return new ValString(s.value[Ops.ListIndex(s.value.Length, k)].ToString());
            throw new RuntimeException("Type Error: can't index into " + Ops.TypeName(t));
        }
    }

    class Dot : Expr
    {
        public Expr target;
        public string key;

        public override Value Eval(Interpreter vm)
        {
            Value t = target.Eval(vm);
            if (!(t is ValMap m)) throw new RuntimeException("Type Error: can't look up '" + key + "' in " + Ops.TypeName(t));
            return m[key];
        }
    }

    class ListLiteral : Expr
    {
        public List<Expr> items = new List<Expr>();
        public override Value Eval(Interpreter vm) { return new ValList(items.ConvertAll(e => e.Eval(vm))); }
    }

    class MapLiteral : Expr
    {
        public List<Expr> keys = new List<Expr>(), values = new List<Expr>();

        public override Value Eval(Interpreter vm)
        {
            var m = new ValMap();
            for (int i = 0; i < keys.Count; i++)
            {
                Value k = keys[i].Eval(vm);
                if (k == null) throw new RuntimeException("Type Error: a map key can't be null");
                m.map[k] = values[i].Eval(vm);
            }
            return m;
        }
    }

    class Unary : Expr
    {
        public string op;
        public Expr operand;

        public override Value Eval(Interpreter vm)
        {
            Value v = operand.Eval(vm);
            // The stub returns only 1 or 0 for not, judged by truthiness, unlike MiniScript, which
            // treats numbers as fuzzy truth values: not 0.25 gives 0.75 there and 0 here.
            if (op == "not") return Ops.Bool(!Ops.Truth(v));
            if (v is ValNumber n) return new ValNumber(-n.value);
            throw new RuntimeException("Type Error: can't negate " + Ops.TypeName(v));
        }
    }

    class Binary : Expr
    {
        public string op;
        public Expr left, right;

        public override Value Eval(Interpreter vm)
        {
            Value a = left.Eval(vm);
            // These give only 1 or 0, unlike MiniScript, which combines numeric operands as fuzzy
            // truth values: 0.5 and 0.5 gives 0.25 there but 1 here.
            if (op == "and") return Ops.Bool(Ops.Truth(a) && Ops.Truth(right.Eval(vm)));
            if (op == "or") return Ops.Bool(Ops.Truth(a) || Ops.Truth(right.Eval(vm)));
            return Ops.Apply(op, a, right.Eval(vm));
        }
    }

    enum Flow { Normal, Break, Continue }

    abstract class Stmt
    {
        public int line;
        public abstract Flow Exec(Interpreter vm);

        public static Flow Run(List<Stmt> block, Interpreter vm)
        {
            foreach (Stmt s in block)
            {
                vm.Step(s.line);
                Flow f = s.Exec(vm);
                if (f != Flow.Normal) return f;
            }
            return Flow.Normal;
        }
    }

    class ExprStmt : Stmt
    {
        public Expr expr;
        public bool implicitOutput;

        public override Flow Exec(Interpreter vm)
        {
            Value v = expr.Eval(vm);
            if (implicitOutput && v != null && vm.implicitOutput != null) vm.implicitOutput(v.ToString());
            return Flow.Normal;
        }
    }

    class Assign : Stmt
    {
        public Expr target, value;

        public override Flow Exec(Interpreter vm)
        {
            Value v = value.Eval(vm);
            if (target is Var var)
            {
                vm.globals[var.name] = v;
                return Flow.Normal;
            }
            if (target is Dot dot)
            {
                Value t = dot.target.Eval(vm);
                if (!(t is ValMap m)) throw new RuntimeException("Type Error: can't set '" + dot.key + "' in " + Ops.TypeName(t));
                m[dot.key] = v;
                return Flow.Normal;
            }
            var index = (Index)target;
            Value container = index.target.Eval(vm), key = index.key.Eval(vm);
            if (container is ValMap map)
            {
                if (key == null) throw new RuntimeException("Type Error: a map key can't be null");
                map.map[key] = v;
            }
            else if (container is ValList list)
            {
                list.values[Ops.ListIndex(list.values.Count, key)] = v;
            }
            else
            {
                throw new RuntimeException("Type Error: can't set an element of " + Ops.TypeName(container));
            }
            return Flow.Normal;
        }
    }

    class If : Stmt
    {
        public Expr cond;
        public List<Stmt> then, otherwise;

        public override Flow Exec(Interpreter vm)
        {
            if (Ops.Truth(cond.Eval(vm))) return Run(then, vm);
            return otherwise == null ? Flow.Normal : Run(otherwise, vm);
        }
    }

    class While : Stmt
    {
        public Expr cond;
        public List<Stmt> body;

        public override Flow Exec(Interpreter vm)
        {
            while (true)
            {
                vm.Step(line);
                if (!Ops.Truth(cond.Eval(vm))) break;
                if (Run(body, vm) == Flow.Break) break;
            }
            return Flow.Normal;
        }
    }

    /// <summary>Goes over a list's items, a string's characters, or a map's {key, value} pairs.</summary>
    class For : Stmt
    {
        public string variable;
        public Expr sequence;
        public List<Stmt> body;

        public override Flow Exec(Interpreter vm)
        {
            Value seq = sequence.Eval(vm);
            List<Value> items;
            if (seq is ValList l) items = l.values;
            else if (seq is ValString s) items = new List<Value>(Array.ConvertAll(s.value.ToCharArray(), c => (Value)new ValString(c.ToString())));
            else if (seq is ValMap m) items = new List<KeyValuePair<Value, Value>>(m.map).ConvertAll(kv => (Value)PairMap(kv));
            else throw new RuntimeException("Type Error: can't iterate over " + Ops.TypeName(seq));
            for (int i = 0; i < items.Count; i++)
            {
                vm.Step(line);
                vm.globals[variable] = items[i];
                if (Run(body, vm) == Flow.Break) break;
            }
            return Flow.Normal;
        }

        static ValMap PairMap(KeyValuePair<Value, Value> kv)
        {
            var pair = new ValMap();
            pair.map[new ValString("key")] = kv.Key;
            pair.map[new ValString("value")] = kv.Value;
            return pair;
        }
    }

    class Break : Stmt
    {
        public override Flow Exec(Interpreter vm) { return Flow.Break; }
    }

    class Continue : Stmt
    {
        public override Flow Exec(Interpreter vm) { return Flow.Continue; }
    }

    /// <summary>The operators' meaning on values.</summary>
    static class Ops
    {
        public static bool Truth(Value v) { return v != null && v.BoolValue(); }
        public static Value Bool(bool b) { return new ValNumber(b ? 1 : 0); }

        public static string TypeName(Value v)
        {
            if (v == null) return "null";
            if (v is ValNumber) return "a number";
            if (v is ValString) return "a string";
            if (v is ValList) return "a list";
            return "a map";
        }

        /// <summary>A whole-number position; negative ones count from the end.</summary>
        public static int ListIndex(int count, Value key)
        {
            if (!(key is ValNumber)) throw new RuntimeException("Type Error: an index must be a number, not " + TypeName(key));
            int i = key.IntValue();
            int j = i < 0 ? i + count : i;
            if (j < 0 || j >= count) throw new RuntimeException("Index Error (index " + i + " out of range)");
            return j;
        }

        public static bool Equal(Value a, Value b)
        {
            if (a == null || b == null) return a == null && b == null;
            if (a is ValList la && b is ValList lb)
            {
                if (la.values.Count != lb.values.Count) return false;
                for (int i = 0; i < la.values.Count; i++)
                {
                    if (!Equal(la.values[i], lb.values[i])) return false;
                }
                return true;
            }
            if (a is ValMap ma && b is ValMap mb)
            {
                if (ma.map.Count != mb.map.Count) return false;
                foreach (var kv in ma.map)
                {
                    Value other;
                    if (!mb.map.TryGetValue(kv.Key, out other) || !Equal(kv.Value, other)) return false;
                }
                return true;
            }
            return a.Equals(b);
        }

        public static Value Apply(string op, Value a, Value b)
        {
            if (op == "==") return Bool(Equal(a, b));
            if (op == "!=") return Bool(!Equal(a, b));
            if (a is ValNumber na && b is ValNumber nb)
            {
                double x = na.value, y = nb.value;
                switch (op)
                {
                    case "+": return new ValNumber(x + y);
                    case "-": return new ValNumber(x - y);
                    case "*": return new ValNumber(x * y);
                    case "/": return new ValNumber(x / y);
                    case "%": return new ValNumber(x % y);
                    case "^": return new ValNumber(Math.Pow(x, y));
                    case "<": return Bool(x < y);
                    case ">": return Bool(x > y);
                    case "<=": return Bool(x <= y);
                    case ">=": return Bool(x >= y);
                }
            }
            if (a is ValString && b is ValString && (op[0] == '<' || op[0] == '>'))
            {
                int c = string.CompareOrdinal(a.ToString(), b.ToString());
                return Bool(op == "<" ? c < 0 : op == ">" ? c > 0 : op == "<=" ? c <= 0 : c >= 0);
            }
            if (op == "+" && (a is ValString || b is ValString) && a != null && b != null)
            {
                return new ValString(a.ToString() + b.ToString());
            }
            if (op == "+" && a is ValList la && b is ValList lb)
            {
                var joined = new List<Value>(la.values);
                joined.AddRange(lb.values);
                return new ValList(joined);
            }
            // String and list replication and string subtraction fall through to this Type Error
            // in the stub, unlike MiniScript: there "ab" * 2 gives "abab", [1] * 2 gives [1, 1],
            // and "hello" - "lo" gives "hel".
            throw new RuntimeException("Type Error: can't apply '" + op + "' to " + TypeName(a) + " and " + TypeName(b));
        }
    }
}
