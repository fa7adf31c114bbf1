/*
 * Wraps the 32-bit register at offset 0x44 with three fields: bit 31, a 20-bit field at bits 10–29
 * and a 10-bit field at bits 0–9. Each field access goes to hardware through val. Setters read the
 * register, splice in their bits and write all 32 bits back, with no CSTS.RDY check.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_BPRSEL
    {
        private NVMeDevice _dev;

        public int os = 0x0044;
        public int sz = 4;
        internal uint raw;

        public CTRL_BPRSEL(NVMeDevice dev, ulong ctrlRegBase)
        {
            _dev = dev;
        }

        #region [Register Value Access]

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
        #endregion

        private const int locBPID = 31;
        private const int szBPID = 1;
        private const uint maskBPID = (((1U << szBPID) - 1) << locBPID);//0x80000000;
        public uint BPID
        {
            get
            {
                return (val & maskBPID) >> locBPID;
            }

            set
            {
                val = (val & ~maskBPID) | ((value << locBPID) & maskBPID);
            }
        }

        private const int locBPROF = 10;
        private const int szBPROF = 20;
        private const uint maskBPROF = (((1U << szBPROF) - 1) << locBPROF);//0x3FFFFC00;
        public uint BPROF
        {
            get
            {
                // Example: a register value of 0x00000C05 gives BPROF 3 (0xC00 >> 10) and BPRSZ 5.
                return (val & maskBPROF) >> locBPROF;
            }

            set
            {
                // A value wider than 20 bits is cut by the mask. Bit 30 lies outside every mask
                // here, so it is rewritten with the value just read.
                val = (val & ~maskBPROF) | ((value << locBPROF) & maskBPROF);
            }
        }

        private const int locBPRSZ = 0;
        private const int szBPRSZ = 10;
        private const uint maskBPRSZ = (((1U << szBPRSZ) - 1) << locBPRSZ);//0x3FF;
        public uint BPRSZ
        {
            get
            {
                return (val & maskBPRSZ);
            }

            set
            {
                val = (val & ~maskBPRSZ) | (value & maskBPRSZ);
            }
        }
    }
}
