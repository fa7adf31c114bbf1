using System;
using System.IO;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Wraps the 16-bit register at offset 0x02 of the PCI Express capability. Every access goes to
    /// configuration space, and nothing is cached except the last value seen in raw.
    /// </summary>
    public class PXCAP_PXCAP    // PCI Express Capabilities
    {
        // object instance base
        private NVMeDevice _dev;
        private int _capOffset;

        // internal raw storage of class value
        internal UInt16 raw;

        public PXCAP_PXCAP(NVMeDevice dev, int capOffset)
        {
            // The device is stored without a null check, so a null device only fails on the first
            // access to val.
            _dev = dev;
            _capOffset = capOffset;
        }

        // Internal state
        private UnmanagedMemoryStream ustream;

        // Section offsets and sizes
        public int os = 0x02;
        public int sz = 0x02;

        // Membership locations and sizes to get values
        private const int locIMN = 9;
        private const int szIMN = 5;
        /// <summary>
        /// The shift binds tighter than the minus here, so this is ((1 &lt;&lt; 5) - 1) &lt;&lt; 9,
        /// which is 0x3E00. The other 16-bit masks in these files are built the same way.
        /// </summary>
        private const UInt16 maskIMN = (1 << szIMN) - 1 << locIMN;

        private const int locSI = 8;
        private const int szSI = 1;
        private const UInt16 maskSI = (1 << szSI) - 1 << locSI;

        private const int locDPT = 4;
        private const int szDPT = 4;
        private const UInt16 maskDPT = (1 << szDPT) - 1 << locDPT;

        private const int locVER = 0;
        private const int szVER = 4;
        private const UInt16 maskVER = (1 << szVER) - 1 << locVER;

        /// <summary>
        /// This is the absolute configuration-space address of the register. For example, a
        /// capability at 0x70 gives 0x72.
        /// </summary>
        public int Offset { get => _capOffset + os; }

        // Structure Value used for read and write (WR)
        public UInt16 val
        {
            // Each read re-reads the hardware and refreshes raw, so two reads of val can differ.
            get
            {
                raw = _dev.hwAccess.ReadPciReg16(_capOffset + os);
                return raw;
            }
            // raw is updated before the write, so raw may hold a value the device did not accept.
            set
            {
                raw = value;
                _dev.hwAccess.WritePciReg16(_capOffset + os, raw);
            }
        }

        // Structure bit fields: (RO)|(RW?RW*)
        // Property getters and setters operate on data object instance

        //Interrupt Message Number
        public UInt16 IMN { get => (UInt16)((val & maskIMN) >> locIMN); set => val = (UInt16)((val & ~maskIMN) | ((value << locIMN) & maskIMN)); }

        //Slot Implemented
        public UInt16 SI { get => (UInt16)((val & maskSI) >> locSI); set => val = (UInt16)((val & ~maskSI) | ((value << locSI) & maskSI)); }

        //Device / Port Type
        public UInt16 DPT { get => (UInt16)((val & maskDPT) >> locDPT); set => val = (UInt16)((val & ~maskDPT) | ((value << locDPT) & maskDPT)); }

        //Capability Version
        public UInt16 VER { get => (UInt16)((val & maskVER) >> locVER); set => val = (UInt16)((val & ~maskVER) | (value & maskVER)); }
    }
}
