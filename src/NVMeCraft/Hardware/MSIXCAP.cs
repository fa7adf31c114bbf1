/*
 * Models the MSI-X capability as four register objects at fixed offsets 0, 2, 4 and 8 from a
 * shared capability offset: ID, message control, table offset/BIR and PBA offset/BIR. MSIXCAP
 * builds them from one device and one offset. Every field goes through val, which calls hwAccess
 * on each access. Field setters therefore read and then rewrite the whole register.
 */
using Zalmetra.Core.Hardware;
using System;

namespace NVMeCraft.Hardware
{
    public class MSIXCAP_MXID
    {
        NVMeDevice _dev;
        int _capOffset;
        /// <summary>
        /// Left unassigned, so os is 0 and the ID register is at the capability offset.
        /// </summary>
        public int os;
        internal UInt16 raw;

        #region fields
        #region Next Pointer
        const int locNEXT = 8;
        const int szNEXT = 8;
        const UInt16 maskNEXT = 0xff00;
        #endregion
        #region Capability ID
        const int locCID = 0;
        const int szCID = 8;
        const UInt16 maskCID = 0x00ff;
        #endregion

        #endregion fields

        public int sz = 2;

        public MSIXCAP_MXID(NVMeDevice dev, int capOffset)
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
            // Reads the 16-bit register fresh on every access; raw records what was seen.
            get { raw = _dev.hwAccess.ReadPciReg16(_capOffset + os); return raw; }
            set { raw = value; _dev.hwAccess.WritePciReg16(_capOffset + os, raw); }

        }
        #region Next Pointer
        /// <summary>
        /// With val 0x6011, NEXT is 0x60 and CID is 0x11. Setting either field writes back the
        /// other byte unchanged.
        /// </summary>
        public UInt16 NEXT { get { return (UInt16)((val & maskNEXT) >> locNEXT); } set { val = (UInt16)((val & ~maskNEXT) | ((value << locNEXT) & maskNEXT)); } }
        #endregion
        #region Capability ID
        public UInt16 CID { get { return (UInt16)(val & maskCID); } set { val = (UInt16)((val & ~maskCID) | (value & maskCID)); } }
        #endregion
    };
    /// <summary>
    /// Message control at capability offset + 2: bit 15 MXE, bit 14 FM, bits 10:0 TS.
    /// </summary>
    public class MSIXCAP_MXC
    {
        NVMeDevice _dev;
        int _capOffset;

        internal UInt16 raw;
        public int os = 2;

        #region fields
        #region MSI_X_Enable
        const int locMXE = 15;
        const int szMXE = 1;
        const UInt16 maskMXE = 0x8000;
        #endregion
        #region Function_Mask
        const int locFM = 14;
        const int szFM = 1;
        const UInt16 maskFM = 0x4000;
        #endregion
        #region Table_Size
        const int locTS = 0;
        const int szTS = 11;
        const UInt16 maskTS = 0x07ff;
        #endregion
        #endregion fields


        public int sz = 2;

        public MSIXCAP_MXC(NVMeDevice dev, int capOffset)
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
            set { raw = value; _dev.hwAccess.WritePciReg16(_capOffset + os, raw); }
        }
        #region MSI_X_Enable
        /// <summary>
        /// Value is promoted to int before the shift, so 1 becomes 0x8000 without loss. Setting MXE
        /// also writes FM and TS back as just read.
        /// </summary>
        public UInt16 MXE { get { return (UInt16)((val & maskMXE) >> locMXE); } set { val = (UInt16)((val & ~maskMXE) | ((value << locMXE) & maskMXE)); } }
        #endregion
        #region Function_Mask
        /// <summary>
        /// Same read-modify-write as MXE, on bit 14 (0x4000).
        /// </summary>
        public UInt16 FM { get { return (UInt16)((val & maskFM) >> locFM); } set { val = (UInt16)((val & ~maskFM) | ((value << locFM) & maskFM)); } }
        #endregion
        #region Table_Size
        /// <summary>
        /// Returns the raw 11-bit field with no adjustment. Val 0x801F gives 31, and bits 15 and 14
        /// are ignored.
        /// </summary>
        public UInt16 TS { get { return (UInt16)(val & maskTS); } set { val = (UInt16)((val & ~maskTS) | (value & maskTS)); } }
        #endregion
    };
    /// <summary>
    /// Table offset register at capability offset + 4. The low 3 bits hold the BIR and the rest
    /// hold the offset.
    /// </summary>
    public unsafe class MSIXCAP_MTAB
    {
        NVMeDevice _dev;
        int _capOffset;
        internal UInt32 raw;
        public int os = 0x04;
        #region fields
        #region Table_Offset
        const int locTO = 3;
        const int szTO = 29;
        const UInt32 maskTO = 0xfffffff8;
        #endregion
        #region Table_BIR
        const int locTBIR = 0;
        const int szTBIR = 3;
        const UInt32 maskTBIR = 0x00000007;
        #endregion
        private System.IO.UnmanagedMemoryStream ustream;
        #endregion fields


        public int sz = 4;

        public MSIXCAP_MTAB(NVMeDevice dev, int capOffset)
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
        public UInt32 val
        {
            get { raw = _dev.hwAccess.ReadPciReg32(_capOffset + os); return raw; }
            set { raw = value; _dev.hwAccess.WritePciReg32(_capOffset + os, raw); }
        }
        #region Table_Offset
        /// <summary>
        /// The getter drops the 3 BIR bits, giving the offset in 8-byte units. With val 0x00002004,
        /// TO is 0x2000 &gt;&gt; 3 = 0x400 (byte offset 0x2000). The setter takes the same units
        /// and shifts them back left by 3.
        /// </summary>
        public UInt32 TO { get { return (val & maskTO) >> locTO; } set { val = (val & ~maskTO) | ((value << locTO) & maskTO); } }
        #endregion
        #region Table_BIR
        /// <summary>
        /// With val 0x00002004, TBIR is 0x2004 &amp; 7 = 4. Values above 7 are cut to their low 3
        /// bits.
        /// </summary>
        public UInt32 TBIR { get { return val & maskTBIR; } set { val = (val & ~maskTBIR) | (value & maskTBIR); } }
        #endregion
    };
    /// <summary>
    /// PBA register at capability offset + 8, laid out like the table register.
    /// </summary>
    public unsafe class MSIXCAP_MPBA
    {
         NVMeDevice _dev;
         int _capOffset;
         internal UInt32 raw;
        public int os = 0x08;
        #region fields
        #region PBA_Offset
        const int locPBAO = 3;
        const int szPBAO = 29;
        const UInt32 maskPBAO = 0xfffffff8;
        #endregion
        #region PBA_BIR
        const int locPBIR = 0;
        const int szPBIR = 3;
        const UInt32 maskPBIR = 0x00000007;
        #endregion
        #endregion fields
        private System.IO.UnmanagedMemoryStream ustream;

        public int sz = 4;

        public MSIXCAP_MPBA(NVMeDevice dev, int capOffset)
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
        public UInt32 val
        {
            get { raw = _dev.hwAccess.ReadPciReg32(_capOffset + os); return raw; }
            set { raw = value; _dev.hwAccess.WritePciReg32(_capOffset + os, raw); }
        }
        #region PBA_Offset
        /// <summary>
        /// Same units as TO. Val 0x00003002 gives PBAO 0x600 (byte offset 0x3000) and PBIR 2.
        /// </summary>
        public UInt32 PBAO { get { return (val & maskPBAO) >> locPBAO; } set { val = (val & ~maskPBAO) | ((value << locPBAO) & maskPBAO); } }
        #endregion
        #region PBA_BIR
        public UInt32 PBIR { get { return val & maskPBIR; } set { val = (val & ~maskPBIR) | (value & maskPBIR); } }
        #endregion
    };

    /// <summary>
    /// Holds the four MSI-X register objects for one capability instance.
    /// </summary>
    public class MSIXCAP
    {
        NVMeDevice _dev;
        int _capOffset;

        public MSIXCAP_MXID MXID;
        public MSIXCAP_MXC MXC;
        public MSIXCAP_MTAB MTAB;
        public MSIXCAP_MPBA MPBA;

        /// <summary>
        /// Only stores references; no register is read until a field or val is accessed.
        /// </summary>
        public MSIXCAP(NVMeDevice dev, int capOffset, int size)
        {
            _dev = dev;
            _capOffset = capOffset;
            MXID = new MSIXCAP_MXID(_dev, _capOffset);
            MXC = new MSIXCAP_MXC(_dev, _capOffset);
            MTAB = new MSIXCAP_MTAB(_dev, _capOffset);
            MPBA = new MSIXCAP_MPBA(_dev, _capOffset);
        }
    };
}
