/*
 * Exposes three fields of the 32-bit register at offset 0xE0C, read through hwAccess on every
 * access and written back whole on every field set.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_PMREBS
    {
        private NVMeDevice _dev;

        internal uint raw;

        private const int locPMRWBZ = 8;
        private const int szPMRWBZ = 24;
        /// <summary>
        /// Covers the upper 24 bits, 8 through 31. The getter shifts them down, so the result is at
        /// most 0xFFFFFF.
        /// </summary>
        private const uint maskPMRWBZ = 0xFFFFFF00;

        private const int locRBB = 4;
        private const int szRBB = 1;
        private const uint maskRBB = 0x10;

        private const int locPMRSZU = 0;
        private const int szPMRSZU = 4;
        private const uint maskPMRSZU = 0x0F;

        public CTRL_PMREBS(NVMeDevice dev, ulong ctrlRegBase)
        {
            _dev = dev;
        }

        public int os = 0xE0C;
        public int sz = 4;

        public uint val
        {
            get { raw = _dev.hwAccess.ReadCtrlReg32(os); return raw; }
            set { raw = value; _dev.hwAccess.WriteCtrlReg32(os, raw); }
        }

        public uint PMRWBZ
        {
            get { return (val & maskPMRWBZ) >> locPMRWBZ; }
            // Setting 0x1000000 shifts to 0x100000000, which overflows out of the 32-bit uint, so
            // the field becomes 0. Bits 5 to 7 are in no mask and are kept as read.
            set { val = ((val & ~maskPMRWBZ) | ((value << locPMRWBZ) & maskPMRWBZ)); }
        }


        public uint RBB
        {
            get { return (val & maskRBB) >> locRBB; }
            set { val = ((val & ~maskRBB) | ((value << locRBB) & maskRBB)); }
        }

        public uint PMRSZU
        {
            get { return (val & maskPMRSZU) >> locPMRSZU; }
            set { val = ((val & ~maskPMRSZU) | ((value << locPMRSZU) & maskPMRSZU)); }
        }
    }
}
