using System;

namespace Miniscript
{
    // Note that this is not an ordinary Exception, but rather an object
    // we use to stream out information on script errors obtained either
    // during compilation or execution.
    public class Error
    {
        public enum Type { Syntax };

        public int lineNum;
        public Type type;
        public string description;

        /// <summary>
        /// When no description is given, it falls back to the enum name, for example "Syntax".
        /// </summary>
        public Error(int lineNum, Type type, string description = null)
        {
            this.lineNum = lineNum;
            this.type = type;
            if (description == null)
            {
                this.description = type.ToString();
            }
            else
            {
                this.description = description;
            }
        }

        /// <summary>
        /// Only prints a message; it neither throws nor stops execution.
        /// </summary>
        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Console.WriteLine("Internal assertion failed.");
            }
        }
    }
}
