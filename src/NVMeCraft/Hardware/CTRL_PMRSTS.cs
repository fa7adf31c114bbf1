/*
 * Reads and writes the 32-bit controller register at offset 0xE08 through hwAccess, exposing bit 0
 * as CBAI.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_PMRSTS
    {
        private NVMeDevice _dev;

        internal uint raw;

        private const int locCBAI = 0;
        private const int szCBAI = 1;
        private const uint maskCBAI = 1;

        public CTRL_PMRSTS(NVMeDevice dev, ulong ctrlRegBase)
        {
            _dev = dev;
        }

        public int os = 0xE08;
        public int sz = 4;

        public uint val
        {
            get { raw = _dev.hwAccess.ReadCtrlReg32(os); return raw; }
            set { raw = value; _dev.hwAccess.WriteCtrlReg32(os, raw); }
        }

        public uint CBAI
        {
            get { return (val & maskCBAI); }
            // Bit 0 needs no shift. Setting keeps only value's low bit and writes the other bits
            // back as just read.
            set { val = ((val & ~maskCBAI) | value & maskCBAI); }
        }
    }
}
