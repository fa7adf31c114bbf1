// Stand-in of the third-party HardwareHelperLib, which no registry serves. It answers from the
// stand-in machine in stubs/Host.
using System;
using System.Linq;

using StandInHost;

namespace HardwareHelperLib
{
    public class HH_Lib
    {
        /// <summary>
        /// The device names of the machine's PCI functions.
        /// </summary>
        public string[] GetAll()
        {
            Machine.Start();
            return Machine.Functions.Select(f => f.Name).ToArray();
        }
    }
}
