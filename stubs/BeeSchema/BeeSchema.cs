// A small replacement of the BeeSchema library, written for this project from its only caller,
// NVMeConsole/ZalmetraScript/ZalmetraConsoleHumanReadable.cs (the library is not served by any
// registry). It reads a flat schema of little-endian fields and parses a stream with it.
//
// Schema text, one field per line:
//     type name;            // comment
//     type name[count];     // comment
// with type one of byte, ushort, uint, ulong. Lines starting with '#' or "//" and blank lines are
// ignored. A malformed line or an unknown type throws a FormatException naming the line number.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace BeeSchema
{
    /// <summary>
    /// One parsed field. A scalar has an unsigned integer Value (byte, ushort, uint or ulong). An
    /// array has HasChildren set, one child per element named "name[i]" with the element type as
    /// TypeName and an empty Comment, and its raw bytes (byte[]) as Value.
    /// </summary>
    public class Result
    {
        public string Name;
        public string TypeName;
        public object Value;
        public string Comment;
        public bool HasChildren;
        public ResultCollection Children;
    }

    public class ResultCollection : IEnumerable<Result>
    {
        readonly List<Result> _items = new List<Result>();

        internal void Add(Result result)
        {
            _items.Add(result);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public IEnumerator<Result> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Schema
    {
        class Field
        {
            public string Type;
            public int Size;
            public string Name;
            public int Count;       // 0 for a scalar, else the number of array elements
            public string Comment;
        }

        static readonly Regex FieldLine = new Regex(
            @"^(?<type>\w+)\s+(?<name>[A-Za-z_]\w*)\s*(\[\s*(?<count>\d+)\s*\])?\s*;\s*(//(?<comment>.*))?$");

        readonly List<Field> _fields = new List<Field>();

        Schema()
        {
        }

        public static Schema FromStream(StreamReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            var schema = new Schema();
            string line;
            int lineNumber = 0;
            while ((line = reader.ReadLine()) != null)
            {
                lineNumber++;
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("//"))
                    continue;

                var m = FieldLine.Match(line);
                if (!m.Success)
                    throw new FormatException(String.Format("BeeSchema line {0}: expected 'type name;' or 'type name[count];', got '{1}'", lineNumber, line));

                var field = new Field
                {
                    Type = m.Groups["type"].Value,
                    Name = m.Groups["name"].Value,
                    Comment = m.Groups["comment"].Success ? m.Groups["comment"].Value.Trim() : ""
                };
                field.Size = SizeOf(field.Type);
                if (field.Size == 0)
                    throw new FormatException(String.Format("BeeSchema line {0}: unknown type '{1}'", lineNumber, field.Type));
                if (m.Groups["count"].Success)
                {
                    if (!Int32.TryParse(m.Groups["count"].Value, out field.Count) || field.Count < 1)
                        throw new FormatException(String.Format("BeeSchema line {0}: bad array count '{1}'", lineNumber, m.Groups["count"].Value));
                }
                schema._fields.Add(field);
            }
            return schema;
        }

        /// <summary>
        /// Reads the fields in order from the stream's current position. Parsing stops at the end
        /// of the schema or at the first field the remaining data cannot hold completely, so a
        /// short buffer gives the fields that fit. A null stream (no buffer) gives no results.
        /// </summary>
        public ResultCollection Parse(Stream stream)
        {
            var results = new ResultCollection();
            if (stream == null)
                return results;

            foreach (var field in _fields)
            {
                int elements = field.Count == 0 ? 1 : field.Count;
                var bytes = new byte[field.Size * elements];
                if (ReadFull(stream, bytes) < bytes.Length)
                    break;

                if (field.Count == 0)
                {
                    results.Add(new Result
                    {
                        Name = field.Name,
                        TypeName = field.Type,
                        Value = Decode(field.Type, bytes, 0),
                        Comment = field.Comment
                    });
                    continue;
                }

                var children = new ResultCollection();
                for (int i = 0; i < field.Count; i++)
                {
                    children.Add(new Result
                    {
                        Name = field.Name + "[" + i + "]",
                        TypeName = field.Type,
                        Value = Decode(field.Type, bytes, i * field.Size),
                        Comment = ""
                    });
                }
                results.Add(new Result
                {
                    Name = field.Name,
                    TypeName = field.Type + "[" + field.Count + "]",
                    Value = bytes,
                    Comment = field.Comment,
                    HasChildren = true,
                    Children = children
                });
            }
            return results;
        }

        static int SizeOf(string type)
        {
            switch (type)
            {
                case "byte": return 1;
                case "ushort": return 2;
                case "uint": return 4;
                case "ulong": return 8;
                default: return 0;
            }
        }

        static object Decode(string type, byte[] bytes, int offset)
        {
            ulong value = 0;
            int size = SizeOf(type);
            for (int i = size - 1; i >= 0; i--)
                value = (value << 8) | bytes[offset + i];

            switch (type)
            {
                case "byte": return (byte)value;
                case "ushort": return (ushort)value;
                case "uint": return (uint)value;
                default: return value;
            }
        }

        static int ReadFull(Stream stream, byte[] buffer)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int n = stream.Read(buffer, total, buffer.Length - total);
                if (n <= 0)
                    break;
                total += n;
            }
            return total;
        }
    }
}
