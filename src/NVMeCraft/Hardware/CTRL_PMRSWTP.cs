/*
 * Splits the 32-bit controller register at offset 0xE10 into a 24-bit field in bits 8 to 31 and a
 * 4-bit field in bits 0 to 3. The register is read through hwAccess on every access.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_PMRSWTP
    {
        private NVMeDevice _dev;

        internal uint raw;

        private const int locPMRSWTV = 8;
        private const int szPMRSWTV = 24;
        private const uint maskPMRSWTV = 0xFFFFFF00;

        private const int locPMRSWTU = 0;
        private const int szPMRSWTU = 4;
        private const uint maskPMRSWTU = 0x0F;

        public CTRL_PMRSWTP(NVMeDevice dev, ulong ctrlRegBase)
        {
            _dev = dev;
        }

        public int os = 0xE10;
        public int sz = 4;

        public uint val
        {
            get { raw = _dev.hwAccess.ReadCtrlReg32(os); return raw; }
            set { raw = value; _dev.hwAccess.WriteCtrlReg32(os, raw); }
        }

        public uint PMRSWTV
        {
            get { return (val & maskPMRSWTV) >> locPMRSWTV; }
            // Example: a register value of 0x00000A05 gives PMRSWTV 0x0A and PMRSWTU 5. Bits 4 to
            // 7 belong to neither field and survive each set.
            set { val = ((val & ~maskPMRSWTV) | ((value << locPMRSWTV) & maskPMRSWTV)); }
        }

        public uint PMRSWTU
        {
            get { return (val & maskPMRSWTU) >> locPMRSWTU; }
            set { val = ((val & ~maskPMRSWTU) | ((value << locPMRSWTU) & maskPMRSWTU)); }
        }
    }
}
