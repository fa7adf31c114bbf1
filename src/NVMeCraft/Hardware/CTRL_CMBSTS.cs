/*
 * Wraps the 32-bit register at offset 0x58 and exposes only bit 0 as CBAI. The field setter reads
 * the other 31 bits from hardware and writes them back unchanged.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_CMBSTS
    {
        private NVMeDevice _dev;

        public int os = 0x0058;
        public int sz = 4;
        internal uint raw;

        public CTRL_CMBSTS(NVMeDevice dev, ulong ctrlRegBase)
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

        private const int locCBAI = 0;
        private const int szCBAI = 1;
        private const uint maskCBAI = (((1U << szCBAI) - 1) << locCBAI);// 0x1;
        public uint CBAI
        {
            get
            {
                return (val & maskCBAI);
            }

            set
            {
                // Only the lowest bit of the input survives, so setting 2 clears CBAI.
                val = (val & ~maskCBAI) | (value & maskCBAI);
            }
        }
    }
}
