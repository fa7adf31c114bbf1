// Stand-in of the real host, not the project's code. It replaces the NVMe drive bound to the pin
// driver: one emulated controller, polled by its own background thread every millisecond.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace StandInHost
{
    /// <summary>
    /// An NVMe 1.4 controller over a plain-memory register block. CC.EN 1 latches AQA/ASQ/ACQ and
    /// sets CSTS.RDY; EN 0 clears RDY, drops the I/O queues and clears the doorbells. New SQ tail
    /// doorbells are fetched and executed in order; each completion is written (DW3 with the
    /// phase tag last) and then INTMS bit 0 is set, as the pin driver's interrupt handler does.
    /// A nonzero INTMC clears those INTMS bits and is reset to 0. Namespace 1 holds 4 MiB of
    /// 512-byte blocks. Memory the host names (queues, PRPs) must be memory the machine owns;
    /// otherwise the command fails with Data Transfer Error, or with Invalid Field for a queue
    /// base, and an unreachable admin queue sets CSTS.CFS.
    /// </summary>
    internal unsafe class NVMeControllerStandIn
    {
        private const int CAP = 0x00, VS = 0x08, INTMS = 0x0C, INTMC = 0x10, CC = 0x14, CSTS = 0x1C;
        private const int AQA = 0x24, ASQ = 0x28, ACQ = 0x30, Doorbells = 0x1000;
        private const int Mqes = 1023;
        private const int MaxIoQueues = 64;
        private const int BlockSize = 512;
        private const int BlockCount = 8192;

        // Status: SCT in bits 8..10, SC in bits 0..7.
        private const ushort Success = 0x000, InvalidOpcode = 0x001, InvalidField = 0x002, DataTransferError = 0x004;
        private const ushort InvalidNamespace = 0x00B, LbaOutOfRange = 0x080;
        private const ushort CqInvalid = 0x100, InvalidQid = 0x101, InvalidQsize = 0x102, InvalidQueueDeletion = 0x10C;

        private class Queue
        {
            public ulong Base;
            public int Size;
            /// <summary>
            /// SQ: head (next entry to fetch). CQ: tail (next entry to write).
            /// </summary>
            public int Index;
            public int Phase = 1;
            public int CqId;
        }

        private class Command
        {
            public byte Opc;
            public ushort Cid;
            public uint Nsid;
            public ulong Prp1, Prp2;
            public uint Cdw10, Cdw11, Cdw12;
        }

        private readonly byte* regs;
        private readonly string serial;
        private readonly ushort cntlid;
        private readonly byte[] media = new byte[BlockCount * BlockSize];
        private readonly Dictionary<int, Queue> sqs = new Dictionary<int, Queue>();
        private readonly Dictionary<int, Queue> cqs = new Dictionary<int, Queue>();
        private bool enabled;
        private int pageSize = 4096;
        private int allocatedSqs = MaxIoQueues, allocatedCqs = MaxIoQueues;

        public NVMeControllerStandIn(byte* registerBlock, string serialNumber, ushort controllerId)
        {
            regs = registerBlock;
            serial = serialNumber;
            cntlid = controllerId;
            // CAP: MQES, CQR, TO 20 (10 s), DSTRD 0, CSS bit 37 (NVM command set), MPSMIN/MAX 0.
            W64(CAP, Mqes | (1UL << 16) | (20UL << 24) | (1UL << 37));
            W32(VS, 0x00010400);
            Thread thread = new Thread(Run) { IsBackground = true, Name = "NVMe stand-in " + serialNumber };
            thread.Start();
        }

        private uint R32(int offset) { return Volatile.Read(ref *(uint*)(regs + offset)); }
        private ulong R64(int offset) { return Volatile.Read(ref *(ulong*)(regs + offset)); }
        private void W32(int offset, uint value) { Volatile.Write(ref *(uint*)(regs + offset), value); }
        private void W64(int offset, ulong value) { Volatile.Write(ref *(ulong*)(regs + offset), value); }
        private static int SqTail(int qid) { return Doorbells + qid * 8; }
        private static int CqHead(int qid) { return Doorbells + qid * 8 + 4; }

        private void Run()
        {
            while (true)
            {
                Tick();
                Thread.Sleep(1);
            }
        }

        private void Tick()
        {
            uint intmc = R32(INTMC);
            if (intmc != 0)
            {
                W32(INTMS, R32(INTMS) & ~intmc);
                W32(INTMC, 0);
            }

            bool en = (R32(CC) & 1) != 0;
            if (en && !enabled)
                Enable();
            else if (!en && enabled)
                Reset();
            if (!enabled)
                return;

            Process(0, sqs[0]);
            foreach (KeyValuePair<int, Queue> sq in sqs.Where(q => q.Key != 0).ToList())
                Process(sq.Key, sq.Value);
        }

        private void Enable()
        {
            Reset();
            uint aqa = R32(AQA);
            pageSize = 4096 << (int)((R32(CC) >> 7) & 0xF);
            sqs[0] = new Queue { Base = R64(ASQ) & ~0xFFFUL, Size = (int)(aqa & 0xFFF) + 1 };
            cqs[0] = new Queue { Base = R64(ACQ) & ~0xFFFUL, Size = (int)((aqa >> 16) & 0xFFF) + 1 };
            enabled = true;
            W32(CSTS, 1);
        }

        private void Reset()
        {
            sqs.Clear();
            cqs.Clear();
            allocatedSqs = allocatedCqs = MaxIoQueues;
            new Span<byte>(regs + Doorbells, 0x1000).Clear();
            enabled = false;
            W32(CSTS, 0);
        }

        /// <summary>
        /// Executes every entry between the SQ head and its tail doorbell, stopping while the CQ
        /// is full (its head doorbell one past the tail). A tail value past the queue is ignored.
        /// </summary>
        private void Process(int sqid, Queue sq)
        {
            uint tail = R32(SqTail(sqid));
            Queue cq;
            if (tail >= sq.Size || !cqs.TryGetValue(sq.CqId, out cq))
                return;
            while (sq.Index != tail)
            {
                if ((cq.Index + 1) % cq.Size == R32(CqHead(sq.CqId)))
                    return;
                ulong slot = sq.Base + (ulong)sq.Index * 64;
                if (!HostMemory.Owns(slot, 64) || !HostMemory.Owns(cq.Base + (ulong)cq.Index * 16, 16))
                {
                    W32(CSTS, R32(CSTS) | 2);
                    return;
                }
                Command c = Fetch(slot);
                sq.Index = (sq.Index + 1) % sq.Size;
                uint dw0 = 0;
                ushort status = sqid == 0 ? Admin(c, ref dw0) : Io(c);
                Post(cq, dw0, (ushort)sq.Index, (ushort)sqid, c.Cid, status);
            }
        }

        private static Command Fetch(ulong slot)
        {
            byte[] e = new byte[64];
            Marshal.Copy((IntPtr)(long)slot, e, 0, 64);
            return new Command
            {
                Opc = e[0],
                Cid = BitConverter.ToUInt16(e, 2),
                Nsid = BitConverter.ToUInt32(e, 4),
                Prp1 = BitConverter.ToUInt64(e, 24),
                Prp2 = BitConverter.ToUInt64(e, 32),
                Cdw10 = BitConverter.ToUInt32(e, 40),
                Cdw11 = BitConverter.ToUInt32(e, 44),
                Cdw12 = BitConverter.ToUInt32(e, 48),
            };
        }

        /// <summary>
        /// DW0, DW1 (0), DW2 (SQ head | SQ id &lt;&lt; 16), then DW3 (CID | phase &lt;&lt; 16 |
        /// status &lt;&lt; 17) last, so a new phase tag means the whole entry is there.
        /// </summary>
        private void Post(Queue cq, uint dw0, ushort sqhd, ushort sqid, ushort cid, ushort status)
        {
            uint* e = (uint*)(cq.Base + (ulong)cq.Index * 16);
            Volatile.Write(ref e[0], dw0);
            Volatile.Write(ref e[1], 0u);
            Volatile.Write(ref e[2], sqhd | ((uint)sqid << 16));
            Volatile.Write(ref e[3], cid | ((uint)cq.Phase << 16) | ((uint)status << 17));
            if (++cq.Index == cq.Size)
            {
                cq.Index = 0;
                cq.Phase ^= 1;
            }
            W32(INTMS, R32(INTMS) | 1);
        }

        private ushort Admin(Command c, ref uint dw0)
        {
            int qid = (int)(c.Cdw10 & 0xFFFF);
            int qsize = (int)(c.Cdw10 >> 16);
            switch (c.Opc)
            {
                case 0x00: // Delete I/O SQ
                    if (qid == 0 || !sqs.ContainsKey(qid))
                        return InvalidQid;
                    sqs.Remove(qid);
                    W32(SqTail(qid), 0);
                    return Success;
                case 0x01: // Create I/O SQ
                    if (qid == 0 || qid > allocatedSqs || sqs.ContainsKey(qid))
                        return InvalidQid;
                    if (qsize == 0 || qsize > Mqes)
                        return InvalidQsize;
                    int cqid = (int)(c.Cdw11 >> 16);
                    if (cqid == 0 || !cqs.ContainsKey(cqid))
                        return CqInvalid;
                    if (!QueueMemoryOk(c, qsize + 1, 64))
                        return InvalidField;
                    sqs[qid] = new Queue { Base = c.Prp1, Size = qsize + 1, CqId = cqid };
                    W32(SqTail(qid), 0);
                    return Success;
                case 0x04: // Delete I/O CQ
                    if (qid == 0 || !cqs.ContainsKey(qid))
                        return InvalidQid;
                    if (sqs.Values.Any(s => s.CqId == qid))
                        return InvalidQueueDeletion;
                    cqs.Remove(qid);
                    W32(CqHead(qid), 0);
                    return Success;
                case 0x05: // Create I/O CQ
                    if (qid == 0 || qid > allocatedCqs || cqs.ContainsKey(qid))
                        return InvalidQid;
                    if (qsize == 0 || qsize > Mqes)
                        return InvalidQsize;
                    if (!QueueMemoryOk(c, qsize + 1, 16))
                        return InvalidField;
                    cqs[qid] = new Queue { Base = c.Prp1, Size = qsize + 1 };
                    W32(CqHead(qid), 0);
                    return Success;
                case 0x06: // Identify
                    return Identify(c);
                case 0x09: // Set Features
                case 0x0A: // Get Features
                    if ((c.Cdw10 & 0xFF) != 0x07)
                        return InvalidField;
                    if (c.Opc == 0x09)
                    {
                        uint nsqr = c.Cdw11 & 0xFFFF, ncqr = c.Cdw11 >> 16;
                        if (nsqr == 0xFFFF || ncqr == 0xFFFF)
                            return InvalidField;
                        allocatedSqs = (int)Math.Min(nsqr + 1, MaxIoQueues);
                        allocatedCqs = (int)Math.Min(ncqr + 1, MaxIoQueues);
                    }
                    dw0 = (uint)(allocatedSqs - 1) | ((uint)(allocatedCqs - 1) << 16);
                    return Success;
                default:
                    return InvalidOpcode;
            }
        }

        /// <summary>
        /// Physically contiguous queues only (CAP.CQR): PC set, a page-aligned base the machine
        /// owns for the whole queue.
        /// </summary>
        private bool QueueMemoryOk(Command c, int entries, int entrySize)
        {
            return (c.Cdw11 & 1) != 0 && c.Prp1 % (ulong)pageSize == 0 && HostMemory.Owns(c.Prp1, (ulong)(entries * entrySize));
        }

        private ushort Identify(Command c)
        {
            byte[] d = new byte[4096];
            uint cns = c.Cdw10 & 0xFF;
            if (cns == 1)
            {
                BitConverter.GetBytes((ushort)0x1B36).CopyTo(d, 0);     // VID
                BitConverter.GetBytes((ushort)0x1AF4).CopyTo(d, 2);     // SSVID
                Text(d, 4, 20, serial);                                 // SN
                Text(d, 24, 40, "Stand-in NVMe Controller");            // MN
                Text(d, 64, 8, "1.0");                                  // FR
                d[72] = 6;                                              // RAB
                BitConverter.GetBytes(cntlid).CopyTo(d, 78);            // CNTLID
                BitConverter.GetBytes(0x00010400u).CopyTo(d, 80);       // VER
                d[512] = 0x66;                                          // SQES
                d[513] = 0x44;                                          // CQES
                BitConverter.GetBytes(1u).CopyTo(d, 516);               // NN
            }
            else if (cns == 0)
            {
                if (c.Nsid != 1)
                    return InvalidNamespace;
                BitConverter.GetBytes((ulong)BlockCount).CopyTo(d, 0);  // NSZE
                BitConverter.GetBytes((ulong)BlockCount).CopyTo(d, 8);  // NCAP
                BitConverter.GetBytes((ulong)BlockCount).CopyTo(d, 16); // NUSE
                d[130] = 9;                                             // LBAF0.LBADS: 512 bytes
            }
            else
            {
                return InvalidField;
            }
            return Transfer(c, d, 0, d.Length, true) ? Success : DataTransferError;
        }

        private static void Text(byte[] d, int offset, int length, string s)
        {
            for (int i = 0; i < length; i++)
                d[offset + i] = i < s.Length ? (byte)s[i] : (byte)' ';
        }

        private ushort Io(Command c)
        {
            if (c.Opc > 0x02)
                return InvalidOpcode;
            if (c.Nsid != 1)
                return InvalidNamespace;
            if (c.Opc == 0x00) // Flush: the media is the memory itself
                return Success;
            ulong slba = c.Cdw10 | ((ulong)c.Cdw11 << 32);
            int nlb = (int)(c.Cdw12 & 0xFFFF) + 1;
            if (slba + (ulong)nlb > BlockCount)
                return LbaOutOfRange;
            return Transfer(c, media, (int)slba * BlockSize, nlb * BlockSize, c.Opc == 0x02) ? Success : DataTransferError;
        }

        /// <summary>
        /// Moves length bytes between buf and the host pages PRP1/PRP2 describe: PRP1 up to its
        /// page end, then PRP2 as the second page, or, past two pages, as a PRP list whose last
        /// entry in a list page points to the next list page.
        /// </summary>
        private bool Transfer(Command c, byte[] buf, int offset, int length, bool toHost)
        {
            ulong page = (ulong)pageSize;
            int done = (int)Math.Min((ulong)length, page - c.Prp1 % page);
            if (!Copy(c.Prp1, buf, offset, done, toHost))
                return false;
            if (done == length)
                return true;
            if ((ulong)(length - done) <= page)
                return Copy(c.Prp2, buf, offset + done, length - done, toHost);
            ulong entry = c.Prp2;
            while (done < length)
            {
                if (!HostMemory.Owns(entry, 8))
                    return false;
                ulong addr = *(ulong*)entry;
                if ((entry + 8) % page == 0 && (ulong)(length - done) > page)
                {
                    entry = addr;
                    continue;
                }
                int n = (int)Math.Min(page, (ulong)(length - done));
                if (!Copy(addr, buf, offset + done, n, toHost))
                    return false;
                done += n;
                entry += 8;
            }
            return true;
        }

        private static bool Copy(ulong addr, byte[] buf, int offset, int length, bool toHost)
        {
            if (!HostMemory.Owns(addr, (ulong)length))
                return false;
            if (toHost)
                Marshal.Copy(buf, offset, (IntPtr)(long)addr, length);
            else
                Marshal.Copy((IntPtr)(long)addr, buf, offset, length);
            return true;
        }
    }
}
