using Zalmetra.Core.Hardware;
using System;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Accessor for the 64-bit register at offset 0x30. Writes are dropped while CSTS.RDY is 1.
    /// </summary>
    public class CTRL_ACQ
    {
        private NVMeDevice _dev;

        public int os = 0x0030;
        public int sz = 8;
        internal ulong raw;

        public CTRL_ACQ(NVMeDevice dev, ulong ctrlRegBase)
        {
            _dev = dev;
        }

        /// <summary>
        /// 64-bit access; a set performs a CSTS read before writing.
        /// </summary>
        public ulong val
        {
            get
            {
                raw = _dev.hwAccess.ReadCtrlReg64(os);
                return raw;
            }
            set
            {
                // Control Status Register 
                // When RDY (§3.1.6) is set to ‗1‘, then Host Memory Buffer (§5.15) and the Admin Queue (§3.1.9 and §3.1.10) registers become read-only
                if (_dev.controllerRegs.CSTS.RDY == 1) return;
                raw = value;
                _dev.hwAccess.WriteCtrlReg64(os, raw);
            }
        }

        private const int locACQB = 12;
        private const int szACQB = 52;
        /// <summary>
        /// 52 ones shifted by 12 = 0xFFFF_FFFF_FFFF_F000.
        /// </summary>
        private const ulong maskACQB = (((1UL << szACQB) - 1) << locACQB);//0xFFFFFFFFFFFFF000;
        public ulong ACQB
        {
            get
            {
                // Returns the address >> 12, e.g. 0x8000_0000 gives 0x80000.
                return (val & maskACQB) >> locACQB;
            }

            set
            {
                // Control Status Register 
                // When RDY (§3.1.6) is set to ‗1‘, then Host Memory Buffer (§5.15) and the Admin Queue (§3.1.9 and §3.1.10) registers become read-only
                if (_dev.controllerRegs.CSTS.RDY == 1) return;
                // value is given in 4 KiB units (address >> 12); the low 12 bits of the register
                // are preserved from the read.
                val = (val & ~maskACQB) | ((value << locACQB) & maskACQB);
            }
        }
    }
}
