using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Timers;
using NVMeCraft.AdminQueue;
using NVMeCraft.DataStructure;
using Zalmetra.Core.Hardware;
using Zalmetra.Core.Wrapper;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// A host-side submission queue: its memory mapped from the physical base, one live SQE per
    /// slot, and the launcher that submits on it (an AdminCommandLauncher for queue 0). The
    /// launcher still needs Start once the queue, its completion queue and both doorbells are
    /// registered with the device.
    /// </summary>
    public class SubmissionQueue
    {
        public int QSize;
        public int AssociatedCqid;
        public bool Status;
        public ConcurrentDictionary<int, SQE> QueueEntries = new ConcurrentDictionary<int, SQE>();
        public CommandLauncher cmdLauncher;

        private ulong _baseLog;

        /// <summary>
        /// qsize is the number of entries (not zero-based); baseAddr is physical. If the memory
        /// cannot be mapped the queue has no entries and Status stays false.
        /// </summary>
        public SubmissionQueue(NVMeDevice dev, int qid, ulong baseAddr, int qsize, int cqid)
        {
            QSize = qsize;
            AssociatedCqid = cqid;
            cmdLauncher = qid == 0 ? new AdminCommandLauncher() : new CommandLauncher();
            cmdLauncher._dev = dev;
            cmdLauncher._sQId = qid;
            if (!ZalmetraMonWrapper.MapPhysicalToVirtual(baseAddr, (ulong)qsize * 64, ref _baseLog))
                return;
            for (int i = 0; i < qsize; i++)
                QueueEntries[i] = new SQE(dev, qid, i, _baseLog);
            Status = true;
        }

        public void ReleaseQueue()
        {
            Status = false;
            if (_baseLog != 0)
                ZalmetraMonWrapper.UnMapPhysicalToVirtual(_baseLog, (ulong)QSize * 64);
            _baseLog = 0;
        }
    }

    /// <summary>
    /// A host-side completion queue: its memory mapped from the physical base, one live CQE per
    /// slot, and a CompletionConsumer whose timer consumes completions (see
    /// timCompletion_Elapsed). The consumer runs after its Start.
    /// </summary>
    public class CompletionQueue : IDisposable
    {
        public int QSize;
        public bool Status;
        public ConcurrentDictionary<int, CQE> QueueEntries = new ConcurrentDictionary<int, CQE>();
        public CompletionConsumer completionConcumer;

        private readonly NVMeDevice _dev;
        private ulong _baseLog;
        private readonly object lockConsume = new object();
        // The next slot to consume and the phase tag a new entry there carries; the controller
        // writes phase 1 on its first pass and flips it on each wrap.
        private int _head = 0;
        private uint _phase = 1;

        /// <summary>
        /// qsize is the number of entries (not zero-based); baseAddr is physical. If the memory
        /// cannot be mapped the queue has no entries, Status stays false and nothing is consumed.
        /// </summary>
        public CompletionQueue(NVMeDevice dev, int qid, ulong baseAddr, int qsize)
        {
            _dev = dev;
            QSize = qsize;
            completionConcumer = new CompletionConsumer();
            completionConcumer._dev = dev;
            completionConcumer._cQId = qid;
            completionConcumer.timCompletion = new System.Timers.Timer(1);
            completionConcumer.timCompletion.Elapsed += timCompletion_Elapsed;
            if (!ZalmetraMonWrapper.MapPhysicalToVirtual(baseAddr, (ulong)qsize * 16, ref _baseLog))
                return;
            for (int i = 0; i < qsize; i++)
                QueueEntries[i] = new CQE(dev, qid, i, _baseLog);
            Status = true;
        }

        /// <summary>
        /// Consumes every new completion at the head, found by its phase tag rather than by
        /// INTMS: another queue's consumer may already have cleared the interrupt, and an entry
        /// posted after this run is found on the next tick. Runs never overlap.
        /// </summary>
        private void timCompletion_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!Monitor.TryEnter(lockConsume))
                return;
            try
            {
                bool consumed = false;
                Doorbell headDbl = completionConcumer._cQDbell;
                while (Status && completionConcumer._status && headDbl != null)
                {
                    CQE cqe;
                    if (!QueueEntries.TryGetValue(_head, out cqe) || cqe.P != _phase)
                        break;
                    Complete(cqe);
                    _head++;
                    if (_head == QSize)
                    {
                        _head = 0;
                        _phase ^= 1;
                    }
                    headDbl.Value = (uint)_head;
                    consumed = true;
                }
                if (consumed)
                    _dev.controllerRegs.INTMC.val = 1;
            }
            finally
            {
                Monitor.Exit(lockConsume);
            }
        }

        /// <summary>
        /// Finds the entry's SQE and raises the device's completion event; an admin create or
        /// delete also raises the AdminQueueWatcher event that builds or drops the host-side
        /// queue. sqe.cqe is set last, so a waiter sees all of that done. A completion that
        /// matches no SQE is logged and skipped.
        /// </summary>
        private void Complete(CQE cqe)
        {
            SQE sqe = null;
            try
            {
                sqe = completionConcumer.GetAssociatedSqe(cqe);
                if (sqe == null || sqe.CID != cqe.CID)
                {
                    _dev.LogOutput(string.Format("CQ {0} slot {1}: no command with CID {2} on SQ {3}", cqe.Qid, cqe.Slot, cqe.CID, cqe.SQID));
                    return;
                }
                if (sqe.Qid == 0)
                {
                    _dev.adminQueueWatcher.AdminCommandCompleted(sqe, cqe);
                    _dev.AdminCommandCompletion((EnumAdminCdw0Opcode)sqe.OPC, sqe);
                }
                else
                {
                    _dev.IoCommandCompletion((EnumIoOpcode)sqe.OPC, sqe);
                }
            }
            catch (Exception ex)
            {
                _dev.LogOutput(string.Format("CQ {0} slot {1}: {2}", cqe.Qid, cqe.Slot, ex.Message));
            }
            if (sqe != null && sqe.CID == cqe.CID)
                sqe.cqe = cqe;
        }

        public void ReleaseQueue()
        {
            Status = false;
            if (_baseLog != 0)
                ZalmetraMonWrapper.UnMapPhysicalToVirtual(_baseLog, (ulong)QSize * 16);
            _baseLog = 0;
        }

        public void Dispose()
        {
            Status = false;
            completionConcumer.timCompletion.Elapsed -= timCompletion_Elapsed;
            completionConcumer.timCompletion.Dispose();
        }
    }
}
