/*
 * Binds one completion queue of an NVMeDevice to its own doorbell and to the doorbell of the
 * submission queue that completes on it, then enables timCompletion. CommandLauncher.Start fills
 * _sQId, and Start here looks up the submission doorbell from that id. GetAssociatedSqe maps a
 * completion entry back to the submission entry it answers.
 */
using NVMeCraft.DataStructure;
using System;
using Zalmetra.Core.Utilities;
using Zalmetra.Core.Hardware;
using System.Timers;
using static Zalmetra.Core.Utilities.Utils;

namespace NVMeCraft.Hardware
{
	public class CompletionConsumer : IDisposable
	{
		public NVMeDevice _dev;
		public int _sQId;
		public int _cQId;
		public CompletionQueue _cQ;
		public Doorbell _sQDbell;
		public Doorbell _cQDbell;
		public System.Timers.Timer timCompletion;

		public bool _status;

		private bool disposed = false;

		public CompletionConsumer()
		{

		}

		public void Start()
		{

			// TryGetValue leaves _cQ null for an unregistered _cQId, which the check below
			// catches.
			_dev.CompletionQueues.TryGetValue(_cQId, out _cQ);

			//
			//Fetch Associated Doorbells
			//

			if (_cQ == null)
			{
				// With no queue, the doorbells and _status are left as they were and the timer is
				// not enabled.
				return;
			}

			_cQDbell = _dev.doorbells.CQDoorbells.Find(
				delegate (Doorbell db)
				{
					return db.QId == _cQId;
				}
				);

			// _sQId is the submission queue that completes here, set by its launcher's Start.
			_sQDbell = _dev.doorbells.SQDoorbells.Find(
				delegate (Doorbell db)
				{
					return db.QId == _sQId;
				}
				);


			_status = true;
			timCompletion.Enabled = true;
		}

		public void Stop()
		{
			_status = false;
			Wait(10);
			timCompletion.Stop();
		}


		public bool IsBusy()
		{
			// Any nonzero INTMS value counts as busy.
			if (_dev.controllerRegs.INTMS.val != 0)
			{
				return true;
			}

			return false;
		}

		public SQE GetAssociatedSqe(CQE _cqe)
		{

			SubmissionQueue sq = null;

			_dev.SubmissionQueues.TryGetValue((int)_cqe.SQID, out sq);
			if (sq == null) { return null; }

			// The search starts one slot before the reported SQ head and wraps; e.g. SQHP 0 with
			// QSize 8 starts at 7.
			int start = (int)_cqe.SQHP;
			int i = start - 1;
			if (i < 0)
			{
				i = sq.QSize - 1;
			}

			SQE sqe = null;

			while (true)
			{
				// The loop ends after a full wrap back to SQHP, so that slot itself is never
				// checked.
				if (i == start)
				{
					break;
				}

				sqe = sq.QueueEntries[i];
				if (_cqe.CID == sqe.CID)
				{
					break;
				}

				//try former one
				i--;
				if (i < 0)
				{
					i = sq.QSize - 1;
				}
			}

			// Null only when nothing was checked, as in a one-entry queue; otherwise the matching
			// entry or the last one visited.
			return sqe;
		}
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				//Do nothing for now
			}
			// The timer is disabled on every call, including repeat disposes.
			timCompletion.Enabled = false;

			this.disposed = true;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

}
