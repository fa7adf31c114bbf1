using System;
using System.Runtime.InteropServices;

using Zalmetra.Core.Objects.ZalmetraMon;
using Zalmetra.Core.Wrapper.SysCall;

namespace Zalmetra.Core.Wrapper
{
    /// <summary>
    /// Talks to the ZalmetraMon kernel driver: maps physical ranges into this process and hands
    /// out physically contiguous DMA memory. The device is opened once, on first use, and stays
    /// open for the life of the process.
    /// </summary>
    public static class ZalmetraMonWrapper
    {
        /// <summary>
        /// Device type of the driver's I/O control codes, from the range Windows leaves to vendors.
        /// </summary>
        private const uint DeviceTypeZalmetraMon = 0x8000;

        private const uint FunctionMap = 0x800;
        private const uint FunctionUnmap = 0x801;
        private const uint FunctionAlloc = 0x802;
        private const uint FunctionFree = 0x803;

        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        private static readonly object lockDevice = new object();
        private static IntPtr hDevice = INVALID_HANDLE_VALUE;

        /// <summary>
        /// Windows CTL_CODE layout: device type in bits 16..31, access in 14..15, function in
        /// 2..13 and the transfer method in 0..1.
        /// </summary>
        private static uint CtlCode(uint deviceType, uint function, IOMethod method, FileAccess access)
        {
            return (deviceType << 16) | ((uint)access << 14) | (function << 2) | (uint)method;
        }

        private static readonly uint IOCTL_MAP = CtlCode(DeviceTypeZalmetraMon, FunctionMap, IOMethod.Buffered, FileAccess.ReadWrite);
        private static readonly uint IOCTL_UNMAP = CtlCode(DeviceTypeZalmetraMon, FunctionUnmap, IOMethod.Buffered, FileAccess.ReadWrite);
        private static readonly uint IOCTL_ALLOC = CtlCode(DeviceTypeZalmetraMon, FunctionAlloc, IOMethod.Buffered, FileAccess.ReadWrite);
        private static readonly uint IOCTL_FREE = CtlCode(DeviceTypeZalmetraMon, FunctionFree, IOMethod.Buffered, FileAccess.ReadWrite);

        /// <summary>
        /// The driver handle, opened on the first call. Returns INVALID_HANDLE_VALUE while the
        /// driver cannot be opened; the next call tries again.
        /// </summary>
        private static IntPtr Device
        {
            get
            {
                lock (lockDevice)
                {
                    if (hDevice == INVALID_HANDLE_VALUE)
                    {
                        hDevice = Kernel32.CreateFile(@"\\.\ZalmetraMon", GENERIC_READ | GENERIC_WRITE, 0,
                            IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
                    }
                    return hDevice;
                }
            }
        }

        /// <summary>
        /// Sends one request structure and reads one response structure back. False when the
        /// driver is not open or refuses the request; response is then left at its default.
        /// </summary>
        private static bool Send<TIn, TOut>(uint ioctl, TIn request, out TOut response) where TIn : struct where TOut : struct
        {
            response = default(TOut);
            IntPtr device = Device;
            if (device == INVALID_HANDLE_VALUE)
                return false;

            int inSize = Marshal.SizeOf<TIn>();
            int outSize = Marshal.SizeOf<TOut>();
            IntPtr inBuffer = Marshal.AllocHGlobal(inSize);
            IntPtr outBuffer = Marshal.AllocHGlobal(outSize);
            try
            {
                Marshal.StructureToPtr(request, inBuffer, false);
                uint returned;
                bool ok = Kernel32.DeviceIoControl(device, ioctl, inBuffer, (uint)inSize, outBuffer, (uint)outSize, out returned, IntPtr.Zero);
                if (!ok || returned < outSize)
                    return false;
                response = Marshal.PtrToStructure<TOut>(outBuffer);
                return true;
            }
            finally
            {
                Marshal.FreeHGlobal(inBuffer);
                Marshal.FreeHGlobal(outBuffer);
            }
        }

        /// <summary>
        /// Maps size bytes of physical memory at phyAddr; virtAddr gets the mapped address.
        /// </summary>
        public static bool MapPhysicalToVirtual(ulong phyAddr, ulong size, ref ulong virtAddr)
        {
            LALLAMON_REQUEST request = new LALLAMON_REQUEST { addr = phyAddr, size = size };
            LALLAMON_RESPONSE response;
            if (!Send(IOCTL_MAP, request, out response) || response.addr == 0)
                return false;
            virtAddr = response.addr;
            return true;
        }

        /// <summary>
        /// Releases a mapping made by MapPhysicalToVirtual; virtAddr is the mapped address.
        /// </summary>
        public static bool UnMapPhysicalToVirtual(ulong virtAddr, ulong size)
        {
            LALLAMON_REQUEST request = new LALLAMON_REQUEST { addr = virtAddr, size = size };
            LALLAMON_RESPONSE response;
            return Send(IOCTL_UNMAP, request, out response);
        }

        /// <summary>
        /// Allocates size bytes of physically contiguous, page-aligned memory, mapped into this
        /// process. The content is not cleared.
        /// </summary>
        public static bool MemAlloc(ulong size, ref ulong phyAddr, ref ulong virtAddr)
        {
            LALLAMON_MEM_ALLOC request = new LALLAMON_MEM_ALLOC { size = size };
            LALLAMON_MEM_ALLOC response;
            if (!Send(IOCTL_ALLOC, request, out response) || response.virtAddr == 0)
                return false;
            phyAddr = response.phyAddr;
            virtAddr = response.virtAddr;
            return true;
        }

        /// <summary>
        /// Frees memory from MemAlloc; virtAddr is the address MemAlloc returned in virtAddr.
        /// </summary>
        public static bool MemFree(ulong virtAddr, ulong size)
        {
            LALLAMON_MEM_ALLOC request = new LALLAMON_MEM_ALLOC { virtAddr = virtAddr, size = size };
            LALLAMON_MEM_ALLOC response;
            return Send(IOCTL_FREE, request, out response);
        }
    }
}
