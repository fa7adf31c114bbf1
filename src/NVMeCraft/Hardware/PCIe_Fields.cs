/*
 * Register wrappers for fixed header bytes at 0x34, 0x3C, 0x3E and 0x3F, and for the
 * power-management capability. The header classes set absolute offsets in their constructors and
 * also wrap a caller-given memory block in an UnmanagedMemoryStream, while val goes through
 * hwAccess. PMCAP, like the MSI wrappers, builds three register objects that share a capability
 * offset and sit at os 0, 2 and 4. Every field property recomputes from a fresh val read, and
 * every field set writes the whole register back.
 */
using Zalmetra.Core.Hardware;
using System;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// One-byte register at 0x34. CP covers all 8 bits and equals val.
    /// </summary>
    public unsafe class PCIe_CAP
    {
        NVMeDevice _dev;
        internal byte raw;
        public System.IO.UnmanagedMemoryStream ustream;

        #region fields

        #region Capabilities Pointer
        const int locCP = 0;
        const int szCP = 8;
        const byte maskCP = 0xff;
        #endregion

        #endregion fields


        public PCIe_CAP(NVMeDevice dev, nuint p, int size)
        {
            os = 0x34;
            sz = 1;
            _dev = dev;
            // The stream spans size bytes from p, with length and capacity both size, opened
            // read-write. val does not go through it.
            ustream = new System.IO.UnmanagedMemoryStream((byte*)p, size, size, System.IO.FileAccess.ReadWrite);
        }

        public int os, sz; // offset & size in bytes            
        public byte val
        {
            // Unlike the 16- and 32-bit wrappers, this getter never updates raw.
            get { return _dev.hwAccess.ReadPciReg8(os); }
            set { _dev.hwAccess.WritePciReg8(os, value); }
        }
        #region Capabilities Pointer
        public byte CP { get { return (byte)(val & maskCP); } set { val = (byte)((val & ~maskCP) | (value & maskCP)); } }
        #endregion


    };

    /// <summary>
    /// Exposes the 16 bits at 0x3C, with the pin byte high and the line byte low.
    /// </summary>
    public unsafe class PCIe_INTR
    {
        NVMeDevice _dev;
        internal ushort raw;
        public System.IO.UnmanagedMemoryStream ustream;

        #region fields

        #region Interrupt Pin
        const int locIPIN = 8;
        const int szIPIN = 8;
        const UInt16 maskIPIN = 0xff00;
        #endregion

        #region Interrupt Line
        const int locILINE = 0;
        const int szILINE = 8;
        const UInt16 maskILINE = 0xff;
        #endregion

        #endregion fields

        public PCIe_INTR(NVMeDevice dev, nuint p, int size)
        {
            os = 0x3C;
            sz = 2;
            _dev = dev;
            ustream = new System.IO.UnmanagedMemoryStream((byte*)p, size, size, System.IO.FileAccess.ReadWrite);
        }


        public int os, sz; // offset & size in bytes
        
        /// <summary>
        /// Accesses the full dword at 0x3C and presents only its low half.
        /// </summary>
        public ushort val
        {
            get
            {
                // The cast drops bits 31:16, so dword 0x12340110 yields 0x0110.
                raw = (ushort)_dev.hwAccess.ReadPciReg32(os); return raw;
            }
            set
            {
                // The setter reads the whole dword again and keeps bits 31:16, so the bytes at
                // 0x3E and 0x3F (wrapped by PCIe_MGNT and PCIe_MLAT) are written back unchanged.
                // With regVal 0x12340110 and value 0x010B, it writes 0x1234010B.
                UInt32 regVal = _dev.hwAccess.ReadPciReg32(os);
                regVal = (regVal & 0xffff0000) | value;
                _dev.hwAccess.WritePciReg32(os, regVal);
            }
        }
        #region Interrupt Pin
        /// <summary>
        /// Val 0x0110 gives IPIN 1 and ILINE 0x10. A field set costs two dword reads, one in the
        /// val getter and one in the setter, then one write.
        /// </summary>
        public ushort IPIN { get { return (ushort)((val & maskIPIN) >> locIPIN); } set { val = (ushort)((val & ~maskIPIN) | ((value << locIPIN) & maskIPIN)); } }
        #endregion
        #region Interrupt Line
        /// <summary>
        /// Setting ILINE = 0x0B on 0x0110 computes 0x010B and leaves IPIN at 1.
        /// </summary>
        public ushort ILINE { get { return (ushort)(val & maskILINE); } set { val = (ushort)((val & ~maskILINE) | (value & maskILINE)); } }
        #endregion
    };

    /// <summary>
    /// Single byte at 0x3E, which is also byte 2 of the dword that PCIe_INTR.val rewrites.
    /// </summary>
    public unsafe class PCIe_MGNT
    {
        NVMeDevice _dev;
        internal byte raw;
        public System.IO.UnmanagedMemoryStream ustream;

        #region fields

        #region Minimum Grant
        const int locGNT = 0;
        const int szGNT = 8;
        const byte maskGNT = 0xff;
        #endregion

        #endregion fields

        public PCIe_MGNT(NVMeDevice dev, nuint p, int size)
        {
            os = 0x3E;
            sz = 1;
            _dev = dev;
            ustream = new System.IO.UnmanagedMemoryStream((byte*)p, size, size, System.IO.FileAccess.ReadWrite);
        }

        public int os, sz; // offset & size in bytes
        
        public byte val
        {
            get
            {
                return _dev.hwAccess.ReadPciReg8(os);
            }
            set
            {
                _dev.hwAccess.WritePciReg8(os, value);
            }
        }
        #region Minimum Grant
        /// <summary>
        /// The mask covers the whole byte, so GNT equals val.
        /// </summary>
        public byte GNT { get { return (byte)(val & maskGNT); } set { val = (byte)((val & ~maskGNT) | (value & maskGNT)); } }
        #endregion

    };

    /// <summary>
    /// Single byte at 0x3F, which is also the top byte of the dword at 0x3C.
    /// </summary>
    public unsafe class PCIe_MLAT
    {
        NVMeDevice _dev;
        internal byte raw;
        public System.IO.UnmanagedMemoryStream ustream;
        #region fields

        #region Maximum Latency
        const int locLAT = 0;
        const int szLAT = 8;
        const byte maskLAT = 0xff;
        #endregion

        #endregion fields


        public PCIe_MLAT(NVMeDevice dev, nuint p, int size)
        {
            os = 0x3F;
            sz = 1;
            _dev = dev;
            ustream = new System.IO.UnmanagedMemoryStream((byte*)p, size, size, System.IO.FileAccess.ReadWrite);
        }

        public int os, sz; // offset & size in bytes
        
        public byte val
        {
            get
            {
                return _dev.hwAccess.ReadPciReg8(os);
            }
            set
            {
                _dev.hwAccess.WritePciReg8(os, value);
            }
        }
        #region Maximum Latency
        /// <summary>
        /// The mask covers the whole byte, so LAT equals val.
        /// </summary>
        public byte LAT { get { return (byte)(val & maskLAT); } set { val = (byte)((val & ~maskLAT) | (value & maskLAT)); } }
        #endregion

    };
    /// <summary>
    /// First register of the power-management capability. os is never assigned, so it is 0.
    /// </summary>
    public class PMCAP_PID
    {
        NVMeDevice _dev;
        public int os;
        int _capOffset;
        internal UInt16 raw;
        #region Next Pointer
        const ushort locNEXT = 8;
        const ushort szNEXT = 8;
        const ushort maskNEXT = 0xff00;
        #endregion
        #region Capability ID
        const ushort locCID = 0;
        const ushort szCID = 8;
        const ushort maskCID = 0x00ff;

        #endregion


        public int sz = 2;

        public PMCAP_PID(NVMeDevice dev, int capOffset)
        {
            _dev = dev;
            _capOffset = capOffset;
        }

        public int Offset
        {
            get
            {
                return _capOffset + os;
            }
        }
        public UInt16 val
        {
            get { raw = _dev.hwAccess.ReadPciReg16(_capOffset + os); return raw; }
            // Unlike the MSI wrappers, this setter leaves raw alone, so raw reflects only the last
            // get.
            set { _dev.hwAccess.WritePciReg16(_capOffset + os, value); }
        }
        #region Next Pointer
        /// <summary>
        /// With val 0x4801, NEXT is 0x48 and CID is 0x01. A field set rewrites the other byte as
        /// just read.
        /// </summary>
        public UInt16 NEXT { get { return (UInt16)((val & maskNEXT) >> locNEXT); } set { val = (UInt16)((val & ~maskNEXT) | ((value << locNEXT) & maskNEXT)); } }
        #endregion
        #region Capability ID
        public UInt16 CID { get { return (UInt16)(val & maskCID); } set { val = (UInt16)((val & ~maskCID) | (value & maskCID)); } }

        #endregion
    };
    /// <summary>
    /// Capabilities register at capability offset + 2.
    /// </summary>
    public class PMCAP_PC
    {
        NVMeDevice _dev;
        int _capOffset;
        internal UInt16 raw;
        public int os = 0x02;
        #region PME_Support
        const UInt16 locPSUP = 11;
        const UInt16 szPSUP = 5;
        const UInt16 maskPSUP = 0xf800;
        #endregion
        #region D2_Support
        const UInt16 locD2S = 10;
        const UInt16 szD2S = 1;
        const UInt16 maskD2S = 0x400;
        #endregion
        #region D1_Support
        const UInt16 locD1S = 9;
        const UInt16 szD1S = 1;
        const UInt16 maskD1S = 0x200;
        #endregion
        #region PME_Clock
        const UInt16 locAUXC = 6;
        const UInt16 szAUXC = 3;
        const UInt16 maskAUXC = 0x1c0;
        #endregion
        #region Device_Specific_Initialization
        const UInt16 locDSI = 5;
        const UInt16 szDSI = 1;
        const UInt16 maskDSI = 0x20;
        #endregion
        #region PME_Capable
        const UInt16 locPMEC = 3;
        const UInt16 szPMEC = 1;
        const UInt16 maskPMEC = 0x08;
        #endregion
        #region Version
        const UInt16 locVS = 0;
        const UInt16 szVS = 3;
        const UInt16 maskVS = 0x07;
        #endregion

        public int sz = 2;
        

        public PMCAP_PC(NVMeDevice dev, int capOffset)
        {
            _dev = dev;
            _capOffset = capOffset;
        }

        public int Offset
        {
            get
            {
                return _capOffset + os;
            }

        }
        public UInt16 val
        {
            get { raw = _dev.hwAccess.ReadPciReg16(_capOffset + os); return raw; }
            set { _dev.hwAccess.WritePciReg16(_capOffset + os, value); }
        }
        #region PME_Support
        /// <summary>
        /// Five bits at 15:11. With val 0xC803, PSUP is 0xC800 &gt;&gt; 11 = 0x19. D2S and D1S are
        /// 0, and VS is 3.
        /// </summary>
        public UInt16 PSUP { get { return (UInt16)((val & maskPSUP) >> locPSUP); } set { val = (UInt16)((val & ~maskPSUP) | ((value << locPSUP) & maskPSUP)); } }
        #endregion
        #region D2_Support
        public UInt16 D2S { get { return (UInt16)((val & maskD2S) >> locD2S); } set { val = (UInt16)((val & ~maskD2S) | ((value << locD2S) & maskD2S)); } }
        #endregion
        #region D1_Support
        public UInt16 D1S { get { return (UInt16)((val & maskD1S) >> locD1S); } set { val = (UInt16)((val & ~maskD1S) | ((value << locD1S) & maskD1S)); } }
        #endregion
        #region PME_Clock
        /// <summary>
        /// Three bits at 8:6 (mask 0x1c0). Value 8 shifts to 0x200, which the mask removes, so it
        /// stores 0.
        /// </summary>
        public UInt16 AUXC { get { return (UInt16)((val & maskAUXC) >> locAUXC); } set { val = (UInt16)((val & ~maskAUXC) | ((value << locAUXC) & maskAUXC)); } }
        #endregion
        #region Device_Specific_Initialization
        public UInt16 DSI { get { return (UInt16)((val & maskDSI) >> locDSI); } set { val = (UInt16)((val & ~maskDSI) | ((value << locDSI) & maskDSI)); } }
        #endregion
        #region PME_Capable
        public UInt16 PMEC { get { return (UInt16)((val & maskPMEC) >> locPMEC); } set { val = (UInt16)((val & ~maskPMEC) | ((value << locPMEC) & maskPMEC)); } }
        #endregion
        #region Version
        /// <summary>
        /// Bits 2:0, no shift; value 9 stores 1.
        /// </summary>
        public UInt16 VS { get { return (UInt16)(val & maskVS); } set { val = (UInt16)((val & ~maskVS) | (value & maskVS)); } }
        #endregion
    };
    /// <summary>
    /// Control/status register at capability offset + 4.
    /// </summary>
    public class PMCAP_PMCS
    {
        NVMeDevice _dev;
        int _capOffset;
        internal UInt16 raw;
        public int os = 0x04;
        #region PME_Status
        const UInt16 locPMES = 15;
        const UInt16 szPMES = 1;
        const UInt16 maskPMES = 0x8000;
        #endregion
        #region Data_Scale
        const UInt16 locDSC = 13;
        const UInt16 szDSC = 2;
        const UInt16 maskDSC = 0x6000;
        #endregion
        #region Data_Select
        const UInt16 locDSE = 9;
        const UInt16 szDSE = 4;
        const UInt16 maskDSE = 0x1e00;
        #endregion
        #region PME_Enable
        const UInt16 locPMEE = 8;
        const UInt16 szPMEE = 1;
        const UInt16 maskPMEE = 0x0100;
        #endregion
        #region No_Soft_Reset
        const UInt16 locNSFRST = 3;
        const UInt16 szNSFRST = 1;
        const UInt16 maskNSFRST = 0x08;
        #endregion
        #region Power_State
        const UInt16 locPS = 0;
        const UInt16 szPS = 2;
        const UInt16 maskPS = 0x03;
        #endregion
        public int sz = 2;
        

        public PMCAP_PMCS(NVMeDevice dev, int capOffset)
        {
            _dev = dev;
            _capOffset = capOffset;
        }

        public int Offset
        {
            get
            {
                return _capOffset + os;
            }

        }
        public UInt16 val
        {
            get { raw = _dev.hwAccess.ReadPciReg16(_capOffset + os); return raw; }
            set { _dev.hwAccess.WritePciReg16(_capOffset + os, value); }
        }
        #region PME_Status
        /// <summary>
        /// Every setter in this class writes all other bits back as just read, PMES in bit 15
        /// included.
        /// </summary>
        public UInt16 PMES { get { return (UInt16)((val & maskPMES) >> locPMES); } set { val = (UInt16)((val & ~maskPMES) | ((value << locPMES) & maskPMES)); } }
        #endregion
        #region Data_Scale
        /// <summary>
        /// DSC takes bits 14:13. Val 0x6000 gives 3.
        /// </summary>
        public UInt16 DSC { get { return (UInt16)((val & maskDSC) >> locDSC); } set { val = (UInt16)((val & ~maskDSC) | ((value << locDSC) & maskDSC)); } }
        #endregion
        #region Data_Select
        /// <summary>
        /// DSE takes bits 12:9. Val 0x1e00 gives 15.
        /// </summary>
        public UInt16 DSE { get { return (UInt16)((val & maskDSE) >> locDSE); } set { val = (UInt16)((val & ~maskDSE) | ((value << locDSE) & maskDSE)); } }
        #endregion
        #region PME_Enable
        public UInt16 PMEE { get { return (UInt16)((val & maskPMEE) >> locPMEE); } set { val = (UInt16)((val & ~maskPMEE) | ((value << locPMEE) & maskPMEE)); } }
        #endregion
        #region No_Soft_Reset
        public UInt16 NSFRST { get { return (UInt16)((val & maskNSFRST) >> locNSFRST); } set { val = (UInt16)((val & ~maskNSFRST) | ((value << locNSFRST) & maskNSFRST)); } }
        #endregion
        #region Power_State
        /// <summary>
        /// Bits 1:0. Setting PS = 3 on 0x0008 writes (0x0008 &amp; ~3) | 3 = 0x000B, keeping NSFRST
        /// set.
        /// </summary>
        public UInt16 PS { get { return (UInt16)(val & maskPS); } set { val = (UInt16)((val & ~maskPS) | (value & maskPS)); } }
        #endregion
    };

    /// <summary>
    /// Groups the three power-management register objects. _capOffset is public so callers can read
    /// the base they share.
    /// </summary>
    public class PMCAP
    {
        NVMeDevice _dev;
        public int _capOffset;
        public PMCAP_PID PID;
        public PMCAP_PC PC;
        public PMCAP_PMCS PMCS;

        /// <summary>
        /// Stores references only. The three objects add their own os of 0, 2 or 4 to capOffset on
        /// each access.
        /// </summary>
        public PMCAP(NVMeDevice dev, int capOffset, int size)
        {
            _dev = dev;
            _capOffset = capOffset;
            PID = new PMCAP_PID(_dev, _capOffset);
            PC = new PMCAP_PC(_dev, _capOffset);
            PMCS = new PMCAP_PMCS(_dev, _capOffset);
        }
    };
}
