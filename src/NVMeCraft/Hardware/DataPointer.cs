/*
 * Allocates page-aligned, physically contiguous memory through ZalmetraMonWrapper and describes it
 * with NVMe PRP entries. A constructor rounds the requested size up to whole 4096-byte pages and
 * allocates the data buffer. From three pages up, it calls BuildUpPrpList to fill a separate
 * one-page list with the physical addresses of every page after the first. Callers check Status,
 * put Prp1 and Prp2 into a command, and move bytes with SetData and GetData. They release both
 * allocations with Free, which does nothing for permanent pointers, or with ForceFree.
 */
using System;
using System.Runtime;
using System.Text;
using System.Runtime.InteropServices;
using Zalmetra.Core.Wrapper;
using Zalmetra.Core.Utilities;
using Zalmetra.Core.Hardware;

namespace NVMeCraft.Hardware
{
    public class DataPointer
    {
        /// <summary>
        /// The physical address is what Prp1 hands to the device, and the logical address is what
        /// this process copies through. Both are 0 after a failed allocation or a successful free,
        /// and every copy method checks the logical one first.
        /// </summary>
        private UInt64 _phyAddrBuffer = 0; // for read or write
        private UInt64 _logAddrBuffer = 0; // for read

        /// <summary>
        /// Nonzero only after BuildUpPrpList allocated the list page, which happens only for
        /// buffers of three or more pages.
        /// </summary>
        private UInt64 _phyAddrPrpList = 0;
        private UInt64 _logAddrPrpList = 0;

        /// <summary>
        /// True only when the buffer, and the list where one is needed, were set up; a later
        /// misaligned list page turns it false again.
        /// </summary>
        private bool _status = false;

        private Zalmetra.Core.Hardware.NVMeDevice _dev;

        int _sizeInByte;
        int _sizeInPage;

        int _pageSize = 4096;

        private String _dpType;
        private bool _isPermanent;

        private String _deviceBDF = "";

        object lockObject = new object();

        // constructor : with device that it will use datapointer
        public DataPointer(Zalmetra.Core.Hardware.NVMeDevice dev, int bytes, bool isPermanent = false, String prpOrSgl = "PRP")
        {
            _dev = dev;
            _dpType = prpOrSgl;
            _isPermanent = isPermanent;

            // Rounds up to whole pages, e.g. 5000 bytes gives 1 page plus a remainder, so 2 pages
            // and _sizeInByte 8192.
            _sizeInPage = bytes / _pageSize;
            _sizeInPage = bytes % _pageSize == 0 ? _sizeInPage : _sizeInPage + 1;

            _sizeInByte = _sizeInPage * _pageSize;

            lock (lockObject)
            {
                _status = ZalmetraMonWrapper.MemAlloc((ulong)_sizeInByte, ref _phyAddrBuffer, ref _logAddrBuffer);

                // if _phyAddrBuffer is not aligned for page size,
                // we have to discard this _phyAddrBuffer,
                // otherwise we waste the ZalmetraMem resource
                if (_phyAddrBuffer % (ulong)_pageSize != 0)
                {
                    // Frees only when MemAlloc reported success, so a failed allocation is never
                    // released.
                    if (_status)
                        ZalmetraMonWrapper.MemFree(_logAddrBuffer, (ulong)_sizeInByte);
                    _status = false;
                }

                if (!_status)
                {
                    _phyAddrBuffer = 0; _logAddrBuffer = 0;
                    return;
                }
            }

            // for PRP2 use prp list
            if (_sizeInPage >= 3)
            {
                // One or two pages fit in Prp1 and Prp2 directly, so the list is only needed from
                // three pages on, and building it can still set _status to false.
                BuildUpPrpList();
            }
        }

        public bool IsPermanent
        {
            get { return _isPermanent; }
        }

        // constructor 2 : with byte array for writing
        public DataPointer(String deviceBDF, Byte[] buffer, String prpOrSgl = "PRP")
        {
            // The fields are reset here as well as in their initializers, and _isPermanent keeps
            // its default false, so Free always releases this pointer.
            _pageSize = 4096;
            _deviceBDF = "";
            lockObject = new Object();

            _deviceBDF = deviceBDF;
            _dpType = prpOrSgl;

            _sizeInPage = buffer.Length / _pageSize;
            _sizeInPage = (buffer.Length % _pageSize != 0) ? _sizeInPage + 1 : _sizeInPage;
            _sizeInByte = _sizeInPage * _pageSize;

            lock (lockObject)
            {
                if (ZalmetraMonWrapper.MemAlloc((ulong)_sizeInByte, ref _phyAddrBuffer, ref _logAddrBuffer))
                {
                    _status = true;
                    // Copies only buffer.Length bytes, so the rest of the last rounded-up page
                    // keeps whatever MemAlloc left there.
                    Marshal.Copy(buffer, 0, (IntPtr)_logAddrBuffer, buffer.Length);
                }
                else
                {
                    _phyAddrBuffer = 0; _logAddrBuffer = 0;
                    return;
                }

                if (_sizeInPage >= 3)
                {
                    BuildUpPrpList();
                }
            }
        }

        private unsafe void BuildUpPrpList()
        {
            // One list page holds 512 entries, so a buffer of more than 513 pages cannot be
            // described and the pointer fails.
            if (_sizeInPage - 1 > _pageSize / 8)
            {
                _status = false;
                return;
            }
            lock (lockObject)
            {
                // The list always takes exactly one page, and Free and ForceFree release it with
                // that same 4096 size.
                bool ret = ZalmetraMonWrapper.MemAlloc((ulong)_pageSize, ref _phyAddrPrpList, ref _logAddrPrpList);

                if (_phyAddrPrpList % (ulong)_pageSize != 0)
                {
                    // A misaligned list page marks the pointer as failed, but its addresses are
                    // kept so Free can still release it.
                    _status = false;
                }

                // have to consider a situation where MemAlloc is not available anymore
                if (!ret)
                {
                    _status = false;
                    _phyAddrPrpList = 0; _logAddrPrpList = 0;
                    return;
                }
            }

            // make a prp list
            if (_phyAddrPrpList != 0)
            {
                // Writes _sizeInPage - 1 eight-byte entries, e.g. 4 pages gives entries for
                // base+4096, base+8192 and base+12288.
                for (int i = _sizeInPage - 1, idx = 0; idx < i; idx++)
                {
                    *(UInt64*)(_logAddrPrpList + ((UInt64)idx * 8)) = _phyAddrBuffer + (UInt64)_pageSize * (UInt64)(idx + 1);
                }
            }
        }

        public void GetData(Byte[] destination)
        {
            // Copies destination.Length bytes from the buffer start, so the caller must keep that
            // at or below the rounded-up size.
            if (_logAddrBuffer != 0)
            {
                Marshal.Copy((IntPtr)_logAddrBuffer, destination, 0, destination.Length);
            }
        }

        public void SetData(Byte[] source)
        {
            if (_logAddrBuffer != 0)
            {
                // Like GetData, it writes from the buffer start, and source.Length must not exceed
                // the rounded-up size.
                Marshal.Copy(source, 0, (IntPtr)_logAddrBuffer, source.Length);
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if (_logAddrBuffer == 0)
                return sb.ToString();

            // Dumps the whole rounded-up size, not just the bytes the caller asked for.
            Byte[] dataBuffer = new Byte[_sizeInByte];
            Marshal.Copy((IntPtr)_logAddrBuffer, dataBuffer, 0, _sizeInByte);

            for (int i = 0; i < dataBuffer.Length; i += 16)
            {
                // Each line holds a 4-digit hex offset and up to 16 bytes, so a 4096-byte buffer
                // gives 256 lines from 0000 to 0FF0.
                sb.Append(string.Format("{0:X4} : ", i));
                sb.Append(BitConverter.ToString(dataBuffer, i, Math.Min(16, dataBuffer.Length - i)));
                sb.AppendLine();
            }
            dataBuffer = null;

            // The dump array can be large enough for the large object heap, so a compacting
            // collection is requested once it is dropped.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();

            return sb.ToString();
        }

        public void Free()
        {
            // Permanent pointers survive Free and can only be released with ForceFree.
            if (_isPermanent) return;

            lock (lockObject)
            {
                if (_logAddrBuffer != 0)
                {
                    if (ZalmetraMonWrapper.MemFree(_logAddrBuffer, (ulong)_sizeInByte))
                    {
                        // Addresses are cleared only when MemFree reports success, so a failed
                        // release can be retried and a second release is skipped.
                        _phyAddrBuffer = 0;
                        _logAddrBuffer = 0;
                    }
                }

                if (_logAddrPrpList != 0)
                {
                    // on Windows, PRP list has fixed size 4096 for convenience
                    if (ZalmetraMonWrapper.MemFree(_logAddrPrpList, 4096))
                    {
                        _phyAddrPrpList = 0;
                        _logAddrPrpList = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Same release as Free but ignores _isPermanent.
        /// </summary>
        public void ForceFree()
        {
            lock (lockObject)
            {
                if (_logAddrBuffer != 0)
                {
                    if (ZalmetraMonWrapper.MemFree(_logAddrBuffer, (ulong)_sizeInByte))
                    {
                        _phyAddrBuffer = 0;
                        _logAddrBuffer = 0;
                    }
                }

                if (_logAddrPrpList != 0)
                {
                    if (ZalmetraMonWrapper.MemFree(_logAddrPrpList, 4096))
                    {
                        _phyAddrPrpList = 0;
                        _logAddrPrpList = 0;
                    }
                }
            }
        }

        public UInt64 Prp1
        {
            get { return _phyAddrBuffer; }
        }

        public UInt64 Prp2
        {
            get
            {
                // With one page there is no second entry; with two pages at base B it is B+4096;
                // with three or more it is the list address, whose first entry is B+4096.
                if (_sizeInPage == 1) return 0;
                if (_sizeInPage == 2) return _phyAddrBuffer + (UInt64)_pageSize;

                return _phyAddrPrpList;
            }
        }

        public bool Status
        {
            get
            {
                return _status;
            }
        }
    }
}
