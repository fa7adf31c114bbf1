/*
 * Assembles the PCI Express capability from ten register objects that share one device and one
 * capability offset, and defines the ID register among them. Each register object addresses
 * hardware at capability offset plus its own os and calls hwAccess on every access.
 */
using Zalmetra.Core.Hardware;
using System;

namespace NVMeCraft.Hardware
{
    public class PXCAP
    {
        NVMeDevice _dev;
        int _capOffset;
        public System.IO.UnmanagedMemoryStream ustream;

        public PXCAP_PXID PXID;
        /// <summary>
        /// Named mPXCAP because a C# member may not share its enclosing type's name, PXCAP.
        /// </summary>
        public PXCAP_PXCAP mPXCAP;
        public PXCAP_PXDCAP PXDCAP;
        public PXCAP_PXDC PXDC;
        public PXCAP_PXDS PXDS;
        public PXCAP_PXLCAP PXLCAP;
        public PXCAP_PXLC PXLC;
        public PXCAP_PXLS PXLS;
        public PXCAP_PXDCAP2 PXDCAP2;
        public PXCAP_PXDC2 PXDC2;

        /// <summary>
        /// Each object receives the same device and capOffset. No register is read during
        /// construction.
        /// </summary>
        public PXCAP(NVMeDevice dev, int capOffset, int size)
        {
            _dev = dev;
            _capOffset = capOffset;
            PXID = new PXCAP_PXID(_dev, _capOffset);
            mPXCAP = new PXCAP_PXCAP(_dev, _capOffset);
            PXDCAP = new PXCAP_PXDCAP(_dev, _capOffset);
            PXDC = new PXCAP_PXDC(_dev, _capOffset);
            PXDS = new PXCAP_PXDS(_dev, _capOffset);
            PXLCAP = new PXCAP_PXLCAP(_dev, _capOffset);
            PXLC = new PXCAP_PXLC(_dev, _capOffset);
            PXLS = new PXCAP_PXLS(_dev, _capOffset);
            PXDCAP2 = new PXCAP_PXDCAP2(_dev, _capOffset);
            PXDC2 = new PXCAP_PXDC2(_dev, _capOffset);
        }
    };

    public unsafe class PXCAP_PXID
    {
        NVMeDevice _dev;
        int _capOffset;
        /// <summary>
        /// Left unassigned, so os is 0 and this register sits at the capability offset.
        /// </summary>
        public int os;
        internal UInt16 raw;
        private System.IO.UnmanagedMemoryStream ustream;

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

        public PXCAP_PXID(NVMeDevice dev, int capOffset)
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
        #region Next Pointer
        /// <summary>
        /// With val 0x0010, NEXT is 0x00 and CID is 0x10. Setting NEXT to 0x60 writes 0x6010.
        /// </summary>
        public UInt16 NEXT { get { return (UInt16)((val & maskNEXT) >> locNEXT); } set { val = (UInt16)((val & ~maskNEXT) | ((value << locNEXT) & maskNEXT)); } }
        #endregion
        #region Capability ID
        public UInt16 CID { get { return (UInt16)(val & maskCID); } set { val = (UInt16)((val & ~maskCID) | (value & maskCID)); } }
        #endregion
    }
}
