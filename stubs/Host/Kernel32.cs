namespace Zalmetra.Core.Wrapper.SysCall
{
    // Placeholder until the host-layer issue lands.
    public static class Kernel32
    {
    }
}
