/*
 * Reads a capability header word straight from mapped memory at baseAddressLog plus offset,
 * exposing its low byte as ID and its second byte as NEXT.
 */
using Zalmetra.Core.Hardware;
using System;

namespace NVMeCraft.Hardware
{
    public class CAPID
    {
        private readonly NVMeDevice _dev;
        private ulong baseAddressLog;
        private int offset;

        public CAPID(NVMeDevice dev, ulong pLog, int os)
        {
            _dev = dev;
            this.baseAddressLog = pLog;
            this.offset = os;
        }


        public unsafe UInt16 NEXT
        {
            // A word 0x1234ABCD gives NEXT 0xAB and ID 0xCD.
            get { return (UInt16)((*(uint*)((long)(baseAddressLog) + offset) & 0xFF00) >> 8); }
        }

        public unsafe UInt16 ID
        {
            get { return (UInt16)(*(UInt32*)((long)(baseAddressLog) + offset)&0xFF); }
        }
    }

}
