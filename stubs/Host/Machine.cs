// Stand-in of the real host, not the project's code. It replaces the Windows PC's PCIe bus: one
// segment, bus 0 only, a host bridge and two NVMe controllers, reported by an ACPI MCFG table.
using System;
using System.Collections.Generic;
using System.Text;

namespace StandInHost
{
    /// <summary>
    /// The machine, built once on first use (Machine.Start, called by every stand-in entry point).
    /// Config space is plain memory: writes stick and nothing reacts to them. So NVMeDevice's BAR
    /// sizing (write all ones, read back) reads all ones and finds a 16-byte block; that is
    /// accepted, since the register block is identity-mapped and reachable whatever size is
    /// mapped.
    /// </summary>
    internal static unsafe class Machine
    {
        /// <summary>
        /// One PCI function as the device manager lists it.
        /// </summary>
        public class Function
        {
            public int Device;
            public ushort VendorId;
            public ushort DeviceId;
            public ushort SubsystemVendorId;
            public ushort SubsystemId;
            public byte Revision;
            public string Name;
        }

        /// <summary>
        /// Bus 0 only: 32 devices × 8 functions × 4 KiB.
        /// </summary>
        public const int EcamSize = 1 << 20;
        public const int RegisterBlockSize = 16 * 1024;

        public static ulong EcamBase;
        public static byte[] Mcfg;
        public static readonly List<Function> Functions = new List<Function>();
        public static readonly List<NVMeControllerStandIn> Controllers = new List<NVMeControllerStandIn>();

        /// <summary>
        /// Runs the static constructor once; the machine is then built and its controllers run.
        /// </summary>
        public static void Start()
        {
        }

        static Machine()
        {
            EcamBase = HostMemory.Allocate(EcamSize, 4096, false);
            // Functions nobody answers read all ones.
            new Span<byte>((void*)EcamBase, EcamSize).Fill(0xFF);

            byte* bridge = Config(0);
            AddFunction(bridge, 0, 0x1B36, 0x0008, 0x060000, "PCI standard host CPU bridge");

            for (int device = 1; device <= 2; device++)
            {
                byte* cfg = Config(device);
                AddFunction(cfg, device, 0x1B36, 0x0010, 0x010802, "ZalmetraNVMePin Device");
                ulong regs = HostMemory.Allocate(RegisterBlockSize, RegisterBlockSize, false);
                // BAR0/BAR1: one 64-bit memory BAR (type bits 10b in BAR0 bits 2..1).
                W32(cfg, 0x10, (uint)regs | 0x4);
                W32(cfg, 0x14, (uint)(regs >> 32));
                W32(cfg, 0x04, 0x00100000);             // status: capability list
                W32(cfg, 0x3C, 0x00000100);             // interrupt pin INTA
                cfg[0x34] = 0x40;
                // PM: version 3, next 0x50; PMCSR D0, no soft reset.
                W32(cfg, 0x40, 0x00035001);
                W32(cfg, 0x44, 0x00000008);
                // MSI-X: 64 vectors, next 0x60; table at BAR0 + 0x2000, PBA at BAR0 + 0x3000.
                W32(cfg, 0x50, 0x003F6011);
                W32(cfg, 0x54, 0x00002000);
                W32(cfg, 0x58, 0x00003000);
                // PCI Express v2 endpoint, last in the list; 8 GT/s x4 link.
                W32(cfg, 0x60, 0x00020010);
                W32(cfg, 0x64, 0x00008000);
                W32(cfg, 0x6C, 0x00000043);
                W32(cfg, 0x70, 0x00430000);
                Controllers.Add(new NVMeControllerStandIn((byte*)regs, "STANDIN-NVME-000" + device, (ushort)device));
            }

            Mcfg = BuildMcfg();
        }

        private static byte* Config(int device)
        {
            return (byte*)(EcamBase + (ulong)device * 8 * 4096);
        }

        private static void W32(byte* cfg, int offset, uint value)
        {
            *(uint*)(cfg + offset) = value;
        }

        /// <summary>
        /// A type-0 header with the IDs and class code; subsystem 1AF4:1100, revision 2.
        /// </summary>
        private static void AddFunction(byte* cfg, int device, ushort vid, ushort did, uint classCode, string name)
        {
            new Span<byte>(cfg, 4096).Clear();
            W32(cfg, 0x00, (uint)(did << 16) | vid);
            W32(cfg, 0x08, (classCode << 8) | 0x02);
            W32(cfg, 0x2C, (0x1100u << 16) | 0x1AF4);
            Functions.Add(new Function { Device = device, VendorId = vid, DeviceId = did, SubsystemVendorId = 0x1AF4, SubsystemId = 0x1100, Revision = 2, Name = name });
        }

        /// <summary>
        /// 36-byte ACPI header, 8 reserved bytes, one 16-byte allocation entry: base, segment 0,
        /// buses 0..0.
        /// </summary>
        private static byte[] BuildMcfg()
        {
            byte[] t = new byte[60];
            Encoding.ASCII.GetBytes("MCFG").CopyTo(t, 0);
            BitConverter.GetBytes((uint)t.Length).CopyTo(t, 4);
            t[8] = 1;
            Encoding.ASCII.GetBytes("STANDN").CopyTo(t, 10);
            Encoding.ASCII.GetBytes("STANDIN ").CopyTo(t, 16);
            BitConverter.GetBytes(EcamBase).CopyTo(t, 44);
            t[54] = 0;
            t[55] = 0;
            byte sum = 0;
            foreach (byte b in t)
                sum += b;
            t[9] = (byte)(0 - sum);
            return t;
        }
    }
}
