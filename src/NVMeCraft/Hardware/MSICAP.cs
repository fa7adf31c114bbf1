/*
 * Exposes a device's MSI capability as seven register objects, each at a fixed offset from the
 * capability's start. MSICAP builds all of them from one NVMeDevice and one capability offset, so
 * they share a base and differ only in os. Nothing is cached between calls. Every val get reads
 * the register through the device's hwAccess, and every set writes it. Each bit-field property is
 * a mask-and-shift over val, so writing one field reads the whole register and then writes the
 * whole register back.
 */
using Zalmetra.Core.Hardware;
using System;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// First register of the capability: the next-pointer byte in bits 15:8 and the capability ID
    /// byte in bits 7:0.
    /// </summary>
    public class MSICAP_MID
    {
        NVMeDevice _dev;
        int _capOffset;
        /// <summary>
        /// os is never assigned, so it stays 0 and this register sits at the capability offset
        /// itself.
        /// </summary>
        public int os;
        /// <summary>
        /// Holds the last value read or written through val; later reads go to hardware again
        /// rather than using it.
        /// </summary>
        internal UInt16 raw;

        #region fields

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

        #endregion fields

        public int sz = 2;

        public MSICAP_MID(NVMeDevice dev, int capOffset)
        {
            _dev = dev;
            _capOffset = capOffset;
        }

        /// <summary>
        /// Gives the same address that val passes to hwAccess, capOffset + os, so callers can
        /// report where a field lives.
        /// </summary>
        public int Offset
        {
            get
            {
                return _capOffset + os;
            }
        }

        public UInt16 val
        {
            // Every get goes to hardware, so two field reads in a row each issue their own
            // register read.
            get { raw = _dev.hwAccess.ReadPciReg16(_capOffset + os); return raw; }
            set { raw = value; _dev.hwAccess.WritePciReg16(_capOffset + os, raw); }

        }
        #region Next Pointer
        /// <summary>
        /// With val 0x5011, NEXT is (0x5011 &amp; 0xff00) &gt;&gt; 8 = 0x50. Setting NEXT to 0x70
        /// writes (0x5011 &amp; ~0xff00) | 0x7000 = 0x7011, which leaves CID unchanged.
        /// </summary>
        public UInt16 NEXT { get { return (UInt16)((val & maskNEXT) >> locNEXT); } set { val = (UInt16)((val & ~maskNEXT) | ((value << locNEXT) & maskNEXT)); } }
        #endregion
        #region Capability ID
        /// <summary>
        /// CID sits at bit 0 and needs no shift. Value bits above 7 are masked off, so setting
        /// 0x1FF stores 0xFF.
        /// </summary>
        public UInt16 CID { get { return (UInt16)(val & maskCID); } set { val = (UInt16)((val & ~maskCID) | (value & maskCID)); } }

        #endregion
    };
    /// <summary>
    /// Message control register at capability offset + 2.
    /// </summary>
    public class MSICAP_MC
    {
        NVMeDevice _dev;
        int _capOffset;
        internal UInt16 raw;

        #region fields

        public int os = 0x02;
        #region Per_Vector_Masking_Capable
        const UInt16 locPVM = 8;
        const UInt16 szPVM = 1;
        const UInt16 maskPVM = 0x100;
        #endregion
        #region 64_Bit_Address_Capable
        const UInt16 locC64 = 7;
        const UInt16 szC64 = 1;
        const UInt16 maskC64 = 0x80;
        #endregion
        #region Multiple_Message_Enable
        const UInt16 locMME = 4;
        const UInt16 szMME = 3;
        const UInt16 maskMME = 0x70;
        #endregion
        #region Multiple_Message_Capable
        const UInt16 locMMC = 1;
        const UInt16 szMMC = 3;
        const UInt16 maskMMC = 0x0e;
        #endregion
        #region MSI_Enable
        const UInt16 locMSIE = 0;
        const UInt16 szMSIE = 1;
        const UInt16 maskMSIE = 0x1;
        #endregion
        private System.IO.UnmanagedMemoryStream ustream;
        #endregion fields


        public int sz = 2;

        public MSICAP_MC(NVMeDevice dev, int capOffset)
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
        #region Per_Vector_Masking_Capable
        /// <summary>
        /// Each setter here reads val, clears the field's mask bits, ORs in value shifted into
        /// place and masked, then writes the whole word. Bits outside the mask go back exactly as
        /// just read.
        /// </summary>
        public UInt16 PVM { get { return (UInt16)((val & maskPVM) >> locPVM); } set { val = (UInt16)((val & ~maskPVM) | ((value << locPVM) & maskPVM)); } }
        #endregion
        #region 64_Bit_Address_Capable
        /// <summary>
        /// Single bit 7. With val 0x008A, C64 is (0x8A &amp; 0x80) &gt;&gt; 7 = 1.
        /// </summary>
        public UInt16 C64 { get { return (UInt16)((val & maskC64) >> locC64); } set { val = (UInt16)((val & ~maskC64) | ((value << locC64) & maskC64)); } }
        #endregion
        #region Multiple_Message_Enable
        /// <summary>
        /// Three bits at 6:4. On val 0x0081, setting MME = 3 writes 0x0081 | 0x30 = 0x00B1. Setting
        /// MME = 9 shifts to 0x90, and the mask leaves 0x10, so MME silently becomes 1.
        /// </summary>
        public UInt16 MME { get { return (UInt16)((val & maskMME) >> locMME); } set { val = (UInt16)((val & ~maskMME) | ((value << locMME) & maskMME)); } }
        #endregion
        #region Multiple_Message_Capable
        /// <summary>
        /// Three bits at 3:1. With val 0x008A, MMC is (0x8A &amp; 0x0e) &gt;&gt; 1 = 5.
        /// </summary>
        public UInt16 MMC { get { return (UInt16)((val & maskMMC) >> locMMC); } set { val = (UInt16)((val & ~maskMMC) | ((value << locMMC) & maskMMC)); } }
        #endregion
        #region MSI_Enable
        /// <summary>
        /// Bit 0, so there is no shift. Value 2 masks to 0 and would clear the enable bit.
        /// </summary>
        public UInt16 MSIE { get { return (UInt16)(val & maskMSIE); } set { val = (UInt16)((val & ~maskMSIE) | (value & maskMSIE)); } }
        #endregion
    };
    /// <summary>
    /// 32-bit message address register at capability offset + 4. Bits 1:0 lie outside the field and
    /// are preserved on writes.
    /// </summary>
    public unsafe class MSICAP_MA
    {
         NVMeDevice _dev;
         int _capOffset;
         internal UInt32 raw;
        private System.IO.UnmanagedMemoryStream ustream;
        #region fields

        public int os = 0x04;
        #region Message_Address
        const int locADDR = 2;
        const int szADDR = 30;
        const UInt32 maskADDR = 0xfffffffc;
        #endregion
        #endregion fields


        public int sz = 4;

        public MSICAP_MA(NVMeDevice dev, int capOffset)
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
        #region Message_Address
        /// <summary>
        /// The getter returns the address shifted right by 2, so register 0xFEE00000 reads as
        /// 0x3FB80000. The setter expects that same shifted form: setting 0x3FB80000 stores
        /// 0xFEE00000 in bits 31:2.
        /// </summary>
        public UInt32 ADDR { get { return (val & maskADDR) >> locADDR; } set { val = (val & ~maskADDR) | ((value << locADDR) & maskADDR); } }
        #endregion
    };
    /// <summary>
    /// Upper 32 address bits at capability offset + 8.
    /// </summary>
    public unsafe class MSICAP_MUA
    {
         NVMeDevice _dev;
         int _capOffset;
         internal UInt32 raw;
        private System.IO.UnmanagedMemoryStream ustream;

        #region fields

        public int os = 0x08;
        #region Upper_Address
        const int locUADDR = 0;
        const int szUADDR = 32;
        const UInt32 maskUADDR = 0xffffffff;
        #endregion
        #endregion fields


        public int sz = 4;

        public MSICAP_MUA(NVMeDevice dev, int capOffset)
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
        #region Upper_Address
        /// <summary>
        /// The mask covers all 32 bits, so ~mask is 0. The setter does one read and then writes
        /// value unchanged.
        /// </summary>
        public UInt32 UADDR { get { return val & maskUADDR; } set { val = (val & ~maskUADDR) | (value & maskUADDR); } }
        #endregion
    };
    /// <summary>
    /// 16-bit message data at capability offset + 0x0C.
    /// </summary>
    public unsafe class MSICAP_MD
    {
        NVMeDevice _dev;
        int _capOffset;
        internal UInt16 raw;
        private System.IO.UnmanagedMemoryStream ustream;

        #region fields

        /// <summary>
        /// Offsets 0x08 through 0x14 in these classes are fixed and do not change with the C64 or
        /// PVM bits.
        /// </summary>
        public int os = 0x0c;
        #region Data
        const UInt16 locDATA = 0;
        const UInt16 szDATA = 16;
        const UInt16 maskDATA = 0xffff;
        #endregion
        #endregion fields


        public int sz = 2;

        public MSICAP_MD(NVMeDevice dev, int capOffset)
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
        #region Data
        /// <summary>
        /// DATA spans the whole word, so it equals val and a set writes value as given.
        /// </summary>
        public UInt16 DATA { get { return (UInt16)(val & maskDATA); } set { val = (UInt16)((val & ~maskDATA) | (value & maskDATA)); } }
        #endregion
    };
    /// <summary>
    /// 32-bit mask register at capability offset + 0x10. MASK is the entire register.
    /// </summary>
    public unsafe class MSICAP_MMASK
    {
         NVMeDevice _dev;
         int _capOffset;
         internal UInt32 raw;
        private System.IO.UnmanagedMemoryStream ustream;
        #region fields

        public int os = 0x10;
        #region Data
        const int locMASK = 0;
        const int szMASK = 32;
        const UInt32 maskMASK = 0xffffffff;
        #endregion
        #endregion fields


        public int sz = 4;

        public MSICAP_MMASK(NVMeDevice dev, int capOffset)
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
        #region Data
        public UInt32 MASK { get { return val & maskMASK; } set { val = (val & ~maskMASK) | (value & maskMASK); } }
        #endregion
    };
    /// <summary>
    /// 32-bit pending register at capability offset + 0x14. PEND is the entire register.
    /// </summary>
    public unsafe class MSICAP_MPEND
    {
         NVMeDevice _dev;
         int _capOffset;
         internal UInt32 raw;
        private System.IO.UnmanagedMemoryStream ustream;


        #region fields

        public int os = 0x14;
        #region Pending
        const int locPEND = 0;
        const int szPEND = 32;
        const UInt32 maskPEND = 0xffffffff;
        #endregion
        #endregion fields


        public int sz = 4;

        public MSICAP_MPEND(NVMeDevice dev, int capOffset)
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
        #region Pending
        public UInt32 PEND { get { return val & maskPEND; } set { val = (val & ~maskPEND) | (value & maskPEND); } }
        #endregion
    };

    /// <summary>
    /// Groups the seven register objects so callers can reach any MSI register through one
    /// instance.
    /// </summary>
    public class MSICAP
    {
        NVMeDevice _dev;
        int _capOffset;
        public MSICAP_MID MID;
        public MSICAP_MC MC;
        public MSICAP_MA MA;
        public MSICAP_MUA MUA;
        public MSICAP_MD MD;
        public MSICAP_MMASK MMASK;
        public MSICAP_MPEND MPEND;

        /// <summary>
        /// Constructing the register objects only stores the device and offset, so building an
        /// MSICAP performs no hardware access.
        /// </summary>
        public MSICAP(NVMeDevice dev, int capOffset, int size)
        {
            _dev = dev;
            _capOffset = capOffset;
            MID = new MSICAP_MID(_dev, _capOffset);
            MC = new MSICAP_MC(_dev, _capOffset);
            MA = new MSICAP_MA(_dev, _capOffset);
            MUA = new MSICAP_MUA(_dev, _capOffset);
            MD = new MSICAP_MD(_dev, _capOffset);
            MMASK = new MSICAP_MMASK(_dev, _capOffset);
            MPEND = new MSICAP_MPEND(_dev, _capOffset);

        }
    };
}
