/*
 * Gives access to a 64-bit controller register at offset 0xE14, using 64-bit hwAccess reads and
 * writes so the whole value moves in one call.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class CTRL_PMRMSC
    {
        private NVMeDevice _dev;

        internal ulong raw;

        private const int locCBA = 12;
        private const int szCBA = 52;
        private const ulong maskCBA = 0xFFFFFFFFFFFFF000;

        private const int locCMSE = 1;
        private const int szCMSE = 1;
        private const ulong maskCMSE = 2;

        public CTRL_PMRMSC(NVMeDevice dev, ulong ctrlRegBase)
        {
            _dev = dev;
        }

        public int os = 0xE14;
        public int sz = 8;

        public ulong val
        {
            get { raw = _dev.hwAccess.ReadCtrlReg64(os); return raw; }
            set { raw = value; _dev.hwAccess.WriteCtrlReg64(os, raw); }
        }

        public ulong CBA
        {
            // CBA covers bits 12 to 63. Setting 0x12345 stores 0x12345000, and the getter returns
            // it shifted back down. The top 12 bits of value are lost.
            get { return (val & maskCBA) >> locCBA; }
            set { val = ((val & ~maskCBA) | ((value << locCBA) & maskCBA)); }
        }

        public ulong CMSE
        {
            get { return (val & maskCMSE) >> locCMSE; }
            set { val = ((val & ~maskCMSE) | ((value << locCMSE) & maskCMSE)); }
        }
    }
}
