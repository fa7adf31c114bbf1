using System;

namespace Zalmetra.Core.Acpi
{
    // Placeholder until the host-layer issue lands.
    public class AcpiTable
    {
        public string Signature;
        public byte[] Payload;
    }

    public static class FirmwareTables
    {
        public static uint StringToUInt32(string s) { throw new NotImplementedException(); }
        public static AcpiTable GetAcpiTable(uint signature) { throw new NotImplementedException(); }
    }
}
