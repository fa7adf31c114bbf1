/*
 * Checks the host layer as the program builds it. The shared start-up scan must report two
 * controllers with their expected vendor, device and driver names and a 1.4 version register. The
 * memory pool must hand out buffers in rotation whose PRP entries, and the PRP list for longer
 * transfers, point back into the buffer's own physical pages.
 */
using System.Linq;
using NVMeCraft.Hardware;
using Xunit;
using Zalmetra.Core.Hardware;
using Zalmetra.Core.Wrapper;

namespace NVMeConsole.Tests
{
    /// <summary>
    /// The host layer through the program's own code: the start-up scan and the
    /// data buffers built on the driver's allocations.
    /// </summary>
    public class HostTests
    {
        [Fact]
        public void ScanFindsTheTwoControllers()
        {
            var system = TestHost.System;

            // Devices are compared as bus:device.function text in scan order, so a change in
            // enumeration order fails here as well.
            Assert.Equal(new[] { "0:1.0", "0:2.0" }, system.lstDevice.Select(d => d.bus + ":" + d.device + "." + d.function));
            foreach (NVMeDevice dev in system.lstDevice)
            {
                Assert.Equal("Red Hat, Inc.", dev.VenorName);
                Assert.Equal("QEMU NVM Express Controller", dev.DeviceName);
                Assert.Equal("ZalmetraNVMePin Device", dev.driverName);
                Assert.True(dev.IsZalmetraNVMeDevice());
                Assert.Equal(1u, dev.controllerRegs.VS.MJR);
                Assert.Equal(4u, dev.controllerRegs.VS.MNR);
            }
            Assert.Contains("Device 1", system.ToStringDeviceList());
        }

        [Fact]
        public unsafe void MemoryPoolHandsOutBuffersInTurn()
        {
            MemoryPool pool = new MemoryPool();
            Assert.True(pool.Status);
            // The pool hands out ten buffers in turn, with indexes 0 to 9, so the eleventh request
            // comes back round to index 0.
            for (int i = 0; i < 10; i++)
                Assert.Equal(i, pool.GetPrp(512).Index);
            DataMemory256K mem = pool.GetPrp(512);
            Assert.Equal(0, mem.Index);

            ulong phy = mem.PhysicalAddress;
            // One page fits in PRP1 alone, and two pages put the second page's address in PRP2.
            // Three pages turn PRP2 into the physical address of a list holding pages two and
            // three.
            Assert.Equal((phy, 0UL), mem.GetPrp(4096));
            Assert.Equal((phy, phy + 4096), mem.GetPrp(8192));
            (ulong prp1, ulong list) = mem.GetPrp(3 * 4096);
            Assert.Equal(phy, prp1);
            ulong log = 0;
            // The list is mapped into this process so its two 8-byte entries can be read as
            // phy+4096 and phy+8192.
            Assert.True(ZalmetraMonWrapper.MapPhysicalToVirtual(list, 16, ref log));
            Assert.Equal(phy + 4096, *(ulong*)log);
            Assert.Equal(phy + 8192, *(ulong*)(log + 8));
            // A request beyond the buffer gets no PRPs and leaves the transfer size as it was.
            Assert.Equal((0UL, 0UL), mem.GetPrp(3000000));
            Assert.Equal(3 * 4096, mem.Size);
            pool.Free();
        }
    }
}
