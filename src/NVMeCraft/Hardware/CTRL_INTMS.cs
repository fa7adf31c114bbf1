/*
 * Wraps the 32-bit register at offset 0x0C. val reads or writes it through the device's hardware
 * accessor and stores the result in raw. The IVMS field spans all 32 bits and reads and updates
 * the cached raw value rather than calling val.
 */
using Zalmetra.Core.Hardware;
using System.IO;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Provides access to controller register 'INTMS' (4 bytes)
    /// </summary>
    public class CTRL_INTMS
    {
        private NVMeDevice _dev;
        public int os = 0x000C;
        public int sz = 4;
        internal uint raw;
        private static readonly object lockObject = new object();

        public UnmanagedMemoryStream ustream;
        private ulong p;
        public CTRL_INTMS(NVMeDevice dev, ulong ctrlRegBase)
        {
            _dev = dev;
            p = ctrlRegBase + (ulong)os;
        }

        public uint val
        {
            get
            {
                raw = _dev.hwAccess.ReadCtrlReg32(os);
                return raw;
            }
            set
            {
                raw = value;
                _dev.hwAccess.WriteCtrlReg32(os, raw);
            }
        }

        private const int locIVMS = 0;
        private const int szIVMS = 32;
        /// <summary>
        /// The mask covers all 32 bits, so IVMS returns or replaces the whole cached value; the
        /// ulong expression is cast back to uint.
        /// </summary>
        private const ulong maskIVMS = (((1UL << szIVMS) - 1) << locIVMS);//0xffffffff;
        public uint IVMS
        {
            get
            {                
                return (uint)(raw & maskIVMS);
            }
            set
            {                
                raw = (uint)((raw & ~maskIVMS) | (value & maskIVMS));
            }
        }
    }
}
