using System;
using System.Collections.Generic;
using System.Threading;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    /// <summary>
    /// One SQ tail ("sq") or CQ head ("cq") doorbell register at a mapped address. Value returns
    /// the last value written, not a register read: the registers are write-only to the host.
    /// </summary>
    public unsafe class Doorbell
    {
        public int QId;

        private readonly ulong _address;
        private uint _value;
        private volatile bool _stopped;

        public Doorbell(NVMeDevice dev, string type, ulong address, int qid, int qsize)
        {
            QId = qid;
            _address = address;
        }

        /// <summary>
        /// Setting writes the register and remembers the value; after StopDoorbell it does
        /// nothing.
        /// </summary>
        public uint Value
        {
            get => _value;
            set
            {
                if (_stopped)
                    return;
                _value = value;
                Volatile.Write(ref *(uint*)_address, value);
            }
        }

        /// <summary>
        /// For a queue being replaced or deleted: later writes are ignored.
        /// </summary>
        public void StopDoorbell()
        {
            _stopped = true;
        }
    }

    public class Doorbells
    {
        public List<Doorbell> SQDoorbells = new List<Doorbell>();
        public List<Doorbell> CQDoorbells = new List<Doorbell>();

        public Doorbells(NVMeDevice dev) { }

        public void AddSqDoorbell(Doorbell db)
        {
            SQDoorbells.Add(db);
        }

        public void AddCqDoorbell(Doorbell db)
        {
            CQDoorbells.Add(db);
        }
    }
}
