/*
 * Reads and writes a 32-bit controller register at offset 0xE04 through hwAccess, exposing only
 * bit 0 as EN.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_PMRCTL
    {
        private NVMeDevice _dev;

        internal uint raw;

        private const int locEN = 0;
        private const int szEN = 1;
        private const uint maskEN = 1;

        public CTRL_PMRCTL(NVMeDevice dev, ulong ctrlRegBase)
        {
            _dev = dev;
        }

        public int os = 0xE04;
        public int sz = 4;

        public uint val
        {
            get { raw = _dev.hwAccess.ReadCtrlReg32(os); return raw; }
            set { raw = value; _dev.hwAccess.WriteCtrlReg32(os, raw); }
        }

        public uint EN
        {
            get { return (val & maskEN); }
            // Bit 0 needs no shift. Only value's low bit is kept, and the other 31 bits are
            // written back as just read.
            set { val = ((val & ~maskEN) | value & maskEN); }
        }
    }
}
