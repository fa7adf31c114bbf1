/*
 * Wraps the 32-bit register at offset 0x08 and splits it into a 16-bit field at bits 16–31, an
 * 8-bit field at bits 8–15 and an 8-bit field at bits 0–7. The masks are ulong, so each expression
 * widens to 64 bits and is cast back to uint.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Provides access to controller register 'VS' (4 bytes)
    /// </summary>
    public class CTRL_VS
    {
        private NVMeDevice _dev;
        public int os = 0x0008;
        public int sz = 4;
        internal uint raw;

        public CTRL_VS(NVMeDevice dev, ulong ctrlRegBase)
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

        private const int locMJR = 0x10;
        private const int szMJR = 16;
        private const ulong maskMJR = (((1UL << szMJR) - 1) << locMJR);// 0xffff0000;
        public uint MJR
        {
            get
            {
                // The cast comes before the shift, so the shift is done on a uint. Example: a
                // register value of 0x00010400 gives MJR 1, MNR 4 and TER 0.
                return (uint)(val & maskMJR) >> locMJR;
            }

            set
            {
                val = (uint)((val & ~maskMJR) | ((value << locMJR) & maskMJR));
            }
        }

        private const int locMNR = 0x08;
        private const int szMNR = 8;
        private const ulong maskMNR = (((1UL << szMNR) - 1) << locMNR);// 0xff00;
        public uint MNR
        {
            get
            {
                return (uint)(val & maskMNR) >> locMNR;
            }
            set
            {
                // Setting MNR to 3 when the register holds 0x00010400 reads it, clears bits 8–15
                // and writes 0x00010300.
                val = (uint)((val & ~maskMNR) | ((value << locMNR) & maskMNR));
            }
        }

        private const int locTER = 0;
        private const int szTER = 8;
        private const ulong maskTER = (((1UL << szTER) - 1) << locTER);//0xff;
        public uint TER
        {
            get
            {
                return (uint)(val & maskTER);
            }

            set
            {
                val = (uint)((val & ~maskTER) | (value & maskTER));
            }
        }
    }
}
