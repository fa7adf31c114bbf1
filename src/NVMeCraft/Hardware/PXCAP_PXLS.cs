using System;
using System.IO;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Wraps the 16-bit register at offset 0x12 of the capability.
    /// </summary>
    public class PXCAP_PXLS    //Link Status
    {
        // object instance base
        private NVMeDevice _dev;
        private int _capOffset;

        // internal raw storage of class value
        internal UInt16 raw;

        public PXCAP_PXLS(NVMeDevice dev, int capOffset)
        {
            _dev = dev;
            _capOffset = capOffset;
        }

        // Internal state
        private UnmanagedMemoryStream ustream;

        // Section offsets and sizes
        public int os = 0x12;
        public int sz = 0x02;

        // Membership locations and sizes to get values
        private const int locSCC = 12;
        private const int szSCC = 1;
        /// <summary>
        /// A 1-bit field at bit 12 gives the mask 0x1000.
        /// </summary>
        private const UInt16 maskSCC = (1 << szSCC) - 1 << locSCC;

        private const int locNLW = 4;
        private const int szNLW = 6;
        /// <summary>
        /// A 6-bit field at bit 4 covers bits 4 to 9, which gives the mask 0x03F0.
        /// </summary>
        private const UInt16 maskNLW = (1 << szNLW) - 1 << locNLW;

        private const int locCLS = 0;
        private const int szCLS = 4;
        private const UInt16 maskCLS = (1 << szCLS) - 1 << locCLS;

        public int Offset { get => _capOffset + os; }

        // Structure Value used for read and write (WR)
        public UInt16 val
        {
            get
            {
                // A 16-bit read at the capability offset plus 0x12. It runs on every field access.
                raw = _dev.hwAccess.ReadPciReg16(_capOffset + os);
                return raw;
            }
            set
            {
                // The full 16-bit value is written, so a setter call also writes back the fields
                // it did not change.
                raw = value;
                _dev.hwAccess.WritePciReg16(_capOffset + os, raw);
            }
        }

        // Structure bit fields: (RO)|(RW?RW*)
        // Property getters and setters operate on data object instance

        //Slot Clock Configuration
        public UInt16 SCC { get => (UInt16)((val & maskSCC) >> locSCC); set => val = (UInt16)((val & ~maskSCC) | ((value << locSCC) & maskSCC)); }

        //Negotiated Link Width
        public UInt16 NLW { get => (UInt16)((val & maskNLW) >> locNLW); set => val = (UInt16)((val & ~maskNLW) | ((value << locNLW) & maskNLW)); }

        //Current Link Speed
        public UInt16 CLS { get => (UInt16)((val & maskCLS) >> locCLS); set => val = (UInt16)((val & ~maskCLS) | ((value << locCLS) & maskCLS)); }
    }
}
