/*
 * Wraps the 32-bit register at offset 0x20. NSSRC spans all 32 bits, so reading it returns the
 * register value itself.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_NSSR
    {
        private NVMeDevice _dev;
        public int os = 0x0020;
        public int sz = 4;
        internal uint raw;

        public CTRL_NSSR(NVMeDevice dev, ulong ctrlRegBase)
        {
            _dev = dev;
        }

        public uint val
        {
            get
            {
                raw = _dev.hwAccess.ReadCtrlReg32(os);
                return raw;
            }
            set
            {
                raw = value;
                _dev.hwAccess.WriteCtrlReg32(os, raw);
            }
        }

        private const int locNSSRC = 0;
        private const int szNSSRC = 32;
        private const uint maskNSSRC = 0xFFFFFFFF;
        public uint NSSRC
        {
            get
            {
                return val & maskNSSRC;
            }

            set
            {
                // With an all-ones mask the value read is discarded, but val is still read from
                // hardware before the write.
                val = (val & ~maskNSSRC) | (value & maskNSSRC);
            }
        }
    }
}
