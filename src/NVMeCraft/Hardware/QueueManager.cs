/*
 * Builds NVMe commands as raw 64-byte submission and 16-byte completion images and drives them
 * through a submission/completion queue pair. Command copies those bytes out of SQE/CQE streams,
 * exposes each field as a byte or bit slice read in host order through BitConverter, stamps submit
 * and complete times, and decodes status text. CommandLauncher.Start must run first to resolve the
 * queues and doorbells. SubmmitTailSqe then fills the tail slot and advances the submission
 * doorbell, while CompletionOneCommand moves the completion head past entries of the current
 * phase. Each of the two paths is serialized by its own lock.
 */
using System;
using Zalmetra.Core.Hardware;
using System.Runtime.InteropServices;
using NVMeCraft.DataStructure;
using System.Threading;
using System.Diagnostics;
using Zalmetra.Core.Utilities;
using System.Linq;
using System.IO;
using System.Text;
using static Zalmetra.Core.Utilities.Utils;

namespace NVMeCraft.Hardware
{
	/// <summary>
	/// Holds private copies of one submission and one completion entry, so field edits stay in
	/// these arrays until a Copy*To method writes them out.
	/// </summary>
	public class Command
	{
		private int _qid;
		private byte[] _sqe;
		private byte[] _cqe;

		private int _dataSize;
		private EnumDataPattern _dataPattern;
		private bool _addSectorNumber;
		
		private long _startTime;
		private long _endTime;
		/// <summary>
		/// Started at construction, so both time stamps are tick counts since the object was
		/// created.
		/// </summary>
		private Stopwatch _stopWatch;

		private bool _done;

		public Command()
		{
			_qid = 0;
			_done = false;
			_sqe = new byte[64];
			_cqe = new byte[16];
			_dataSize = 0;
			_startTime = 0;
			_endTime = 0;
			_stopWatch = Stopwatch.StartNew();
		}

		public Command(int qid,SQE sqe,CQE cqe)
		{
			_qid = qid;
			_done = false;
			_sqe = new byte[64];
			_cqe = new byte[16];
			_dataSize = 0;

			// Rewinding first makes the read take the entry from byte 0 wherever the stream was
			// left.
			sqe.ustream.Seek(0, System.IO.SeekOrigin.Begin);
			sqe.ustream.Read(_sqe, 0, 64);
			// Without data memory the size stays 0, which SubmmitTailSqe reads as needing no PRP
			// allocation; pattern and sector flag keep their defaults.
			if (sqe.DataMem == null)
			{
				_dataSize = 0;
			}
			else
			{
				_dataSize = sqe.DataMem.Size;
				_dataPattern = sqe.DataMem.DataPattern;
				_addSectorNumber = sqe.DataMem.AddSectorNumber;
			}

			cqe.ustream.Seek(0, System.IO.SeekOrigin.Begin);
			cqe.ustream.Read(_cqe, 0, 16);

			_startTime = 0;
			_endTime = 0;
			_stopWatch = Stopwatch.StartNew();
		}

		public int Qid { get => _qid; set => _qid = value; }
		public int DataSize
		{
			get => _dataSize;
			set
			{
				_dataSize = value;
			}
		}

		public EnumDataPattern DataPattern { get => _dataPattern; set => _dataPattern = value; }
		public bool AddSectorNumber { get => _addSectorNumber; set => _addSectorNumber = value; }
		public bool Done
		{
			get => _done;
			// Setting Done to either value stamps the end time first, so ElapsedTime measures up
			// to this call.
			set
			{
				Completed();
				_done = value;
			}
		}


		public void Submitted()
		{
			_startTime = _stopWatch.ElapsedTicks;
		}

		public void Completed()
		{
			_endTime = _stopWatch.ElapsedTicks;
		}

		public long ElapsedTime()
		{
			// Ticks are converted to nanoseconds; e.g. 250 ticks at a frequency of 10,000,000 give
			// 250 * 1e9 / 1e7 = 25,000 ns. A stamp that was never taken stays 0.
			return (_endTime - _startTime) * 1000000000 / Stopwatch.Frequency;
		}

		public string ElapsedTimeString()
		{
			return string.Format("{0}", (_endTime - _startTime) * 1000000000 / Stopwatch.Frequency);
		}

		/// <summary>
		/// Copies all 64 bytes, so the target must have room for a full entry.
		/// </summary>
		public void CopySqeTo(IntPtr pTarget)
		{
			Marshal.Copy(_sqe, 0, pTarget, _sqe.Length);
		}
		public void CopySqeFrom(IntPtr pSource)
		{
			Marshal.Copy(pSource, _sqe, 0, _sqe.Length);
		}
		public void CopyCqeTo(IntPtr pTarget)
		{
			Marshal.Copy(_cqe, 0, pTarget, _cqe.Length);
		}
		public void CopyCqeFrom(IntPtr pSource)
		{
			Marshal.Copy(pSource, _cqe, 0, _cqe.Length);
		}
		public byte[] SqeBytes
		{
			get => _sqe;
		}
		public uint SQE_CDW0
		{
			get => BitConverter.ToUInt32(_sqe.Skip(0).Take(4).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _sqe, 0, 4);
		}

		public uint SQE_OPC
		{
			// The opcode is byte 0 of dword 0; the setter copies only the lowest byte of value.
			get => _sqe.Skip(0).Take(1).ToArray()[0];
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _sqe, 0, 1);
		}

		public string OpCodeString
		{
			get
			{
				// Queue 0 decodes the opcode against the admin opcode set, and any other queue
				// against the I/O set.
				if (_qid == 0)
                {
					return (EnumHelper.GetDescription(((EnumAdminCdw0Opcode)SQE_OPC)));
				}
				else
                {
					return (EnumHelper.GetDescription(((EnumIoOpcode)SQE_OPC)));
				}
			}
		}


		public uint SQE_FUSE
		{
			// Bits 9:8 of dword 0; e.g. dword 0x00000102 gives (0x102 & 0x300) >> 8 = 1.
			get => (BitConverter.ToUInt32(_sqe.Skip(0).Take(4).ToArray(), 0) & 0x300) >> 8;
			set
			{
				// Read-modify-write: bits 9:8 are cleared and the shifted value ORed in, leaving
				// the rest of dword 0 unchanged.
				uint curr = BitConverter.ToUInt32(_sqe.Skip(0).Take(4).ToArray(), 0);
				var val = value << 8;
				Buffer.BlockCopy(BitConverter.GetBytes((curr & 0xfffffcff) | val), 0, _sqe, 0, 4);
			}
		}

		public uint SQE_PSDT
		{
			// Bits 15:14 of dword 0, written back by the same read-modify-write pattern as
			// SQE_FUSE.
			get => (BitConverter.ToUInt32(_sqe.Skip(0).Take(4).ToArray(), 0) & 0xc000) >> 14;
			set
			{
				uint curr = BitConverter.ToUInt32(_sqe.Skip(0).Take(4).ToArray(), 0);
				var val = value << 14;
				Buffer.BlockCopy(BitConverter.GetBytes((curr & 0xffff3fff) | val), 0, _sqe, 0, 4);
			}
		}

		public uint SQE_CID
		{
			// Bytes 2-3; the setter writes only the low two bytes of value.
			get => BitConverter.ToUInt16(_sqe.Skip(2).Take(2).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _sqe, 2, 2);
		}
		public uint SQE_NSID
		{
			get => BitConverter.ToUInt32(_sqe.Skip(4).Take(4).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _sqe, 4, 4);
		}
		public ulong SQE_RSVD
		{
			get => BitConverter.ToUInt64(_sqe.Skip(8).Take(8).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _sqe, 8, 8);
		}
		public ulong SQE_MPTR
		{
			get => BitConverter.ToUInt64(_sqe.Skip(16).Take(8).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _sqe, 16, 8);
		}
		public ulong SQE_PRP1
		{
			get => BitConverter.ToUInt64(_sqe.Skip(24).Take(8).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _sqe, 24, 8);
		}
		public ulong SQE_PRP2
		{
			get => BitConverter.ToUInt64(_sqe.Skip(32).Take(8).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _sqe, 32, 8);
		}
		/// <summary>
		/// Command dwords 10 through 15 take bytes 40 to 63 in 4-byte steps.
		/// </summary>
		public uint SQE_CDW10
		{
			get => BitConverter.ToUInt32(_sqe.Skip(40).Take(4).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _sqe, 40, 4);
		}
		public uint SQE_CDW11
		{
			get => BitConverter.ToUInt32(_sqe.Skip(44).Take(4).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _sqe, 44, 4);
		}
		public uint SQE_CDW12
		{
			get => BitConverter.ToUInt32(_sqe.Skip(48).Take(4).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _sqe, 48, 4);
		}
		public uint SQE_CDW13
		{
			get => BitConverter.ToUInt32(_sqe.Skip(52).Take(4).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _sqe, 52, 4);
		}
		public uint SQE_CDW14
		{
			get => BitConverter.ToUInt32(_sqe.Skip(56).Take(4).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _sqe, 56, 4);
		}
		public uint SQE_CDW15
		{
			get => BitConverter.ToUInt32(_sqe.Skip(60).Take(4).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _sqe, 60, 4);
		}
		public uint CQE_DW0
		{
			get => BitConverter.ToUInt32(_cqe.Skip(0).Take(4).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _cqe, 0, 4);
		}
		public uint CQE_DW1
		{
			get => BitConverter.ToUInt32(_cqe.Skip(4).Take(4).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _cqe, 4, 4);
		}
		public uint CQE_DW2
		{
			get => BitConverter.ToUInt32(_cqe.Skip(8).Take(4).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _cqe, 8, 4);
		}
		public uint CQE_DW3
		{
			get => BitConverter.ToUInt32(_cqe.Skip(12).Take(4).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _cqe, 12, 4);
		}
		/// <summary>
		/// Bytes 10-11, the upper half of DW2; SQHD is the lower half at bytes 8-9.
		/// </summary>
		public uint CQE_SQID
		{
			get => BitConverter.ToUInt16(_cqe.Skip(10).Take(2).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _cqe, 10, 2);
		}
		public uint CQE_SQHD
		{
			get => BitConverter.ToUInt16(_cqe.Skip(8).Take(2).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _cqe, 8, 2);
		}
		/// <summary>
		/// Bytes 12-13, the lower half of DW3; the phase tag and status fill the upper half.
		/// </summary>
		public uint CQE_CID
		{
			get => BitConverter.ToUInt16(_cqe.Skip(12).Take(2).ToArray(), 0);
			set => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, _cqe, 12, 2);
		}
		public uint CQE_P
		{
			// The phase tag is bit 16 of DW3.
			get => (BitConverter.ToUInt32(_cqe.Skip(12).Take(4).ToArray(), 0) & 0x00010000) >> 16;
			set
			{
				uint curr = BitConverter.ToUInt32(_cqe.Skip(12).Take(4).ToArray(), 0);
				var val = value << 16;
				Buffer.BlockCopy(BitConverter.GetBytes((curr & 0xfffeffff) | val), 0, _cqe, 12, 4);
			}
		}
		public uint CQE_SF
		{
			// Bits 31:17 of DW3 as one value; the SC, SCT, CRD, M and DNR properties below are
			// slices of it.
			get => (BitConverter.ToUInt32(_cqe.Skip(12).Take(4).ToArray(), 0) & 0xfffe0000) >> 17;
			set
			{
				uint curr = BitConverter.ToUInt32(_cqe.Skip(12).Take(4).ToArray(), 0);
				var val = value << 17;
				Buffer.BlockCopy(BitConverter.GetBytes((curr & 0x0001ffff) | val), 0, _cqe, 12, 4);
			}
		}
		public uint CQE_SF_SC
		{
			// Status code is bits 24:17; e.g. DW3 0x00040000 gives (0x40000 & 0x1fe0000) >> 17 =
			// 2.
			get => (BitConverter.ToUInt32(_cqe.Skip(12).Take(4).ToArray(), 0) & 0x01fe0000) >> 17;
			set
			{
				uint curr = BitConverter.ToUInt32(_cqe.Skip(12).Take(4).ToArray(), 0);
				var val = value << 17;
				Buffer.BlockCopy(BitConverter.GetBytes((curr & 0xfe01ffff) | val), 0, _cqe, 12, 4);
			}
		}
		public uint CQE_SF_SCT
		{
			// Status code type is bits 27:25 of DW3.
			get => (BitConverter.ToUInt32(_cqe.Skip(12).Take(4).ToArray(), 0) & 0x0e000000) >> 25;
			set
			{
				uint curr = BitConverter.ToUInt32(_cqe.Skip(12).Take(4).ToArray(), 0);
				var val = value << 25;
				Buffer.BlockCopy(BitConverter.GetBytes((curr & 0xf1ffffff) | val), 0, _cqe, 12, 4);
			}
		}
		public uint CQE_SF_CRD
		{
			// Bits 29:28 of DW3, followed by M at bit 30 and DNR at bit 31 below.
			get => (BitConverter.ToUInt32(_cqe.Skip(12).Take(4).ToArray(), 0) & 0x30000000) >> 28;
			set
			{
				uint curr = BitConverter.ToUInt32(_cqe.Skip(12).Take(4).ToArray(), 0);
				var val = value << 28;
				Buffer.BlockCopy(BitConverter.GetBytes((curr & 0xcfffffff) | val), 0, _cqe, 12, 4);
			}
		}
		public uint CQE_SF_M
		{
			get => (BitConverter.ToUInt32(_cqe.Skip(12).Take(4).ToArray(), 0) & 0x40000000) >> 30;
			set
			{
				uint curr = BitConverter.ToUInt32(_cqe.Skip(12).Take(4).ToArray(), 0);
				var val = value << 30;
				Buffer.BlockCopy(BitConverter.GetBytes((curr & 0xbfffffff) | val), 0, _cqe, 12, 4);
			}
		}
		public uint CQE_SF_DNR
		{
			get => (BitConverter.ToUInt32(_cqe.Skip(12).Take(4).ToArray(), 0) & 0x80000000) >> 31;
			set
			{
				uint curr = BitConverter.ToUInt32(_cqe.Skip(12).Take(4).ToArray(), 0);
				var val = value << 31;
				Buffer.BlockCopy(BitConverter.GetBytes((curr & 0x7fffffff) | val), 0, _cqe, 12, 4);
			}
		}

		public string StatusString
		{
			// Delegates to DecodeStatus with this command's four completion dwords.
			get => DecodeStatus(CQE_DW0, CQE_DW1, CQE_DW2, CQE_DW3);
		}

		/// <summary>
		/// Decodes the status of a completion given as its four dwords; CQE.StatusString shares it.
		/// Only generic and command-specific status types produce text; every other type yields an
		/// empty string.
		/// </summary>
		public static string DecodeStatus(uint dw0, uint dw1, uint dw2, uint dw3)
		{
			StringBuilder sb = new StringBuilder();
			// The type and code come from the same dw3 slices as CQE_SF_SCT and CQE_SF_SC.
			switch ((EnumSct)((dw3 & 0x0e000000) >> 25))
			{
				case EnumSct.GENERIC_COMMAND_STATUS:
					EnumGenericStatusCode enumgenericstatus = (EnumGenericStatusCode)((dw3 & 0x01fe0000) >> 17);
					sb.Append(string.Format("{0}", GetEnumDescription(enumgenericstatus)));
					break;
				case EnumSct.COMMAND_SPECIFIC_STATUS:
					EnumCommandSpecificStatusCode enumcommandspecific = (EnumCommandSpecificStatusCode)((dw3 & 0x01fe0000) >> 17);
					sb.Append(string.Format("{0}", GetEnumDescription(enumcommandspecific)));
					break;
				case EnumSct.MEDIADATA_INTEGRITY_ERRORS:
					break;
				case EnumSct.PATH_RELATED_STATUS:
					break;
				case (EnumSct)4:
					break;
				case (EnumSct)5:
					break;
				case (EnumSct)6:
					break;
				case EnumSct.VENDOR_SPECIFIC:
					break;

			}
			// An all-zero completion yields an empty string even though type 0 with code 0 already
			// produced text above.
			if ((dw0 == 0) && (dw1 == 0) && (dw2 == 0) && (dw3 == 0))
			{
				return "";
			}
			else
			{
				return sb.ToString();
			}
		}
		

	}

	/// <summary>
	/// Submits commands on one submission queue and reaps completions on its paired completion
	/// queue, using the doorbell values as the ring indices.
	/// </summary>
	public class CommandLauncher
	{

		/// <summary>
		/// Separate locks let one submit and one completion run at the same time while each path
		/// stays serialized.
		/// </summary>
		private readonly object lockSubmmition = new object();
		private readonly object lockCompletion = new object();

		public NVMeDevice _dev;
		public int _sQId;
		public int _cQId;

		public SubmissionQueue _sQ;
		private CompletionQueue _cQ;
		public Doorbell _sQDbell;
		private Doorbell _cQDbell;

		/// <summary>
		/// Set to 1000 by Start and otherwise only exposed through Timeout.
		/// </summary>
		private long _timeout;
		private Stopwatch sw;

		public CommandLauncher()
		{

		}

		/// <summary>
		/// Binds the launcher to its submission queue, the completion queue that queue names, and
		/// both doorbells, and points that queue's consumer at this submission queue. If the
		/// completion queue is not found it returns before the doorbells and timeout are set.
		/// </summary>
		public void Start()
		{

			_dev.SubmissionQueues.TryGetValue(_sQId, out _sQ);
			// _sQId must already be registered, and the completion queue id always comes from that
			// queue, replacing any _cQId set earlier.
			_cQId = _sQ.AssociatedCqid;
			_dev.CompletionQueues.TryGetValue(_cQId, out _cQ);

			//
			//Fetch Associated Doorbells
			//

			if (_cQ == null)
			{
				return;
			}

			_sQDbell = _dev.doorbells.SQDoorbells.Find(
				delegate (Doorbell db)
				{
					return db.QId == _sQId;
				}
				);

			_cQDbell = _dev.doorbells.CQDoorbells.Find(
				delegate (Doorbell db)
				{
					return db.QId == _cQId;
				}
				);

			// The completion queue's consumer follows the submission queue that completes on it.
			_cQ.completionConcumer._sQId = _sQId;
			_cQ.completionConcumer._sQDbell = _sQDbell;

			//
			//Set Timeout
			//

			_timeout = 1000;
		}

		public long Timeout { get => _timeout; set => _timeout = value; }


		//
		//  When submitting a command, we consider and verify cq<->sq coherence
		//

		public bool SubmmitTailSqe()
		{
			bool result = true;
			lock (lockSubmmition)
			{
				//
				//Calculate submission queue head index from completion queue sqhd entry
				//
				int cq_head = (int)_cQDbell.Value;
				// The latest completion slot is the one before the head, wrapping; e.g. head 0 in
				// a 16-entry queue gives 15.
				int cq_last = cq_head == 0 ? _cQ.QSize - 1 : cq_head - 1;
				// Rejects a completion doorbell above QSize or one that becomes negative when cast
				// to int.
				if ((cq_last >= _cQ.QSize) || (cq_last < 0))
				{
					return false;
				}

				// That completion's SQ head pointer is taken as how far the controller has
				// consumed the submission ring.
				int sq_head = (int)_cQ.QueueEntries[cq_last].SQHP;

				//
				//Add command to submission queue
				//
				int sq_sqtail = (int)_sQDbell.Value;
				// The tail wraps to 0 after the last slot, and a tail equal to the head means
				// full, so one slot always stays empty; e.g. QSize 8, tail 7, head 0 is full.
				int sq_tail = sq_sqtail == _sQ.QSize - 1 ? 0 : sq_sqtail + 1;
				if (sq_tail == sq_head)
				{
					result = false;
					return result;
				}

				// Only the doorbell moves, so whatever the slot already holds is what gets
				// submitted.
				_sQDbell.Value = (uint)sq_tail;
			}
			return result;

		}

		public bool SubmmitTailSqe(Command cmd)
		{
			// Takes the same lock as the other overload; the finally block releases it on the
			// early returns too.
			Monitor.Enter(lockSubmmition);
			try
			{
				//
				//Calculate submission queue head index from completion queue sqhd entry
				//

				int cq_head = (int)_cQDbell.Value;
				int cq_last = cq_head == 0 ? _cQ.QSize - 1 : cq_head - 1;
				if ((cq_last >= _cQ.QSize) || (cq_last < 0))
				{
					return false;
				}

				int sq_head = (int)_cQ.QueueEntries[cq_last].SQHP;

				//
				//Add command to submission queue
				//
				int sq_sqtail = (int)_sQDbell.Value;
				int sq_tail = sq_sqtail == _sQ.QSize - 1 ? 0 : sq_sqtail + 1;
				if (sq_tail == sq_head)
				{
					return false;
				}

				// The entry is written at the current tail before the doorbell moves past it.
				SQE sqe = _sQ.QueueEntries[sq_sqtail];
				sqe.Clear();
				sqe.Update(cmd.SqeBytes);

				// The CID becomes the slot index, replacing any CID in the command bytes, so
				// CompletionConsumer.GetAssociatedSqe can match a completion's CID to this slot.
				sqe.CID = (uint)sq_sqtail ;

				// Pool memory is allocated only for a nonzero size, and DataPhyAddress takes the
				// entry's PRP1 as it stands after DataMem is assigned.
				if(cmd.DataSize != 0)
				{
					sqe.DataMem = _dev.memoryPool.GetPrp(cmd.DataSize);
					sqe.DataType = 2;
					sqe.DataPhyAddress = sqe.PRP1;
					sqe.DataSize = (uint)cmd.DataSize;
				}

				_sQDbell.Value = (uint)sq_tail;
				_sQ.QueueEntries[sq_sqtail].Submitted();
			}
			finally
			{
				Monitor.Exit(lockSubmmition);
			}
			return true;
		}


		//
		//When completing a command
		//

		public bool CompletionOneCommand()
		{

			lock (lockCompletion)
			{
				// Completions are reaped only while INTMS reads nonzero; otherwise the head is
				// left alone and false returned.
				if (IsBusy())
				{

					int cq_head = (int)_cQDbell.Value;
					CQE cqe = _cQ.QueueEntries[cq_head];

					//
					//fixes the difference between Completion Cycle & read cqe cycle
					//

					int begin_phase = (int)cqe.P;
					// Steps forward from the head, wrapping at QSize, while entries keep the head
					// entry's phase and their SQ head differs from the submission tail; e.g. head
					// 3 with phase 1 at slots 4 and 5 and phase 0 at 6 stops at 6.
					do
					{
						cq_head++;
						if (cq_head == _cQ.QSize) { cq_head = 0; }
						cqe = _cQ.QueueEntries[cq_head];

					} while (((int)cqe.P == begin_phase) && (cqe.SQHP != _sQDbell.Value));


					_cQDbell.Value = (uint)cq_head;
					// Writing 1 to INTMC clears the mask bit for interrupt vector 0 in the NVMe
					// register layout, the register IsBusy reads through INTMS.
					_dev.controllerRegs.INTMC.val = 1;
				}
				else
				{
					return false;
				}
			}
			return true;
		}

		private bool IsBusy()
		{
			// The same test as CompletionConsumer.IsBusy: any nonzero INTMS value counts as busy.
			if (_dev.controllerRegs.INTMS.val != 0)
			{
				return true;
			}
			return false;
		}
	}
}
