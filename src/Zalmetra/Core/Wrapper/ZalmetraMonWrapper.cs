using System;

namespace Zalmetra.Core.Wrapper
{
    // Placeholder until the host-layer issue lands.
    public static class ZalmetraMonWrapper
    {
        public static bool MapPhysicalToVirtual(ulong phyAddr, ulong size, ref ulong virtAddr) { throw new NotImplementedException(); }
        public static bool UnMapPhysicalToVirtual(ulong virtAddr, ulong size) { throw new NotImplementedException(); }
        public static bool MemAlloc(ulong size, ref ulong phyAddr, ref ulong virtAddr) { throw new NotImplementedException(); }
        public static bool MemFree(ulong virtAddr, ulong size) { throw new NotImplementedException(); }
    }
}
