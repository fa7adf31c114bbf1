using System;
using Zalmetra.Core.Utilities;
using Zalmetra.Core.Wrapper;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Memory that lives as long as the program: queues and other structures a controller reads
    /// by physical address. Nothing here frees it.
    /// </summary>
    public static class MemoryManager
    {
        /// <summary>
        /// Allocates size bytes from the driver, physically contiguous and page-aligned, and
        /// clears them. owner (the device's BDF) and name ("ASQ", "ACQ", ...) only say what the
        /// memory is for. Returns (physical, logical), or (0, 0) when the driver refuses.
        /// </summary>
        public static (ulong, ulong) AllocPermanentMemory(string owner, int size, string name)
        {
            ulong phyAddr = 0;
            ulong logAddr = 0;
            if (size <= 0 || !ZalmetraMonWrapper.MemAlloc((ulong)size, ref phyAddr, ref logAddr))
                return (0, 0);
            Utils.MemoryWrapper.FillMemory((IntPtr)(long)logAddr, (uint)size, 0);
            return (phyAddr, logAddr);
        }
    }
}
