/*
 * Holds a list of Error records beside a Compile entry point.
 */
using System.Collections.Generic;

namespace Miniscript
{
    public class Script
    {
        public List<Error> errors;

        public void Compile(string source)
        {
        }
    }
}
