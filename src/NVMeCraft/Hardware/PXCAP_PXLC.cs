using System;
using System.IO;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Wraps the 16-bit register at offset 0x10 of the capability.
    /// </summary>
    public class PXCAP_PXLC    // Link Control
    {
        // object instance base
        private NVMeDevice _dev;
        private int _capOffset;

        // internal raw storage of class value
        internal UInt16 raw;

        public PXCAP_PXLC(NVMeDevice dev, int capOffset)
        {
            _dev = dev;
            _capOffset = capOffset;
        }

        // Internal state
        private UnmanagedMemoryStream ustream;

        // Section offsets and sizes
        public int os = 0x10;
        public int sz = 0x02;

        // Membership locations and sizes to get values
        private const int locHAWD = 9;
        private const int szHAWD = 1;
        /// <summary>
        /// A 1-bit field at bit 9 gives the mask 0x0200.
        /// </summary>
        private const UInt16 maskHAWD = (1 << szHAWD) - 1 << locHAWD;

        private const int locECPM = 8;
        private const int szECPM = 1;
        private const UInt16 maskECPM = (1 << szECPM) - 1 << locECPM;

        private const int locES = 7;
        private const int szES = 1;
        private const UInt16 maskES = (1 << szES) - 1 << locES;

        private const int locCCC = 6;
        private const int szCCC = 1;
        private const UInt16 maskCCC = (1 << szCCC) - 1 << locCCC;

        private const int locRCB = 3;
        private const int szRCB = 1;
        private const UInt16 maskRCB = (1 << szRCB) - 1 << locRCB;

        private const int locASPMC = 0;
        private const int szASPMC = 2;
        /// <summary>
        /// A 2-bit field at bit 0 gives the mask 0x0003.
        /// </summary>
        private const UInt16 maskASPMC = (1 << szASPMC) - 1 << locASPMC;

        /// <summary>
        /// This is the capability offset plus 0x10.
        /// </summary>
        public int Offset { get => _capOffset + os; }

        // Structure Value used for read and write (WR)
        public UInt16 val
        {
            get
            {
                // A 16-bit read at the capability offset plus 0x10. It runs on every field access.
                raw = _dev.hwAccess.ReadPciReg16(_capOffset + os);
                return raw;
            }
            set
            {
                // Each field setter writes back the full register, carrying along the current
                // value of every other field.
                raw = value;
                _dev.hwAccess.WritePciReg16(_capOffset + os, raw);
            }
        }

        // Structure bit fields: (RO)|(RW?RW*)
        // Property getters and setters operate on data object instance

        //Hardware Autonomous Width Disable
        public UInt16 HAWD { get => (UInt16)((val & maskHAWD) >> locHAWD); set => val = (UInt16)((val & ~maskHAWD) | ((value << locHAWD) & maskHAWD)); }

        //Enable Clock Power Management
        public UInt16 ECPM { get => (UInt16)((val & maskECPM) >> locECPM); set => val = (UInt16)((val & ~maskECPM) | ((value << locECPM) & maskECPM)); }

        //Extended Synch
        public UInt16 ES { get => (UInt16)((val & maskES) >> locES); set => val = (UInt16)((val & ~maskES) | ((value << locES) & maskES)); }

        //Common Clock Configuration
        public UInt16 CCC { get => (UInt16)((val & maskCCC) >> locCCC); set => val = (UInt16)((val & ~maskCCC) | ((value << locCCC) & maskCCC)); }

        //Read Completion Boundary
        public UInt16 RCB { get => (UInt16)((val & maskRCB) >> locRCB); set => val = (UInt16)((val & ~maskRCB) | ((value << locRCB) & maskRCB)); }

        //ASPM Control
        public UInt16 ASPMC { get => (UInt16)((val & maskASPMC) >> locASPMC); set => val = (UInt16)((val & ~maskASPMC) | ((value << locASPMC) & maskASPMC)); }
    }
}
