/*
 * Wraps the 32-bit register at offset 0x40 and splits it into a 1-bit field at bit 31, a 2-bit
 * field at bits 24–25 and a 15-bit field at bits 0–14. Writes here are not guarded by CSTS.RDY,
 * unlike the admin-queue registers. Each getter does its own hardware read, so reading two fields
 * takes two reads that may see different values.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_BPINFO
    {
        private NVMeDevice _dev;
        public int os = 0x0040;
        public int sz = 4;
        internal uint raw;

        public CTRL_BPINFO(NVMeDevice dev, ulong ctrlRegBase)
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

        private const int locABPID = 31;
        private const int szABPID = 1;
        private const uint maskABPID = (((1U << szABPID) - 1) << locABPID);//0x80000000;
        public uint ABPID
        {
            get
            {
                return (val & maskABPID) >> locABPID;
            }

            set
            {
                // Bit 31 is the top bit of a uint, so a value of 1 shifted into place gives
                // 0x80000000. Any larger value is cut to its low bit by the mask.
                val = (val & ~maskABPID) | ((value << locABPID) & maskABPID);
            }
        }

        private const int locBRS = 24;
        private const int szBRS = 2;
        private const uint maskBRS = (((1U << szBRS) - 1) << locBRS);//0x3000000;
        public uint BRS
        {
            get
            {
                return (val & maskBRS) >> locBRS;
            }

            set
            {
                val = (val & ~maskBRS) | ((value << locBRS) & maskBRS);
            }
        }

        private const int locBPSZ = 0;
        private const int szBPSZ = 15;
        private const uint maskBPSZ = (((1U << szBPSZ) - 1) << locBPSZ);//0x7fff;
        public uint BPSZ
        {
            get
            {
                return (val & maskBPSZ);
            }

            set
            {
                // Each field setter reads the whole register, replaces only its own bits and
                // writes all 32 bits back. Bits 15–23 and 26–30 are therefore rewritten with
                // whatever was just read.
                val = (val & ~maskBPSZ) | (value & maskBPSZ);
            }
        }
    }
}
