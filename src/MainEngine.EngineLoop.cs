/*
 * Runs the server engine's single dispatch loop, which takes queued messages one at a time and
 * passes each to a typed handler. Before the loop starts, video servers and cameras are loaded,
 * but only if the database reports that it has started. After that the thread sleeps on areReactor
 * until signalled, stops when bEngineWorks is false, and otherwise drains lstMessages through Pop.
 * Each message is routed first by its message class (client, panel network, video or Hlx network)
 * and then by its Operation value. Producers share lstMessages, areReactor and bEngineWorks with
 * this loop: a message counts only once it is in the list and the handle has been signalled, and
 * shutdown needs bEngineWorks cleared before the signal.
 */
#region using

using System;
using System.Threading;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.RILShared;
using ACCSInterface = Brarenix.Musketeer.Shared.ACCSInterface;
using VitraxLib = Brarenix.Musketeer.Shared.VitraxLib;
using HikVisionLib = Brarenix.Musketeer.Shared.HikVisionLib;
using DahuaCamera = Brarenix.Musketeer.Shared.DahuaCamera;

#endregion using

namespace Brarenix.Musketeer.Server
{
#pragma warning disable 282
    internal sealed partial class MainEngine
    {

        #region Engine Methods

        /// <summary>
        /// Blocks the calling thread until shutdown, so it has to run on a thread of its own. It
        /// returns only from the bEngineWorks check, because every exception inside is logged and
        /// swallowed.
        /// </summary>
        void EngineLoop()
        {
            // Startup loading has its own try block, so a failure here is logged and the dispatch
            // loop still starts.
            try
            {
                // If the database has not started yet, no video servers or cameras are loaded, and
                // this method never tries again.
                if (DB.Instance.Started)
                {
                    // All three loads share one try block, so an exception thrown by an earlier
                    // call skips the calls after it. For example, a failure while updating the
                    // video servers means neither camera family is loaded.
                    UpdateVitraxServers();
                    UpdateHikVisionCameras();
                    LoadDahuaCamera();
                }
            }
            catch (Exception ex)
            {
                // Logging is the only response, and the engine carries on into the loop without
                // the video devices that failed to load.
                RILCommonDebug.ErrorLog(ex);
            }
            // The loop has no exit condition of its own; the only way out is the return taken when
            // bEngineWorks is false after a wake-up.
            while (true)
            {
                // This outer try covers the wait, the shutdown check and the Count test. A failure
                // in any of them is logged below, and the loop then goes back to waiting.
                try
                {
                    // For Debug (fixes a problem of debugger crash when break during a continuously filed loop)
                    Thread.Sleep(0);

                    // Wait for messages in your queue
                    areReactor.WaitOne();

                    // If the queue was triggered to end its loop
                    if (!bEngineWorks)
                        return;

                    // Standard messages handling
                    while (lstMessages.Count > 0)
                    {
                        // Each message gets its own try block, so a handler that throws, or a cast
                        // that fails, affects only that message. The rest of the queue is still
                        // drained in the same pass, and the failed message is not dispatched again
                        // here.
                        try
                        {
                            // Get next message and analyze it
                            var msg = Pop();
                            // The start time is taken before the null check, so a null message is
                            // still timed and can still reach the slow-message log below.
                            var tsBefore = DateTime.Now;
                            // When Pop yields null, no handler runs and control goes straight to
                            // the timing check.
                            if (msg != null)
                            {
                                // Measures how long the message waited in the queue, counted from
                                // its Created time. For example, a message created at 10:00:00.000
                                // and popped at 10:00:02.500 gives 2.5 seconds.
                                var tsTimeDif = DateTime.Now - msg.Created;
                                // Logs when any of three conditions holds: queue logging is
                                // switched on, the message waited longer than
                                // TIMEOUT_BEFORE_INCREASE_PRIORITY, or more than MESSAGES_TO_PAUSE
                                // messages are still queued. The count is read after this message
                                // was popped.
                                if (bLogQueue || tsTimeDif > TIMEOUT_BEFORE_INCREASE_PRIORITY || lstMessages.Count > MESSAGES_TO_PAUSE)
                                    RILCommonDebug.DBG($"EngineLoop {msg} | {tsTimeDif} | {lstMessages.Count}", false);
                                // The class checks run in this order and only the first match is
                                // dispatched. A message that matches none of the four base classes
                                // is dropped without a log entry.
                                if (msg is BaseClientMessage)
                                {
                                    // Client messages are switched on ServerOperation. An
                                    // operation with no case here does nothing and produces no log
                                    // entry.
                                    var cli = (BaseClientMessage)msg;
                                    switch (cli.Operation)
                                    {
                                        // Each case casts Args to the type its handler expects. If
                                        // Args has another type, an InvalidCastException is thrown
                                        // and caught by the per-message handler, so that message
                                        // is skipped.
                                        case ServerOperation.DoorsUpdated: OnDoorsUpdated(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.DownloadInserted: OnDownloadInserted(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.InputsUpdated: OnInputsUpdated(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.OutputsUpdated: OnOutputsUpdated(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.CamerasUpdated: OnCamerasUpdated(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.PanelManualOperation: OnPanelManualOperat(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.PanelTest: OnPanelTest(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.ReadersUpdated: OnReadersUpdated(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.StartFindPanel: OnStartedFindPanel(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.StopFindPanel: OnStoppedFindPanel(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        // Unlike the entity-based cases around it, the time/date
                                        // update carries its own argument type.
                                        case ServerOperation.UpdateTimeDate: OnUpdateTimeDate(cli.Sender, (UpdateTimeDateEventArgs)cli.Args); break;
                                        case ServerOperation.RequestUserStatus: OnRequestUserStatus(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.RequestTimeDate: OnRequestTimeDate(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.MassManualOperation: OnMassManualOperation(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        // Firmware updates, backups, exports and imports each
                                        // expect a specific argument class, and both
                                        // earlier-database import paths reuse BackupEventArgs.
                                        case ServerOperation.FirmwareUpdate: OnFirmwareUpdate(cli.Sender, (FirmwareUpdateEventArgs)cli.Args); break;
                                        case ServerOperation.BackupNow: OnBackup(cli.Sender, (BackupEventArgs)cli.Args); break;
                                        case ServerOperation.ExportNow: OnExport(cli.Sender, (ExportEventArgs)cli.Args); break;
                                        case ServerOperation.ImportNow: OnImport(cli.Sender, (ImportEventArgs)cli.Args); break;
                                        case ServerOperation.ImportEarlierDBAS525: OnImportOld(cli.Sender, (BackupEventArgs)cli.Args); break;
                                        case ServerOperation.ImportEarlierDBAxTraxNG: OnImportEarlier(cli.Sender, (BackupEventArgs)cli.Args); break;
                                        case ServerOperation.ClearNow: OnClear(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        // Restart and shrink pass Args to their handlers uncast,
                                        // so any argument type, null included, reaches them
                                        // unchecked.
                                        case ServerOperation.RestartNow: OnRestart(cli.Sender, cli.Args); break;
                                        case ServerOperation.ShrinkNow: OnShrink(cli.Sender, cli.Args); break;
                                        case ServerOperation.CopyDB: OnCopyDB(cli.Sender, (CopyDBEventArgs)cli.Args); break;
                                        case ServerOperation.BackupUpdated: OnBackupUpdated(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.ClearEvents: OnClearEvents(cli.Sender, (ClearEventsEventArgs)cli.Args); break;
                                        case ServerOperation.ModemInitialize: OnModemInitialize(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.ModemConnect: OnModemConnect(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.ModemDisconnect: OnModemDisconnect(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        // Reaching FullStop runs its handler, but nothing here
                                        // leaves the loop; the loop ends only when bEngineWorks is
                                        // cleared and the handle is signalled.
                                        case ServerOperation.FullStop: OnFullStop(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.AlarmUpdated: OnAlarmUpdated(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.AntipassUpdated: OnAntipassUpdated(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.VitraxServerUpdated: OnVitraxServerUpdated(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.VitraxServerDeleted: OnVitraxServerDeleted(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.VitraxServerInserted: OnVitraxServerInserted(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        // Entity-change notifications use
                                        // EntitiesChangedEventArgs, so a client must not send this
                                        // operation with plain entity arguments.
                                        case ServerOperation.EntitiesChanged: OnEntitiesChanged(cli.Sender, (ACCSInterface.EntitiesChangedEventArgs)cli.Args); break;
                                        case ServerOperation.EventInserted: OnEventInserted(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.StatusChanged: OnStatusChanged(cli.Sender, (ACCSInterface.ServerStatusChangedEventArgs)cli.Args); break;
                                        case ServerOperation.LanguageChanged: OnLanguageChanged(cli.Sender, (ACCSInterface.LanguageChangedEventArgs)cli.Args); break;
                                        case ServerOperation.MessageInserted: OnMessageInserted(cli.Sender, (ACCSInterface.SystemEventArgs)cli.Args); break;
                                        case ServerOperation.LinkChanged: OnLinkChanged(cli.Sender, (LinkChangedEventArgs)cli.Args); break;
                                        case ServerOperation.FullUploadInitialized: OnFullUploadInitialized(cli.Sender, (ACCSInterface.FullUploadEventArgs)cli.Args); break;
                                        // Hlx requests, updates, searches, event reception and
                                        // firmware upgrades each have their own argument type from
                                        // the shared interface.
                                        case ServerOperation.HlxRequest: OnHlxRequest(cli.Sender, (ACCSInterface.HlxRequestEventArgs)cli.Args); break;
                                        case ServerOperation.HlxUpdate: OnHlxUpdate(cli.Sender, (ACCSInterface.HlxUpdateEventArgs)cli.Args); break;
                                        case ServerOperation.StartSearchHlx: OnStartSearchHlx(cli.Sender, (ACCSInterface.DeviceIdEventArgs)cli.Args); break;
                                        case ServerOperation.StartReceiveEventsHlx: OnStartReceiveEventsHlx(cli.Sender, (ACCSInterface.DeviceIdEventArgs)cli.Args); break;
                                        case ServerOperation.StartFirmwareUpgradeHlx: OnStartFirmwareUpgradeHlx(cli.Sender, (ACCSInterface.HlxFirmwareUpgradeEventArgs)cli.Args); break;
                                        // The Hlx status, command and remote-PC cases use argument
                                        // classes from the server's own namespace rather than
                                        // ACCSInterface.
                                        case ServerOperation.HlxSystemStatusUpdate: OnHlxSystemStatusUpdate(cli.Sender, (HlxSystemStatusEventArgs)cli.Args); break;
                                        case ServerOperation.HlxCommand: OnHlxCommand(cli.Sender, (HlxCommandEventArgs)cli.Args); break;
                                        case ServerOperation.HlxRemotePCActivation: OnHlxRemotePCActivation(cli.Sender, (HlxRemotePCActivationEventArgs)cli.Args); break;
                                        case ServerOperation.WatchdogMessage: OnWatchdogMessage(cli.Sender, (ACCSInterface.WatchdogMessageEventArgs)cli.Args); break;
                                        // The ini-settings change is handed over with its raw
                                        // Args, the same way as restart and shrink.
                                        case ServerOperation.IniSettingsChanged: OnIniSettingsChanged(cli.Sender, cli.Args); break;
                                        case ServerOperation.ResetCounter: OnResetCounter(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.SnapshotAdded: OnSnapshotAdded(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.HlxRestoreDefaultSettings: OnHlxRestoreDefaultSettings(cli.Sender, (HlxRestoreDefaultSettingsEventArgs)cli.Args); break;

                                        // Camera recording requests for the HikVision family go
                                        // through the same entity arguments as the other entity
                                        // cases.
                                        case ServerOperation.HikVisionRecording: OnHikVisionRecording(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;

                                        // TK status changes carry typed arguments, while the
                                        // synchronisation restart passes Args through uncast.
                                        case ServerOperation.TKStatusChanged: OnTKStatusChanged(cli.Sender, (ACCSInterface.TKStatusChangedEventArgs)cli.Args); break;
                                        case ServerOperation.TKRestartSyncronization: OnTKRestartSyncronization(cli.Sender, cli.Args); break;

                                        // Camera commands use their own argument classes, and the
                                        // Dahua command type comes from the ACDAL namespace.
                                        case ServerOperation.HikVisionCommand: OnHikVisionCommand(cli.Sender, (HikVisionCommandEventArgs)cli.Args); break;
                                        case ServerOperation.DahuaRecording: OnDahuaRecording(cli.Sender, (ACCSInterface.EntityEventArgs)cli.Args); break;
                                        case ServerOperation.DahuaCommand: OnDahuaCommand(cli.Sender, (ACDAL.DahuaCommandEventArgs)cli.Args); break;

                                        // Hasp status changes are dispatched with
                                        // HaspStatusEventArgs from the shared interface.
                                        case ServerOperation.HaspChanged: OnHaspChanged(cli.Sender, (ACCSInterface.HaspStatusEventArgs) cli.Args); break;
                                    }
                                }
                                else if (msg is BaseNetworkMessage)
                                {
                                    // Panel network messages are switched on NetworkOperation, and
                                    // operations without a case are ignored.
                                    var networkMsg = (BaseNetworkMessage)msg;
                                    switch (networkMsg.Operation)
                                    {
                                        // Most network cases cast to a dedicated argument class,
                                        // so a producer must pair each operation with exactly that
                                        // class.
                                        case NetworkOperation.PanelFailed: OnPanelFailed(networkMsg.Sender, (PanelFailedEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.PanelFailCanceled: OnPanelFailCanceled(networkMsg.Sender, (ACCSInterface.EntityEventArgs)networkMsg.Args); break;
                                        // Network failure is handed over with uncast Args, like
                                        // the panels-updated case at the end of this switch.
                                        case NetworkOperation.NetworkFailed: OnNetworkFailed(networkMsg.Sender, networkMsg.Args); break;
                                        case NetworkOperation.ManualOperationState: OnManualOperationState(networkMsg.Sender, (ManualOperationStateEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.EventNumChanged: OnEventNumChanged(networkMsg.Sender, (EventNumChangedEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.PanelStatusChanged: OnPanelStatusChanged(networkMsg.Sender, (StatusChangedEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.NetworkStatusChanged: OnNetworkStatusChanged(networkMsg.Sender, (StatusChangedEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.TransportState: OnTransportState(networkMsg.Sender, (TransportStateEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.TimeOutNow: OnTimeOutNow(networkMsg.Sender, (TimeOutNowEventArgs)networkMsg.Args); break;
                                        // The Answer* cases deliver panel replies such as firmware
                                        // version, user status, time, firmware and events, each
                                        // with its own argument type.
                                        case NetworkOperation.AnswerFirmVer: OnAnswerFirmVer(networkMsg.Sender, (AnswerFirmVerEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.AnswerUsersStatus: OnAnswerUsersStatus(networkMsg.Sender, (AnswerUsersStatusEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.AnswerTime: OnAnswerTime(networkMsg.Sender, (AnswerTimeEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.AnswerFirmware: OnAnswerFirmware(networkMsg.Sender, (AnswerFirmwareEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.AnswerEvents: OnAnswerEvents(networkMsg.Sender, (AnswerEventsEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.PanelPassword: OnPanelPassword(networkMsg.Sender, (PanelPasswordEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.AnswerAck80: OnAnswerAck80(networkMsg.Sender, (AnswerAck80EventArgs)networkMsg.Args); break;
                                        // Panel detection and linked-message completion finish
                                        // operations that were started elsewhere; here they are
                                        // only routed.
                                        case NetworkOperation.PanelDetected: OnPanelDetected(networkMsg.Sender, (PanelDetectedEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.LinkedMessageFinished: OnLinkedMessageFinished(networkMsg.Sender, (LinkedMessageFinishedEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.ModemCommandEvent: OnModemCommandEvent(networkMsg.Sender, (ModemCommandEventArgs)networkMsg.Args); break;
                                        // Download status uses the shared DownloadStatusEventArgs,
                                        // the same type the Hlx branch uses for its own download
                                        // status.
                                        case NetworkOperation.DownloadStatusChanged: OnDownloadStatusChanged(networkMsg.Sender, (ACCSInterface.DownloadStatusEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.FirmwareProgrammingStatus: OnFirmwareProgrammingStatus(networkMsg.Sender, (FirmwareProgrammingEventArgs)networkMsg.Args); break;
                                        case NetworkOperation.FullUploadStatus: OnFullUploadStatus(networkMsg.Sender, (ACCSInterface.FullUploadEventArgs)networkMsg.Args); break;
                                        // Passes Args through uncast.
                                        case NetworkOperation.PanelsUpdated: OnPanelsUpdated(networkMsg.Sender, networkMsg.Args); break;
                                    }
                                }
                                else if (msg is BaseVideoMessage)
                                {
                                    // One video message class carries Vitrax, HikVision, Dahua and
                                    // plate-detection operations, and the VideoOperation value
                                    // alone decides which family's handler runs.
                                    var Vitraxmsg = (BaseVideoMessage)msg;
                                    switch (Vitraxmsg.Operation)
                                    {
                                        // Connect, disconnect and connection-failure events pass
                                        // raw Args, while motion and record status are cast to
                                        // their library's argument types.
                                        case VideoOperation.VitraxServerConnected: OnServerConnected(Vitraxmsg.Sender, Vitraxmsg.Args); break;
                                        case VideoOperation.VitraxServerDisconnected: OnServerDisconnected(Vitraxmsg.Sender, Vitraxmsg.Args); break;
                                        case VideoOperation.VitraxMotionStatus: OnMotionStatus(Vitraxmsg.Sender, (VitraxLib.MotionStatusEventArgs)Vitraxmsg.Args); break;
                                        case VideoOperation.VitraxConnectionFailed: OnConnectionFailed(Vitraxmsg.Sender, Vitraxmsg.Args); break;
                                        case VideoOperation.VitraxRecordStatus: OnRecordStatus(Vitraxmsg.Sender, (VitraxLib.RecordStatusEventArgs)Vitraxmsg.Args); break;

                                        // The HikVision cases mirror the Vitrax ones, and only
                                        // record-status changes carry a typed argument.
                                        case VideoOperation.HikVisionServerConnected: OnHikVisionConnected(Vitraxmsg.Sender, Vitraxmsg.Args); break;
                                        case VideoOperation.HikVisionServerDisconnected: OnHikVisionDisconnected(Vitraxmsg.Sender, Vitraxmsg.Args); break;
                                        case VideoOperation.HikVisionMotionStart: OnHikVisionMotionStart(Vitraxmsg.Sender, Vitraxmsg.Args); break;
                                        case VideoOperation.HikVisionMotionStop: OnHikVisionMotionStop(Vitraxmsg.Sender, Vitraxmsg.Args); break;
                                        case VideoOperation.HikVisionRecordStatusChanged: OnHikVisionRecordStatusChanged(Vitraxmsg.Sender, (HikVisionLib.HikVisionRecordStatusEventArgs)Vitraxmsg.Args); break;
                                        // The Dahua cases follow the same pattern, with the
                                        // record-status arguments taken from the DahuaCamera
                                        // namespace.
                                        case VideoOperation.DahuaServerConnected: OnDahuaConnected(Vitraxmsg.Sender, Vitraxmsg.Args); break;
                                        case VideoOperation.DahuaServerDisconnected: OnDahuaDisconnected(Vitraxmsg.Sender, Vitraxmsg.Args); break;
                                        case VideoOperation.DahuaMotionStart: OnDahuaMotionStart(Vitraxmsg.Sender, Vitraxmsg.Args); break;
                                        case VideoOperation.DahuaMotionStop: OnDahuaMotionStop(Vitraxmsg.Sender, Vitraxmsg.Args); break;
                                        case VideoOperation.DahuaRecordStatusChanged: OnDahuaRecordStatusChanged(Vitraxmsg.Sender, (DahuaCamera.DhuaRecordStatusEventArgs)Vitraxmsg.Args); break;
                                        // Plate detections are routed through the video branch and
                                        // arrive with uncast Args.
                                        case VideoOperation.LuxriotPlateDetected: OnPlateDetected(Vitraxmsg.Sender, Vitraxmsg.Args); break;

                                    }
                                }
                                else if (msg is BaseHlxNetworkMessage)
                                {
                                    // Hlx network messages are switched on HlxNetworkOperation,
                                    // and operations without a case are ignored.
                                    var networkMsg = (BaseHlxNetworkMessage)msg;
                                    switch (networkMsg.Operation)
                                    {
                                        // Acknowledgements carry HlxCommandResponseEventArgs,
                                        // unlike the configuration cases below.
                                        case HlxNetworkOperation.AcknowledgeReceived: OnAcknowledgeReceived(networkMsg.Sender, (ACCSInterface.HlxCommandResponseEventArgs)networkMsg.Args); break;
                                        // Most received-data cases share HLXDeviceEventArgs and
                                        // differ only in which handler processes the device data.
                                        case HlxNetworkOperation.AutomationConfigurationReceived: OnAutomationConfigurationReceived(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.AutomationKeyOptionReceived: OnAutomationKeyOptionReceived(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.EnrollingReceived: OnEnrollingReceived(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.EraseEndedReceived: OnEraseEndedReceived(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.GlobalCommunicationSettingsReceived: OnGlobalCommunicationSettingsReceived(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.GPRSSettingsReceived: OnGPRSSettingsReceived(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.InstallerCodeReceived: OnInstallerCodeReceived(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.MessagesConfigurationReceived: OnMessagesConfigurationReceived(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.PanelInformationReceived: OnPanelInformationReceived(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.RSSIReceived: OnRSSIReceived(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.SystemStatusReceived: OnSystemStatusReceived(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;
                                        // A wrong-block report is the one received-data case that
                                        // uses HlxWrongNumberEventArgs, so sending it with device
                                        // arguments would fail the cast.
                                        case HlxNetworkOperation.WrongBlockReceived: OnWrongBlockReceived(networkMsg.Sender, (ACCSInterface.HlxWrongNumberEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.WrongDateReceived: OnWrongDateReceived(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.ZoneInformationReceived: OnZoneInformationReceived(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.SecurityConfigurationReceived: OnSecurityConfigurationReceived(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.CommunicationNumbersAndCodesReceived: OnCommunicationNumbersAndCodesReceived(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;

                                        // Search, status, timeout, linked-message, event and
                                        // download notifications each use their own argument type.
                                        case HlxNetworkOperation.SearchStatusChanged: OnSearchStatusChanged(networkMsg.Sender, (ACCSInterface.HlxSearchStatusEventArgs)networkMsg.Args); break;
                                        // Hlx status changes reuse the panels'
                                        // StatusChangedEventArgs but go to a separate handler.
                                        case HlxNetworkOperation.StatusChanged: OnHlxStatusChanged(networkMsg.Sender, (StatusChangedEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.TimeoutNow: OnHlxTimeoutNow(networkMsg.Sender, (TimeOutNowEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.LinkedMessageFinished: OnHlxLinkedMessageFinished(networkMsg.Sender, (ACCSInterface.HlxLinkedMessageFinishedEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.EventsReceived: OnHlxEventsReceived(networkMsg.Sender, (ACCSInterface.HlxEventsReceivedEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.DownloadStatusChanged: OnHlxDownloadStatusChanged(networkMsg.Sender, (ACCSInterface.DownloadStatusEventArgs)networkMsg.Args); break;

                                        // Wrong-type detection uses the device arguments, while
                                        // the keep-alive and bypass statuses have dedicated
                                        // classes.
                                        case HlxNetworkOperation.WrongTypeDetected: OnWrongTypeDetected(networkMsg.Sender, (ACCSInterface.HLXDeviceEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.KeepAliveStatusReceived: OnHlxKeepAliveStatusReceived(networkMsg.Sender, (ACCSInterface.HlxKeepAliveStatusReceivedEventArgs)networkMsg.Args); break;
                                        case HlxNetworkOperation.SystemBypassStatusReceived: OnHlxSystemBypassStatusReceived(networkMsg.Sender, (ACCSInterface.HlxSystemBypassStatusReceivedEventArgs)networkMsg.Args); break;
                                    }
                                }
                                // For Debug (fixes a problem of debugger crash when break during a continuously filed loop)
                                Thread.Sleep(0);
                            }
                            // The measured time covers the dispatch and any queue log call above
                            // it, not the time spent waiting in the queue. For example, if a
                            // handler runs for 3 seconds and LONG_MESSAGE_TIME is shorter than
                            // that, the message is logged.
                            var tsTimeDelta = DateTime.Now - tsBefore;
                            if (tsTimeDelta > LONG_MESSAGE_TIME)
                                RILCommonDebug.DBG($"EngineLoop {tsTimeDelta} {Standards.ToString(msg, 0)}", false);
                        }
                        catch (Exception ex)
                        {
                            // After logging, the while condition is checked again, so the
                            // remaining queued messages are still processed.
                            RILCommonDebug.ErrorLog(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any messages still in the list wait for the next signal, because the loop
                    // goes back to WaitOne before it checks the queue again.
                    RILCommonDebug.ErrorLog(ex);
                }
            }
        }

        #endregion Engine Methods
    }
}
