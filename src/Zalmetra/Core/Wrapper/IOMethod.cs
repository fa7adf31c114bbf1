/*
 * Names the four buffer transfer methods of a Windows device I/O control code, numbered 0 to 3.
 */
using System;
using System.Management;
using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;

namespace Zalmetra.Core.Wrapper
{
    //https://msdn.microsoft.com/en-us/library/windows/desktop/aa363216(v=vs.85).aspx
    [Flags]
    public enum IOMethod : uint
    {
        Buffered = 0,
        InDirect = 1,
        OutDirect = 2,
        Neither = 3
    }
}
