/*
 * Wraps the 64-bit register at offset 0x50 with a 52-bit field in bits 12–63 and two flags at bits
 * 1 and 0. Each field access reads the register through the device's hardware accessor. Each
 * setter writes all 64 bits back, carrying bits 2–11 over from that read.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_CMBMSC
    {
        private NVMeDevice _dev;

        public int os = 0x0050;
        public int sz = 8;
        internal ulong raw;

        public CTRL_CMBMSC(NVMeDevice dev, ulong ctrlRegBase)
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

        private const int locCBA = 12;
        private const int szCBA = 52;
        private const ulong maskCBA = (((1UL << szCBA) - 1) << locCBA);// 0xfffffffffffff000;
        public ulong CBA
        {
            get
            {
                return (val & maskCBA) >> locCBA;
            }

            set
            {
                // The field is stored shifted by 12, so CBA = 0x12345 places 0x12345000 in the
                // register and the getter returns 0x12345 again.
                val = (val & ~maskCBA) | ((value << locCBA) & maskCBA);
            }
        }

        private const int locCMSE = 1;
        private const int szCMSE = 1;
        private const ulong maskCMSE = (((1UL << szCMSE) - 1) << locCMSE);//0x2;
        public ulong CMSE
        {
            get
            {
                return (val & maskCMSE) >> locCMSE;
            }

            set
            {
                val = (val & ~maskCMSE) | ((value << locCMSE) & maskCMSE);
            }
        }

        private const int locCRE = 0;
        private const int szCRE = 1;
        private const ulong maskCRE = (((1UL << szCRE) - 1) << locCRE);//0x1;
        public ulong CRE
        {
            get
            {
                return (val & maskCRE);
            }

            set
            {
                // CRE is bit 0 and needs no shift; only the lowest input bit is kept.
                val = (val & ~maskCRE) | (value & maskCRE);
            }
        }
    }
}
