namespace Zalmetra.Core.Hardware
{
    public partial class System
    {
        /// <summary>
        /// Always false: the ZalmetraMon driver interface has no query for the ECAM window, so the
        /// constructor takes the base address and bus range from the ACPI MCFG table instead.
        /// </summary>
        bool GetPcieBaseOffset()
        {
            return false;
        }
    }
}
