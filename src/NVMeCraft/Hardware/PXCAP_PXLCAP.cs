/*
 * Exposes a 32-bit PCI configuration register twelve bytes past a capability base of an
 * NVMeDevice, split into eleven named bit fields. The val getter reads the register through the
 * device's hwAccess and the setter writes it, and both cache the value in raw. Each field getter
 * does one fresh read and extracts its bits with a mask and shift. Each field setter reads the
 * register, clears its own bits, ORs in the shifted and masked value, and writes all 32 bits back.
 */
using System;
using System.IO;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class PXCAP_PXLCAP    // Link Capabilities
    {
        // object instance base
        private NVMeDevice _dev;
        private int _capOffset;

        // internal raw storage of class value
        internal UInt32 raw;

        public PXCAP_PXLCAP(NVMeDevice dev, int capOffset)
        {
            _dev = dev;
            _capOffset = capOffset;
        }

        // Internal state
        private UnmanagedMemoryStream ustream;

        // Section offsets and sizes
        public int os = 0x0C;
        /// <summary>
        /// sz is the register width in bytes, 4, which matches the 32-bit ReadPciReg32 and
        /// WritePciReg32 calls in val.
        /// </summary>
        public int sz = 0x04;

        // Membership locations and sizes to get values
        private const int locPN = 24;
        private const int szPN = 8;
        /// <summary>
        /// The 1U literal keeps the mask arithmetic unsigned: ((1U &lt;&lt; 8) - 1) &lt;&lt; 24 is
        /// 0xFF000000, which in int arithmetic would reach the sign bit and not fit a UInt32
        /// constant. Setting PN to 0x1FF shifts it to 0x1FF000000, which truncates to 0xFF000000 in
        /// 32 bits, so PN reads back 0xFF.
        /// </summary>
        private const UInt32 maskPN = ((1U << szPN) - 1) << locPN;

        private const int locAOC = 22;
        private const int szAOC = 1;
        private const UInt32 maskAOC = ((1U << szAOC) - 1) << locAOC;

        private const int locLBNC = 21;
        private const int szLBNC = 1;
        private const UInt32 maskLBNC = ((1U << szLBNC) - 1) << locLBNC;

        private const int locDLLLA = 20;
        private const int szDLLLA = 1;
        private const UInt32 maskDLLLA = ((1U << szDLLLA) - 1) << locDLLLA;

        private const int locSDERC = 19;
        private const int szSDERC = 1;
        private const UInt32 maskSDERC = ((1U << szSDERC) - 1) << locSDERC;

        private const int locCPM = 18;
        private const int szCPM = 1;
        private const UInt32 maskCPM = ((1U << szCPM) - 1) << locCPM;

        private const int locL1EL = 15;
        private const int szL1EL = 3;
        private const UInt32 maskL1EL = ((1U << szL1EL) - 1) << locL1EL;

        private const int locL0SEL = 12;
        private const int szL0SEL = 3;
        private const UInt32 maskL0SEL = ((1U << szL0SEL) - 1) << locL0SEL;

        private const int locASPMS = 10;
        private const int szASPMS = 2;
        private const UInt32 maskASPMS = ((1U << szASPMS) - 1) << locASPMS;

        private const int locMLW = 4;
        private const int szMLW = 6;
        /// <summary>
        /// The MLW mask is 0x3F &lt;&lt; 4 = 0x3F0. For example, a register value of 0x00000083
        /// gives MLW = (0x83 &amp; 0x3F0) &gt;&gt; 4 = 8 and SLS = 0x83 &amp; 0xF = 3.
        /// </summary>
        private const UInt32 maskMLW = ((1U << szMLW) - 1) << locMLW;

        private const int locSLS = 0;
        private const int szSLS = 4;
        /// <summary>
        /// There are no inner parentheses here, but shift binds more loosely than subtraction, so
        /// the mask is still 0xF.
        /// </summary>
        private const UInt32 maskSLS = (1U << szSLS) - 1 << locSLS;

        public int Offset { get => _capOffset + os; }

        // Structure Value used for read and write (WR)
        public UInt32 val
        {
            get
            {
                // All operands stay UInt32, so the field getters and setters need no casts back to
                // the property type.
                raw = _dev.hwAccess.ReadPciReg32(_capOffset + os);
                return raw;
            }
            set
            {
                raw = value;
                // A field setter writes back every bit outside its field with the value its own
                // read returned just before, so a change made by the hardware between that read
                // and this write is overwritten.
                _dev.hwAccess.WritePciReg32(_capOffset + os, raw);
            }
        }

        // Structure bit fields: (RO)|(RW?RW*)
        // Property getters and setters operate on data object instance

        //Port Number
        public UInt32 PN { get => (val & maskPN) >> locPN; set => val = (val & ~maskPN) | ((value << locPN) & maskPN); }

        //ASPM Optionality Compliance
        public UInt32 AOC { get => (val & maskAOC) >> locAOC; set => val = (val & ~maskAOC) | ((value << locAOC) & maskAOC); }

        //Link Bandwidth Notification Capability
        public UInt32 LBNC { get => (val & maskLBNC) >> locLBNC; set => val = (val & ~maskLBNC) | ((value << locLBNC) & maskLBNC); }

        //Data Link Layer Link Active Reporting Capable
        public UInt32 DLLLA { get => (val & maskDLLLA) >> locDLLLA; set => val = (val & ~maskDLLLA) | ((value << locDLLLA) & maskDLLLA); }

        //Surprise Down Error Reporting Capable
        public UInt32 SDERC { get => (val & maskSDERC) >> locSDERC; set => val = (val & ~maskSDERC) | ((value << locSDERC) & maskSDERC); }

        //Clock Power Management
        public UInt32 CPM { get => (val & maskCPM) >> locCPM; set => val = (val & ~maskCPM) | ((value << locCPM) & maskCPM); }

        //L1 Exit Latency
        public UInt32 L1EL { get => (val & maskL1EL) >> locL1EL; set => val = (val & ~maskL1EL) | ((value << locL1EL) & maskL1EL); }

        //L0s Exit Latency
        public UInt32 L0SEL { get => (val & maskL0SEL) >> locL0SEL; set => val = (val & ~maskL0SEL) | ((value << locL0SEL) & maskL0SEL); }

        //ASPM Support
        public UInt32 ASPMS { get => (val & maskASPMS) >> locASPMS; set => val = (val & ~maskASPMS) | ((value << locASPMS) & maskASPMS); }

        //Maximum Link Width
        public UInt32 MLW { get => (val & maskMLW) >> locMLW; set => val = (val & ~maskMLW) | ((value << locMLW) & maskMLW); }

        //Supported Link Speeds
        public UInt32 SLS { get => (val & maskSLS) >> locSLS; set => val = (val & ~maskSLS) | ((value << locSLS) & maskSLS); }
    }
}
