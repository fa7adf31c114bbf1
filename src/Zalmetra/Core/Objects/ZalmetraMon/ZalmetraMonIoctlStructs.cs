/*
 * Sequentially laid-out structs exchanged with the monitor driver: address-and-size pairs, memory
 * read and write requests and responses with an inline buffer, and an allocation record holding a
 * virtual address, a physical address and a size.
 */
using System.Runtime.InteropServices;

namespace Zalmetra.Core.Objects.ZalmetraMon
{
    // structure for query and response are same
    [StructLayout(LayoutKind.Sequential)]
    public struct LALLAMON_REQUEST
    {
        public ulong addr;
        public ulong size;
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct LALLAMON_RESPONSE
    {
        public ulong addr;
        public ulong size;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct LALLAMON_MEMREAD_REQUEST
    {
        public ulong addr;
        public uint size;
        /// <summary>
        /// In all four buffer structs, data marshals as exactly 4096 inline bytes after a 64-bit
        /// address and a 32-bit size. The managed array must have that length when marshaled, or
        /// marshaling throws.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] data;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct LALLAMON_MEMREAD_RESPONSE
    {
        public ulong addr;
        public uint size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] data;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct LALLAMON_MEMWRITE_REQUEST
    {
        public ulong addr;
        public uint size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] data;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct LALLAMON_MEMWRITE_RESPONSE
    {
        public ulong addr;
        public uint size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] data;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LALLAMON_MEM_ALLOC
    {
        public ulong virtAddr;
        public ulong phyAddr;
        public ulong size;
    }
}
