/*
 * Reads a PCIe configuration window from fixed byte offsets: 64-bit base at 8, segment at 16,
 * first and last bus at 18 and 19, so data needs at least 20 bytes.
 */
using System;
using Zalmetra.Core;

namespace Zalmetra.Core.Acpi
{
    public class McfgDesc
    {
        public McfgDesc(Byte[] data) {
            Address = BitConverter.ToUInt64(data, 8);
            Segment = BitConverter.ToUInt16(data, 16);
            BusStart = data[18];
            BusEnd = data[19];
        }

        public UInt64 Address { get; private set; }
        public UInt16 Segment { get; private set; }
        public Byte BusStart { get; private set; }
        public Byte BusEnd { get; private set; }
        public Byte[] Rsvd { get; private set; }
    }
}
