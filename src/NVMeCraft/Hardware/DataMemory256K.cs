/*
 * Holds a 513-page block of native memory, known by both a physical and a process address, plus
 * one separate page used as an NVMe PRP list, and prepares the block for transfers. GetPrp turns a
 * byte count into PRP1 and PRP2 values and records that count as Size. It derives every page
 * address from the physical base, so the block is treated as physically contiguous. The
 * DataPattern setter, AddSectorNumbers and Clear all work on the first Size bytes, so Size must be
 * set, directly or through GetPrp, before they are used. A pattern fill rewrites those bytes from
 * offset 0, which wipes any sector numbers stamped before it, and both allocations stay in place
 * until Free releases them.
 */
using System;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using Zalmetra.Core.Utilities;
using Zalmetra.Core.Wrapper;
using Zalmetra.Core.Wrapper.SysCall;
using static Zalmetra.Core.Utilities.Utils;
using System.Management;
using HardwareHelperLib;
namespace NVMeCraft.Hardware
{
    /// <summary>
    /// Nothing in the class calls Free, so each instance keeps both native allocations until a
    /// caller does.
    /// </summary>
    public class DataMemory256K
    {
        int _index;
        /// <summary>
        /// Bytes allocated for the main block, always a whole number of pages. It is zero after a
        /// failed allocation and is the length Free hands back to MemFree.
        /// </summary>
        int _size;
        /// <summary>
        /// Byte count of the current transfer, set through Size or GetPrp. It may be smaller than
        /// _size, and it bounds the pattern fill, AddSectorNumbers and Clear.
        /// </summary>
        int _allocedSize;
        /// <summary>
        /// One page is both the rounding unit for the block and the span each PRP entry covers; the
        /// list page is exactly one of these.
        /// </summary>
        int _pageSize = 4096;
        /// <summary>
        /// Page count of the block; GetPrp rejects any request that needs more pages than this.
        /// </summary>
        int _sizeInPage;
        /// <summary>
        /// Bus-side address of the first page. It becomes PRP1 and the base of PRP2 or of every
        /// list entry, and the constructor requires it to be non-zero and page aligned.
        /// </summary>
        ulong _phyAddr;
        /// <summary>
        /// Process-side address of the same block, used as a pointer by the stream and by Clear.
        /// </summary>
        ulong _logAddr;
        /// <summary>
        /// Physical and process addresses of the separate list page: the physical one is handed out
        /// as PRP2, and the process one is where GetPrp writes the entries.
        /// </summary>
        ulong _phyAddrPrp2;
        ulong _logAddrPrp2;
        /// <summary>
        /// Covers the whole block at a fixed length. It is null if the allocation failed or
        /// returned a zero process address, and its Position is shared by every method that writes
        /// through it.
        /// </summary>
        public UnmanagedMemoryStream _ustream;
        /// <summary>
        /// Starts true and is overwritten by each MemAlloc result and by the alignment check in the
        /// constructor.
        /// </summary>
        bool _status = true;
        int _tag;
        public NVMeCraft.DataStructure.SQE sqe;
        bool _addSectorNumber;
        /// <summary>
        /// Last pattern set. The constructor starts it at DATAPATTERN_USER, which the fill switch
        /// leaves untouched, so a new buffer is not filled.
        /// </summary>
        EnumDataPattern _dataPattern;
        public unsafe DataMemory256K(int index)
        {
            this._index = index;


            // 2101248 is 513 × 4096, so the rounding below leaves 513 pages and _size equals this
            // value.
            int bufferSize = 2101248;
            _dataPattern = EnumDataPattern.DATAPATTERN_USER;
            // Ceiling division to whole pages: 4097 bytes would give 2 pages, and 8192 bytes
            // exactly 2.
            _sizeInPage = (bufferSize % _pageSize) == 0 ? bufferSize / _pageSize : ((bufferSize / _pageSize) + 1);
            _size = _sizeInPage * _pageSize;
            // MemAlloc returns its result and fills both addresses through the ref parameters.
            _status = ZalmetraMonWrapper.MemAlloc((ulong)_size, ref _phyAddr, ref _logAddr);
            // A zero or unaligned physical base counts as failure, because PRP1 would then carry
            // an in-page offset while list entries are built as base plus whole pages. The fields
            // are zeroed so Free has nothing to release, and neither a stream nor a list page is
            // created.
            if (_phyAddr % (ulong)_pageSize != 0 || _phyAddr == 0)
            {
                _status = false;
                _size = 0;
                _phyAddr = 0;
                _logAddr = 0;
                return;
            }
            // Length and capacity are both _size, so the stream cannot grow, and a write past the
            // block end throws instead of running past the memory.
            if (_logAddr != 0)
            {
                _ustream = new UnmanagedMemoryStream((byte*)_logAddr, _size, _size, System.IO.FileAccess.ReadWrite);
            }
            // A list page is needed only when a transfer can span more than two pages; with 513
            // pages this branch is taken.
            if (_sizeInPage > 2)
            {
                // One page holds 4096 / 8 = 512 eight-byte entries, exactly enough for the 512
                // pages after the first in a full 513-page transfer.
                _status = ZalmetraMonWrapper.MemAlloc((ulong)_pageSize, ref _phyAddrPrp2, ref _logAddrPrp2);
            }
        }
        /// <summary>
        /// Clearing _logAddr and _logAddrPrp2 makes a second call do nothing. Releases the main
        /// buffer and the list page.
        /// </summary>
        public void Free()
        {
            if (_logAddr != 0)
            {
                // The sizes passed back match those given to MemAlloc: the rounded block size
                // here, and one page for the list below.
                ZalmetraMonWrapper.MemFree(_logAddr, (uint)_size);
                _logAddr = 0;
            }
            if (_logAddrPrp2 != 0)
            {
                ZalmetraMonWrapper.MemFree(_logAddrPrp2, (uint)_pageSize);
                _logAddrPrp2 = 0;
            }
        }
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// Writes a running sector number as an 8-byte value at offset 4 of every 512-byte sector
        /// within the first Size bytes, right after where a pattern tag sits. Example: Size 1024
        /// and lba 100 put 100 at byte 4 and 101 at byte 516. The AddSectorNumber flag is not read
        /// here, and numbers written before a pattern fill are overwritten by that fill.
        /// </summary>
        public void AddSectorNumbers(ulong lba)
        {
            int sectorIndex = 0;
            // Counts down by whole sectors, so a trailing partial sector still gets a number.
            int remSize = _allocedSize;
            _ustream.Seek(0, SeekOrigin.Begin);
            for (; ; )
            {
                // A full sector with more data after it. The position check holds because each
                // pass starts at a sector boundary.
                if(remSize > 512)
                {
                    if (_ustream.Position % 512 == 0)
                    {
                        // Skips the 4 tag bytes, then writes the number in the machine's byte
                        // order, filling bytes 4 to 11 of the sector.
                        _ustream.Seek(4, SeekOrigin.Current);
                        _ustream.Write(BitConverter.GetBytes(lba + (ulong)sectorIndex));
                    }
                    remSize -= 512;
                }
                else
                {
                    // Last sector, full or partial. With Size 0 this branch still runs once, so
                    // sector 0 gets a number.
                    if (_ustream.Position % 512 == 0)
                    {
                        _ustream.Seek(4, SeekOrigin.Current);
                        _ustream.Write(BitConverter.GetBytes(lba + (ulong)sectorIndex));
                    }
                    // Sets remSize to zero so the check below ends the loop.
                    remSize -= remSize;
                }
                if (remSize <= 0)
                    break;
                sectorIndex++;
                // The write left the position 12 bytes into the sector, so it is moved to the next
                // sector start explicitly.
                _ustream.Seek(sectorIndex * 512, SeekOrigin.Begin);
            }
        }
        /// <summary>
        /// Zero after a failed allocation.
        /// </summary>
        public ulong PhysicalAddress
        {
            get { return _phyAddr; }
        }

        /// <summary>
        /// Zero after a failed allocation or after Free.
        /// </summary>
        public ulong LogicalAddress
        {
            get { return _logAddr; }
        }
        /// <summary>
        /// Same object as the public _ustream field. The fill and stamp methods seek to 0 first, so
        /// a caller's position is not kept across them.
        /// </summary>
        public UnmanagedMemoryStream DataStream
        {
            get { return _ustream; }
        }

        public bool AddSectorNumber
        {
            get { return _addSectorNumber; }
            set { _addSectorNumber = value; }
        }
        /// <summary>
        /// Transfer size in bytes. GetPrp also sets it, and setting it here neither refills the
        /// buffer nor rebuilds the PRP list.
        /// </summary>
        public int Size
        {
            get { return _allocedSize; }
            set { _allocedSize = value; }
        }
        public EnumDataPattern DataPattern
        {
            get
            {
                return _dataPattern;
            }
            // Every set, even with an unchanged value, rewrites the first Size bytes. It needs the
            // stream, which a failed allocation leaves null.
            set
            {
                _dataPattern = value;
                {
                    // With Size 0 the new pattern is stored, but the buffer is left as it was.
                    if (_allocedSize == 0)
                        return;
                    int remSize = 0;
                    Task op = null;
                    // Each pattern fills _allocedSize bytes from the start of the buffer, one
                    // source-array length at a time. When a chunk starts on a 512-byte boundary, a
                    // 4-byte pattern tag goes first, followed by the source minus its last 4
                    // bytes. The chunk length stays the same, so later chunks keep their
                    // alignment. The tag is the pattern's own value, 1 to 3 and 5 to 16.
                    // AddSectorNumbers skips exactly these 4 bytes.
                    switch (_dataPattern)
                    {
                        // DATAPATTERN_USER and any value without a case below leave the buffer
                        // untouched, so data a caller wrote through DataStream survives.
                        default:
                            break;
                        case EnumDataPattern.DATAPATTERN_ZEROS:
                            // Starting at offset 0 puts the first chunk on a boundary, so it gets
                            // a tag whenever more data follows it.
                            _ustream.Seek(0, SeekOrigin.Begin);
                            remSize = _allocedSize;
                            do
                            {
                                // Full chunk: more bytes remain than one copy of the source holds.
                                // Example with a 512-byte source and Size 1536: two tagged full
                                // chunks, then 512 bytes left for the final branch.
                                if (remSize > Constants.ZerosData.Length)
                                {
                                    // If the source length is a multiple of 512, every full chunk
                                    // passes this check; otherwise only the chunks that happen to
                                    // land on a boundary do.
                                    if (_ustream.Position % 512 == 0)
                                    {
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_ZEROS), 0, 4);
                                        op = _ustream.WriteAsync(Constants.ZerosData, 0, Constants.ZerosData.Length - 4);
                                        // Waiting at once keeps the writes in order, and Position
                                        // has advanced before the next boundary check.
                                        Task.WaitAll(op);
                                    }
                                    else
                                    {
                                        op = _ustream.WriteAsync(Constants.ZerosData, 0, Constants.ZerosData.Length);
                                        Task.WaitAll(op);
                                    }
                                    remSize -= Constants.ZerosData.Length;
                                }
                                else
                                {
                                    // In these patterns, a final chunk that is exactly 512 bytes
                                    // also gets its tag, followed by the source minus its last 4
                                    // bytes as above. The binary patterns write no tag in the
                                    // final chunk.
                                    if (remSize == 512)
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_ZEROS), 0, 4);

                                    // Final chunk of remSize bytes, at most one source length.
                                    // Example: 512 remaining gives 4 tag bytes plus 508 source
                                    // bytes, while 300 remaining gives 300 untagged source bytes.
                                    _ustream.Write(Constants.ZerosData, 0, remSize == 512 ? remSize - 4 : remSize);
                                    remSize -= remSize;
                                }
                            } while (remSize != 0);
                            break;

                        // ONES, SEQUENTIAL, RANDOM1 and RANDOM2 repeat the ZEROS loop, each with
                        // its own source array and tag.
                        case EnumDataPattern.DATAPATTERN_ONES:
                            _ustream.Seek(0, SeekOrigin.Begin);
                            remSize = _allocedSize;
                            do
                            {
                                if (remSize > Constants.OnesData.Length)
                                {
                                    if (_ustream.Position % 512 == 0)
                                    {
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_ONES), 0, 4);
                                        op = _ustream.WriteAsync(Constants.OnesData, 0, Constants.OnesData.Length - 4);
                                        Task.WaitAll(op);
                                    }
                                    else
                                    {
                                        op = _ustream.WriteAsync(Constants.OnesData, 0, Constants.OnesData.Length);
                                        Task.WaitAll(op);
                                    }
                                    remSize -= Constants.OnesData.Length;
                                }
                                else
                                {
                                    if (remSize == 512)
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_ONES), 0, 4);

                                    _ustream.Write(Constants.OnesData, 0, remSize == 512 ? remSize - 4 : remSize);
                                    remSize -= remSize;
                                }
                            } while (remSize != 0);
                            break;
                        case EnumDataPattern.DATAPATTERN_SEQUENTIAL:
                            _ustream.Seek(0, SeekOrigin.Begin);
                            remSize = _allocedSize;
                            do
                            {
                                if (remSize > Constants.SequantialData.Length)
                                {
                                    if (_ustream.Position % 512 == 0)
                                    {
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_SEQUENTIAL), 0, 4);
                                        op = _ustream.WriteAsync(Constants.SequantialData, 0, Constants.SequantialData.Length - 4);
                                        Task.WaitAll(op);
                                    }
                                    else
                                    {
                                        op = _ustream.WriteAsync(Constants.SequantialData, 0, Constants.SequantialData.Length);
                                        Task.WaitAll(op);
                                    }
                                    remSize -= Constants.SequantialData.Length;
                                }
                                else
                                {
                                    if (remSize == 512)
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_SEQUENTIAL), 0, 4);

                                    _ustream.Write(Constants.SequantialData, 0, remSize == 512 ? remSize - 4 : remSize);
                                    remSize -= remSize;
                                }
                            } while (remSize != 0);
                            break;
                        case EnumDataPattern.DATAPATTERN_RANDOM1:
                            _ustream.Seek(0, SeekOrigin.Begin);
                            remSize = _allocedSize;
                            do
                            {
                                if (remSize > Constants.RandomData1.Length)
                                {
                                    if (_ustream.Position % 512 == 0)
                                    {
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_RANDOM1), 0, 4);
                                        op = _ustream.WriteAsync(Constants.RandomData1, 0, Constants.RandomData1.Length - 4);
                                        Task.WaitAll(op);
                                    }
                                    else
                                    {
                                        op = _ustream.WriteAsync(Constants.RandomData1, 0, Constants.RandomData1.Length);
                                        Task.WaitAll(op);
                                    }
                                    remSize -= Constants.RandomData1.Length;
                                }
                                else
                                {
                                    if (remSize == 512)
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_RANDOM1), 0, 4);

                                    _ustream.Write(Constants.RandomData1, 0, remSize == 512 ? remSize - 4 : remSize);
                                    remSize -= remSize;
                                }
                            } while (remSize != 0);
                            break;
                        case EnumDataPattern.DATAPATTERN_RANDOM2:
                            _ustream.Seek(0, SeekOrigin.Begin);
                            remSize = _allocedSize;
                            do
                            {
                                if (remSize > Constants.RandomData2.Length)
                                {
                                    if (_ustream.Position % 512 == 0)
                                    {
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_RANDOM2), 0, 4);
                                        op = _ustream.WriteAsync(Constants.RandomData2, 0, Constants.RandomData2.Length - 4);
                                        Task.WaitAll(op);
                                    }
                                    else
                                    {
                                        op = _ustream.WriteAsync(Constants.RandomData2, 0, Constants.RandomData2.Length);
                                        Task.WaitAll(op);
                                    }
                                    remSize -= Constants.RandomData2.Length;
                                }
                                else
                                {
                                    if (remSize == 512)
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_RANDOM2), 0, 4);

                                    _ustream.Write(Constants.RandomData2, 0, remSize == 512 ? remSize - 4 : remSize);
                                    remSize -= remSize;
                                }
                            } while (remSize != 0);
                            break;
                        // BINARY1 to BINARY10 follow the same chunk loop with their own source
                        // arrays, differing only in the final chunk.
                        case EnumDataPattern.DATAPATTERN_BINARY1:
                            _ustream.Seek(0, SeekOrigin.Begin);
                            remSize = _allocedSize;
                            do
                            {
                                if (remSize > Constants.BinaryData1.Length)
                                {
                                    if (_ustream.Position % 512 == 0)
                                    {
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_BINARY1), 0, 4);
                                        op = _ustream.WriteAsync(Constants.BinaryData1, 0, Constants.BinaryData1.Length - 4);
                                        Task.WaitAll(op);
                                    }
                                    else
                                    {
                                        op = _ustream.WriteAsync(Constants.BinaryData1, 0, Constants.BinaryData1.Length);
                                        Task.WaitAll(op);
                                    }
                                    remSize -= Constants.BinaryData1.Length;
                                }
                                else
                                {
                                    _ustream.Write(Constants.BinaryData1, 0, remSize);
                                    remSize -= remSize;
                                }
                            } while (remSize != 0);
                            break;
                        case EnumDataPattern.DATAPATTERN_BINARY2:
                            _ustream.Seek(0, SeekOrigin.Begin);
                            remSize = _allocedSize;
                            do
                            {
                                if (remSize > Constants.BinaryData2.Length)
                                {
                                    if (_ustream.Position % 512 == 0)
                                    {
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_BINARY2), 0, 4);
                                        op = _ustream.WriteAsync(Constants.BinaryData2, 0, Constants.BinaryData2.Length - 4);
                                        Task.WaitAll(op);
                                    }
                                    else
                                    {
                                        op = _ustream.WriteAsync(Constants.BinaryData2, 0, Constants.BinaryData2.Length);
                                        Task.WaitAll(op);
                                    }
                                    remSize -= Constants.BinaryData2.Length;
                                }
                                else
                                {
                                    _ustream.Write(Constants.BinaryData2, 0, remSize);
                                    remSize -= remSize;
                                }
                            } while (remSize != 0);
                            break;
                        case EnumDataPattern.DATAPATTERN_BINARY3:
                            _ustream.Seek(0, SeekOrigin.Begin);
                            remSize = _allocedSize;
                            do
                            {
                                if (remSize > Constants.BinaryData3.Length)
                                {
                                    if (_ustream.Position % 512 == 0)
                                    {
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_BINARY3), 0, 4);
                                        op = _ustream.WriteAsync(Constants.BinaryData3, 0, Constants.BinaryData3.Length - 4);
                                        Task.WaitAll(op);
                                    }
                                    else
                                    {
                                        op = _ustream.WriteAsync(Constants.BinaryData3, 0, Constants.BinaryData3.Length);
                                        Task.WaitAll(op);
                                    }
                                    remSize -= Constants.BinaryData3.Length;
                                }
                                else
                                {
                                    _ustream.Write(Constants.BinaryData3, 0, remSize);
                                    remSize -= remSize;
                                }
                            } while (remSize != 0);
                            break;
                        case EnumDataPattern.DATAPATTERN_BINARY4:
                            _ustream.Seek(0, SeekOrigin.Begin);
                            remSize = _allocedSize;
                            do
                            {
                                if (remSize > Constants.BinaryData4.Length)
                                {
                                    if (_ustream.Position % 512 == 0)
                                    {
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_BINARY4), 0, 4);
                                        op = _ustream.WriteAsync(Constants.BinaryData4, 0, Constants.BinaryData4.Length - 4);
                                    }
                                    else
                                    {
                                        op = _ustream.WriteAsync(Constants.BinaryData4, 0, Constants.BinaryData4.Length);
                                    }
                                    // Here the wait follows both branches; the write order is the
                                    // same as in the earlier cases.
                                    Task.WaitAll(op);
                                    remSize -= Constants.BinaryData4.Length;
                                }
                                else
                                {
                                    _ustream.Write(Constants.BinaryData4, 0, remSize);
                                    remSize -= remSize;
                                }
                            } while (remSize != 0);
                            break;
                        case EnumDataPattern.DATAPATTERN_BINARY5:
                            _ustream.Seek(0, SeekOrigin.Begin);
                            remSize = _allocedSize;
                            do
                            {
                                if (remSize > Constants.BinaryData5.Length)
                                {
                                    if (_ustream.Position % 512 == 0)
                                    {
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_BINARY5), 0, 4);
                                        op = _ustream.WriteAsync(Constants.BinaryData5, 0, Constants.BinaryData5.Length - 4);
                                    }
                                    else
                                    {
                                        op = _ustream.WriteAsync(Constants.BinaryData5, 0, Constants.BinaryData5.Length);
                                    }
                                    Task.WaitAll(op);
                                    remSize -= Constants.BinaryData5.Length;
                                }
                                else
                                {
                                    _ustream.Write(Constants.BinaryData5, 0, remSize);
                                    remSize -= remSize;
                                }
                            } while (remSize != 0);
                            break;
                        case EnumDataPattern.DATAPATTERN_BINARY6:
                            _ustream.Seek(0, SeekOrigin.Begin);
                            remSize = _allocedSize;
                            do
                            {
                                if (remSize > Constants.BinaryData6.Length)
                                {
                                    if (_ustream.Position % 512 == 0)
                                    {
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_BINARY6), 0, 4);
                                        op = _ustream.WriteAsync(Constants.BinaryData6, 0, Constants.BinaryData6.Length - 4);
                                    }
                                    else
                                    {
                                        op = _ustream.WriteAsync(Constants.BinaryData6, 0, Constants.BinaryData6.Length);
                                    }
                                    Task.WaitAll(op);
                                    remSize -= Constants.BinaryData6.Length;
                                }
                                else
                                {
                                    _ustream.Write(Constants.BinaryData6, 0, remSize);
                                    remSize -= remSize;
                                }
                            } while (remSize != 0);
                            break;
                        case EnumDataPattern.DATAPATTERN_BINARY7:
                            _ustream.Seek(0, SeekOrigin.Begin);
                            remSize = _allocedSize;
                            do
                            {
                                if (remSize > Constants.BinaryData7.Length)
                                {
                                    if (_ustream.Position % 512 == 0)
                                    {
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_BINARY7), 0, 4);
                                        op = _ustream.WriteAsync(Constants.BinaryData7, 0, Constants.BinaryData7.Length - 4);
                                    }
                                    else
                                    {
                                        op = _ustream.WriteAsync(Constants.BinaryData7, 0, Constants.BinaryData7.Length);
                                    }
                                    Task.WaitAll(op);
                                    remSize -= Constants.BinaryData7.Length;
                                }
                                else
                                {
                                    _ustream.Write(Constants.BinaryData7, 0, remSize);
                                    remSize -= remSize;
                                }
                            } while (remSize != 0);
                            break;
                        case EnumDataPattern.DATAPATTERN_BINARY8:
                            _ustream.Seek(0, SeekOrigin.Begin);
                            remSize = _allocedSize;
                            do
                            {
                                if (remSize > Constants.BinaryData8.Length)
                                {
                                    if (_ustream.Position % 512 == 0)
                                    {
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_BINARY8), 0, 4);
                                        op = _ustream.WriteAsync(Constants.BinaryData8, 0, Constants.BinaryData8.Length - 4);
                                    }
                                    else
                                    {
                                        op = _ustream.WriteAsync(Constants.BinaryData8, 0, Constants.BinaryData8.Length);
                                    }
                                    Task.WaitAll(op);
                                    remSize -= Constants.BinaryData8.Length;
                                }
                                else
                                {
                                    _ustream.Write(Constants.BinaryData8, 0, remSize);
                                    remSize -= remSize;
                                }
                            } while (remSize != 0);
                            break;
                        case EnumDataPattern.DATAPATTERN_BINARY9:
                            _ustream.Seek(0, SeekOrigin.Begin);
                            remSize = _allocedSize;
                            do
                            {
                                if (remSize > Constants.BinaryData9.Length)
                                {
                                    if (_ustream.Position % 512 == 0)
                                    {
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_BINARY9), 0, 4);
                                        op = _ustream.WriteAsync(Constants.BinaryData9, 0, Constants.BinaryData9.Length - 4);
                                    }
                                    else
                                    {
                                        op = _ustream.WriteAsync(Constants.BinaryData9, 0, Constants.BinaryData9.Length);
                                    }
                                    Task.WaitAll(op);
                                    remSize -= Constants.BinaryData9.Length;
                                }
                                else
                                {
                                    _ustream.Write(Constants.BinaryData9, 0, remSize);
                                    remSize -= remSize;
                                }
                            } while (remSize != 0);
                            break;
                        case EnumDataPattern.DATAPATTERN_BINARY10:
                            _ustream.Seek(0, SeekOrigin.Begin);
                            remSize = _allocedSize;
                            do
                            {
                                if (remSize > Constants.BinaryData10.Length)
                                {
                                    if (_ustream.Position % 512 == 0)
                                    {
                                        _ustream.Write(BitConverter.GetBytes((uint)EnumDataPattern.DATAPATTERN_BINARY10), 0, 4);
                                        op = _ustream.WriteAsync(Constants.BinaryData10, 0, Constants.BinaryData10.Length - 4);
                                    }
                                    else
                                    {
                                        op = _ustream.WriteAsync(Constants.BinaryData10, 0, Constants.BinaryData10.Length);
                                    }
                                    Task.WaitAll(op);
                                    remSize -= Constants.BinaryData10.Length;
                                }
                                else
                                {
                                    _ustream.Write(Constants.BinaryData10, 0, remSize);
                                    remSize -= remSize;
                                }
                            } while (remSize != 0);
                            break;
                    }

                }
            }
        }

        /// <summary>
        /// False when the block base was zero or unaligned, otherwise the result of the last
        /// MemAlloc call in the constructor.
        /// </summary>
        public bool Status
        {
            get
            {
                return _status;
            }
        }

        public int Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        /// <summary>
        /// Passes the process address, Size and 0 to FillMemory, so only the first Size bytes are
        /// covered. The list page and any bytes past Size are not touched, and the stream Position
        /// does not change.
        /// </summary>
        public void Clear()
        {
            MemoryWrapper.FillMemory((IntPtr)(long)_logAddr, (uint)_allocedSize, 0);
        }

        /// <summary>
        /// Returns the PRP1 and PRP2 addresses for a transfer of byteSize bytes from the start of
        /// the buffer and makes byteSize the transfer size. (0, 0) means the request is larger
        /// than the buffer.
        /// </summary>
        public unsafe (ulong, ulong) GetPrp(int byteSize)
        {
            // Ceiling division to pages: 5000 bytes needs 2, and 12288 needs 3.
            int req = ((byteSize % _pageSize) == 0) ? (byteSize / _pageSize) : ((byteSize / _pageSize) + 1);
            // Recorded only after the size check, so a request that is too large keeps the size
            // used by the fill and stamp methods.
            if (req > _sizeInPage)
                return (0, 0);
            _allocedSize = byteSize;
            ulong prp1 = 0;
            ulong prp2 = 0;

            // The block is page aligned, so PRP1 has zero offset and covers the full first page.
            prp1 = _phyAddr;
            // Two pages: PRP2 points straight at the second page. One page or fewer leaves PRP2 at
            // 0.
            if (req == 2)
            {
                prp2 = _phyAddr + (ulong)_pageSize;
            }
            // More than two pages: PRP2 points at the list page, whose entries name the pages from
            // the second onward.
            if (req > 2)
            {
                prp2 = _phyAddrPrp2;

                // Example: req 3 writes two entries, base + 4096 and base + 8192. At the maximum
                // of 513 pages, 512 entries × 8 bytes fill the list page exactly.
                int numOfpage = req - 1;
                // Entry i sits at byte i × 8 of the list page and holds the physical address of
                // page i + 1. The int product peaks at 512 × 4096 = 2097152, within range, and
                // entries past req - 1 keep whatever an earlier call wrote.
                for (int i = 0; i < numOfpage; i++)
                {
                    *(long*)((long)_logAddrPrp2 + (i * 8)) = (long)_phyAddr + ((i + 1) * _pageSize);
                }
            }
            // A request of 0 bytes gives req 0, so the call returns the base with PRP2 0 and sets
            // Size to 0.
            return (prp1, prp2);
        }
    }
}
