using Zalmetra.Core.Hardware;
using System;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Accessor for the 64-bit register at offset 0x28. Writes are dropped while CSTS.RDY is 1.
    /// </summary>
    public class CTRL_ASQ
    {
        private NVMeDevice _dev;

        public int os = 0x0028;
        public int sz = 8;
        internal ulong raw;

        public CTRL_ASQ(NVMeDevice dev, ulong ctrlRegBase)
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
        

        private const int locASQB = 12;
        private const int szASQB = 52;
        /// <summary>
        /// 52 ones shifted by 12 = 0xFFFF_FFFF_FFFF_F000. The low 12 bits are outside the field.
        /// </summary>
        private const ulong maskASQB = (((1UL << szASQB) - 1) << locASQB);//0xFFFFFFFFFFFFF000;
        public ulong ASQB
        {
            get
            {
                // Returns the address shifted right by 12, e.g. 0x1234_5000 gives 0x12345.
                return (val & maskASQB) >> locASQB;
            }

            set
            {
                // Control Status Register 
                // When RDY (§3.1.6) is set to ‗1‘, then Host Memory Buffer (§5.15) and the Admin Queue (§3.1.9 and §3.1.10) registers become read-only
                if (_dev.controllerRegs.CSTS.RDY == 1) return;
                // value is shifted left 12, so pass the address already shifted right by 12; bits
                // that would go above 63 are lost.
                val = (val & ~maskASQB) | ((value << locASQB) & maskASQB);
            }
        }
    }
}
