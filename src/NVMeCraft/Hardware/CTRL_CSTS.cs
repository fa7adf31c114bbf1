/*
 * Wraps the 32-bit register at offset 0x1C with five fields in bits 0–5, each reached through val,
 * which reads or writes hardware on every access. The admin-queue register wrappers read RDY
 * through the device before accepting a write. Each such write therefore costs an extra read of
 * this register.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_CSTS
    {
        private NVMeDevice _dev;
        public int os = 0x001C;
        public int sz = 4;
        internal uint raw;

        public CTRL_CSTS(NVMeDevice dev, ulong ctrlRegBase)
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

        private const int locPP = 5;
        private const int szPP = 1;
        private const uint maskPP = (((1U << szPP) - 1) << locPP);// 0x20;
        public uint PP
        {
            get
            {
                return (val & maskPP) >> locPP;
            }

            set
            {
                val = (val & ~maskPP) | ((value << locPP) & maskPP);
            }
        }
        
        private const int locNSSRO = 4;
        private const int szNSSRO = 1;
        private const uint maskNSSRO = (((1U << szNSSRO) - 1) << locNSSRO);//0x10;
        public uint NSSRO
        {
            get
            {
                return (val & maskNSSRO) >> locNSSRO;
            }

            set
            {
                val = (val & ~maskNSSRO) | ((value << locNSSRO) & maskNSSRO);
            }
        }

        private const int locSHST = 2;
        private const int szSHST = 2;
        private const uint maskSHST = (((1U << szSHST) - 1) << locSHST);//0xc;
        public uint SHST
        {
            get
            {
                // SHST is two bits at bits 2–3; a register value of 0x9 gives SHST 2 and RDY 1.
                return (val & maskSHST) >> locSHST;
            }

            set
            {
                val = (val & ~maskSHST) | ((value << locSHST) & maskSHST);
            }
        }

        private const int locCFS = 1;
        private const int szCFS = 1;
        private const uint maskCFS = (((1U << szCFS) - 1) << locCFS);//0x2;
        public uint CFS
        {
            get
            {
                return (val & maskCFS) >> locCFS;
            }

            set
            {
                val = (val & ~maskCFS) | ((value << locCFS) & maskCFS);
            }
        }

        private const int locRDY = 0;
        private const int szRDY = 1;
        private const uint maskRDY = (((1U << szRDY) - 1) << locRDY);//0x1;
        public uint RDY
        {
            get
            {
                // RDY is bit 0 and needs no shift, so it returns 0 or 1; the AQA, ASQ and ACQ
                // setters compare it with 1.
                return (val & maskRDY);
            }

            set
            {
                // Like the other setters, this one reads the register, changes only its bit and
                // writes all 32 bits back. PP, NSSRO, SHST and CFS are therefore rewritten with
                // the values just read.
                val = (val & ~maskRDY) | (value & maskRDY);
            }
        }
    }
}
