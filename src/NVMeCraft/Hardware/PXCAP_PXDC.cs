/*
 * Exposes a 16-bit PCI configuration register eight bytes past a capability base of an NVMeDevice,
 * split into named bit fields. Every access goes through val, whose getter reads the register
 * through the device's hwAccess and whose setter writes it, each time caching the word in raw.
 * Field getters do one read, then mask and shift. Field setters read the register, replace only
 * their own bits and write the whole word back, so the other fields keep whatever value the
 * hardware held at that moment.
 */
using System;
using System.IO;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class PXCAP_PXDC    // Device Control
    {
        // object instance base
        private NVMeDevice _dev;
        private int _capOffset;

        // internal raw storage of class value
        internal UInt16 raw;

        public PXCAP_PXDC(NVMeDevice dev, int capOffset)
        {
            _dev = dev;
            _capOffset = capOffset;
        }

        // Internal state
        private UnmanagedMemoryStream ustream;

        // Section offsets and sizes
        public int os = 0x08;
        /// <summary>
        /// os above is a public, non-readonly field that is added to _capOffset on every access, so
        /// changing it redirects val and all fields to another register. sz gives that register's
        /// width in bytes, 2, which matches the 16-bit calls in val.
        /// </summary>
        public int sz = 0x02;

        // Membership locations and sizes to get values
        private const int locIFLR = 15;
        private const int szIFLR = 1;
        /// <summary>
        /// Shift binds more loosely than subtraction, so each mask is ((1 &lt;&lt; size) - 1)
        /// &lt;&lt; location; here 1 &lt;&lt; 15 gives 0x8000, the top bit of the word.
        /// </summary>
        private const UInt16 maskIFLR = (1 << szIFLR) - 1 << locIFLR;

        private const int locMRRS = 12;
        private const int szMRRS = 3;
        /// <summary>
        /// The MRRS mask is 7 &lt;&lt; 12 = 0x7000. Setters AND the shifted value with the mask, so
        /// input that is too wide is cut silently: setting MRRS to 9 gives 9 &lt;&lt; 12 = 0x9000,
        /// which masks to 0x1000, and the field reads back 1.
        /// </summary>
        private const UInt16 maskMRRS = (1 << szMRRS) - 1 << locMRRS;

        private const int locENS = 11;
        private const int szENS = 1;
        private const UInt16 maskENS = (1 << szENS) - 1 << locENS;

        private const int locAPPME = 10;
        private const int szAPPME = 1;
        private const UInt16 maskAPPME = (1 << szAPPME) - 1 << locAPPME;

        private const int locPFE = 9;
        private const int szPFE = 1;
        private const UInt16 maskPFE = (1 << szPFE) - 1 << locPFE;

        private const int locETE = 8;
        private const int szETE = 1;
        private const UInt16 maskETE = (1 << szETE) - 1 << locETE;

        private const int locMPS = 5;
        private const int szMPS = 3;
        private const UInt16 maskMPS = (1 << szMPS) - 1 << locMPS;

        private const int locERO = 4;
        private const int szERO = 1;
        private const UInt16 maskERO = (1 << szERO) - 1 << locERO;

        private const int locURRE = 3;
        private const int szURRE = 1;
        private const UInt16 maskURRE = (1 << szURRE) - 1 << locURRE;

        private const int locFERE = 2;
        private const int szFERE = 1;
        private const UInt16 maskFERE = (1 << szFERE) - 1 << locFERE;

        private const int locNFERE = 1;
        private const int szNFERE = 1;
        private const UInt16 maskNFERE = (1 << szNFERE) - 1 << locNFERE;

        private const int locCERE = 0;
        private const int szCERE = 1;
        /// <summary>
        /// Location 0 makes the mask 0x0001, which is why the CERE setter masks the value without
        /// shifting it.
        /// </summary>
        private const UInt16 maskCERE = (1 << szCERE) - 1 << locCERE;

        /// <summary>
        /// This is the absolute configuration-space offset val uses; with a capOffset of 0x70 it is
        /// 0x78.
        /// </summary>
        public int Offset { get => _capOffset + os; }

        // Structure Value used for read and write (WR)
        public UInt16 val
        {
            get
            {
                // Each get reads the hardware afresh, so reading two fields does two reads and may
                // see values from different moments.
                raw = _dev.hwAccess.ReadPciReg16(_capOffset + os);
                return raw;
            }
            set
            {
                // raw is set before the write, so it holds the value that was written, not what
                // the register reports afterward; the next get replaces it with the value read
                // back.
                raw = value;
                _dev.hwAccess.WritePciReg16(_capOffset + os, raw);
            }
        }

        // Structure bit fields: (RO)|(RW?RW*)
        // Property getters and setters operate on data object instance

        //Initiate Function Level Reset
        public UInt16 IFLR { get => (UInt16)((val & maskIFLR) >> locIFLR); set => val = (UInt16)((val & ~maskIFLR) | ((value << locIFLR) & maskIFLR)); }

        //Max_Read_Request_Size
        public UInt16 MRRS { get => (UInt16)((val & maskMRRS) >> locMRRS); set => val = (UInt16)((val & ~maskMRRS) | ((value << locMRRS) & maskMRRS)); }

        //Enable No Snoop
        public UInt16 ENS { get => (UInt16)((val & maskENS) >> locENS); set => val = (UInt16)((val & ~maskENS) | ((value << locENS) & maskENS)); }

        //AUX Power PM Enable
        public UInt16 APPME { get => (UInt16)((val & maskAPPME) >> locAPPME); set => val = (UInt16)((val & ~maskAPPME) | ((value << locAPPME) & maskAPPME)); }

        //Phantom Functions Enable
        public UInt16 PFE { get => (UInt16)((val & maskPFE) >> locPFE); set => val = (UInt16)((val & ~maskPFE) | ((value << locPFE) & maskPFE)); }

        //Extended Tag Field Enable
        public UInt16 ETE { get => (UInt16)((val & maskETE) >> locETE); set => val = (UInt16)((val & ~maskETE) | ((value << locETE) & maskETE)); }

        //Max_Payload_Size
        public UInt16 MPS { get => (UInt16)((val & maskMPS) >> locMPS); set => val = (UInt16)((val & ~maskMPS) | ((value << locMPS) & maskMPS)); }

        //Enable Relaxed Ordering
        public UInt16 ERO { get => (UInt16)((val & maskERO) >> locERO); set => val = (UInt16)((val & ~maskERO) | ((value << locERO) & maskERO)); }

        //Unsupported Request Reporting Enable
        public UInt16 URRE { get => (UInt16)((val & maskURRE) >> locURRE); set => val = (UInt16)((val & ~maskURRE) | ((value << locURRE) & maskURRE)); }

        //Fatal Error Reporting Enable
        public UInt16 FERE { get => (UInt16)((val & maskFERE) >> locFERE); set => val = (UInt16)((val & ~maskFERE) | ((value << locFERE) & maskFERE)); }

        //Non-Fatal Error Reporting Enable
        public UInt16 NFERE { get => (UInt16)((val & maskNFERE) >> locNFERE); set => val = (UInt16)((val & ~maskNFERE) | ((value << locNFERE) & maskNFERE)); }

        //Correctable Error Reporting Enable
        public UInt16 CERE { get => (UInt16)((val & maskCERE) >> locCERE); set => val = (UInt16)((val & ~maskCERE) | (value & maskCERE)); }
    }
}
