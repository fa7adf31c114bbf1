/*
 * Gives bit-field access to a 32-bit controller register at offset 0xE00 through the device's
 * hwAccess. Each field getter reads the register anew via val, masks its bits and shifts them
 * down. Each setter reads the register, clears its own bits, inserts the new ones and writes the
 * whole word back, so other fields keep their current hardware values.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_PMRCAP
    {
        private NVMeDevice _dev;

        /// <summary>
        /// Holds the last value read from or written to the register by val, so it is only as fresh
        /// as the latest access.
        /// </summary>
        internal uint raw;

        private const int locCMSS = 24;
        private const int szCMSS = 1;
        private const uint maskCMSS = 0x1000000;

        private const int locPMRTO = 16;
        private const int szPMRTO = 8;
        private const uint maskPMRTO = 0xFF0000;

        private const int locPMRWBM = 10;
        private const int szPMRWBM = 4;
        private const uint maskPMRWBM = 0x3C00;


        private const int locPMRTU = 8;
        private const int szPMRTU = 2;
        /// <summary>
        /// Bits 8 and 9, matching szPMRTU = 2.
        /// </summary>
        private const uint maskPMRTU = 0x300;

        private const int locBIR = 5;
        private const int szBIR = 3;
        private const uint maskBIR = 0xE0;

        private const int locWDS = 4;
        private const int szWDS = 1;
        private const uint maskWDS = 0x10;

        private const int locRDS = 3;
        private const int szRDS = 1;
        private const uint maskRDS = 0x08;

        public CTRL_PMRCAP(NVMeDevice dev, ulong ctrlRegBase)
        {
            _dev = dev;
        }

        public int os = 0xE00;
        public int sz = 4;

        public uint val
        {
            // Reads the hardware on every get, so two property reads in a row may see different
            // values.
            get { raw = _dev.hwAccess.ReadCtrlReg32(os); return raw; }
            set { raw = value; _dev.hwAccess.WriteCtrlReg32(os, raw); }
        }

        public uint CMSS
        {
            get { return (val & maskCMSS) >> locCMSS; }
            // This is a read-modify-write. The shifted value is masked, so bits beyond the field's
            // width are dropped. For PMRTU, setting 5 gives 0x500 & 0x300 = 0x100, which stores 1.
            set { val = ((val & ~maskCMSS) | (value << locCMSS) & maskCMSS); }
        }

        public uint PMRTO
        {
            // Example: a register value of 0x00AB0000 gives (0x00AB0000 & 0xFF0000) >> 16 = 0xAB.
            get { return (val & maskPMRTO) >> locPMRTO; }
            set { val = ((val & ~maskPMRTO) | (value << locPMRTO) & maskPMRTO); }
        }

        public uint PMRWBM
        {
            get { return (val & maskPMRWBM) >> locPMRWBM; }
            set { val = ((val & ~maskPMRWBM) | (value << locPMRWBM) & maskPMRWBM); }
        }

        public uint PMRTU
        {
            get { return (val & maskPMRTU) >> locPMRTU; }
            set { val = ((val & ~maskPMRTU) | (value << locPMRTU) & maskPMRTU); }
        }

        public uint BIR
        {
            get { return (val & maskBIR) >> locBIR; }
            set { val = ((val & ~maskBIR) | (value << locBIR) & maskBIR); }
        }

        public uint WDS
        {
            get { return (val & maskWDS) >> locWDS; }
            set { val = ((val & ~maskWDS) | (value << locWDS) & maskWDS); }
        }

        public uint RDS
        {
            get { return (val & maskRDS) >> locRDS; }
            set { val = ((val & ~maskRDS) | (value << locRDS) & maskRDS); }
        }
    }
}
