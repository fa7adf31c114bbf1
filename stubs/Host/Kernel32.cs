// Stand-in of the real host, not the project's code. On the real Windows PC these calls go to
// kernel32.dll and, behind DeviceIoControl, to the ZalmetraMon kernel driver. Here they answer
// from the stand-in machine in this folder (Machine.cs), which starts on first use.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using StandInHost;

namespace Zalmetra.Core.Wrapper.SysCall
{
    /// <summary>
    /// The three Win32 calls the project makes, with Win32 parameter lists.
    /// </summary>
    public static class Kernel32
    {
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        /// <summary>
        /// The one handle this stand-in hands out: the opened ZalmetraMon device.
        /// </summary>
        private static readonly IntPtr ZalmetraMonHandle = new IntPtr(0x5A4D);

        /// <summary>
        /// Opens \\.\ZalmetraMon; any other name gives INVALID_HANDLE_VALUE.
        /// </summary>
        public static IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes,
            uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile)
        {
            Machine.Start();
            if (lpFileName == @"\\.\ZalmetraMon")
                return ZalmetraMonHandle;
            return INVALID_HANDLE_VALUE;
        }

        /// <summary>
        /// The ZalmetraMon driver: map, unmap, allocate and free over identity-mapped memory.
        /// Returns false for another handle, an unknown code, short buffers, or memory the
        /// machine does not own.
        /// </summary>
        public static bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize,
            IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped)
        {
            Machine.Start();
            lpBytesReturned = 0;
            if (hDevice != ZalmetraMonHandle || lpInBuffer == IntPtr.Zero || lpOutBuffer == IntPtr.Zero)
                return false;
            // The driver's codes: device type 0x8000, buffered, read/write access, functions
            // 0x800 map, 0x801 unmap, 0x802 allocate, 0x803 free.
            if ((dwIoControlCode >> 16) != 0x8000 || (dwIoControlCode & 3) != 0 || ((dwIoControlCode >> 14) & 3) != 3)
                return false;
            uint function = (dwIoControlCode >> 2) & 0xFFF;

            if (function == 0x800 || function == 0x801)
            {
                if (nInBufferSize < 16 || nOutBufferSize < 16)
                    return false;
                ulong addr = (ulong)Marshal.ReadInt64(lpInBuffer, 0);
                ulong size = (ulong)Marshal.ReadInt64(lpInBuffer, 8);
                // Physical memory is identity-mapped: the mapping of an address is the address.
                if (!HostMemory.Owns(addr, size))
                    return false;
                Marshal.WriteInt64(lpOutBuffer, 0, (long)addr);
                Marshal.WriteInt64(lpOutBuffer, 8, (long)size);
                lpBytesReturned = 16;
                return true;
            }
            if (function == 0x802 || function == 0x803)
            {
                if (nInBufferSize < 24 || nOutBufferSize < 24)
                    return false;
                ulong virtAddr = (ulong)Marshal.ReadInt64(lpInBuffer, 0);
                ulong size = (ulong)Marshal.ReadInt64(lpInBuffer, 16);
                if (function == 0x802)
                {
                    if (size == 0)
                        return false;
                    virtAddr = HostMemory.Allocate(size, 4096, true);
                }
                else if (!HostMemory.Free(virtAddr))
                {
                    return false;
                }
                Marshal.WriteInt64(lpOutBuffer, 0, (long)virtAddr);
                Marshal.WriteInt64(lpOutBuffer, 8, (long)virtAddr);
                Marshal.WriteInt64(lpOutBuffer, 16, (long)size);
                lpBytesReturned = 24;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Knows one table: ACPI "MCFG" (table ID 0x4746434D, its signature bytes read as a
        /// little-endian number). Returns the table size; the table is copied only when
        /// BufferSize is large enough. 0 for any other table.
        /// </summary>
        public static uint GetSystemFirmwareTable(uint FirmwareTableProviderSignature, uint FirmwareTableID,
            IntPtr pFirmwareTableBuffer, uint BufferSize)
        {
            Machine.Start();
            if (FirmwareTableProviderSignature != 0x41435049 || FirmwareTableID != 0x4746434D)
                return 0;
            byte[] table = Machine.Mcfg;
            if (pFirmwareTableBuffer != IntPtr.Zero && BufferSize >= table.Length)
                Marshal.Copy(table, 0, pFirmwareTableBuffer, table.Length);
            return (uint)table.Length;
        }
    }
}

namespace StandInHost
{
    /// <summary>
    /// All memory the stand-in machine owns: the ECAM window, the controllers' register blocks
    /// and the driver's allocations. Native, aligned, and its physical address is its address.
    /// </summary>
    internal static unsafe class HostMemory
    {
        private class Region
        {
            public ulong Start;
            public ulong Size;
            public bool Allocated;
        }

        private static readonly List<Region> regions = new List<Region>();
        private static readonly object gate = new object();

        /// <summary>
        /// Zeroed memory, size rounded up to whole pages. allocated marks driver allocations,
        /// the only ones Free releases.
        /// </summary>
        public static ulong Allocate(ulong size, ulong alignment, bool allocated)
        {
            ulong rounded = (size + 4095) & ~4095UL;
            void* p = NativeMemory.AlignedAlloc((nuint)rounded, (nuint)alignment);
            NativeMemory.Clear(p, (nuint)rounded);
            lock (gate)
            {
                regions.Add(new Region { Start = (ulong)p, Size = rounded, Allocated = allocated });
            }
            return (ulong)p;
        }

        public static bool Free(ulong start)
        {
            lock (gate)
            {
                Region r = regions.Find(x => x.Start == start && x.Allocated);
                if (r == null)
                    return false;
                regions.Remove(r);
            }
            NativeMemory.AlignedFree((void*)start);
            return true;
        }

        /// <summary>
        /// True when [addr, addr + size) lies inside one owned region (size 0 counts as 1).
        /// </summary>
        public static bool Owns(ulong addr, ulong size)
        {
            ulong end = addr + Math.Max(size, 1UL);
            if (end < addr)
                return false;
            lock (gate)
            {
                return regions.Exists(r => addr >= r.Start && end <= r.Start + r.Size);
            }
        }
    }
}
