using System;
using System.Runtime.InteropServices;
using System.Text;

using Zalmetra.Core.Wrapper.SysCall;

namespace Zalmetra.Core.Acpi
{
    /// <summary>
    /// One ACPI table as the firmware returned it, split at the 36-byte standard header.
    /// </summary>
    public class AcpiTable
    {
        /// <summary>
        /// The first four bytes of the header as text, for example "MCFG". Empty when the table
        /// was not found.
        /// </summary>
        public string Signature;
        /// <summary>
        /// Everything after the 36-byte header; empty when the table was not found.
        /// </summary>
        public byte[] Payload;
    }

    public static class FirmwareTables
    {
        private const int AcpiHeaderSize = 36;

        /// <summary>
        /// Packs four characters big-endian, the first in the top byte, as FirmwareTableType's
        /// values are: "ACPI" gives 0x41435049. Windows takes an ACPI table ID as the table's
        /// signature bytes read as a little-endian number, so the MCFG table is asked for with
        /// StringToUInt32("GFCM").
        /// </summary>
        public static uint StringToUInt32(string s)
        {
            if (s == null || s.Length != 4)
                throw new ArgumentException("A table signature has four characters.", nameof(s));
            return ((uint)(byte)s[0] << 24) | ((uint)(byte)s[1] << 16) | ((uint)(byte)s[2] << 8) | (byte)s[3];
        }

        /// <summary>
        /// Reads one ACPI table through GetSystemFirmwareTable: the first call asks for the size,
        /// the second reads the table. A missing or short table gives an empty Signature and
        /// Payload.
        /// </summary>
        public static AcpiTable GetAcpiTable(uint signature)
        {
            AcpiTable table = new AcpiTable { Signature = "", Payload = new byte[0] };
            uint provider = (uint)FirmwareTableType.Acpi;
            uint size = Kernel32.GetSystemFirmwareTable(provider, signature, IntPtr.Zero, 0);
            if (size < AcpiHeaderSize)
                return table;

            IntPtr buffer = Marshal.AllocHGlobal((int)size);
            try
            {
                uint read = Kernel32.GetSystemFirmwareTable(provider, signature, buffer, size);
                if (read != size)
                    return table;
                byte[] data = new byte[size];
                Marshal.Copy(buffer, data, 0, (int)size);
                table.Signature = Encoding.ASCII.GetString(data, 0, 4);
                table.Payload = new byte[size - AcpiHeaderSize];
                Array.Copy(data, AcpiHeaderSize, table.Payload, 0, table.Payload.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return table;
        }
    }
}
