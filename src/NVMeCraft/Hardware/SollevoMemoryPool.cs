/*
 * Manages two kinds of DMA-capable memory for NVMe commands. One is a fixed set of ten
 * DataMemory256K chunks that GetPrp hands out in rotation; the other is physically contiguous
 * blocks that PCMem_Assign creates on demand and that are found or freed by index. The ten chunks
 * move between two ResourcePool queues: GetPrp takes the next chunk from the active queue and
 * moves it to the other. It switches queues when the active one empties, so chunks come out in the
 * same order every round.
 */
using Zalmetra.Core.Utilities;
using Zalmetra.Core.Wrapper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Threading;

namespace NVMeCraft.Hardware
{
    public class MemoryPool
    {
        /// <summary>
        /// Turns false when any chunk fails to allocate; the constructor then returns early and
        /// neither queue is created.
        /// </summary>
        bool _status = true;

        /// <summary>
        /// Advances only after a successful allocation, so indices of live blocks are unique and
        /// are never reused after FreePCMem.
        /// </summary>
        int indexOfPcmem = 0;
        int totalSizeOfPCMem = 0;

        // dataMem_0 is for h2d
        // dataMem_1 is for d2h
        List<DataMemory256K> dataMems = null;
        ResourcePool<DataMemory256K> dataMemPool_0 = null;
        ResourcePool<DataMemory256K> dataMemPool_1 = null;

        /// <summary>
        /// Selects the queue GetPrp serves from, 0 for dataMemPool_0 and 1 for dataMemPool_1.
        /// </summary>
        int _tag = 0; /* to guarantee the continuity of dataMems order */
        int maxChunk = 10;

        object lockMemPool = new object();

        ConcurrentDictionary<int, PhysicallyContiguousMemory> PCMems = new ConcurrentDictionary<int, PhysicallyContiguousMemory>();

        public MemoryPool()
        {
            // dataMems are for writing
            dataMems = new List<DataMemory256K>();
            for(int i = 0; i < maxChunk; ++i)
            {
                DataMemory256K item = new DataMemory256K(i);
                if (!item.Status)
                {
                    _status = item.Status;
                    return;
                }
                dataMems.Add(item);
            }
            
            // Both queues start with the same ten references, in order 0 to 9.
            dataMemPool_0 = new ResourcePool<DataMemory256K>(dataMems);
            dataMemPool_1 = new ResourcePool<DataMemory256K>(dataMems);

            // make the oreder within the both pool as first pool -> second pool
            for (int i = 0; i < this.maxChunk; ++i)
            {
                // Draining the second queue leaves it empty, so the first queue is the only source
                // at the start.
                dataMemPool_1.Get();
            }
        }

        public void Free()
        {
            foreach (var item in dataMems) item.Free();

            // Iterates over a snapshot of the values and leaves the entries in the dictionary;
            // blocks marked IsSystemMem are not freed.
            foreach (var item in PCMems.Values.ToList())
            {
                if (item != null)
                {
                    if (!item.IsSystemMem)
                    {
                        item.Free();
                    }
                }
            }
        }

        public PhysicallyContiguousMemory PCMem_Assign(int size)
        {
            // it should be locked while using this method
            var pcMem = new PhysicallyContiguousMemory(indexOfPcmem, size);
            // A size of 0 means MemAlloc failed, since the block records its size only on success;
            // a request for 0 bytes also returns null.
            if (pcMem.Size == 0)
            {
                return null;
            }

            PCMems.TryAdd(indexOfPcmem, pcMem);

            totalSizeOfPCMem += size;
            indexOfPcmem++;

            return pcMem;
        }

        public void FreePCMem(int index)
        {
            PhysicallyContiguousMemory pcMem = null;
            // An unknown index removes nothing and frees nothing.
            PCMems.TryRemove(index, out pcMem);
            if(pcMem != null)
            {
                pcMem.Free();
            }
        }

        public PhysicallyContiguousMemory PCMem_Get(int index)
        {
            // A missing index gives null instead of a KeyNotFoundException.
            if (!PCMems.ContainsKey(index)) return null;

            var pcMem = PCMems[index];
            return pcMem;
        }

        public bool Status
        {
            get
            {
                return _status;
            }
        }

        /// <summary>
        /// With ten chunks, calls 1 to 10 take chunks 0 to 9 from dataMemPool_0 and queue them into
        /// dataMemPool_1. The tenth call empties the first queue and sets _tag to 1, so calls 11 to
        /// 20 return chunks 0 to 9 again from dataMemPool_1.
        /// </summary>
        public DataMemory256K GetPrp(int byteSize)
        {
            DataMemory256K item = null;

            lock (lockMemPool)
            {
                if(_tag == 0)
                {
                    // The count check keeps Get from blocking; if the active queue is empty, the
                    // method returns null.
                    if (dataMemPool_0._items.Count != 0)
                    {
                        item = dataMemPool_0.Get();
                        item.GetPrp(byteSize);
                        item.Tag = _tag;
                        item.Clear();
                        dataMemPool_1.Release(item);
                    }
                }

                if (_tag == 1)
                {
                    if (dataMemPool_1._items.Count != 0)
                    {
                        item = dataMemPool_1.Get();
                        item.GetPrp(byteSize);
                        item.Tag = _tag;
                        item.Clear();
                        dataMemPool_0.Release(item);
                    }
                }

                // The switch is checked after the hand-out, so the call that empties a queue
                // already points the next call at the other one.
                if(dataMemPool_0._items.Count == 0)
                {
                    _tag = 1;
                }
                if (dataMemPool_1._items.Count == 0)
                {
                    _tag = 0;
                }
            }

            return item;
        }

        public DataMemory256K GetDatamem(int index)
        {
            return dataMems[index];
        }
    }

    /// <summary>
    /// Each call to Get removes one item from a queue that Release refills; Get waits while the
    /// queue is empty.
    /// </summary>
    class ResourcePool<T>
    {
        public readonly ConcurrentQueue<T> _items = new ConcurrentQueue<T>();
        /// <summary>
        /// Created signaled, so only an empty queue makes Get wait.
        /// </summary>
        private ManualResetEvent _event = new ManualResetEvent(true);

        public ResourcePool(List<T> items)
        {
            foreach (var item in items)
            {
                _items.Enqueue(item);
            }
        }

        public void Release(T item)
        {
            _items.Enqueue(item);
            _event.Set();
        }

        public T Get()
        {
            T value;
            while (true)
            {
                if (_items.IsEmpty)
                {
                    // Clears the signal before waiting, so Get blocks until the next Release sets
                    // it.
                    _event.Reset();
                    _event.WaitOne();
                }
                // Another thread may dequeue first, in which case the loop checks the queue again.
                if (_items.TryDequeue(out value))
                {
                    break;
                }
            }

            return value;
        }

        public void Reverse()
        {
            // Enumerable.Reverse returns a new sequence, so the queue is refilled from it.
            T[] items = _items.Reverse().ToArray();
            _items.Clear();
            foreach (var item in items) _items.Enqueue(item);
        }
    }

    public class PhysicallyContiguousMemory
    {
        int _index = 0;
        int _size = 0;
        bool _isSystemMem = false;
        bool _persistent = false;

        ulong _phyAddr = 0;
        ulong _logAddr = 0;

        public PhysicallyContiguousMemory(int index, int size)
        {
            // On failure the index, size and addresses all stay 0, and PCMem_Assign detects that
            // through Size.
            if (ZalmetraMonWrapper.MemAlloc((ulong)size, ref _phyAddr, ref _logAddr))
            {
                _index = index;
                _size = size;

                // New blocks are zero-filled over their full size.
                Utils.MemoryWrapper.FillMemory((IntPtr)_logAddr, (uint)size, 0);
            }
        }

        public void Free()
        {
            // Clearing the addresses makes a second Free do nothing, and a block marked persistent
            // is never released.
            if (_logAddr != 0 && !_persistent)
            {
                ZalmetraMonWrapper.MemFree(_logAddr, (uint)_size);
                _logAddr = 0; _phyAddr = 0;
            }
        }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public int Size
        {
            get { return _size; }
            set { _size = value; }
        }

        /// <summary>
        /// MemoryPool.Free skips blocks with this flag, but FreePCMem does not.
        /// </summary>
        public bool IsSystemMem
        {
            get { return _isSystemMem; }
            set { _isSystemMem = value; }
        }

        public ulong LogicalAddress
        {
            get { return _logAddr; }
        }

        public ulong PhysicalAddress
        {
            get { return _phyAddr; }
        }
    }
}
