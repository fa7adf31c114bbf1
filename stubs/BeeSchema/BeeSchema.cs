using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace BeeSchema
{
    // Placeholder until the BeeSchema issue lands.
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
        public IEnumerator<Result> GetEnumerator() { throw new NotImplementedException(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Schema
    {
        public static Schema FromStream(StreamReader reader) { throw new NotImplementedException(); }
        public ResultCollection Parse(Stream stream) { throw new NotImplementedException(); }
    }
}
