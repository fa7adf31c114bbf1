/*
 * Two runtime exception types whose messages name a missing map key or an unknown identifier, each
 * also able to wrap an inner exception.
 */
using System;


namespace Miniscript
{
    public class KeyException : RuntimeException
    {
        /// <summary>
        /// Private, so every caller must supply a key, identifier or message.
        /// </summary>
        private KeyException() { }
        public KeyException(string key) : base("Key Not Found: '" + key + "' not found in map") { }
        public KeyException(string message, Exception inner) : base(message, inner) { }
    }

    public class UndefinedIdentifierException : RuntimeException
    {
        private UndefinedIdentifierException() { }
        public UndefinedIdentifierException(string ident) : base("Undefined Identifier: '" + ident + "' is unknown in this context") { }
        public UndefinedIdentifierException(string message, Exception inner) : base(message, inner) { }
    }
}
