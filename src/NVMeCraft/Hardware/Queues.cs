using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using NVMeCraft.DataStructure;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    // Placeholder until the queues issue lands.
    public class SubmissionQueue
    {
        public int QSize;
        public int AssociatedCqid;
        public bool Status;
        public ConcurrentDictionary<int, SQE> QueueEntries = new ConcurrentDictionary<int, SQE>();
        public CommandLauncher cmdLauncher;
        public SubmissionQueue(NVMeDevice dev, int qid, ulong baseAddr, int qsize, int cqid) { throw new NotImplementedException(); }
        public void ReleaseQueue() { throw new NotImplementedException(); }
    }

    public class CompletionQueue : IDisposable
    {
        public int QSize;
        public bool Status;
        public ConcurrentDictionary<int, CQE> QueueEntries = new ConcurrentDictionary<int, CQE>();
        public CompletionConsumer completionConcumer;
        public CompletionQueue(NVMeDevice dev, int qid, ulong baseAddr, int qsize) { throw new NotImplementedException(); }
        public void ReleaseQueue() { throw new NotImplementedException(); }
        public void Dispose() { throw new NotImplementedException(); }
    }

    public class Doorbell
    {
        public int QId;
        public Doorbell(NVMeDevice dev, string type, ulong address, int qid, int qsize) { throw new NotImplementedException(); }
        public uint Value { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public void StopDoorbell() { throw new NotImplementedException(); }
    }

    public class Doorbells
    {
        public List<Doorbell> SQDoorbells = new List<Doorbell>();
        public List<Doorbell> CQDoorbells = new List<Doorbell>();
        public Doorbells(NVMeDevice dev) { }
        public void AddSqDoorbell(Doorbell db) { throw new NotImplementedException(); }
        public void AddCqDoorbell(Doorbell db) { throw new NotImplementedException(); }
    }
}
