using System;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Wraps the 32-bit register at offset 0x24 of the capability.
    /// </summary>
    public class PXCAP_PXDCAP2    // Device Capabilities 2
    {
        // object instance base
        private NVMeDevice _dev;
        private int _capOffset;

        // internal raw storage of class value
        internal UInt32 raw;

        public PXCAP_PXDCAP2(NVMeDevice dev, int capOffset)
        {
            _dev = dev;
            _capOffset = capOffset;
        }

        // Section offsets and sizes
        public int os = 0x24;
        public int sz = 0x04;

        // Structure Value used for read and write (WR)
        public UInt32 val
        {
            get
            {
                raw = _dev.hwAccess.ReadPciReg32(_capOffset + os);
                return raw;
            }
            set
            {
                raw = value;
                _dev.hwAccess.WritePciReg32(_capOffset + os, raw);
            }
        }
    }
}
