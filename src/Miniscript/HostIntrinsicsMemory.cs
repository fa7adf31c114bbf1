/*
 * Adds the entry, data buffer and contiguous memory commands to the table that InitIfNeeded
 * builds, through the shared Add wrapper. A submission travels as a script map. Sqe_GetEntry
 * clears the tail slot and gives its map, and DataMem_Assign puts PRP1 and PRP2 into that map and
 * makes its buffer the static DataMem.dataMem. Sqe_SubmitTailSync then writes the map back into
 * the slot, rings the doorbell and polls for the completion. Data buffers and PCMem blocks both
 * become a Block, so dump, file and 32-bit access share the bounds check in At.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using NVMeConsole.ZalmetraScript;
using NVMeCraft.DataStructure;
using NVMeCraft.Hardware;
using Zalmetra.Core.Hardware;

namespace Miniscript
{
    /// <summary>
    /// The submission and completion entry, data buffer and contiguous memory commands. An entry
    /// goes to and from the script as a map naming its queue and slot ("qid", "slot") with one
    /// number per field.
    /// </summary>
    public static partial class HostIntrinsics
    {
        /// <summary>
        /// How long Sqe_SubmitTailSync waits for the completion.
        /// </summary>
        const int SubmitTimeoutMs = 5000;

        /// <summary>
        /// Each name must match an SQE property exactly, since SqeMap and WriteSqe look them up by
        /// reflection; GetProperty gives null for an unknown name.
        /// </summary>
        static readonly string[] SqeFields = { "OPC", "FUSE", "PSDT", "CID", "NSID", "MPTR", "PRP1", "PRP2", "CDW10", "CDW11", "CDW12", "CDW13", "CDW14", "CDW15" };

        /// <summary>
        /// The parameter names listed with each command are the names its body reads with Int, Str
        /// or MapOf, so the two must stay in step. DataMem_Dump and DataMem_HumanReadable take no
        /// arguments and act on the buffer last set by DataMem_Assign.
        /// </summary>
        static void AddMemoryCommands()
        {
            Add("Sqe_GetEntry", SqeGetEntry, "qid");
            Add("Sqe_Dump", c => SqeDump(SqeOf(c, "sqe")), "sqe");
            Add("Sqe_SubmitTailSync", SqeSubmitTailSync, "sqe");
            Add("Cqe_GetEntry", c => CqeMap(CqeAt(Int(c, "qid"), Int(c, "slot"))), "qid", "slot");
            Add("Cqe_Dump", c => CqeDump(CqeOf(c, "cqe")), "cqe");
            Add("DataMem_Assign", DataMemAssign, "sqe", "size");
            Add("DataMem_Dump", c => Dump(DataBlock()));
            Add("DataMem_HumanReadable", c => { ZalmetraConsoleHumanReadable.Dump(DataBuffer()); return null; });
            Add("DataMem_FromFile", c => FromFile(DataBlock(), Str(c, "path")), "path");
            Add("DataMem_ToFile", c => ToFile(DataBlock(), Str(c, "path")), "path");
            Add("DataMem_Write32", c => Write32(DataBlock(), Int(c, "offset"), U32(c, "value")), "offset", "value");
            Add("DataMem_Read32", c => Read32(DataBlock(), Int(c, "offset")), "offset");
            Add("PCMem_Assign", PCMemAssign, "size");
            Add("PCMem_Dump", c => Dump(PCBlock(c)), "index");
            Add("PCMem_Free", PCMemFree, "index");
            Add("PCMem_FromFile", c => FromFile(PCBlock(c), Str(c, "path")), "index", "path");
            Add("PCMem_ToFile", c => ToFile(PCBlock(c), Str(c, "path")), "index", "path");
            Add("PCMem_Write32", c => Write32(PCBlock(c), Int(c, "offset"), U32(c, "value")), "index", "offset", "value");
            Add("PCMem_Read32", c => Read32(PCBlock(c), Int(c, "offset")), "index", "offset");
        }

        static string Str(TAC.Context c, string name)
        {
            // A number is refused here, not turned into text.
            if (c.GetVar(name) is ValString s) return s.value;
            throw new CommandError(name + " must be a string.");
        }

        static double MapNum(ValMap m, string key)
        {
            if (m.ContainsKey(key) && m[key] is ValNumber n) return n.value;
            throw new CommandError($"The map has no number \"{key}\".");
        }

        static ValMap MapOf(TAC.Context c, string name)
        {
            return c.GetVar(name) as ValMap ?? throw new CommandError(name + " must be a map from Sqe_GetEntry or Cqe_GetEntry.");
        }

        static SQE SqeOf(TAC.Context c, string name)
        {
            ValMap m = MapOf(c, name);
            // These casts truncate, unlike Int: a map slot of 2.7 reads as slot 2.
            int qid = (int)MapNum(m, "qid"), slot = (int)MapNum(m, "slot");
            // The queue is looked up on the device selected now, so a map taken before
            // SelectDevice resolves against the new device.
            return Sq(Dev(), qid).QueueEntries.TryGetValue(slot, out SQE s) ? s
                : throw new CommandError($"Submission queue {qid} has no slot {slot}.");
        }

        static CQE CqeAt(int qid, int slot)
        {
            return Cq(Dev(), qid).QueueEntries.TryGetValue(slot, out CQE e) ? e
                : throw new CommandError($"Completion queue {qid} has no slot {slot}.");
        }

        static CQE CqeOf(TAC.Context c, string name)
        {
            ValMap m = MapOf(c, name);
            return CqeAt((int)MapNum(m, "qid"), (int)MapNum(m, "slot"));
        }

        static ValMap SqeMap(SQE s)
        {
            var m = new ValMap();
            m["qid"] = N(s.Qid);
            m["slot"] = N(s.Slot);
            // Every field goes through double; a ulong above 2^53 loses its low bits.
            foreach (string f in SqeFields) m[f] = N(Convert.ToDouble(typeof(SQE).GetProperty(f).GetValue(s)));
            return m;
        }

        /// <summary>
        /// Writes the map's fields into the slot; fields the map lacks stay zero.
        /// </summary>
        static void WriteSqe(ValMap m, SQE s)
        {
            s.Clear();
            foreach (string f in SqeFields.Where(m.ContainsKey))
            {
                var p = typeof(SQE).GetProperty(f);
                double d = MapNum(m, f);
                // A double in a 32-bit field passes through long, so -1 gives 0xFFFFFFFF as in
                // U32, and 0x100000005 keeps only its low 32 bits, giving 5.
                p.SetValue(s, p.PropertyType == typeof(ulong) ? (object)(ulong)d : (uint)(long)d);
            }
        }

        static ValMap CqeMap(CQE e)
        {
            var m = new ValMap();
            m["qid"] = N(e.Qid);
            m["slot"] = N(e.Slot);
            m["DW0"] = N(e.DW0);
            m["DW1"] = N(e.DW1);
            // The map key uses the field name SQHD; the property is SQHP.
            m["SQHD"] = N(e.SQHP);
            m["SQID"] = N(e.SQID);
            m["CID"] = N(e.CID);
            m["P"] = N(e.P);
            m["SC"] = N(e.SC);
            m["SCT"] = N(e.SCT);
            m["Status"] = new ValString(e.StatusString);
            return m;
        }

        /// <summary>
        /// Clears the queue's tail slot, the one the next submission sends, and gives its map.
        /// </summary>
        static Value SqeGetEntry(TAC.Context c)
        {
            NVMeDevice dev = Dev();
            int qid = Int(c, "qid");
            // The doorbell value is the tail index, so this slot is the one SubmmitTailSqe sends
            // next.
            SQE s = Sq(dev, qid).QueueEntries[(int)Tail(dev, qid).Value];
            // A map taken earlier for this slot keeps its own numbers; only the slot is cleared,
            // and submitting writes the map back in.
            s.Clear();
            return SqeMap(s);
        }

        static Doorbell Tail(NVMeDevice dev, int qid)
        {
            return dev.doorbells.SQDoorbells.Find(d => d.QId == qid) ?? throw new CommandError($"Submission queue {qid} has no doorbell.");
        }

        /// <summary>
        /// Writes the map into its slot with CID = slot, gives it the data buffer assigned to it,
        /// rings the tail doorbell over that slot, links the buffer back to it and waits for the
        /// completion.
        /// </summary>
        static Value SqeSubmitTailSync(TAC.Context c)
        {
            ValMap m = MapOf(c, "sqe");
            // Both read the same "sqe" variable: the map supplies the field values, and SqeOf
            // finds the slot it names.
            SQE s = SqeOf(c, "sqe");
            NVMeDevice dev = Dev();
            SubmissionQueue sq = Sq(dev, s.Qid);
            uint tail = Tail(dev, s.Qid).Value;
            // A map goes stale once another submission moves the tail. For example,
            // Sqe_GetEntry(1) gives slot 5, another command on queue 1 moves the tail to 6, and
            // submitting the old map is then refused.
            if (s.Slot != tail)
                throw new CommandError($"Slot {s.Slot} is not the tail of submission queue {s.Qid} (tail {tail}); take a new entry with Sqe_GetEntry({s.Qid}).");
            // Clears the slot first, which also forgets its last completion.
            WriteSqe(m, s);
            // CID = slot, as AdminCommandLauncher does. The map gets the same CID so the script
            // sees what was sent.
            s.CID = (uint)s.Slot;
            m["CID"] = N(s.CID);
            // Only the buffer DataMem_Assign gave this entry, so a command without data does
            // not take over the buffer of an earlier one.
            if (DataMem.dataMem != null && s.PRP1 == DataMem.dataMem.PhysicalAddress)
                s.DataMem = DataMem.dataMem;
            // A false result from the launcher is reported as a full queue, and nothing is marked
            // submitted.
            if (!sq.cmdLauncher.SubmmitTailSqe())
                throw new CommandError($"Submission queue {s.Qid} is full.");
            s.Submitted();
            var sw = Stopwatch.StartNew();
            // s.cqe is filled in from outside this loop, which polls it every millisecond. A
            // timeout only ends the wait; the command has already been rung in.
            while (s.cqe == null)
            {
                if (sw.ElapsedMilliseconds > SubmitTimeoutMs)
                    throw new CommandError($"No completion for queue {s.Qid} slot {s.Slot} within {SubmitTimeoutMs} ms.");
                Thread.Sleep(1);
            }
            Console.WriteLine(s.cqe.StatusString);
            // This is the same map shape Cqe_GetEntry gives, so the script can read SC and SCT the
            // same way.
            return CqeMap(s.cqe);
        }

        static Value SqeDump(SQE s)
        {
            Console.WriteLine($"SQE queue {s.Qid} slot {s.Slot}");
            // 16 dwords make the 64-byte submission entry, printed by DumpDwords on two lines that
            // start at DW0 and DW8.
            DumpDwords(Raw(s.ustream, 16));
            Console.WriteLine($"  OPC   {s.OPC:X2} ({OpName(s.Qid, s.OPC)})  FUSE {s.FUSE}  PSDT {s.PSDT}  CID {s.CID:X4}  NSID {s.NSID:X8}");
            Console.WriteLine($"  MPTR  {s.MPTR:X16}  PRP1 {s.PRP1:X16}  PRP2 {s.PRP2:X16}");
            Console.WriteLine($"  CDW10 {s.CDW10:X8}  CDW11 {s.CDW11:X8}  CDW12 {s.CDW12:X8}  CDW13 {s.CDW13:X8}  CDW14 {s.CDW14:X8}  CDW15 {s.CDW15:X8}");
            return null;
        }

        static Value CqeDump(CQE e)
        {
            Console.WriteLine($"CQE queue {e.Qid} slot {e.Slot}");
            // 4 dwords make the 16-byte completion entry, one line.
            DumpDwords(Raw(e.ustream, 4));
            Console.WriteLine($"  DW0 {e.DW0:X8}  DW1 {e.DW1:X8}  SQHD {e.SQHP}  SQID {e.SQID}  CID {e.CID:X4}  P {e.P}  SCT {e.SCT:X}  SC {e.SC:X2}  {e.StatusString}");
            return null;
        }

        static void DumpDwords(uint[] dwords)
        {
            // Eight dwords per line, each labelled by the index of its first dword.
            for (int i = 0; i < dwords.Length; i += 8)
                Console.WriteLine($"  DW{i,-2}  " + string.Join(" ", dwords.Skip(i).Take(8).Select(d => d.ToString("X8"))));
        }

        static MemoryPool Pool()
        {
            return Dev().memoryPool ?? throw new CommandError("The selected device has no data buffers (not a ZalmetraNVMePin device).");
        }

        static DataMemory256K DataBuffer()
        {
            return DataMem.dataMem ?? throw new CommandError("No data buffer is assigned; use DataMem_Assign(sqe, size) first.");
        }

        /// <summary>
        /// Takes a data buffer of size bytes for the entry, puts its PRP1 and PRP2 into the map and
        /// makes it the buffer the DataMem_ commands use.
        /// </summary>
        static Value DataMemAssign(TAC.Context c)
        {
            ValMap m = MapOf(c, "sqe");
            int size = Int(c, "size");
            // GetPrp clears size bytes of the buffer before anything checks the size.
            if (size < 1)
                throw new CommandError("size must be at least 1.");
            // Every buffer of the pool has the same size, the capacity of its stream.
            long capacity = Pool().GetDatamem(0).DataStream.Capacity;
            // Checked before GetPrp, which would otherwise clear more than the buffer holds.
            if (size > capacity)
                throw new CommandError($"Size {size} is too large; a data buffer holds at most {capacity} bytes.");
            DataMemory256K buf = Pool().GetPrp(size) ?? throw new CommandError("No data buffer is free.");
            (ulong prp1, ulong prp2) = buf.GetPrp(size);
            m["PRP1"] = N(prp1);
            m["PRP2"] = N(prp2);
            // This replaces any earlier buffer as the one the DataMem_ commands use.
            // Sqe_SubmitTailSync links it to an entry only when the entry's PRP1 equals its
            // physical address.
            DataMem.dataMem = buf;
            DataMem.physical = buf.PhysicalAddress;
            DataMem.logical = buf.LogicalAddress;
            Console.WriteLine($"DataMem {buf.Index}: {size} bytes at physical 0x{buf.PhysicalAddress:X}, PRP1 0x{prp1:X}, PRP2 0x{prp2:X}");
            return null;
        }

        static Value PCMemAssign(TAC.Context c)
        {
            int size = Int(c, "size");
            if (size < 1)
                throw new CommandError("size must be at least 1.");
            PhysicallyContiguousMemory pc = Pool().PCMem_Assign(size) ?? throw new CommandError($"{size} bytes of contiguous memory could not be allocated.");
            Console.WriteLine($"PCMem {pc.Index}: {size} bytes at physical 0x{pc.PhysicalAddress:X}");
            // The index is what the script passes to the other PCMem_ commands.
            return N(pc.Index);
        }

        static Value PCMemFree(TAC.Context c)
        {
            // The block is looked up first, so an unknown index fails before FreePCMem runs, and
            // its name stays available for the message.
            Block b = PCBlock(c);
            Pool().FreePCMem(Int(c, "index"));
            Console.WriteLine(b.Name + " freed");
            return null;
        }

        /// <summary>
        /// A memory range the dump, file and 32-bit commands work on.
        /// </summary>
        record Block(ulong Address, int Size, string Name);

        static Block DataBlock()
        {
            DataMemory256K buf = DataBuffer();
            // Size is the whole buffer, not the size given to DataMem_Assign, so Dump and ToFile
            // cover the full buffer.
            return new Block(buf.LogicalAddress, buf.Size, "DataMem");
        }

        static Block PCBlock(TAC.Context c)
        {
            int index = Int(c, "index");
            PhysicallyContiguousMemory pc = Pool().PCMem_Get(index) ?? throw new CommandError($"There is no PCMem block {index}.");
            return new Block(pc.LogicalAddress, pc.Size, "PCMem " + index);
        }

        static IntPtr At(Block b, int offset, int length)
        {
            // The sum is taken in long so a huge offset cannot wrap negative. For a 4096-byte
            // block, offset 4092 with length 4 ends at 4096 and fits, while offset 4093 ends at
            // 4097 and is refused.
            if (offset < 0 || length < 0 || (long)offset + length > b.Size)
                throw new CommandError($"Offset {offset} is outside {b.Name} ({b.Size} bytes).");
            return (IntPtr)(long)(b.Address + (ulong)offset);
        }

        /// <summary>
        /// The signed read is cast to uint, so all ones gives 4294967295 rather than -1.
        /// </summary>
        static Value Read32(Block b, int offset) => N((uint)Marshal.ReadInt32(At(b, offset, 4)));

        static Value Write32(Block b, int offset, uint value)
        {
            // The cast keeps the bit pattern; 0xFFFFFFFF is written as -1.
            Marshal.WriteInt32(At(b, offset, 4), (int)value);
            return null;
        }

        /// <summary>
        /// Sixteen bytes a line: offset, hex, and the printable characters.
        /// </summary>
        static Value Dump(Block b)
        {
            var bytes = new byte[b.Size];
            // The whole block is copied into managed memory once, and the lines are built from
            // that copy.
            Marshal.Copy(At(b, 0, b.Size), bytes, 0, b.Size);
            for (int i = 0; i < bytes.Length; i += 16)
            {
                var line = bytes.Skip(i).Take(16).ToArray();
                string hex = string.Join(" ", line.Select(x => x.ToString("X2")));
                // Only printable ASCII from 0x20 to 0x7E is shown; every other byte becomes '.'.
                string text = new string(line.Select(x => x >= 0x20 && x < 0x7F ? (char)x : '.').ToArray());
                // 47 is the width of 16 bytes as "XX " less the last space, so the text column
                // lines up even on a short last line.
                Console.WriteLine($"{i:X8}: {hex,-47}  {text}");
            }
            return null;
        }

        static Value FromFile(Block b, string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            // A file shorter than the block overwrites only its first bytes; the rest of the block
            // keeps its contents.
            if (bytes.Length > b.Size)
                throw new CommandError($"{path} holds {bytes.Length} bytes, more than {b.Name} ({b.Size} bytes).");
            Marshal.Copy(bytes, 0, At(b, 0, bytes.Length), bytes.Length);
            Console.WriteLine($"{bytes.Length} bytes read from {path} into {b.Name}");
            return null;
        }

        static Value ToFile(Block b, string path)
        {
            var bytes = new byte[b.Size];
            Marshal.Copy(At(b, 0, b.Size), bytes, 0, b.Size);
            // An existing file is replaced. A file error is printed by Add's wrapper as a runtime
            // error.
            File.WriteAllBytes(path, bytes);
            Console.WriteLine($"{bytes.Length} bytes of {b.Name} written to {path}");
            return null;
        }
    }
}
