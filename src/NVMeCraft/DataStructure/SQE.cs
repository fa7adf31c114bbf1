using System;
using System.IO;
using System.Threading;
using NVMeCraft.Hardware;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.DataStructure
{
    /// <summary>
    /// A live view of one 64-byte submission queue entry. Every field is read from, and written
    /// to, the queue slot itself on each access, so the properties always show what the
    /// controller will fetch. Dword 0 packs OPC (bits 0..7), FUSE (8..9), PSDT (14..15) and CID
    /// (16..31); NSID is dword 1, MPTR bytes 16..23, PRP1 24..31, PRP2 32..39, CDW10..CDW15 the
    /// dwords 10..15.
    /// </summary>
    public unsafe class SQE
    {
        public int Qid;
        public int Slot;
        /// <summary>
        /// Mapped address of the whole queue (slot 0), not of this entry.
        /// </summary>
        public ulong baseAddressLog;
        /// <summary>
        /// A 64-byte stream over this slot.
        /// </summary>
        public UnmanagedMemoryStream ustream;
        /// <summary>
        /// The completion of the command last sent from this slot. The completion path sets it
        /// after the device's handlers have run, so a waiter that sees it non-null also sees their
        /// results. Clear sets it back to null; it is a live view of the completion queue slot.
        /// </summary>
        public CQE cqe;
        public DataMemory256K DataMem;
        public int DataType;
        public ulong DataPhyAddress;
        public uint DataSize;

        private readonly byte* _entry;

        public SQE(NVMeDevice dev, int qid, int slot, ulong queueBaseLog)
        {
            Qid = qid;
            Slot = slot;
            baseAddressLog = queueBaseLog;
            _entry = (byte*)(queueBaseLog + (ulong)slot * 64);
            ustream = new UnmanagedMemoryStream(_entry, 64, 64, FileAccess.ReadWrite);
        }

        protected uint Dword(int index)
        {
            return Volatile.Read(ref *(uint*)(_entry + index * 4));
        }

        protected void SetDword(int index, uint value)
        {
            Volatile.Write(ref *(uint*)(_entry + index * 4), value);
        }

        /// <summary>
        /// Replaces the bits of mask (shifted by shift) in a dword and keeps the others; the value
        /// is cut to the mask.
        /// </summary>
        private void SetBits(int index, int shift, uint mask, uint value)
        {
            SetDword(index, (Dword(index) & ~(mask << shift)) | ((value & mask) << shift));
        }

        private ulong Qword(int index)
        {
            return Dword(index) | ((ulong)Dword(index + 1) << 32);
        }

        private void SetQword(int index, ulong value)
        {
            SetDword(index, (uint)value);
            SetDword(index + 1, (uint)(value >> 32));
        }

        public uint OPC { get => Dword(0) & 0xFF; set => SetBits(0, 0, 0xFF, value); }
        public uint FUSE { get => (Dword(0) >> 8) & 0x3; set => SetBits(0, 8, 0x3, value); }
        public uint PSDT { get => (Dword(0) >> 14) & 0x3; set => SetBits(0, 14, 0x3, value); }
        public uint CID { get => Dword(0) >> 16; set => SetBits(0, 16, 0xFFFF, value); }
        public uint NSID { get => Dword(1); set => SetDword(1, value); }
        public ulong MPTR { get => Qword(4); set => SetQword(4, value); }
        public ulong PRP1 { get => Qword(6); set => SetQword(6, value); }
        public ulong PRP2 { get => Qword(8); set => SetQword(8, value); }
        public uint CDW10 { get => Dword(10); set => SetDword(10, value); }
        public uint CDW11 { get => Dword(11); set => SetDword(11, value); }
        public uint CDW12 { get => Dword(12); set => SetDword(12, value); }
        public uint CDW13 { get => Dword(13); set => SetDword(13, value); }
        public uint CDW14 { get => Dword(14); set => SetDword(14, value); }
        public uint CDW15 { get => Dword(15); set => SetDword(15, value); }

        /// <summary>
        /// Zeroes the slot and forgets the last completion and data buffer, ready for a new
        /// command. Call it before the slot is filled, never after the doorbell has been rung.
        /// </summary>
        public void Clear()
        {
            new Span<byte>(_entry, 64).Clear();
            cqe = null;
            DataMem = null;
            DataType = 0;
            DataPhyAddress = 0;
            DataSize = 0;
        }

        /// <summary>
        /// Copies a 64-byte command image into the slot.
        /// </summary>
        public void Update(byte[] sqeBytes)
        {
            new ReadOnlySpan<byte>(sqeBytes, 0, 64).CopyTo(new Span<byte>(_entry, 64));
        }

        /// <summary>
        /// Called once the command has been sent: links its data buffer back to this entry, so
        /// the buffer can tell which command filled it.
        /// </summary>
        public void Submitted()
        {
            if (DataMem != null)
                DataMem.sqe = this;
        }
    }
}
