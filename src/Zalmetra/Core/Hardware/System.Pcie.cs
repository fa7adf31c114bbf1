namespace Zalmetra.Core.Hardware
{
    public partial class System
    {
        // Placeholder until the host-layer issue lands.
        bool GetPcieBaseOffset() { throw new global::System.NotImplementedException(); }
    }
}
