using System;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using NVMeCraft.DataStructure;
using NVMeCraft.Hardware;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.AdminQueue
{
    public delegate void AdminCommandIssuedHandler(EnumAdminCdw0Opcode opc, SQE sqe);

    /// <summary>
    /// The admin queue's launcher. Each command is written into the admin SQ's tail slot with
    /// CID = slot, sent with SubmmitTailSqe() and waited for up to Timeout ms; by the time its
    /// completion is seen, the completion path has already built or dropped the host-side queue.
    /// Queue sizes are zero-based, as in the commands themselves.
    /// </summary>
    public class AdminCommandLauncher : CommandLauncher
    {
        private readonly object lockAdmin = new object();

        /// <summary>
        /// Set Features, Number of Queues (FID 07h); both counts are zero-based.
        /// </summary>
        public void SetFeature_NumberOfQueues(int nsqr, int ncqr)
        {
            Execute(sqe =>
            {
                sqe.OPC = (uint)EnumAdminCdw0Opcode.Set_Features;
                sqe.CDW10 = 0x07;
                sqe.CDW11 = ((uint)ncqr << 16) | ((uint)nsqr & 0xFFFF);
            });
        }

        /// <summary>
        /// Create I/O Completion Queue on new, physically contiguous memory of qsize + 1 entries,
        /// interrupts enabled on vector 0.
        /// </summary>
        public void CreateIoCompletionQueue_05h(int qid, int qsize)
        {
            (ulong phyAddr, ulong virtAddr) = MemoryManager.AllocPermanentMemory(_dev.BDFString(), (qsize + 1) * 16, "IOCQ " + qid);
            if (phyAddr == 0)
                return;
            Execute(sqe =>
            {
                sqe.OPC = (uint)EnumAdminCdw0Opcode.Create_IO_Completion_Queue;
                sqe.PRP1 = phyAddr;
                sqe.CDW10 = ((uint)qsize << 16) | ((uint)qid & 0xFFFF);
                sqe.CDW11 = 0x3;
            });
        }

        /// <summary>
        /// Create I/O Submission Queue on new, physically contiguous memory of qsize + 1 entries;
        /// SQ qid completes on CQ qid.
        /// </summary>
        public void CreateIoSubmissionQueue_01h(int qid, int qsize)
        {
            (ulong phyAddr, ulong virtAddr) = MemoryManager.AllocPermanentMemory(_dev.BDFString(), (qsize + 1) * 64, "IOSQ " + qid);
            if (phyAddr == 0)
                return;
            Execute(sqe =>
            {
                sqe.OPC = (uint)EnumAdminCdw0Opcode.Create_IO_Submission_Queue;
                sqe.PRP1 = phyAddr;
                sqe.CDW10 = ((uint)qsize << 16) | ((uint)qid & 0xFFFF);
                sqe.CDW11 = ((uint)qid << 16) | 0x1;
            });
        }

        /// <summary>
        /// Fills the tail slot, submits it and waits for sqe.cqe. Returns the entry (its cqe still
        /// null after a timeout), or null when the launcher is not started or the queue is full.
        /// </summary>
        private SQE Execute(Action<SQE> build)
        {
            SQE sqe;
            lock (lockAdmin)
            {
                if (_sQ == null || _sQDbell == null)
                    return null;
                sqe = _sQ.QueueEntries[(int)_sQDbell.Value];
                sqe.Clear();
                build(sqe);
                sqe.CID = (uint)sqe.Slot;
                if (!SubmmitTailSqe())
                    return null;
                sqe.Submitted();
            }
            Stopwatch sw = Stopwatch.StartNew();
            while (sqe.cqe == null && sw.ElapsedMilliseconds < Timeout)
                Thread.Sleep(1);
            return sqe;
        }
    }

    /// <summary>
    /// Raises EvtAcmd_* for successful create and delete I/O queue commands. For a controller
    /// this program drives, the completion path calls AdminCommandCompleted; for one driven by
    /// another driver, Start runs a timer that follows the admin completion queue by its phase
    /// tag without moving its head doorbell.
    /// </summary>
    public class AdminQueueWatcher
    {
        public event AdminCommandIssuedHandler EvtAcmd_CreateIoSubmQ;
        public event AdminCommandIssuedHandler EvtAcmd_CreateIoCompQ;
        public event AdminCommandIssuedHandler EvtAcmd_DeleteIoSubmQ;
        public event AdminCommandIssuedHandler EvtAcmd_DeleteIoCompQ;

        private readonly NVMeDevice _dev;
        private readonly System.Timers.Timer timWatch;
        private readonly object lockWatch = new object();
        private CompletionQueue _cq;
        private int _head;
        private uint _phase;

        public AdminQueueWatcher(NVMeDevice dev)
        {
            _dev = dev;
            timWatch = new System.Timers.Timer(10);
            timWatch.Elapsed += timWatch_Elapsed;
        }

        public void Start()
        {
            timWatch.Enabled = true;
        }

        public void Stop()
        {
            timWatch.Enabled = false;
        }

        /// <summary>
        /// Raises the event that matches a completed admin command, only when it succeeded.
        /// </summary>
        public void AdminCommandCompleted(SQE sqe, CQE cqe)
        {
            if (cqe.SCT != 0 || cqe.SC != 0)
                return;
            EnumAdminCdw0Opcode opc = (EnumAdminCdw0Opcode)sqe.OPC;
            AdminCommandIssuedHandler handler = null;
            switch (opc)
            {
                case EnumAdminCdw0Opcode.Create_IO_Submission_Queue:
                    handler = EvtAcmd_CreateIoSubmQ;
                    break;
                case EnumAdminCdw0Opcode.Create_IO_Completion_Queue:
                    handler = EvtAcmd_CreateIoCompQ;
                    break;
                case EnumAdminCdw0Opcode.Delete_IO_Submission_Queue:
                    handler = EvtAcmd_DeleteIoSubmQ;
                    break;
                case EnumAdminCdw0Opcode.Delete_IO_Completion_Queue:
                    handler = EvtAcmd_DeleteIoCompQ;
                    break;
            }
            if (handler != null)
                handler(opc, sqe);
        }

        /// <summary>
        /// Follows the current admin completion queue from its first entry; a rebuilt admin queue
        /// (a new object) is followed from its start again.
        /// </summary>
        private void timWatch_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!Monitor.TryEnter(lockWatch))
                return;
            try
            {
                CompletionQueue cq;
                if (!_dev.CompletionQueues.TryGetValue(0, out cq) || !cq.Status)
                    return;
                if (cq != _cq)
                {
                    _cq = cq;
                    _head = 0;
                    _phase = 1;
                }
                while (timWatch.Enabled)
                {
                    CQE cqe = cq.QueueEntries[_head];
                    if (cqe.P != _phase)
                        break;
                    SQE sqe = cq.completionConcumer.GetAssociatedSqe(cqe);
                    if (sqe != null && sqe.CID == cqe.CID)
                        AdminCommandCompleted(sqe, cqe);
                    _head++;
                    if (_head == cq.QSize)
                    {
                        _head = 0;
                        _phase ^= 1;
                    }
                }
            }
            catch (Exception ex)
            {
                _dev.LogOutput("Admin queue watcher: " + ex.Message);
            }
            finally
            {
                Monitor.Exit(lockWatch);
            }
        }
    }
}
