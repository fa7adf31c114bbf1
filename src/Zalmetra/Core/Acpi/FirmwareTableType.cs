/*
 * Names the firmware table providers by their 32-bit request codes.
 */
using Zalmetra.Core.Wrapper;

namespace Zalmetra.Core.Acpi
{
    public enum FirmwareTableType : uint
    {
        Acpi = 1094930505, // ACPI
        Firm = 1179210317, // FIRM
        Rsmb = 1381190978, // RSMB
    }
}
