using System;
using System.IO;
using NVMeCraft.Hardware;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.DataStructure
{
    // Placeholder until the queues issue lands.
    public class SQE
    {
        public int Qid;
        public int Slot;
        public ulong baseAddressLog;
        public UnmanagedMemoryStream ustream;
        public CQE cqe;
        public DataMemory256K DataMem;
        public int DataType;
        public ulong DataPhyAddress;
        public uint DataSize;

        public SQE(NVMeDevice dev, int qid, int slot, ulong queueBaseLog) { throw new NotImplementedException(); }

        public uint OPC { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public uint FUSE { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public uint PSDT { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public uint CID { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public uint NSID { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public ulong MPTR { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public ulong PRP1 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public ulong PRP2 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public uint CDW10 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public uint CDW11 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public uint CDW12 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public uint CDW13 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public uint CDW14 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public uint CDW15 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public void Clear() { throw new NotImplementedException(); }
        public void Update(byte[] sqeBytes) { throw new NotImplementedException(); }
        public void Submitted() { throw new NotImplementedException(); }
    }

    // Placeholder until the queues issue lands.
    public class CQE
    {
        public int Qid;
        public int Slot;
        public UnmanagedMemoryStream ustream;

        public CQE(NVMeDevice dev, int qid, int slot, ulong queueBaseLog) { throw new NotImplementedException(); }

        public uint DW0 { get => throw new NotImplementedException(); }
        public uint DW1 { get => throw new NotImplementedException(); }
        public uint SQHP { get => throw new NotImplementedException(); }
        public uint SQID { get => throw new NotImplementedException(); }
        public uint CID { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public uint P { get => throw new NotImplementedException(); }
        public uint SC { get => throw new NotImplementedException(); }
        public uint SCT { get => throw new NotImplementedException(); }
        public string StatusString { get => throw new NotImplementedException(); }

        public void Clear() { throw new NotImplementedException(); }
    }

    // Placeholder until the queues issue lands.
    public class AdminSqe_CreateIoSubmissionQueue : SQE
    {
        public AdminSqe_CreateIoSubmissionQueue(NVMeDevice dev, int qid, int slot, ulong queueBaseLog) : base(dev, qid, slot, queueBaseLog) { }
        public uint CDW10_QID { get => throw new NotImplementedException(); }
        public uint CDW10_QSIZE { get => throw new NotImplementedException(); }
        public uint CDW11_CQID { get => throw new NotImplementedException(); }
    }

    public class AdminSqe_CreateIoCompletionQueue : SQE
    {
        public AdminSqe_CreateIoCompletionQueue(NVMeDevice dev, int qid, int slot, ulong queueBaseLog) : base(dev, qid, slot, queueBaseLog) { }
        public uint CDW10_QID { get => throw new NotImplementedException(); }
        public uint CDW10_QSIZE { get => throw new NotImplementedException(); }
    }

    public class AdminSqe_DeleteIoSubmissionQueue : SQE
    {
        public AdminSqe_DeleteIoSubmissionQueue(NVMeDevice dev, int qid, int slot, ulong queueBaseLog) : base(dev, qid, slot, queueBaseLog) { }
        public uint CDW10_QID { get => throw new NotImplementedException(); }
    }

    public class AdminSqe_DeleteIoCompletionQueue : SQE
    {
        public AdminSqe_DeleteIoCompletionQueue(NVMeDevice dev, int qid, int slot, ulong queueBaseLog) : base(dev, qid, slot, queueBaseLog) { }
        public uint CDW10_QID { get => throw new NotImplementedException(); }
    }

    public class Ctrl_AdminSQE
    {
        public byte[] sqeArray = new byte[64];
        public uint CID { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    }
}
