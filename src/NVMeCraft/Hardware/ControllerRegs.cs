/*
 * Builds one wrapper object per controller register and exposes them as public fields, so callers
 * reach a whole register as controllerRegs.CC.val or a field as controllerRegs.CC.EN. The
 * constructor records the physical and logical base addresses and the mapped size, then opens a
 * read-write stream over the logical mapping. It then creates each wrapper with the device and the
 * logical base. The wrappers keep only the device and reach the registers through its hardware
 * accessor at their own offsets, so every field read goes to hardware.
 */
using Zalmetra.Core.Hardware;
using NVMeCraft;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Provides access routines to main controller registers. 
    /// This class can be used to either: 
    /// 1) Access (read\write) all (not 'by field') controller registers via 'val' property of the related field bit-class, each of which
    ///     can be accessed individually (e.g. controllerRegs.CAP.val)
    /// 2) Access (read\write) 'by field' (e.g. controllerRegs.CAP.DSTRD)
    /// </summary>
    public class ControllerRegs: IDisposable
    {
        NVMeDevice _dev;

        public ulong baseAddressPhy;
        public ulong baseAddressLog;
        public int memSize;
        UnmanagedMemoryStream ustream;

        // NVMe 1.3/Figure 26/Table 33 
        public CTRL_CAP CAP;
        public CTRL_VS VS;
        public CTRL_INTMS INTMS;
        public CTRL_INTMC INTMC;
        public CTRL_CC CC;
        public CTRL_CSTS CSTS;
        public CTRL_NSSR NSSR;
        public CTRL_AQA AQA;
        public CTRL_ASQ ASQ;
        public CTRL_ACQ ACQ;
        public CTRL_CMBLOC CMBLOC;
        public CTRL_CMBSZ CMBSZ;
        public CTRL_BPINFO BPINFO;
        public CTRL_BPRSEL BPRSEL;
        public CTRL_BPMBL BPMBL;
        public CTRL_CMBMSC CMBMSC;
        public CTRL_CMBSTS CMBSTS;

        public CTRL_PMRCAP PMRCAP;
        public CTRL_PMRCTL PMRCTL;
        public CTRL_PMRSTS PMRSTS;
        public CTRL_PMREBS PMREBS;
        public CTRL_PMRSWTP PMRSWTP;
        public CTRL_PMRMSC PMRMSC;

        /// <summary>
        /// pLogi must point to at least ms bytes of mapped memory, because the stream is created
        /// over that pointer with both length and capacity set to ms.
        /// </summary>
        public unsafe ControllerRegs(NVMeDevice dv, ulong pPhy, ulong pLogi, int ms)
        {
            _dev = dv;
            baseAddressPhy = pPhy;
            memSize = ms;
            baseAddressLog = pLogi;

            ustream = new UnmanagedMemoryStream((byte*)baseAddressLog, memSize, memSize, FileAccess.ReadWrite);

            // Construction order does not matter to the admin-queue guards, because AQA, ASQ and
            // ACQ look up CSTS through the device when a write happens, not here.
            CAP = new CTRL_CAP(_dev, baseAddressLog);
            VS = new CTRL_VS(_dev, baseAddressLog);
            INTMS = new CTRL_INTMS(_dev, baseAddressLog);
            INTMC = new CTRL_INTMC(_dev, baseAddressLog);
            CC = new CTRL_CC(_dev, baseAddressLog);
            CSTS = new CTRL_CSTS(_dev, baseAddressLog);
            NSSR = new CTRL_NSSR(_dev, baseAddressLog);
            AQA = new CTRL_AQA(_dev, baseAddressLog);
            ASQ = new CTRL_ASQ(_dev, baseAddressLog);
            ACQ = new CTRL_ACQ(_dev, baseAddressLog);
            CMBLOC = new CTRL_CMBLOC(_dev, baseAddressLog);
            CMBSZ = new CTRL_CMBSZ(_dev, baseAddressLog);
            BPINFO = new CTRL_BPINFO(_dev, baseAddressLog);
            BPRSEL = new CTRL_BPRSEL(_dev, baseAddressLog);
            BPMBL = new CTRL_BPMBL(_dev, baseAddressLog);
            CMBMSC = new CTRL_CMBMSC(_dev, baseAddressLog);
            CMBSTS = new CTRL_CMBSTS(_dev, baseAddressLog);

            PMRCAP = new CTRL_PMRCAP(_dev, baseAddressLog);
            PMRCTL = new CTRL_PMRCTL(_dev, baseAddressLog);
            PMRSTS = new CTRL_PMRSTS(_dev, baseAddressLog);
            PMREBS = new CTRL_PMREBS(_dev, baseAddressLog);
            PMRSWTP = new CTRL_PMRSWTP(_dev, baseAddressLog);
            PMRMSC = new CTRL_PMRMSC(_dev, baseAddressLog);
        }

        private bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
            }


            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
