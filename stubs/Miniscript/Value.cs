// A small replacement of the MiniScript interpreter, written for this project from its callers
// (see README, "Stand-ins"). This file: the script's values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Miniscript
{
    /// <summary>
    /// The base of the script's values. The script's null is a C# null; true and false are the
    /// numbers 1 and 0.
    /// </summary>
    public abstract class Value
    {
        public virtual double DoubleValue() { return 0; }
        public virtual int IntValue() { return (int)DoubleValue(); }
        public virtual bool BoolValue() { return false; }

        /// <summary>
        /// The text form inside a list or map: like ToString, but strings are quoted.
        /// </summary>
        public virtual string CodeForm() { return ToString(); }

        public static string CodeForm(Value v) { return v == null ? "null" : v.CodeForm(); }
    }

    public class ValNumber : Value
    {
        public double value;
        public ValNumber(double value) { this.value = value; }

        public override double DoubleValue() { return value; }
        public override bool BoolValue() { return value != 0; }
        public override string ToString() { return Format(value); }
        public override bool Equals(object obj) { return obj is ValNumber n && n.value == value; }
        public override int GetHashCode() { return value.GetHashCode(); }

        /// <summary>
        /// Whole numbers print without decimals (42, 4294967295); others with up to six.
        /// </summary>
        public static string Format(double d)
        {
            if (d == 0) return "0";
            if (Math.Abs(d) < 1e-6) return d.ToString("0.######E-0", CultureInfo.InvariantCulture);
            return d.ToString("0.######", CultureInfo.InvariantCulture);
        }
    }

    public class ValString : Value
    {
        public string value;
        public ValString(string value) { this.value = value ?? ""; }

        public override double DoubleValue()
        {
            double d;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        }
        public override bool BoolValue() { return value.Length > 0; }
        public override string ToString() { return value; }
        public override string CodeForm() { return "\"" + value.Replace("\"", "\"\"") + "\""; }
        public override bool Equals(object obj) { return obj is ValString s && s.value == value; }
        public override int GetHashCode() { return value.GetHashCode(); }
    }

    public class ValList : Value
    {
        public List<Value> values;
        public ValList(List<Value> values = null) { this.values = values ?? new List<Value>(); }

        public override bool BoolValue() { return values.Count > 0; }
        public override string ToString() { return "[" + string.Join(", ", values.Select(CodeForm)) + "]"; }
    }

    public class ValMap : Value
    {
        public Dictionary<Value, Value> map = new Dictionary<Value, Value>();

        /// <summary>
        /// Reading a missing key throws the project's KeyException.
        /// </summary>
        public Value this[string key]
        {
            get
            {
                Value v;
                if (!map.TryGetValue(new ValString(key), out v)) throw new KeyException(key);
                return v;
            }
            set { map[new ValString(key)] = value; }
        }

        public bool ContainsKey(string key) { return map.ContainsKey(new ValString(key)); }

        public override bool BoolValue() { return map.Count > 0; }
        public override string ToString()
        {
            return "{" + string.Join(", ", map.Select(kv => CodeForm(kv.Key) + ": " + CodeForm(kv.Value))) + "}";
        }
    }
}
