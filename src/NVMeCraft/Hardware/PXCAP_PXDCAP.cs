using System;
using System.IO;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Wraps the 32-bit register at offset 0x04 of the capability. Each field setter does a
    /// read-modify-write of the whole register.
    /// </summary>
    public class PXCAP_PXDCAP    // Device Capabilities
    {
        // object instance base
        private NVMeDevice _dev;
        private int _capOffset;

        // internal raw storage of class value
        internal UInt32 raw;

        public PXCAP_PXDCAP(NVMeDevice dev, int capOffset)
        {
            _dev = dev;
            _capOffset = capOffset;
        }

        // Internal state
        private UnmanagedMemoryStream ustream;

        // Section offsets and sizes
        public int os = 0x04;
        public int sz = 0x04;

        // Membership locations and sizes to get values
        private const int locFLRC = 28;
        private const int szFLRC = 1;
        /// <summary>
        /// The 1U literal keeps the mask arithmetic unsigned, so it stays a valid UInt32 constant
        /// even for high bit positions.
        /// </summary>
        private const UInt32 maskFLRC = ((1U << szFLRC) - 1) << locFLRC;

        private const int locCSPLS = 26;
        private const int szCSPLS = 2;
        private const UInt32 maskCSPLS = ((1U << szCSPLS) - 1) << locCSPLS;

        private const int locCSPLV = 18;
        private const int szCSPLV = 8;
        /// <summary>
        /// An 8-bit field at bit 18 covers bits 18 to 25, which gives a mask of 0x03FC0000.
        /// </summary>
        private const UInt32 maskCSPLV = ((1U << szCSPLV) - 1) << locCSPLV;

        private const int locRER = 15;
        private const int szRER = 1;
        private const UInt32 maskRER = ((1U << szRER) - 1) << locRER;

        private const int locL1L = 9;
        private const int szL1L = 3;
        private const UInt32 maskL1L = ((1U << szL1L) - 1) << locL1L;

        private const int locL0SL = 6;
        private const int szL0SL = 3;
        private const UInt32 maskL0SL = ((1U << szL0SL) - 1) << locL0SL;

        private const int locETFS = 5;
        private const int szETFS = 1;
        private const UInt32 maskETFS = ((1U << szETFS) - 1) << locETFS;

        private const int locPFS = 3;
        private const int szPFS = 2;
        private const UInt32 maskPFS = ((1U << szPFS) - 1) << locPFS;

        private const int locMPS = 0;
        private const int szMPS = 3;
        private const UInt32 maskMPS = ((1U << szMPS) - 1) << locMPS;

        /// <summary>
        /// This is the capability offset plus 4.
        /// </summary>
        public int Offset { get => _capOffset + os; }

        // Structure Value used for read and write (WR)
        public UInt32 val
        {
            get
            {
                // A 32-bit configuration read at the capability offset plus 4. Every field getter
                // calls this again.
                raw = _dev.hwAccess.ReadPciReg32(_capOffset + os);
                return raw;
            }
            set
            {
                // Writing the whole register also writes back every other field read a moment
                // before. A field that changed between the read and the write gets overwritten.
                raw = value;
                _dev.hwAccess.WritePciReg32(_capOffset + os, raw);
            }
        }

        // Structure bit fields: (RO)|(RW?RW*)
        // Property getters and setters operate on data object instance

        //Function Level Reset Capability
        public UInt32 FLRC { get => (val & maskFLRC) >> locFLRC; set => val = (val & ~maskFLRC) | ((value << locFLRC) & maskFLRC); }

        //Captured Slot Power Limit Scale
        public UInt32 CSPLS { get => (val & maskCSPLS) >> locCSPLS; set => val = (val & ~maskCSPLS) | ((value << locCSPLS) & maskCSPLS); }

        //Captured Slot Power Limit Value
        public UInt32 CSPLV { get => (val & maskCSPLV) >> locCSPLV; set => val = (val & ~maskCSPLV) | ((value << locCSPLV) & maskCSPLV); }

        //Role-Based Error Reporting
        public UInt32 RER { get => (val & maskRER) >> locRER; set => val = (val & ~maskRER) | ((value << locRER) & maskRER); }

        //Endpoint L1s Acceptable Latency
        public UInt32 L1L { get => (val & maskL1L) >> locL1L; set => val = (val & ~maskL1L) | ((value << locL1L) & maskL1L); }

        //Endpoint L0s Acceptable Latency
        public UInt32 L0SL { get => (val & maskL0SL) >> locL0SL; set => val = (val & ~maskL0SL) | ((value << locL0SL) & maskL0SL); }

        //Extended Tag Field Supported
        public UInt32 ETFS { get => (val & maskETFS) >> locETFS; set => val = (val & ~maskETFS) | ((value << locETFS) & maskETFS); }

        //Phantom Functions Supported
        public UInt32 PFS { get => (val & maskPFS) >> locPFS; set => val = (val & ~maskPFS) | ((value << locPFS) & maskPFS); }

        //Max_Payload Size Supported
        public UInt32 MPS { get => (val & maskMPS) >> locMPS; set => val = (val & ~maskMPS) | ((value << locMPS) & maskMPS); }
    }
}
