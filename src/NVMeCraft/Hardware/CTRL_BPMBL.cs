/*
 * Wraps the 64-bit register at offset 0x48 and exposes one 52-bit field in bits 12–63. The field
 * setter never sets the low 12 bits; it carries them over from the hardware read.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_BPMBL
    {
        private NVMeDevice _dev;

        public int os = 0x0048;
        public int sz = 8;
        internal ulong raw;

        public CTRL_BPMBL(NVMeDevice dev, ulong ctrlRegBase)
        {
            _dev = dev;
        }

        public ulong val
        {
            get
            {
                raw = _dev.hwAccess.ReadCtrlReg64(os);
                return raw;
            }
            set
            {
                raw = value;
                _dev.hwAccess.WriteCtrlReg64(os, raw);
            }
        }

        private const int locBMBBA = 12;
        private const int szBMBBA = 52;
        private const ulong maskBMBBA = (((1UL << szBMBBA) - 1) << locBMBBA);// 0xfffffffffffff000;
        public ulong BMBBA
        {
            get
            {
                return (val & maskBMBBA) >> locBMBBA;
            }

            set
            {
                // The field holds an address divided by 4096: setting BMBBA to 0x100 writes
                // 0x100000, and the getter shifts it back to 0x100.
                val = (val & ~maskBMBBA) | ((value << locBMBBA) & maskBMBBA);
            }
        }
    }
}
