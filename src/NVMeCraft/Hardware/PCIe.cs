/*
 * Wraps the fields of a PCI configuration header with one class per register, each tied to a byte
 * offset os that most constructors set. Every read or write of a class's val goes through the
 * owning device's hwAccess register calls, so each field getter does a fresh hardware read and
 * each field setter does a read followed by a write. Field accessors isolate bits with a mask and
 * shift by a loc constant, and setters rebuild the word by clearing the field's mask and OR-ing in
 * the shifted new value. CMD, STS and CC share a dword with neighbouring registers, so they access
 * the whole dword and splice in only their own part. Every class also builds an
 * UnmanagedMemoryStream over the base pointer and size its constructor receives.
 */
using Zalmetra.Core.Hardware;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Vendor and device ID dword: VID is the low 16 bits and DID the high 16 bits of the 32-bit
    /// word at os.
    /// </summary>
    public class PCIe_ID
    {
        private readonly NVMeDevice _dev;
        /// <summary>
        /// The constructor does not set this, so it stays 0 unless a caller assigns it; every read
        /// and write in this class uses it as the config offset.
        /// </summary>
        public int os;
        /// <summary>
        /// Records the last dword read or written through val; the getters always read the hardware
        /// again rather than returning it.
        /// </summary>
        internal uint raw;
        /// <summary>
        /// Stream over the memory at the constructor's pointer, opened for reading and writing,
        /// with length and capacity both equal to size.
        /// </summary>
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_ID(NVMeDevice dev, UIntPtr p, int size)
        {
            sz = 4;
            _dev = dev;
            // The pointer is reinterpreted as a byte pointer; the stream cannot check it, so size
            // must not run past the mapped region.
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }
        #region Constantes
        // default value 0
        private const int locDID = 16; // loc bits supérieur
        /// <summary>
        /// The accessors shift by loc and filter by mask, and each mask is sz one-bits shifted left
        /// by loc, so changing one of the three means changing the others to match.
        /// </summary>
        private const int szDID = 16; //nb de bits
        private const UInt64 maskDID = 0xFFFF0000; //bits du mot utiles
        private const int locVID = 0; // loc bits inférieur
        private const int szVID = 16; //nb de bits
        private const UInt64 maskVID = 0x0000FFFF; //bits du mot utiles
        #endregion
        public int sz; // taille en octets du mot
        /// <summary>
        /// Each get issues a 32-bit config read at os, and each set writes the whole dword, so
        /// changing one half without losing the other goes through DID or VID, which merge with a
        /// fresh read.
        /// </summary>
        public uint val
        {
            get 
            { 
                raw = _dev.hwAccess.ReadPciReg32(os, false);
                return raw;
            }
            set 
            {
                raw = value;
                _dev.hwAccess.WritePciReg32(os, raw, false);
            }
        }
        public UInt32 DID
        {
            get
            {
                // Example: a word 0x12345678 gives DID 0x1234, and VID gives 0x5678.
                return (UInt32)((val & maskDID) >> locDID);
            }
            set
            {
                // Read-modify-write: val is read, its DID bits are cleared and replaced by value
                // shifted up 16, then val is written; bits of value above 15 fall outside the mask
                // and are dropped.
                val = (UInt32)((val & ~maskDID) | ((value << locDID) & maskDID));
            }
        }
        public UInt32 VID
        {
            get
            {
                return (UInt32)((val & maskVID));
            }
            set
            {
                // The upper half comes from the fresh read, and bits of value above 15 are masked
                // off.
                val = (UInt32)((val & ~maskVID) | ((value) & maskVID));
            }
        }
    }

    /// <summary>
    /// Command register, the low 16 bits of the dword at offset 4; the upper half of that dword is
    /// the status register, which is why writes here must carry it along.
    /// </summary>
    public class PCIe_CMD
    {
        public event PCIe_CMD_ChangedHandler EVT_PCIe_CMD_Changed;
        public delegate void PCIe_CMD_ChangedHandler(UInt32 regVal);

        private readonly NVMeDevice _dev;
        /// <summary>
        /// Last 16-bit command value read or written through val.
        /// </summary>
        internal ushort raw;
        public UnmanagedMemoryStream ustream;
        /// <summary>
        /// Fixes os at 4, the aligned start of the shared dword; sz 2 records only the width of the
        /// command half.
        /// </summary>
        public unsafe PCIe_CMD(NVMeDevice dev, UIntPtr p, int size)
        {
            os = 4;
            sz = 2;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }
        #region Constantes
        // bit offset
        private const int locID = 10; 
        // nb bits
        private const int szID = 1; 
        // wordmask
        private const UInt16 maskID = 0x400; 
        // bit offset
        private const int locFBE = 9; 
        // nb bits
        private const int szFBE = 1; 
        // wordmask
        private const UInt16 maskFBE = 0x200; 
        // bit offset
        private const int locSEE = 8; 
        // nb bits
        private const int szSEE = 1; 
        // wordmask
        private const UInt16 maskSEE = 0x100; 
        // bit offset
        private const int locPEE = 6; 
        // nb bits
        private const int szPEE = 1; 
        // wordmask
        private const UInt16 maskPEE = 0x40; 
        // bit offset
        private const int locVGA = 5; 
        // nb bits
        private const int szVGA = 1; 
        // wordmask
        private const UInt16 maskVGA = 0x20; 
        // bit offset
        private const int locMWIE = 4; 
        // nb bits
        private const int szMWIE = 1; 
        // wordmask
        private const UInt16 maskMWIE = 0x10; 
        // bit offset
        private const int locSCE = 3; 
        // nb bits
        private const int szSCE = 1; 
        // wordmask
        private const UInt16 maskSCE = 0x8; 
        // bit offset
        private const int locBME = 2; 
        // nb bits
        private const int szBME = 1; 
        // wordmask
        private const UInt16 maskBME = 0x4; 
        // bit offset
        private const int locMSE = 1; 
        // nb bits
        private const int szMSE = 1; 
        // wordmask
        private const UInt16 maskMSE = 0x2; 
        // bit offset
        private const int locIOSE = 0; 
        // nb bits
        private const int szIOSE = 1; 
        // wordmask
        private const UInt16 maskIOSE = 0x1;
        #endregion

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public UInt16 val
        {
            get
            { 
                // The 32-bit read is truncated to its low half, dropping the status bits.
                raw = (UInt16)_dev.hwAccess.ReadPciReg32(os, false);
                return raw;
            }
            set
            {
                // Example: if the dword reads 0x80100006 and raw is 0x0406, the merge writes
                // 0x00100406: status bit 4 goes back as read, status bit 15 goes out as 0 and so
                // stays set, and the whole low half comes from raw.
                raw = value;
                //lirre sur 32 bits
                UInt32 val = _dev.hwAccess.ReadPciReg32(os, false);
                //wrmask sur les 16 bits; the status half's error bits (8, 11..15) are
                // write-one-to-clear, so zeros go back there
                val = (val & 0x06FF0000) | raw;
                //écriture 32 bits
                _dev.hwAccess.WritePciReg32(os, val, false);
            }
        }

        // ID
        public UInt16 ID
        {
            // Each getter yields 0 or 1 for its bit, read fresh through val.
            get { return (UInt16)((val & maskID) >> locID); }
            // Shift binds tighter than & and & tighter than |, so this is (val & ~mask) | ((value
            // << loc) & mask); only bit 0 of value counts, e.g. value 3 gives (3 << 10) & 0x400 =
            // 0x400.
            set { val = (UInt16)(val & ~maskID | value << locID & maskID); }
        }
        // FBE
        public UInt16 FBE
        {
            get { return (UInt16)((val & maskFBE) >> locFBE); }
            set { val = (UInt16)(val & ~maskFBE | value << locFBE & maskFBE); }
        }
        // SEE
        public UInt16 SEE
        {
            get { return (UInt16)((val & maskSEE) >> locSEE); }
            set { val = (UInt16)(val & ~maskSEE | value << locSEE & maskSEE); }
        }
        // PEE
        public UInt16 PEE
        {
            get { return (UInt16)((val & maskPEE) >> locPEE); }
            set { val = (UInt16)(val & ~maskPEE | value << locPEE & maskPEE); }
        }
        // VGA
        public UInt16 VGA
        {
            get { return (UInt16)((val & maskVGA) >> locVGA); }
            set { val = (UInt16)(val & ~maskVGA | value << locVGA & maskVGA); }
        }
        // MWIE
        public UInt16 MWIE
        {
            get { return (UInt16)((val & maskMWIE) >> locMWIE); }
            set { val = (UInt16)(val & ~maskMWIE | value << locMWIE & maskMWIE); }
        }
        // SCE
        public UInt16 SCE
        {
            get { return (UInt16)((val & maskSCE) >> locSCE); }
            set { val = (UInt16)(val & ~maskSCE | value << locSCE & maskSCE); }
        }
        // BME
        public UInt16 BME
        {
            get { return (UInt16)((val & maskBME) >> locBME); }
            // Example: with a command value of 0x0002, setting BME to 1 writes 0x0006, so MSE
            // stays set.
            set { val = (UInt16)(val & ~maskBME | value << locBME & maskBME); }
        }
        // MSE
        public UInt16 MSE
        {
            get { return (UInt16)((val & maskMSE) >> locMSE); }
            set { val = (UInt16)(val & ~maskMSE | value << locMSE & maskMSE); }
        }
        // IOSE
        public UInt16 IOSE
        {
            get { return (UInt16)((val & maskIOSE)); }
            // IOSE is bit 0, so neither side needs a shift.
            set { val = (UInt16)(val & ~maskIOSE | value & maskIOSE); }
        }
    }

    /// <summary>
    /// Status register, the upper 16 bits of the dword at offset 4; os is 6, and the accessors
    /// subtract 2 to reach that aligned dword.
    /// </summary>
    public class PCIe_STS
    {
        private readonly NVMeDevice _dev;
        /// <summary>
        /// Last status value read through val; the setter does not update it.
        /// </summary>
        internal ushort raw;
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_STS(NVMeDevice dev, UIntPtr p, int size)
        {
            os = 6;
            sz = 2;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }
        #region Constantes
        // bit offset
        private const int locDPE = 15; 
        // nb bits
        private const int szDPE = 1; 
        // wordmask
        private const ushort maskDPE = 0x8000; 
        // bit offset
        private const int locSSE = 14; 
        // nb bits
        private const int szSSE = 1; 
        // wordmask
        private const ushort maskSSE = 0x4000
            ; // bit offset
        /// <summary>
        /// The bit offset comment trailing each mask line describes the loc constant on the next
        /// line.
        /// </summary>
        private const int locRMA = 13; 
        // nb bits
        private const int szRMA = 1; 
        // wordmask
        private const ushort maskRMA = 0x2000
            ; // bit offset
        private const int locRTA = 12; 
        // nb bits
        private const int szRTA = 1; 
        // wordmask
        private const ushort maskRTA = 0x1000
            ; // bit offset
        private const int locSTA = 11; 
        // nb bits
        private const int szSTA = 1; 
        // wordmask
        private const ushort maskSTA = 0x800
            ; // bit offset
        /// <summary>
        /// DEVT is the only two-bit field here, bits 9 and 10 under mask 0x600.
        /// </summary>
        private const int locDEVT = 9; 
        // nb bits
        private const int szDEVT = 2; 
        // wordmask
        private const ushort maskDEVT = 0x600
            ; // bit offset
        private const int locDPD = 8; 
        // nb bits
        private const int szDPD = 1; 
        // wordmask
        private const ushort maskDPD = 0x100
            ; // bit offset
        private const int locFBC = 7; 
        // nb bits
        private const int szFBC = 1; 
        // wordmask
        private const ushort maskFBC = 0x80
            ; // bit offset
        private const int locC66 = 5; 
        // nb bits
        private const int szC66 = 1; 
        // wordmask
        private const ushort maskC66 = 0x20
            ; // bit offset
        private const int locCL = 4; 
        // nb bits
        private const int szCL = 1; 
        // wordmask
        private const ushort maskCL = 0x10
            ; // bit offset
        private const int locIS = 3; 
        // nb bits
        private const int szIS = 1; 
        // wordmask
        private const ushort maskIS = 0x8
            ;
        // The write-one-to-clear error bits: a field setter writes zeros there, except its own.
        private const ushort maskW1C = maskDPE | maskSSE | maskRMA | maskRTA | maskSTA | maskDPD;
        #endregion

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public ushort val
        {
            get 
            {
                // Reading at os - 2 keeps the access on the 4-byte boundary at offset 4.
                uint regVal = _dev.hwAccess.ReadPciReg32(os - 2, false);
                // Example: a dword 0x08100407 gives a status value of 0x0810.
                raw = (ushort)(regVal >> 16); 
                return raw;
            }
            set
            {
                // Widened to uint so that shifting it left by 16 stays unsigned when bit 15 is
                // set.
                uint val = value;
                uint regVal = _dev.hwAccess.ReadPciReg32(os - 2, false);
                // ~0xFFFF0000 is 0x0000FFFF, so the command half is written back exactly as just
                // read and only the status half takes the new value.
                regVal = (regVal & ~0xFFFF0000) | (val << 16);
                _dev.hwAccess.WritePciReg32(os - 2, regVal, false);
            }
        }

        // DPE
        public ushort DPE
        {
            get { return (ushort)((val & maskDPE) >> locDPE); }
            // Every setter zeroes all write-one-to-clear bits except its own before writing.
            // Example: status 0x8810 with DPE set to 1 gives 0x8810 & 0x06FF = 0x0010, then bit 15
            // is added to write 0x8010, so DPE goes out as 1 and is cleared while STA goes out as
            // 0 and stays set.
            set { val = (ushort)(val & ~maskW1C & ~maskDPE | value << locDPE & maskDPE); }
        }
        // SSE
        public ushort SSE
        {
            get { return (ushort)((val & maskSSE) >> locSSE); }
            set { val = (ushort)(val & ~maskW1C & ~maskSSE | value << locSSE & maskSSE); }
        }
        // RMA
        public ushort RMA
        {
            get { return (ushort)((val & maskRMA) >> locRMA); }
            set { val = (ushort)(val & ~maskW1C & ~maskRMA | value << locRMA & maskRMA); }
        }
        // RTA
        public ushort RTA
        {
            get { return (ushort)((val & maskRTA) >> locRTA); }
            set { val = (ushort)(val & ~maskW1C & ~maskRTA | value << locRTA & maskRTA); }
        }
        // STA
        public ushort STA
        {
            get { return (ushort)((val & maskSTA) >> locSTA); }
            set { val = (ushort)(val & ~maskW1C & ~maskSTA | value << locSTA & maskSTA); }
        }
        // DEVT
        public ushort DEVT
        {
            get { return (ushort)((val & maskDEVT) >> locDEVT); }
            // Because maskW1C is cleared here too, writing a non-error field such as DEVT sends 0
            // to every write-one-to-clear bit and so leaves all of them as they were.
            set { val = (ushort)(val & ~maskW1C & ~maskDEVT | value << locDEVT & maskDEVT); }
        }
        // DPD
        public ushort DPD
        {
            get { return (ushort)((val & maskDPD) >> locDPD); }
            set { val = (ushort)(val & ~maskW1C & ~maskDPD | value << locDPD & maskDPD); }
        }
        // FBC
        public ushort FBC
        {
            get { return (ushort)((val & maskFBC) >> locFBC); }
            set { val = (ushort)(val & ~maskW1C & ~maskFBC | value << locFBC & maskFBC); }
        }
        // C66
        public ushort C66
        {
            get { return (ushort)((val & maskC66) >> locC66); }
            set { val = (ushort)(val & ~maskW1C & ~maskC66 | value << locC66 & maskC66); }
        }
        // Capability List
        public ushort CL
        {
            get { return (ushort)((val & maskCL) >> locCL); }
            set { val = (ushort)(val & ~maskW1C & ~maskCL | value << locCL & maskCL); }
        }
        // Interrupt Status
        public ushort IS
        {
            get { return (ushort)((val & maskIS) >> locIS); }
            // Each field write here is a read-modify-write of the status half that also rewrites
            // the command half unchanged.
            set { val = (ushort)(val & ~maskW1C & ~maskIS | value << locIS & maskIS); }
        }


    }

    /// <summary>
    /// Revision ID, one byte at offset 8, accessed with 8-bit config reads and writes so that no
    /// neighbouring byte is touched.
    /// </summary>
    public class PCIe_RID
    {
        private readonly NVMeDevice _dev;
        /// <summary>
        /// This class's val does not update raw.
        /// </summary>
        internal byte raw;
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_RID(NVMeDevice dev, UIntPtr p, int size)
        {
            os = 8;
            sz = 1;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }
        #region Constantes
                // Revision ID
        private const int locRID = 0x0; // 0 Loc
        private const int szRID = 0x8; // 8 Loc
        private const byte maskRID = 0xFF; // 16 Valeur
        #endregion

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public byte val
        {
            get 
            {
                return _dev.hwAccess.ReadPciReg8(os, false);
            }
            set
            {
                _dev.hwAccess.WritePciReg8(os, value, false);
            }
        }
        // RID
        public byte RID
        {
            get { return (byte)(val & maskRID); }
            // The mask covers the whole byte, so a RID write sends value unchanged after an extra
            // read.
            set { val = (byte)(val & ~maskRID | value & maskRID); }
        }
    }

    /// <summary>
    /// Class code, the three bytes at offsets 9 to 11, held as a 24-bit value with BCC in bits
    /// 16..23, SCC in bits 8..15 and PI in bits 0..7.
    /// </summary>
    public class PCIe_CC
    {
        private readonly NVMeDevice _dev;
        internal uint raw;
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_CC(NVMeDevice dev, UIntPtr p, int size)
        {
            // Offset 9 is not 4-byte aligned, so the accessors read and write the dword at os - 1,
            // which is offset 8.
            os = 9;
            sz = 3;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }
        #region Constantes
        // Base Class Code
        private const int locBCC = 16; // 16 Loc
        private const int szBCC = 8; // 8 bits
        private const uint maskBCC = 0xFF0000; // 24 Valeur
                                               // Subclass Código




        private const int locSCC = 8; // 8 Loc
        private const int szSCC = 8; // 8 Loc
        private const uint maskSCC = 0xFF00; // 16 Valeur
                                             // Programming Interface
        private const int locPI = 0; // 0 Loc
        private const int szPI = 8; // 8 Loc
        private const uint maskPI = 0xFF; // 8 Valeur
        #endregion

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public uint val
        {
            get 
            { 
                uint regVal = _dev.hwAccess.ReadPciReg32(os - 1, false);
                // Example: a dword 0xAABBCCDD gives val 0xAABBCC, so BCC is 0xAA, SCC 0xBB and PI
                // 0xCC; the low byte 0xDD is the revision ID byte.
                raw = regVal >> 8;
                return raw;
            }
            set
            {
                uint regVal = _dev.hwAccess.ReadPciReg32(os - 1, false);
                // Here maskPI (0xFF) keeps the dword's low byte, so the revision ID byte is
                // written back as read; bits of value above 23 shift out of the 32-bit word and
                // are lost.
                regVal = (regVal & maskPI) | (value << 8);
                _dev.hwAccess.WritePciReg32(os - 1 , regVal, false);
            }
        }


        // BCC
        public uint BCC
        {
            get { return (val & maskBCC) >> locBCC; }
            // A field write costs two config reads and one write: val is read to merge, then the
            // setter reads again to keep the low byte, so SCC and PI are carried through.
            set { val = (val & ~maskBCC) | ((value << locBCC) & maskBCC); }
        }

        // SCC
        public uint SCC
        {
            get { return (val & maskSCC) >> locSCC; }
            set { val = (val & ~maskSCC) | ((value << locSCC) & maskSCC); }
        }
        // PI
        public uint PI
        {
            get { return (val & maskPI); }
            set { val = (val & ~maskPI) | ((value) & maskPI); }
        }
    }

    /// <summary>
    /// Cache line size, one byte at offset 12 with 8-bit access; the CLS mask covers the whole
    /// byte.
    /// </summary>
    public class PCIe_CLS
    {
        private readonly NVMeDevice _dev;
        internal byte raw;
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_CLS(NVMeDevice dev, UIntPtr p, int size)
        {
            os = 12;
            sz = 1;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }
        #region Constantes
        // Cache Line Size
        private const int locCLS = 0; // 0 Loc
        private const int szCLS = 8; // 8 Loc
        private const byte maskCLS = 0xFF; // 16 Valeur
        #endregion

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public byte val
        {
            get 
            { 
                // raw is not updated by this val; every call goes to the hardware.
                return _dev.hwAccess.ReadPciReg8(os, false);
            }
            set
            {
                _dev.hwAccess.WritePciReg8(os, value, false);
            }
        }
        // CLS
        public byte CLS
        {
            get { return (byte)(val & maskCLS); }
            set { val = (byte)(val & ~maskCLS | value & maskCLS); }
        }
    }

    /// <summary>
    /// Master latency timer, one byte at offset 13 accessed like the revision ID byte.
    /// </summary>
    public class PCIe_MLT
    {
        private readonly NVMeDevice _dev;
        internal byte raw;
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_MLT(NVMeDevice dev, UIntPtr p, int size)
        {
            os = 13;
            sz = 1;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }
        #region Constantes
        // Master Latency Timer
        private const int locMLT = 0x0; // 0 Loc
        private const int szMLT = 0x8; // 8 Loc
        private const byte maskMLT = 0xFF; // 16 Valeur
        #endregion

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public byte val
        {
            get 
            {
                return _dev.hwAccess.ReadPciReg8(os, false);
            }
            set
            {
                _dev.hwAccess.WritePciReg8(os, value, false);
            }
        }
        // MLT
        public byte MLT
        {
            get { return (byte)(val & maskMLT); }
            set { val = (byte)(val & ~maskMLT | value & maskMLT); }
        }
    }

    /// <summary>
    /// Header type byte at offset 14, with MFD in bit 7 and HL in the low seven bits.
    /// </summary>
    public class PCIe_HTYPE
    {
        private readonly NVMeDevice _dev;
        internal byte raw;
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_HTYPE(NVMeDevice dev, UIntPtr p, int size)
        {
            os = 14;
            sz = 1;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }
        #region Constantes
        // Multifunction Device
        private const int locMFD = 7; // 7 Loc
        private const int szMFD = 0x1; // 1 Loc
        private const byte maskMFD = 0x80; // 128 Valeur
                                           // Header Layout
        private const int locHL = 0x0; // 0 Loc
        private const int szHL = 0x7; // 7 Loc
        private const byte maskHL = 0x7F; // 127 Valeur
        #endregion

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public byte val
        {
            get 
            {
                return _dev.hwAccess.ReadPciReg8(os, false);
            }
            set
            {
                _dev.hwAccess.WritePciReg8(os, value, false);
            }
        }
        public byte MFD
        {
            // Example: a byte 0x81 gives MFD 1 and HL 1.
            get { return (byte)((val & maskMFD) >> locMFD); }
            // Value 1 becomes 0x80; higher bits of value shift past the mask and are dropped, so
            // value 2 writes MFD as 0.
            set { val = (byte)(val & ~maskMFD | value << locMFD & maskMFD); }
        }
        public byte HL
        {
            get { return (byte)(val & maskHL); }
            // An HL write keeps bit 7 from the fresh read.
            set { val = (byte)(val & ~maskHL | value & maskHL); }
        }
    }

    /// <summary>
    /// BIST byte at offset 15 with BC in bit 7, SB in bit 6 and a four-bit CC in bits 0..3; bits 4
    /// and 5 belong to no field and each setter carries them through from the read.
    /// </summary>
    public class PCIe_BIST
    {
        private readonly NVMeDevice _dev;
        internal byte raw;
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_BIST(NVMeDevice dev, UIntPtr p, int size)
        {
            os = 15;
            sz = 1;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }
        #region Constantes
        // Built-In Self-Test Capable
        private const int locBC = 7; // 7 Loc
        private const int szBC = 0x1; // 1 Loc
        private const byte maskBC = 0x80; // 128 Valeur
                                          // Start BIST
        private const int locSB = 6; // 6 Loc
        private const int szSB = 0x1; // 1 Loc
        private const byte maskSB = 0x40; // 64 Valeur
                                          // Completion Code
        private const int locCC = 0x0; // 0 Loc
        private const int szCC = 0x4; // 4 Loc
        private const byte maskCC = 0xF; // 15 Valeur
        #endregion

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public byte val
        {
            get 
            {
                return _dev.hwAccess.ReadPciReg8(os, false);
            }
            set
            {
                _dev.hwAccess.WritePciReg8(os, value, false);
            }
        }
        public byte BC
        {
            get { return (byte)((val & maskBC) >> locBC); }
            set { val = (byte)(val & ~maskBC | value << locBC & maskBC); }
        }
        public byte SB
        {
            get { return (byte)((val & maskSB) >> locSB); }
            // Setting SB writes the whole byte through WritePciReg8, with the other bits as just
            // read.
            set { val = (byte)(val & ~maskSB | value << locSB & maskSB); }
        }
        public byte CC
        {
            // CC ranges from 0 to 15.
            get { return (byte)(val & maskCC); }
            set { val = (byte)(val & ~maskCC | value & maskCC); }
        }
    }

    /// <summary>
    /// Lower base address dword at offset 16, split into BA (bits 14..31), PF (bit 3), TP (bits
    /// 1..2) and RTE (bit 0); bits 4..13 belong to no field.
    /// </summary>
    public class PCIe_MLBAR
    {
        private readonly NVMeDevice _dev;
        internal uint raw;
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_MLBAR(NVMeDevice dev, UIntPtr p, int size)
        {
            os = 16;
            sz = 4;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }
        #region Constantes
        // Base Address
        private const int locBA = 14; // 14 Loc
        /// <summary>
        /// 18 bits starting at bit 14 reach exactly bit 31.
        /// </summary>
        private const int szBA = 0x12; // 18 Loc
        private const uint maskBA = 0xFFFFC000; // 32 Valeur
                                                  // Prefetchable
        private const int locPF = 3; // 3 Loc
        private const int szPF = 0x1; // 1 Loc
        private const uint maskPF = 0x8; // 8 Valeur
                                           // Type
        private const int locTP = 1; // 1 Loc
        private const int szTP = 0x2; // 2 Loc
        private const uint maskTP = 0x6; // 6 Valeur
                                           // Region Type Indicator
        private const int locRTE = 0x0; // 0 Loc
        private const int szRTE = 0x1; // 1 Loc
        private const uint maskRTE = 0x1; // 1 Valeur
        #endregion

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public uint val
        {
            // Like the other full-dword registers, val stores each value read or written in raw.
            get 
            {
                raw = _dev.hwAccess.ReadPciReg32(os, false);
                return raw;
            }
            set
            {
                raw = value;
                _dev.hwAccess.WritePciReg32(os, raw, false);
            }
        }
        // BA
        public uint BA
        {
            // BA comes back shifted down by 14, in units of 16 KiB: a word 0xFEBF0004 gives BA
            // 0x3FAFC, and 0x3FAFC << 14 restores 0xFEBF0000.
            get { return (val & maskBA) >> locBA; }
            // The low 14 bits of the word come from the fresh read; bits of value beyond 18 shift
            // out of the mask and are lost.
            set { val = (val & ~maskBA) | ((value << locBA) & maskBA); }
        }
        // PF
        public uint PF
        {
            get { return (val & maskPF) >> locPF; }
            set { val = (val & ~maskPF) | ((value << locPF) & maskPF); }
        }
        // TP
        public uint TP
        {
            // Example: bits 1..2 holding 0x4 give TP 2.
            get { return (val & maskTP) >> locTP; }
            set { val = (val & ~maskTP) | ((value << locTP) & maskTP); }
        }
        // RTE
        public uint RTE
        {
            get { return (val & maskRTE); }
            set { val = (val & ~maskRTE) | ((value) & maskRTE); }
        }
    }

    /// <summary>
    /// Upper base address dword at offset 20; BA spans all 32 bits, so BA and val are the same
    /// number.
    /// </summary>
    public class PCIe_MUBAR
    {
        private readonly NVMeDevice _dev;
        internal uint raw;
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_MUBAR(NVMeDevice dev, UIntPtr p, int size)
        {
            os = 20;
            sz = 4;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }
        #region Constantes
        // Base Address
        private const int locBA = 0x0; // 0 Loc
        private const int szBA = 0x20; // 32 Loc
        private const uint maskBA = 0xFFFFFFFF; // 32 Valeur
        #endregion

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public uint val
        {
            get 
            { 
                raw = _dev.hwAccess.ReadPciReg32(os, false);
                return raw;
            }
            set
            {
                raw = value;
                _dev.hwAccess.WritePciReg32(os, raw, false);
            }
        }
        public uint BA
        {
            get { return val & maskBA; }
            // With a full mask the read contributes nothing, and the write is value itself.
            set { val = val & ~maskBA | value & maskBA; }
        }
    }

    /// <summary>
    /// Dword at offset 24 with BA in bits 3..31, returned shifted down by 3, and RTE in bit 0; bits
    /// 1 and 2 have no field.
    /// </summary>
    public class PCIe_BAR2
    {
        private readonly NVMeDevice _dev;
        internal uint raw;
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_BAR2(NVMeDevice dev, UIntPtr p, int size)
        {
            os = 24;
            sz = 4;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }
        #region Constantes
        // Base Address
        private const int locBA = 0x3; // 3 Loc
        private const int szBA = 0x1D; // 29 Loc
        private const uint maskBA = 0xFFFFFFF8; // 32 Valeur
                                                  // Region Type Indicator
        private const int locRTE = 0x0; // 0 Loc
        private const int szRTE = 0x1; // 1 Loc
        private const uint maskRTE = 0x1; // 1 Valeur
        #endregion

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public uint val
        {
            get 
            {
                raw = _dev.hwAccess.ReadPciReg32(os, false);
                return raw; 
            }
            set
            {
                raw = value;
                _dev.hwAccess.WritePciReg32(os, raw, false);
            }
        }
        // BA
        public uint BA
        {
            // Example: a word 0x0000E001 gives BA 0x1C00 and RTE 1.
            get { return (val & maskBA) >> locBA; }
            set { val = (val & ~maskBA) | ((value << locBA) & maskBA); }
        }
        // RTE
        public uint RTE
        {
            get { return (val & maskRTE); }
            set { val = (val & ~maskRTE) | ((value) & maskRTE); }
        }
    }

    /// <summary>
    /// Plain dword at offset 28 with no field accessors; val reads and writes it whole.
    /// </summary>
    public class PCIe_BAR3
    {
        private readonly NVMeDevice _dev;
        internal uint raw;
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_BAR3(NVMeDevice dev, UIntPtr p, int size)
        {
            os = 28;
            sz = 4;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public uint val
        {
            get 
            {
                raw = _dev.hwAccess.ReadPciReg32(os, false);
                return raw;
            }
            set
            {
                raw = value;
                _dev.hwAccess.WritePciReg32(os, raw, false);
            }
        }
    }

    /// <summary>
    /// Plain dword at offset 32, read and written whole through val.
    /// </summary>
    public class PCIe_BAR4
    {
        private readonly NVMeDevice _dev;
        internal uint raw;
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_BAR4(NVMeDevice dev, UIntPtr p, int size)
        {
            os = 32;
            sz = 4;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public uint val
        {
            get 
            {
                raw = _dev.hwAccess.ReadPciReg32(os, false);
                return raw;
            }
            set
            {
                raw = value;
                _dev.hwAccess.WritePciReg32(os, raw, false);
            }
        }
    }

    /// <summary>
    /// Plain dword at offset 36, read and written whole through val.
    /// </summary>
    public class PCIe_BAR5
    {
        private readonly NVMeDevice _dev;
        internal uint raw;
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_BAR5(NVMeDevice dev, UIntPtr p, int size)
        {
            os = 36;
            sz = 4;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public uint val
        {
            get 
            {
                raw = _dev.hwAccess.ReadPciReg32(os, false);
                return raw;
            }
            set
            {
                raw = value;
                _dev.hwAccess.WritePciReg32(os, raw, false);
            }
        }
    }

    /// <summary>
    /// Plain dword at offset 40, read and written whole through val.
    /// </summary>
    public class PCIe_CCPTR
    {
        private readonly NVMeDevice _dev;
        internal uint raw;
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_CCPTR(NVMeDevice dev, UIntPtr p, int size)
        {
            os = 40;
            sz = 4;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public uint val
        {
            get 
            {
                raw = _dev.hwAccess.ReadPciReg32(os, false);
                return raw;
            }
            set
            {
                raw = value;
                _dev.hwAccess.WritePciReg32(os, raw, false);
            }
        }
    }

    /// <summary>
    /// Dword at offset 44 with SSID in the upper 16 bits and SSVID in the lower 16.
    /// </summary>
    public class PCIe_SS
    {
        private readonly NVMeDevice _dev;
        internal uint raw;
        public UnmanagedMemoryStream ustream;
        public unsafe PCIe_SS(NVMeDevice dev, UIntPtr p, int size)
        {
            os = 44;
            sz = 4;
            _dev = dev;
            ustream = new UnmanagedMemoryStream((byte*)(void*)p, size, size, FileAccess.ReadWrite);
        }
        #region Constantes
        // Subsystem ID
        private const int locSSID = 16; // 16 Loc
        private const int szSSID = 0x10; // 16 Loc
        private const uint maskSSID = 0xFFFF0000; // 32 Valeur
                                                  // Subsystem Vendor ID
        private const int locSSVID = 0x0; // 0 Loc
        private const int szSSVID = 0x10; // 16 Loc
        private const uint maskSSVID = 0xFFFF; // 16 Valeur
        #endregion

        // offset dans l'espace mémoire PCIe, valeur définie suivantPCIe spec
        public int os;

        // taille en octets du mot
        public int sz;

        // VALEUR
        public uint val
        {
            get 
            {
                raw = _dev.hwAccess.ReadPciReg32(os, false);
                return raw; 
            }
            set
            {
                raw = value;
                _dev.hwAccess.WritePciReg32(os, raw, false);
            }
        }
        // SSID
        public uint SSID
        {
            get { return (val & maskSSID) >> locSSID; }
            // The read-modify-write keeps SSVID from the fresh read, and bits of value above 15
            // are dropped by the mask.
            set { val = val & ~maskSSID | value << locSSID & maskSSID; }
        }
        // SSVID
        public uint SSVID
        {
            // Example: a word 0xABCD1234 gives SSID 0xABCD and SSVID 0x1234.
            get { return val & maskSSVID; }
            set { val = val & ~maskSSVID | value & maskSSVID; }
        }
    }
}
