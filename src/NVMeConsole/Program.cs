using NVMeConsole.ZalmetraScript;
using Zalmetra.Core.Hardware;

namespace NVMeConsole
{
    public static class Program
    {
        public static Zalmetra.Core.Hardware.System system;
        public static NVMeDevice selectedNVMeDevice;
        public static bool ExecuteScript = false;
        public static string ScriptPath;

        static void Main(string[] args)
        {
            // Scans the PCIe bus for NVMe controllers.
            system = new Zalmetra.Core.Hardware.System();
            // An optional script path: ZalmetraConsole runs the script after the next line typed.
            if (args.Length > 0)
            {
                ScriptPath = args[0];
                ExecuteScript = true;
            }
            new ZalmetraConsole();
        }
    }
}
