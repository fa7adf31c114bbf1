using Xunit;

// The tests share one machine (the stand-in host under stubs/Host), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NVMeConsole.Tests
{
    /// <summary>
    /// The program's own start-up scan, built once and shared as Program.system, as Main does.
    /// </summary>
    public static class TestHost
    {
        static readonly object gate = new object();

        public static Zalmetra.Core.Hardware.System System
        {
            get
            {
                lock (gate)
                {
                    if (Program.system == null)
                        Program.system = new Zalmetra.Core.Hardware.System();
                    return Program.system;
                }
            }
        }
    }
}
