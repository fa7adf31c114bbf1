using System;
using System.IO;
using System.Linq;
using NVMeConsole;
using NVMeCraft.DataStructure;
using NVMeCraft.Hardware;
using Zalmetra.Core.Hardware;
using Zalmetra.Core.Utilities;

namespace Miniscript
{
    /// <summary>
    /// The console's own commands, registered once when an interpreter is built. They act on
    /// HostInfo.device; a command that cannot run prints "Runtime Error: ..." and gives null.
    /// This file holds the shared checks and the device, queue and bit commands; the entry, data
    /// buffer and contiguous memory commands are in HostIntrinsicsMemory.cs.
    /// </summary>
    public static partial class HostIntrinsics
    {
        static bool initialized;

        /// <summary>
        /// A command's complaint about its arguments or the device state.
        /// </summary>
        class CommandError : Exception
        {
            public CommandError(string message) : base(message) { }
        }

        public static void InitIfNeeded()
        {
            if (initialized) return;
            initialized = true;

            Add("ListDevice", c => { Console.Write(Program.system.ToStringDeviceList()); return null; });
            Add("SelectDevice", SelectDevice, "index");
            Add("ConfigDevice", ConfigDevice, "asqSize", "acqSize", "numOfIoq", "ioqSize");
            Add("ListQueue", c => ListQueue(Dev()));
            Add("ListSQE", c => ListSQE(Dev(), Int(c, "qid")), "qid");
            Add("ListCQE", c => ListCQE(Dev(), Int(c, "qid")), "qid");
            Add("BitAnd32", c => N(U32(c, "a") & U32(c, "b")), "a", "b");
            Add("BitOr32", c => N(U32(c, "a") | U32(c, "b")), "a", "b");
            Add("BitXor32", c => N(U32(c, "a") ^ U32(c, "b")), "a", "b");
            Add("BitNot32", c => N(~U32(c, "a")), "a");
            // C# masks a 32-bit shift count to its low five bits; a count of 32 or more gives 0.
            Add("BitShiftLeft32", c => N(Shift(c) > 31 ? 0 : U32(c, "a") << Shift(c)), "a", "n");
            Add("BitShiftRight32", c => N(Shift(c) > 31 ? 0 : U32(c, "a") >> Shift(c)), "a", "n");
            AddMemoryCommands();
        }

        /// <summary>
        /// Registers one command. A CommandError, or a file error, is printed as
        /// "Runtime Error: ..." and the command gives null.
        /// </summary>
        static void Add(string name, Func<TAC.Context, Value> body, params string[] parameters)
        {
            Intrinsic f = Intrinsic.Create(name);
            foreach (string p in parameters) f.AddParam(p);
            f.code = (context, partialResult) =>
            {
                try
                {
                    return new Intrinsic.Result(body(context));
                }
                catch (Exception e) when (e is CommandError || e is IOException || e is UnauthorizedAccessException)
                {
                    Console.WriteLine("Runtime Error: " + e.Message);
                    return Intrinsic.Result.Null;
                }
            };
        }

        static ValNumber N(double value) => new ValNumber(value);

        static double Num(TAC.Context c, string name)
        {
            if (c.GetVar(name) is ValNumber n) return n.value;
            throw new CommandError(name + " must be a number.");
        }

        static int Int(TAC.Context c, string name)
        {
            double d = Num(c, name);
            if (d != Math.Floor(d) || d < int.MinValue || d > int.MaxValue)
                throw new CommandError(name + " must be a whole number.");
            return (int)d;
        }

        /// <summary>
        /// Wraps like a 32-bit register: -1 gives 0xFFFFFFFF.
        /// </summary>
        static uint U32(TAC.Context c, string name) => (uint)(long)Num(c, name);

        static int Shift(TAC.Context c)
        {
            int n = Int(c, "n");
            if (n < 0) throw new CommandError("n must not be negative.");
            return n;
        }

        static NVMeDevice Dev()
        {
            return HostInfo.device ?? throw new CommandError("No device is selected; use SelectDevice(index) first.");
        }

        static SubmissionQueue Sq(NVMeDevice dev, int qid)
        {
            return dev.SubmissionQueues.TryGetValue(qid, out SubmissionQueue q) ? q
                : throw new CommandError($"There is no submission queue {qid}; ListQueue shows the queues.");
        }

        static CompletionQueue Cq(NVMeDevice dev, int qid)
        {
            return dev.CompletionQueues.TryGetValue(qid, out CompletionQueue q) ? q
                : throw new CommandError($"There is no completion queue {qid}; ListQueue shows the queues.");
        }

        /// <summary>
        /// Selects a device for every later command, allocating its data buffers the first time.
        /// A data buffer of the previously selected device is forgotten.
        /// </summary>
        static Value SelectDevice(TAC.Context c)
        {
            int index = Int(c, "index");
            var devices = Program.system.lstDevice;
            if (index < 0 || index >= devices.Count)
                throw new CommandError($"There is no device {index}; ListDevice shows devices 0 to {devices.Count - 1}.");
            NVMeDevice dev = devices[index];
            if (HostInfo.device != dev)
            {
                if (HostInfo.device != null) HostInfo.device.selected = false;
                DataMem.dataMem = null;
                DataMem.physical = DataMem.logical = 0;
            }
            Program.system.nSelectedDevice = index;
            Program.selectedNVMeDevice = dev;
            HostInfo.device = dev;
            dev.selected = true;
            if (dev.memoryPool == null) dev.AllocNVMeDeviceResources();
            Console.WriteLine($"Selected Device {index}: {dev.VenorName}, {dev.DeviceName}");
            return null;
        }

        /// <summary>
        /// Sizes are zero-based, as SetupNVMeDevice takes them: ConfigDevice(31, 31, 3, 63) gives
        /// admin queues of 32 entries and I/O queues 1 to 4 of 64 entries.
        /// </summary>
        static Value ConfigDevice(TAC.Context c)
        {
            NVMeDevice dev = Dev();
            int asq = Int(c, "asqSize"), acq = Int(c, "acqSize"), ioq = Int(c, "numOfIoq"), ioqSize = Int(c, "ioqSize");
            // The admin queue pair is rebuilt only with at least 3 entries each.
            if (asq < 2 || asq > 4095 || acq < 2 || acq > 4095)
                throw new CommandError("asqSize and acqSize are zero-based and must be from 2 to 4095.");
            if (ioq < 0 || ioq > 0xFFFE)
                throw new CommandError("numOfIoq is zero-based and must be from 0 to 65534.");
            ulong mqes = dev.controllerRegs.CAP.MQES;
            if (ioqSize < 1 || (ulong)ioqSize > mqes)
                throw new CommandError($"ioqSize is zero-based and must be from 1 to {mqes} (CAP.MQES).");
            dev.SetupNVMeDevice(asq, acq, ioq, ioqSize);
            Console.WriteLine("Controller  : " + dev.deviceStatus.CtrlStatusText);
            Console.WriteLine("Admin Queue : " + dev.deviceStatus.AdminQStatusText);
            Console.WriteLine("Data Buffer : " + dev.deviceStatus.DataBufferStatusText);
            return null;
        }

        static Value ListQueue(NVMeDevice dev)
        {
            foreach (var q in dev.SubmissionQueues.OrderBy(p => p.Key))
                Console.WriteLine($"SQ {q.Key,3}  size {q.Value.QSize,5}  CQ {q.Value.AssociatedCqid,3}  base 0x{Base(q.Value.QueueEntries[0].ustream):X16}  tail {Doorbell(dev.doorbells.SQDoorbells, q.Key)}");
            foreach (var q in dev.CompletionQueues.OrderBy(p => p.Key))
                Console.WriteLine($"CQ {q.Key,3}  size {q.Value.QSize,5}          base 0x{Base(q.Value.QueueEntries[0].ustream):X16}  head {Doorbell(dev.doorbells.CQDoorbells, q.Key)}");
            return null;
        }

        /// <summary>
        /// The mapped address of a queue, from the stream over its slot 0.
        /// </summary>
        static unsafe ulong Base(UnmanagedMemoryStream slot0)
        {
            slot0.Seek(0, SeekOrigin.Begin);
            return (ulong)slot0.PositionPointer;
        }

        static string Doorbell(System.Collections.Generic.List<Doorbell> doorbells, int qid)
        {
            Doorbell db = doorbells.Find(d => d.QId == qid);
            return db == null ? "-" : db.Value.ToString();
        }

        /// <summary>
        /// One line per slot; a slot that was never written (all zero) shows as "-".
        /// </summary>
        static Value ListSQE(NVMeDevice dev, int qid)
        {
            SubmissionQueue sq = Sq(dev, qid);
            for (int i = 0; i < sq.QSize; i++)
            {
                SQE s = sq.QueueEntries[i];
                Console.WriteLine(IsEmpty(Raw(s.ustream, 16)) ? $"{i,4}  -" :
                    $"{i,4}  {s.OPC:X2} {OpName(qid, s.OPC),-28} CID {s.CID:X4}  NSID {s.NSID:X8}  PRP1 {s.PRP1:X16}  PRP2 {s.PRP2:X16}  CDW10 {s.CDW10:X8}  CDW11 {s.CDW11:X8}  CDW12 {s.CDW12:X8}");
            }
            return null;
        }

        static Value ListCQE(NVMeDevice dev, int qid)
        {
            CompletionQueue cq = Cq(dev, qid);
            for (int i = 0; i < cq.QSize; i++)
            {
                CQE e = cq.QueueEntries[i];
                Console.WriteLine(IsEmpty(Raw(e.ustream, 4)) ? $"{i,4}  -" :
                    $"{i,4}  DW0 {e.DW0:X8}  SQHD {e.SQHP,4}  SQID {e.SQID,3}  CID {e.CID:X4}  P {e.P}  {e.StatusString}");
            }
            return null;
        }

        static string OpName(int qid, uint opc)
        {
            return qid == 0 ? EnumHelper.GetDescription((EnumAdminCdw0Opcode)opc) : EnumHelper.GetDescription((EnumIoOpcode)opc);
        }

        /// <summary>
        /// The entry's dwords, read from the start of its slot.
        /// </summary>
        static uint[] Raw(UnmanagedMemoryStream slot, int dwords)
        {
            var bytes = new byte[dwords * 4];
            slot.Seek(0, SeekOrigin.Begin);
            slot.Read(bytes, 0, bytes.Length);
            return Enumerable.Range(0, dwords).Select(i => BitConverter.ToUInt32(bytes, i * 4)).ToArray();
        }

        static bool IsEmpty(uint[] dwords) => dwords.All(d => d == 0);
    }
}
