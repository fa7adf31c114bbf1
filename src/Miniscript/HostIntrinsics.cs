namespace Miniscript
{
    /// <summary>
    /// The console's own commands, registered once when an interpreter is built.
    /// </summary>
    public static class HostIntrinsics
    {
        static bool initialized;

        public static void InitIfNeeded()
        {
            if (initialized) return;
            initialized = true;
        }
    }
}
