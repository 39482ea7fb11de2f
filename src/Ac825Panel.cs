/*
 * Ac825Panel adapts the generic panel base to one protocol. Setting Info moves its enabled and
 * status event subscriptions to the new object, replays any differences from the old one, and
 * reloads the doors, inputs, outputs and readers from the database when the type or double-panel
 * flag changes. It also gives queued messages a retry count, tallies the queue for progress
 * counters, and decides when panel status is worth saving.
 */
using System;
using System.Linq;

using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace Brarenix.Musketeer.Server
{
	internal sealed class Ac825Panel : PanelBase<Ac825PanelInfo, Ac825NetworkInfo, BaseAc825ProtocolMessage>
	{
		internal Ac825Panel(Ac825PanelInfo pi, GetNetInfo<Ac825NetworkInfo> getNetInfo)
			: base(pi, getNetInfo)
		{
		}


		public override Ac825PanelInfo Info
		{
			get
			{
				return pliInfo;
			}
			set
			{
				// Detach from the old info first so it no longer raises events into this panel.
				if (pliInfo != null)
				{
					pliInfo.EnabledChanged -= OnEnabledChanged;
					pliInfo.StatusChanged -= new System.EventHandler<Brarenix.Musketeer.Shared.ACEntities.EntityStatusChangedEventArgs>(this.OnStatusChanged);
				}
				var prev = pliInfo;
				pliInfo = value;
				var current = pliInfo;
				// A null value throws here, because the handlers are attached without a null
				// check.
				pliInfo.EnabledChanged += new EventHandler<EventArgs>(OnEnabledChanged);
				pliInfo.StatusChanged += new System.EventHandler<Brarenix.Musketeer.Shared.ACEntities.EntityStatusChangedEventArgs>(this.OnStatusChanged);

				// On the first assignment there is nothing to compare, so no change handlers run
				// and nothing is reloaded.
				if (prev != null)
				{
					if (prev.bEnabled != current.bEnabled)
						OnEnabledChanged(pliInfo, new EventArgs());

					if (prev.wStatus != current.wStatus)
						OnStatusChanged(pliInfo, new EntityStatusChangedEventArgs(prev.wStatus));

					if (prev.wACType != current.wACType || prev.bDoublePanel != current.bDoublePanel)
					{
						UpdateDoors();
						UpdateInputs();
						UpdateOutputs();
						UpdateReaders();
					}
				}
			}
		}

		/// <summary>
		/// Indicates whether we should try to save panel status to the database.
		/// Since this is a slow operation, we don't save the status each time we
		/// receive an update.
		/// </summary>
		public override bool SaveStatus
		{
			get
			{
				// The 60-second throttle means a status seen 59 seconds after the last save is
				// skipped unless the immediate flag is set.
				TimeSpan span = DateTime.Now - dLastSavingStatus;
				return bSaveStatusImmediately || span.TotalSeconds >= SAVING_STATUS_PERIOD_SEC;
			}
		}

		private const int SAVING_STATUS_PERIOD_SEC = 60;
		private const int SKIP_AFTER_ENTER_BOOT = 20;
		private const int POSSIBLE_TIMEOUTS = 3;

		private bool needReconnect = false;

		public bool NeedReconnect
		{
			get { return needReconnect; }
			set { needReconnect = value; }
		}


		private bool bootOnly = false;

		public bool BootOnly
		{
			get
			{
				return bootOnly;
			}
			set
			{
				bootOnly = value;
			}
		}
		
		internal override void Push(BaseAc825ProtocolMessage msg)
		{
			// FirmwareProgrammingMessage instances keep their own PossibleTimeouts value, and
			// every other message gets 3.
			if (!(msg is FirmwareProgrammingMessage))
				msg.PossibleTimeouts = POSSIBLE_TIMEOUTS;

			base.Push(msg);
		}
		
		internal override void MassPush(BaseAc825ProtocolMessage[] msgs)
		{
			// This applies the same rule as Push to each message before the batch is queued.
			foreach (BaseAc825ProtocolMessage msg in msgs.Where((msg) => !(msg is FirmwareProgrammingMessage)))
				msg.PossibleTimeouts = POSSIBLE_TIMEOUTS;

			base.MassPush(msgs);
		}
		
		public override void UpdateDoors()
		{
			try
			{
				// Database errors are logged and swallowed, which leaves the previous Doors value
				// in place; the other three reload methods behave the same way.
				Doors = DB.Instance.GetDoorsByPanel(pliInfo.ID);
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
		}

		public override void UpdateInputs()
		{
			try
			{
				Inputs = DB.Instance.GetInputsByPanel(pliInfo.ID);
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
		}

		public override void UpdateReaders()
		{
			try
			{
				Readers = DB.Instance.GetReadersByPanel(pliInfo.ID);
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
		}

		public override void UpdateOutputs()
		{
			try
			{
				Outputs = DB.Instance.GetOutputsByPanel(pliInfo.ID);
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
		}
		
		internal override void CalculateMessages()
		{
			UpgradeMessages = 0;
			TotalUpgradeMessages = 0;
			DownloadsNum = 0;

			lock (objQueueLock)
			{
				// A LinkedMessage counts as its MessageNumber and any other message counts as one.
				// For example, one linked message numbered 5 plus two plain ones gives
				// DownloadsNum 7.
				foreach (BaseAc825ProtocolMessage msg in lstMessages)
				{
					if (msg is LinkedMessage)
					{
						DownloadsNum += (msg as LinkedMessage).MessageNumber;
						if (msg is FirmwareProgrammingMessage)
						{
							TotalUpgradeMessages += (msg as FirmwareProgrammingMessage).TotalMessageCount;
							UpgradeMessages += (msg as FirmwareProgrammingMessage).MessageNumber;
						}
					}
					else
						DownloadsNum++;
				}
			}
		}

		internal void SetSkipAfterEnterBoot()
		{
			// In boot-only mode, neither the skip count nor the reconnect flag is set.
			if (!bootOnly)
			{
				iSkip = SKIP_AFTER_ENTER_BOOT;
				NeedReconnect = true;
			}
		}

		internal override void SetSkipAfterFirmwareUpdate()
		{
			base.SetSkipAfterFirmwareUpdate();

			NeedReconnect = true;
		}
		
		internal bool NeedSaveStatus(byte[] arr)
		{
			// This returns true if the save period has elapsed, nothing has been saved yet, or the
			// bytes differ in length or content from the last save.
			return ((SaveStatus || LastSavedStatus == null) || ByteBuffer.CompareArrays(LastSavedStatus, arr) == false);
		}
	}
}
