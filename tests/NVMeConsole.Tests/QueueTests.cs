/*
 * Drives controller 0 end to end. Each test selects it and calls SetupNVMeDevice to rebuild the
 * admin queue and the I/O queue pairs, then writes commands straight into a submission queue's
 * tail slot. It then waits for the completion consumer to attach a CQE to that SQE. The tests
 * cover a data write and read-back, completions found after the interrupt was cleared elsewhere,
 * error status, queue deletion, completion-queue wrap, and refusal of a full submission queue.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using NVMeCraft.DataStructure;
using NVMeCraft.Hardware;
using Xunit;
using Zalmetra.Core.Hardware;

namespace NVMeConsole.Tests
{
    /// <summary>
    /// The queues on controller 0: bring-up through SetupNVMeDevice, commands sent from a queue's
    /// tail slot through its launcher, and the completion path.
    /// </summary>
    public class QueueTests
    {
        static NVMeDevice Select()
        {
            NVMeDevice dev = TestHost.System.lstDevice[0];
            // Resources are allocated only on the first call, while memoryPool is still null, and
            // are then reused by every later test on the same device.
            Program.selectedNVMeDevice = dev;
            if (dev.memoryPool == null)
                dev.AllocNVMeDeviceResources();
            return dev;
        }

        /// <summary>
        /// Writes a command into the tail slot of SQ qid (CID = slot) and submits it; null when
        /// the launcher refuses it.
        /// </summary>
        static SQE Submit(NVMeDevice dev, int qid, uint opc, Action<SQE> build = null)
        {
            SubmissionQueue sq = dev.SubmissionQueues[qid];
            // The submission doorbell's current value is the tail index, so the entry in that slot
            // is the next one to fill.
            SQE sqe = sq.QueueEntries[(int)sq.cmdLauncher._sQDbell.Value];
            sqe.Clear();
            sqe.OPC = opc;
            sqe.NSID = 1;
            build?.Invoke(sqe);
            // This is set after build, so any CID a builder wrote is replaced by the slot number;
            // a command in slot 3 gets CID 3.
            sqe.CID = (uint)sqe.Slot;
            // SubmmitTailSqe returning false, as when the queue is full, makes this return null
            // instead of the entry.
            return sq.cmdLauncher.SubmmitTailSqe() ? sqe : null;
        }

        static CQE Wait(SQE sqe)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // This polls every millisecond for up to two seconds for the completion path to set
            // sqe.cqe; a timeout fails the NotNull assert below.
            while (sqe.cqe == null && sw.ElapsedMilliseconds < 2000)
                Thread.Sleep(1);
            Assert.NotNull(sqe.cqe);
            return sqe.cqe;
        }

        /// <summary>
        /// 8 blocks at LBA 40 from or into buf; returns the completion's status text.
        /// </summary>
        static string Transfer(NVMeDevice dev, uint opc, DataMemory256K buf)
        {
            (ulong prp1, ulong prp2) = buf.GetPrp(4096);
            // CDW10 is the starting LBA, 40, and CDW12 is 7 because the block count is zero-based,
            // giving 8 blocks. A 4096-byte request needs only PRP1, so PRP2 is 0.
            SQE sqe = Submit(dev, 1, opc, s => { s.PRP1 = prp1; s.PRP2 = prp2; s.CDW10 = 40; s.CDW12 = 7; });
            return Wait(sqe).StatusString;
        }

        static void AssertBroughtUp(NVMeDevice dev)
        {
            Assert.True(dev.deviceStatus.CtrlStatus);
            Assert.True(dev.deviceStatus.AdminQStatus);
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, dev.SubmissionQueues.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, dev.CompletionQueues.Keys.OrderBy(k => k));
            foreach (int id in dev.SubmissionQueues.Keys)
            {
                int size = id == 0 ? 32 : 64;
                Assert.Equal(size, dev.SubmissionQueues[id].QSize);
                Assert.Equal(size, dev.CompletionQueues[id].QSize);
                Assert.Equal(id, dev.SubmissionQueues[id].cmdLauncher._cQId);
                Assert.Equal(id, dev.SubmissionQueues[id].cmdLauncher._sQDbell.QId);
                // For each queue id, the launcher and the consumer must hold the very same
                // submission doorbell object.
                Assert.Same(dev.SubmissionQueues[id].cmdLauncher._sQDbell, dev.CompletionQueues[id].completionConcumer._sQDbell);
            }
        }

        [Fact]
        public void SetupBringsUpQueuesThatMoveData()
        {
            NVMeDevice dev = Select();
            // The second round checks that setting up an already running device again still moves
            // data. The pattern differs by round, so data left over from round one cannot pass.
            for (int round = 0; round < 2; round++)
            {
                Stopwatch sw = Stopwatch.StartNew();
                // The arguments are zero-based. Admin queues of 31 become 32 entries, 3 becomes
                // four I/O queue pairs with ids 1 to 4, and 63 becomes 64 entries per I/O queue.
                dev.SetupNVMeDevice(31, 31, 3, 63);
                Assert.True(sw.ElapsedMilliseconds < 5000);
                AssertBroughtUp(dev);

                DataMemory256K data = dev.memoryPool.GetPrp(4096);
                byte[] written = Enumerable.Range(0, 4096).Select(i => (byte)(i * 7 + round)).ToArray();
                // LogicalAddress is the buffer's mapping in this process, so this fills the memory
                // the controller reads through PRP1.
                Marshal.Copy(written, 0, (IntPtr)(long)data.LogicalAddress, 4096);
                Assert.Equal("Successful Completion", Transfer(dev, (uint)EnumIoOpcode.Write, data));

                DataMemory256K back = dev.memoryPool.GetPrp(4096);
                Assert.Equal("Successful Completion", Transfer(dev, (uint)EnumIoOpcode.Read, back));
                byte[] read = new byte[4096];
                Marshal.Copy((IntPtr)(long)back.LogicalAddress, read, 0, 4096);
                Assert.Equal(written, read);
            }
        }

        [Fact]
        public void CompletionsAreFoundAfterAnotherConsumerClearedTheInterrupt()
        {
            NVMeDevice dev = Select();
            dev.SetupNVMeDevice(31, 31, 3, 63);
            // With the I/O consumers stopped, completions on queues 1 to 4 pile up unread.
            CompletionConsumer[] consumers = Enumerable.Range(1, 4).Select(q => dev.CompletionQueues[q].completionConcumer).ToArray();
            foreach (CompletionConsumer c in consumers)
                c.Stop();

            SQE[] sent = Enumerable.Range(1, 4).Select(q => Submit(dev, q, (uint)EnumIoOpcode.Flush)).ToArray();
            // The phase bit of slot 0 turning 1 shows the controller has posted each completion
            // while nothing consumed it.
            Assert.True(SpinWait.SpinUntil(() => Enumerable.Range(1, 4).All(q => dev.CompletionQueues[q].QueueEntries[0].P == 1), 2000));
            // Writing 1 to INTMC clears the mask bit for interrupt vector 0, and INTMS reading 0
            // confirms it. The restarted consumers must then still find entries that were posted
            // before.
            dev.controllerRegs.INTMC.val = 1;
            Assert.True(SpinWait.SpinUntil(() => dev.controllerRegs.INTMS.val == 0, 2000));

            foreach (CompletionConsumer c in consumers)
                c.Start();
            Assert.All(sent, s => Assert.Equal("Successful Completion", Wait(s).StatusString));
        }

        [Fact]
        public void ErrorStatusIsSeenOnTheCompletion()
        {
            NVMeDevice dev = Select();
            dev.SetupNVMeDevice(31, 31, 3, 63);

            // The controller rejects this opcode, but the consumer must still deliver the CQE,
            // with SQID 2 naming the queue it came from.
            CQE cqe = Wait(Submit(dev, 2, (uint)EnumIoOpcode.Write_Uncorrectable));
            Assert.Equal(0u, cqe.SCT);
            Assert.Equal(1u, cqe.SC);
            Assert.Equal("Invalid Command Opcode", cqe.StatusString);
            Assert.Equal(2u, cqe.SQID);
        }

        [Fact]
        public void DeletedQueuesAreReleasedWithOneEventEach()
        {
            NVMeDevice dev = Select();
            dev.SetupNVMeDevice(31, 31, 3, 63);
            SubmissionQueue sq = dev.SubmissionQueues[4];
            CompletionQueue cq = dev.CompletionQueues[4];
            int sqEvents = 0, cqEvents = 0;
            dev.EvtDeleteIoSubmQIssued += q => sqEvents++;
            dev.EvtDeleteIoCompQIssued += q => cqEvents++;

            // Deletion is an admin command on queue 0 with the queue id in CDW10. The submission
            // queue is deleted before its completion queue.
            Wait(Submit(dev, 0, (uint)EnumAdminCdw0Opcode.Delete_IO_Submission_Queue, s => s.CDW10 = 4));
            Wait(Submit(dev, 0, (uint)EnumAdminCdw0Opcode.Delete_IO_Completion_Queue, s => s.CDW10 = 4));
            // Each deletion raises its event exactly once. Afterwards queue 4 is gone from both
            // maps, and the queue objects and the consumer report stopped.
            Assert.Equal((1, 1), (sqEvents, cqEvents));
            Assert.False(dev.SubmissionQueues.ContainsKey(4) || dev.CompletionQueues.ContainsKey(4));
            Assert.False(sq.Status || cq.Status || cq.completionConcumer._status);
        }

        [Fact]
        public void QueueWrapsPastItsLastSlot()
        {
            NVMeDevice dev = Select();
            // The arguments 3, 3, 0, 3 give a single I/O pair of 4 entries, so the fifth
            // completion wraps.
            dev.SetupNVMeDevice(3, 3, 0, 3);
            Assert.Equal(4, dev.CompletionQueues[1].QSize);
            Doorbell head = dev.doorbells.CQDoorbells.Find(d => d.QId == 1);

            for (int i = 0; i < 4; i++)
                Assert.Equal(1u, Wait(Submit(dev, 1, (uint)EnumIoOpcode.Flush)).P);
            // After four completions, the completion head doorbell has wrapped from 3 back to 0.
            Assert.Equal(0u, head.Value);

            // The fifth completion reuses slot 0 with its phase flipped to 0. The consumer must
            // accept it as new, and the head moves on to 1.
            CQE wrapped = Wait(Submit(dev, 1, (uint)EnumIoOpcode.Flush));
            Assert.Equal(0, wrapped.Slot);
            Assert.Equal(0u, wrapped.P);
            Assert.Equal("Successful Completion", wrapped.StatusString);
            Assert.Equal(1u, head.Value);
        }

        [Fact]
        public void FullSubmissionQueueIsRefused()
        {
            NVMeDevice dev = Select();
            dev.SetupNVMeDevice(3, 3, 0, 3);
            CompletionConsumer consumer = dev.CompletionQueues[1].completionConcumer;

            consumer.Stop();
            // A 4-entry queue takes at most 3 outstanding commands, because a full tail would
            // otherwise equal the head. With the consumer stopped, the head never advances.
            SQE[] sent = Enumerable.Range(0, 3).Select(i => Submit(dev, 1, (uint)EnumIoOpcode.Flush)).ToArray();
            Assert.All(sent, Assert.NotNull);
            Assert.Null(Submit(dev, 1, (uint)EnumIoOpcode.Flush));

            consumer.Start();
            Assert.All(sent, s => Assert.Equal("Successful Completion", Wait(s).StatusString));
            // Once the completions are consumed the head moves on, and the queue accepts a
            // submission again.
            Assert.NotNull(Submit(dev, 1, (uint)EnumIoOpcode.Flush));
        }
    }
}
