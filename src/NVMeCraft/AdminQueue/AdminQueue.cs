using System;
using NVMeCraft.DataStructure;
using NVMeCraft.Hardware;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.AdminQueue
{
    public delegate void AdminCommandIssuedHandler(EnumAdminCdw0Opcode opc, SQE sqe);

    // Placeholder until the queues issue lands.
    public class AdminCommandLauncher : CommandLauncher
    {
        public void SetFeature_NumberOfQueues(int nsqr, int ncqr) { throw new NotImplementedException(); }
        public void CreateIoCompletionQueue_05h(int qid, int qsize) { throw new NotImplementedException(); }
        public void CreateIoSubmissionQueue_01h(int qid, int qsize) { throw new NotImplementedException(); }
    }

    public class AdminQueueWatcher
    {
        public event AdminCommandIssuedHandler EvtAcmd_CreateIoSubmQ;
        public event AdminCommandIssuedHandler EvtAcmd_CreateIoCompQ;
        public event AdminCommandIssuedHandler EvtAcmd_DeleteIoSubmQ;
        public event AdminCommandIssuedHandler EvtAcmd_DeleteIoCompQ;
        public AdminQueueWatcher(NVMeDevice dev) { }
        public void Start() { throw new NotImplementedException(); }
        public void Stop() { throw new NotImplementedException(); }
    }
}
