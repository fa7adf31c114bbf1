using System;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.DataStructure
{
    /// <summary>
    /// A Create I/O Submission Queue (01h) entry: CDW10 holds QID (bits 0..15) and the zero-based
    /// QSIZE (16..31), CDW11 the completion queue id (16..31); PRP1 is the queue base.
    /// </summary>
    public class AdminSqe_CreateIoSubmissionQueue : SQE
    {
        public AdminSqe_CreateIoSubmissionQueue(NVMeDevice dev, int qid, int slot, ulong queueBaseLog) : base(dev, qid, slot, queueBaseLog) { }
        public uint CDW10_QID { get => CDW10 & 0xFFFF; }
        public uint CDW10_QSIZE { get => CDW10 >> 16; }
        public uint CDW11_CQID { get => CDW11 >> 16; }
    }

    /// <summary>
    /// A Create I/O Completion Queue (05h) entry: CDW10 holds QID and the zero-based QSIZE; PRP1
    /// is the queue base.
    /// </summary>
    public class AdminSqe_CreateIoCompletionQueue : SQE
    {
        public AdminSqe_CreateIoCompletionQueue(NVMeDevice dev, int qid, int slot, ulong queueBaseLog) : base(dev, qid, slot, queueBaseLog) { }
        public uint CDW10_QID { get => CDW10 & 0xFFFF; }
        public uint CDW10_QSIZE { get => CDW10 >> 16; }
    }

    /// <summary>
    /// A Delete I/O Submission Queue (00h) entry: CDW10 bits 0..15 name the queue.
    /// </summary>
    public class AdminSqe_DeleteIoSubmissionQueue : SQE
    {
        public AdminSqe_DeleteIoSubmissionQueue(NVMeDevice dev, int qid, int slot, ulong queueBaseLog) : base(dev, qid, slot, queueBaseLog) { }
        public uint CDW10_QID { get => CDW10 & 0xFFFF; }
    }

    /// <summary>
    /// A Delete I/O Completion Queue (04h) entry: CDW10 bits 0..15 name the queue.
    /// </summary>
    public class AdminSqe_DeleteIoCompletionQueue : SQE
    {
        public AdminSqe_DeleteIoCompletionQueue(NVMeDevice dev, int qid, int slot, ulong queueBaseLog) : base(dev, qid, slot, queueBaseLog) { }
        public uint CDW10_QID { get => CDW10 & 0xFFFF; }
    }

    /// <summary>
    /// A 64-byte admin command image kept in host memory until it is copied into a queue slot.
    /// CID is bytes 2..3.
    /// </summary>
    public class Ctrl_AdminSQE
    {
        public byte[] sqeArray = new byte[64];
        public uint CID
        {
            get => BitConverter.ToUInt16(sqeArray, 2);
            set => BitConverter.TryWriteBytes(new Span<byte>(sqeArray, 2, 2), (ushort)value);
        }
    }
}
