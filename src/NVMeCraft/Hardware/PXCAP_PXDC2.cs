using System;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Wraps the 16-bit register at offset 0x28 of the capability.
    /// </summary>
    public class PXCAP_PXDC2    // Device Control 2
    {
        // object instance base
        private NVMeDevice _dev;
        private int _capOffset;

        // internal raw storage of class value
        internal UInt16 raw;

        public PXCAP_PXDC2(NVMeDevice dev, int capOffset)
        {
            _dev = dev;
            _capOffset = capOffset;
        }

        // Section offsets and sizes
        public int os = 0x28;
        public int sz = 0x02;

        // Structure Value used for read and write (WR)
        public UInt16 val
        {
            get
            {
                raw = _dev.hwAccess.ReadPciReg16(_capOffset + os);
                return raw;
            }
            set
            {
                raw = value;
                _dev.hwAccess.WritePciReg16(_capOffset + os, raw);
            }
        }
    }
}
