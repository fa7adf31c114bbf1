using System;
using System.Threading;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Reads and writes a device's registers through its mapped windows: config space at
    /// PciBaseAddressLog, controller registers at CtrlBaseAddressLog. Offsets are in bytes from
    /// the window start and are not range-checked. Every access is one volatile load or store of
    /// the given width, so it reaches the device each time and is never merged or cached.
    /// </summary>
    public unsafe class HwAccess
    {
        private readonly NVMeDevice _dev;

        public HwAccess(NVMeDevice dev)
        {
            _dev = dev;
        }

        private byte* PciReg(int offset)
        {
            return (byte*)(_dev.PciBaseAddressLog + (ulong)offset);
        }

        private byte* CtrlReg(int offset)
        {
            return (byte*)(_dev.CtrlBaseAddressLog + (ulong)offset);
        }

        /// <summary>
        /// With log true and the device's Logging on, reports the access through LogOutput, for
        /// example "0:1.0 PCI R32 0x010 = 0xFE00000C".
        /// </summary>
        private void Log(bool log, string access, int offset, ulong value, int digits)
        {
            if (log && _dev.deviceStatus.Logging)
            {
                _dev.LogOutput(string.Format("{0} PCI {1} 0x{2:X3} = 0x{3}", _dev.BDFString(), access, offset, value.ToString("X" + digits)));
            }
        }

        public byte ReadPciReg8(int offset, bool log = true)
        {
            byte value = Volatile.Read(ref *PciReg(offset));
            Log(log, "R8", offset, value, 2);
            return value;
        }

        public ushort ReadPciReg16(int offset, bool log = true)
        {
            ushort value = Volatile.Read(ref *(ushort*)PciReg(offset));
            Log(log, "R16", offset, value, 4);
            return value;
        }

        public uint ReadPciReg32(int offset, bool log = true)
        {
            uint value = Volatile.Read(ref *(uint*)PciReg(offset));
            Log(log, "R32", offset, value, 8);
            return value;
        }

        public void WritePciReg8(int offset, byte value, bool log = true)
        {
            Volatile.Write(ref *PciReg(offset), value);
            Log(log, "W8", offset, value, 2);
        }

        public void WritePciReg16(int offset, ushort value, bool log = true)
        {
            Volatile.Write(ref *(ushort*)PciReg(offset), value);
            Log(log, "W16", offset, value, 4);
        }

        public void WritePciReg32(int offset, uint value, bool log = true)
        {
            Volatile.Write(ref *(uint*)PciReg(offset), value);
            Log(log, "W32", offset, value, 8);
        }

        public uint ReadCtrlReg32(int offset)
        {
            return Volatile.Read(ref *(uint*)CtrlReg(offset));
        }

        public ulong ReadCtrlReg64(int offset)
        {
            return Volatile.Read(ref *(ulong*)CtrlReg(offset));
        }

        public void WriteCtrlReg32(int offset, uint value)
        {
            Volatile.Write(ref *(uint*)CtrlReg(offset), value);
        }

        public void WriteCtrlReg64(int offset, ulong value)
        {
            Volatile.Write(ref *(ulong*)CtrlReg(offset), value);
        }
    }
}
