/*
 * Wraps an operation request from a client, together with the sender and event arguments that
 * raised it, into a BaseMessage whose Priority is set once in the constructor from the operation
 * kind. The three values sit in readonly fields behind getters only, so a message cannot change
 * after it is built. ToString gives the runtime class name followed by the operation, for example
 * "BaseClientMessage BackupNow".
 */
using System;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Holds data for message of operations got from client
    /// </summary>
    internal sealed class BaseClientMessage : BaseMessage
    {
        /// <summary>
        /// Stored exactly as passed, null included; the constructor performs no checks on any of
        /// its arguments.
        /// </summary>
        private readonly object objSender;
        private readonly EventArgs evaArgs;
        private readonly ServerOperation oprOperation;

        public object Sender { get { return objSender; } }
        public EventArgs Args { get { return evaArgs; } }
        public ServerOperation Operation { get { return oprOperation; } }

        public BaseClientMessage(object sender, EventArgs args, ServerOperation opr)
        {
            objSender = sender;
            evaArgs = args;
            oprOperation = opr;

            // Maps the operation to a Priority value. FullStop alone gets 0, and the database and
            // service operations get 1. PanelManualOperation gets 10, and modem and HLX commands
            // get 30. EntitiesChanged gets 40 and time and date requests 45. Panel and device
            // updates get 50, user-status queries and inserted records 60, and status, download
            // and upload changes 100. An operation with no case here is never assigned a Priority
            // by this constructor, so it keeps whatever value it already holds.
            switch (oprOperation)
            {
                case ServerOperation.FullStop:
                    Priority = 0;
                    break;
                case ServerOperation.ImportEarlierDBAS525:
                case ServerOperation.ImportEarlierDBAxTraxNG:
                case ServerOperation.BackupNow:
                case ServerOperation.ImportNow:
                case ServerOperation.ClearNow:
                case ServerOperation.RestartNow:
                case ServerOperation.LanguageChanged:
                case ServerOperation.WatchdogMessage:
                case ServerOperation.MassManualOperation:
                case ServerOperation.ShrinkNow:
                case ServerOperation.ExportNow:
                case ServerOperation.CopyDB:
                case ServerOperation.IniSettingsChanged:
                case ServerOperation.TKRestartSyncronization:
                    Priority = 1;
                    break;
                case ServerOperation.PanelManualOperation: Priority = 10; break;
                case ServerOperation.ModemInitialize:
                case ServerOperation.ModemConnect:
                case ServerOperation.ModemDisconnect:
                case ServerOperation.HikVisionCommand:
                case ServerOperation.HlxRequest:
                case ServerOperation.HlxUpdate:
                case ServerOperation.HlxRemotePCActivation:
                case ServerOperation.StartSearchHlx:
                case ServerOperation.StartReceiveEventsHlx:
                case ServerOperation.StartFirmwareUpgradeHlx:
                case ServerOperation.HlxSystemStatusUpdate:
                case ServerOperation.HlxCommand:
                case ServerOperation.FirmwareUpdate:
                case ServerOperation.HlxRestoreDefaultSettings:
                    Priority = 30;
                    break;
                // These get 45 even though their case comes before EntitiesChanged at 40, so the
                // cases are not listed in ascending Priority order; compare the numbers, not the
                // positions, when adding an operation.
                case ServerOperation.RequestTimeDate:
                case ServerOperation.UpdateTimeDate:
                    Priority = 45;
                    break;
                case ServerOperation.EntitiesChanged:
                    Priority = 40;
                    break;
                case ServerOperation.PanelTest:
                case ServerOperation.StartFindPanel:
                case ServerOperation.StopFindPanel:
                case ServerOperation.DoorsUpdated:
                case ServerOperation.ReadersUpdated:
                case ServerOperation.OutputsUpdated:
                case ServerOperation.CamerasUpdated:
                case ServerOperation.InputsUpdated:
                case ServerOperation.BackupUpdated:
                case ServerOperation.VitraxServerInserted:
                case ServerOperation.VitraxServerDeleted:
                case ServerOperation.VitraxServerUpdated:
                case ServerOperation.LinkChanged:
				case ServerOperation.HaspChanged:
                    Priority = 50;
                    break;
                case ServerOperation.RequestUserStatus:
                case ServerOperation.ResetCounter:
                case ServerOperation.AntipassUpdated:
                case ServerOperation.AlarmUpdated:
                case ServerOperation.EventInserted:
                case ServerOperation.MessageInserted:
                    Priority = 60;
                    break;
                case ServerOperation.StatusChanged:
                case ServerOperation.ClearEvents:
                case ServerOperation.DownloadInserted:
                case ServerOperation.FullUploadInitialized:
                case ServerOperation.SnapshotAdded:
				case ServerOperation.TKStatusChanged:
					Priority = 100;
                    break;
            }
        }

        /// <summary>
        /// Uses the enum member name, so an operation value with no named member prints as its
        /// number instead.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + " " + Operation;
        }
    }
}
