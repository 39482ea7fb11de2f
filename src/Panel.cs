/*
 * Models one access-control panel on top of PanelBase. It keeps the panel's PanelInfo and reloads
 * the panel's doors, inputs, outputs and readers from the database. It also totals the download
 * and firmware-upgrade work in its message queue and decides when status may be saved again.
 * Replacing Info moves the change-event subscriptions to the new object. Where old and new values
 * differ, it raises the same enabled and status notifications and reloads the lists that a live
 * change would. Messages pushed after the panel is marked Removed are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Represents a single 'access-control' panel in the system.
    /// </summary>
    public sealed class Panel : PanelBase<PanelInfo, NetworkInfo, BaseAcProtocolMessage>
    {
        /// <summary>
        /// Seconds between status saves when HasCamera is set, letting such panels save after 1
        /// second instead of 3.
        /// </summary>
        private const int SAVING_STATUS_PERIOD_SEC_WITH_CAMERA = 1;
        private const int SAVING_STATUS_PERIOD_SEC = 3;

        /// <summary>
        /// Hands both the panel info and the delegate for reading the network's info to PanelBase
        /// unchanged.
        /// </summary>
        internal Panel(PanelInfo pi, GetNetInfo<NetworkInfo> getNetInfo)
            : base(pi, getNetInfo)
        {
        }

        /// <summary>
        /// The object which holds the information about this panel.
        /// No: inputs, outputs, readers, and doors.
        /// </summary>
        public override PanelInfo Info
        {
            get { return pliInfo; }
            set
            {
                // Unhooks the handlers from the outgoing info, so events from a replaced object no
                // longer reach this panel.
                if (pliInfo != null)
                {
                    pliInfo.EnabledChanged -= OnEnabledChanged;
                    pliInfo.StatusChanged -= OnStatusChanged;
                }

                PanelInfo old = pliInfo;
                pliInfo = value;
                pliInfo.EnabledChanged += OnEnabledChanged;
                pliInfo.StatusChanged += OnStatusChanged;

                // On the first assignment there is no old value to compare, so no notifications
                // are raised and the hardware lists are not reloaded here.
                if (old != null)
                {
                    if (old.bEnabled != pliInfo.bEnabled)
                        OnEnabledChanged(pliInfo, new EventArgs());
                    // The old status goes into the event args, so handlers can compare it with the
                    // new one.
                    if (old.wStatus != pliInfo.wStatus)
                        OnStatusChanged(pliInfo, new EntityStatusChangedEventArgs(old.wStatus));
                    // A change in any of these three fields reloads all four hardware lists from
                    // the database.
                    if (old.wACType != pliInfo.wACType ||
                        old.wIODOBoardExist != pliInfo.wIODOBoardExist ||
                        old.bDoublePanel != pliInfo.bDoublePanel)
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
        /// Only settable from outside. Once true, Push discards every new message, so a removed
        /// panel gathers no queued work.
        /// </summary>
        internal bool Removed { private get; set; }

        internal override void Push(BaseAcProtocolMessage msg)
        {
            if (!Removed)
                base.Push(msg);
        }

        /// <summary>
        /// Reads all doors of the panel from the DB.
        /// </summary>
        public override void UpdateDoors()
        {
            // On a database error the exception is logged and the previous Doors list stays in
            // place. The other three Update methods behave the same way.
            try
            {
                Doors = DB.Instance.GetDoorsByPanel(pliInfo.ID);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        /// <summary>
        /// Reads all inputs of the panel from the DB.
        /// </summary>
        public override void UpdateInputs()
        {
            try
            {
                // Same pattern as UpdateDoors, keyed by the panel's ID.
                Inputs = DB.Instance.GetInputsByPanel(pliInfo.ID);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        /// <summary>
        /// Reads all readers of the panel from the DB.
        /// </summary>
        public override void UpdateReaders()
        {
            try
            {
                Readers = DB.Instance.GetReadersByPanel(pliInfo.ID);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        /// <summary>
        /// Reads all outputs of the panel from the DB.
        /// </summary>
        public override void UpdateOutputs()
        {
            try
            {
                Outputs = DB.Instance.GetOutputsByPanel(pliInfo.ID);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        /// <summary>
        /// Reads all messages from the 'Queue' and sum the quantities.
        /// </summary>
        internal override void CalculateMessages()
        {
            // The counters are zeroed and then rebuilt from the whole queue, so each call gives
            // totals for what is queued now rather than adding to earlier ones.
            UpgradeMessages = 0;
            TotalUpgradeMessages = 0;
            DownloadsNum = 0;
            lock (objQueueLock)
            {
                foreach (var msg in lstMessages)
                {
                    // A linked message counts as MessageNumber downloads and any other message
                    // counts as one. Example: one plain message plus a linked one with
                    // MessageNumber 5 gives DownloadsNum 6.
                    if (msg is LinkedMessage)
                    {
                        DownloadsNum += ((LinkedMessage)msg).MessageNumber;
                        // A firmware message also feeds the upgrade counters. Example:
                        // MessageNumber 4 and TotalMessageCount 10 add 4 to DownloadsNum and
                        // UpgradeMessages, and 10 to TotalUpgradeMessages.
                        if (msg is FirmwareProgrammingMessage)
                        {
                            TotalUpgradeMessages += ((FirmwareProgrammingMessage)msg).TotalMessageCount;
                            UpgradeMessages += ((FirmwareProgrammingMessage)msg).MessageNumber;
                        }
                    }
                    else
                        DownloadsNum++;
                }
            }
        }

        /// <summary>
        /// Flag, to talk to panel or not.
        /// </summary>
        public override bool SaveStatus
        {
            get
            {
                // Example: 2 seconds after the last save, a panel with HasCamera returns true (2
                // >= 1) while one without returns false (2 < 3). bSaveStatusImmediately makes it
                // true at any time.
                var timeLapse = (DateTime.Now - dLastSavingStatus);
                return bSaveStatusImmediately || timeLapse.TotalSeconds >= SAVING_STATUS_PERIOD_SEC 
                    || (HasCamera && timeLapse.TotalSeconds >= SAVING_STATUS_PERIOD_SEC_WITH_CAMERA);
            }
        }

        internal bool HasCamera { get; set; }

        internal bool CameraARecordingNow { get; set; }
        internal bool CameraBRecordingNow { get; set; }
    }
}
