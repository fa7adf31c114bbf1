using System;
using System.IO;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Wraps the 16-bit register at offset 0x0A of the capability.
    /// </summary>
    public class PXCAP_PXDS    // Device Status
    {
        // object instance base
        private NVMeDevice _dev;
        private int _capOffset;

        // internal raw storage of class value
        internal UInt16 raw;

        public PXCAP_PXDS(NVMeDevice dev, int capOffset)
        {
            _dev = dev;
            _capOffset = capOffset;
        }

        // Internal state
        private UnmanagedMemoryStream ustream;

        // Section offsets and sizes
        public int os = 0x0A;
        public int sz = 0x02;

        // Membership locations and sizes to get values
        private const int locTP = 5;
        private const int szTP = 1;
        /// <summary>
        /// A 1-bit field at bit 5 gives the mask 0x0020.
        /// </summary>
        private const UInt16 maskTP = (1 << szTP) - 1 << locTP;

        private const int locAPD = 4;
        private const int szAPD = 1;
        private const UInt16 maskAPD = (1 << szAPD) - 1 << locAPD;

        private const int locURD = 3;
        private const int szURD = 1;
        private const UInt16 maskURD = (1 << szURD) - 1 << locURD;

        private const int locFED = 2;
        private const int szFED = 1;
        private const UInt16 maskFED = (1 << szFED) - 1 << locFED;

        private const int locNFED = 1;
        private const int szNFED = 1;
        private const UInt16 maskNFED = (1 << szNFED) - 1 << locNFED;

        private const int locCED = 0;
        private const int szCED = 1;
        /// <summary>
        /// A 1-bit field at bit 0 gives the mask 0x0001.
        /// </summary>
        private const UInt16 maskCED = (1 << szCED) - 1 << locCED;

        /// <summary>
        /// The four error-detected bits are write-one-to-clear, so the field setters write zeros
        /// there except in the field being set.
        /// </summary>
        private const UInt16 maskW1C = maskURD | maskFED | maskNFED | maskCED;

        /// <summary>
        /// This is the capability offset plus 0x0A.
        /// </summary>
        public int Offset { get => _capOffset + os; }

        // Structure Value used for read and write (WR)
        public UInt16 val
        {
            get
            {
                // A 16-bit read at the capability offset plus 0x0A. It runs on every field access.
                raw = _dev.hwAccess.ReadPciReg16(_capOffset + os);
                return raw;
            }
            set
            {
                // The setter writes all 16 bits exactly as given, including the bits of fields
                // other than the one being set.
                raw = value;
                _dev.hwAccess.WritePciReg16(_capOffset + os, raw);
            }
        }

        // Structure bit fields: (RO)|(RW?RW*)
        // Property getters and setters operate on data object instance

        //Transactions Pending
        public UInt16 TP { get => (UInt16)((val & maskTP) >> locTP); set => val = (UInt16)((val & ~maskW1C & ~maskTP) | ((value << locTP) & maskTP)); }

        //AUX Power Detected
        public UInt16 APD { get => (UInt16)((val & maskAPD) >> locAPD); set => val = (UInt16)((val & ~maskW1C & ~maskAPD) | ((value << locAPD) & maskAPD)); }

        //Unsupported Request Detected
        public UInt16 URD { get => (UInt16)((val & maskURD) >> locURD); set => val = (UInt16)((val & ~maskW1C) | ((value << locURD) & maskURD)); }

        //Fatal Error Detected
        public UInt16 FED { get => (UInt16)((val & maskFED) >> locFED); set => val = (UInt16)((val & ~maskW1C) | ((value << locFED) & maskFED)); }

        //Non-Fatal Error Detected
        public UInt16 NFED { get => (UInt16)((val & maskNFED) >> locNFED); set => val = (UInt16)((val & ~maskW1C) | ((value << locNFED) & maskNFED)); }

        //Correctable Error Detected
        public UInt16 CED { get => (UInt16)((val & maskCED) >> locCED); set => val = (UInt16)((val & ~maskW1C) | ((value << locCED) & maskCED)); }
    }
}
