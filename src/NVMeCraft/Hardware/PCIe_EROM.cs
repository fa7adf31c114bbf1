/*
 * Wraps the 32-bit register at absolute offset 0x30, reached through hwAccess without a capability
 * offset, and exposes it whole as RBA.
 */
using Zalmetra.Core.Hardware;
using System;

namespace NVMeCraft.Hardware
{
    public unsafe class PCIe_EROM
    {
        NVMeDevice _dev;
        internal UInt32 raw;
        public System.IO.UnmanagedMemoryStream ustream;

        #region fields

        #region Expansion ROM Base Address Register
        const int locRBA = 0;
        const int szRBA = 32;
        const UInt32 maskRBA = 0xffffffff;
        #endregion

        #endregion fields


        /// <summary>
        /// p and size only back ustream; val depends on os alone.
        /// </summary>
        public PCIe_EROM(NVMeDevice dev, nuint p, int size)
        {
            os = 0x30;
            sz = 4;
            _dev = dev;
            ustream = new System.IO.UnmanagedMemoryStream((byte*)p, size, size, System.IO.FileAccess.ReadWrite);
        }

        public int os, sz; // offset & size in bytes            
        public UInt32 val
        {
            get { raw = _dev.hwAccess.ReadPciReg32(os); return raw; }
            set { raw = value; _dev.hwAccess.WritePciReg32(os, raw); }
        }
        #region Expansion ROM Base Address Register
        /// <summary>
        /// The mask covers all 32 bits, so RBA equals val, and setting it writes value as given
        /// after one read.
        /// </summary>
        public UInt32 RBA { get { return val & maskRBA; } set { val = (val & ~maskRBA) | (value & maskRBA); } }
        #endregion


    };
}
