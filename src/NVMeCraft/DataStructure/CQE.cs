using System;
using System.IO;
using System.Threading;
using NVMeCraft.Hardware;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.DataStructure
{
    /// <summary>
    /// A live view of one 16-byte completion queue entry, read from the queue slot on each
    /// access. DW2 packs SQ head (bits 0..15) and SQ id (16..31); DW3 packs CID (0..15), the
    /// phase tag (16) and the status field: SC (17..24), SCT (25..27).
    /// </summary>
    public unsafe class CQE
    {
        public int Qid;
        public int Slot;
        /// <summary>
        /// A 16-byte stream over this slot.
        /// </summary>
        public UnmanagedMemoryStream ustream;

        private readonly byte* _entry;

        public CQE(NVMeDevice dev, int qid, int slot, ulong queueBaseLog)
        {
            Qid = qid;
            Slot = slot;
            _entry = (byte*)(queueBaseLog + (ulong)slot * 16);
            ustream = new UnmanagedMemoryStream(_entry, 16, 16, FileAccess.ReadWrite);
        }

        private uint Dword(int index)
        {
            return Volatile.Read(ref *(uint*)(_entry + index * 4));
        }

        public uint DW0 { get => Dword(0); }
        public uint DW1 { get => Dword(1); }
        public uint SQHP { get => Dword(2) & 0xFFFF; }
        public uint SQID { get => Dword(2) >> 16; }
        /// <summary>
        /// Writing it changes only the low 16 bits of DW3 in the slot.
        /// </summary>
        public uint CID
        {
            get => Dword(3) & 0xFFFF;
            set => Volatile.Write(ref *(uint*)(_entry + 12), (Dword(3) & 0xFFFF0000) | (value & 0xFFFF));
        }
        public uint P { get => (Dword(3) >> 16) & 0x1; }
        public uint SC { get => (Dword(3) >> 17) & 0xFF; }
        public uint SCT { get => (Dword(3) >> 25) & 0x7; }

        /// <summary>
        /// The status as text, decoded as Command.StatusString does: "Successful Completion" for
        /// success, "" for a slot the controller has never written.
        /// </summary>
        public string StatusString { get => Command.DecodeStatus(Dword(0), Dword(1), Dword(2), Dword(3)); }

        public void Clear()
        {
            new Span<byte>(_entry, 16).Clear();
        }
    }
}
