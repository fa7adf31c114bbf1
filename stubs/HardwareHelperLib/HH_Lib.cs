using System;

namespace HardwareHelperLib
{
    // Placeholder until the host-layer issue lands.
    public class HH_Lib
    {
        public string[] GetAll() { throw new NotImplementedException(); }
    }
}
