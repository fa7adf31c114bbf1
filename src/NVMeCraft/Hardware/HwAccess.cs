using System;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    // Placeholder until the host-layer issue lands.
    public class HwAccess
    {
        public HwAccess(NVMeDevice dev) { }
        public byte ReadPciReg8(int offset, bool log = true) { throw new NotImplementedException(); }
        public ushort ReadPciReg16(int offset, bool log = true) { throw new NotImplementedException(); }
        public uint ReadPciReg32(int offset, bool log = true) { throw new NotImplementedException(); }
        public void WritePciReg8(int offset, byte value, bool log = true) { throw new NotImplementedException(); }
        public void WritePciReg16(int offset, ushort value, bool log = true) { throw new NotImplementedException(); }
        public void WritePciReg32(int offset, uint value, bool log = true) { throw new NotImplementedException(); }
        public uint ReadCtrlReg32(int offset) { throw new NotImplementedException(); }
        public ulong ReadCtrlReg64(int offset) { throw new NotImplementedException(); }
        public void WriteCtrlReg32(int offset, uint value) { throw new NotImplementedException(); }
        public void WriteCtrlReg64(int offset, ulong value) { throw new NotImplementedException(); }
    }

    public static class MemoryManager
    {
        public static (ulong, ulong) AllocPermanentMemory(string owner, int size, string name) { throw new NotImplementedException(); }
    }
}
