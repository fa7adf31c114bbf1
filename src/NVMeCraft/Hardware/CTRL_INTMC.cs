/*
 * Wraps the 32-bit register at offset 0x10. val reads or writes it through the device's hardware
 * accessor and stores the result in raw. The IVMC field spans all 32 bits and reads and updates
 * the cached raw value rather than calling val.
 */
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Provides access to controller register 'INTMC' (4 bytes)
    /// </summary>
    public class CTRL_INTMC
    {
        private NVMeDevice _dev;
        public int os = 0x0010;
        public int sz = 4;
        internal uint raw;
        private static readonly object lockObject = new object();
        private ulong p;
        public CTRL_INTMC(NVMeDevice dev, ulong ctrlRegBase)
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

        private const int locIVMC = 0;
        private const int szIVMC = 32;
        /// <summary>
        /// The mask covers all 32 bits, so the getter and setter pass the whole value through; the
        /// ulong expression is cast back to uint.
        /// </summary>
        private const ulong maskIVMC = (((1UL << szIVMC) - 1) << locIVMC);//0xffffffff;
        public uint IVMC
        {
            get
            {
                return (uint)(raw & maskIVMC);
            }
            set
            {
                raw = (uint)((raw & ~maskIVMC) | (value & maskIVMC));
            }
        }
    }
}
