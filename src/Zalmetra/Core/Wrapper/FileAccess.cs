/*
 * Flag values for access rights: Read and Write are single bits, ReadWrite combines both, and
 * AnyAccess sets none.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using Zalmetra.Core.Objects.ZalmetraMon;

namespace Zalmetra.Core.Wrapper
{
    [ComVisibleAttribute(true)]
    [FlagsAttribute]
    public enum FileAccess : uint
    {
        AnyAccess = 0,
        Read = 1,
        Write = 2,
        ReadWrite = 3
    };
}
