/*
 * Turns server-side notifications into outgoing messages by wrapping each sender and its event
 * arguments in a message object, tagging it with an operation code, and handing it to Push. Most
 * handlers build a BaseClientMessage with a ServerOperation value. The Vitrax region builds
 * BaseVideoMessage with VideoOperation, and the HlxNetwork region builds BaseHlxNetworkMessage
 * with HlxNetworkOperation, so Push accepts all three kinds. Every handler has the (sender, args)
 * shape of an event handler and catches and logs any exception through RILCommonDebug.ErrorLog, so
 * a failure never reaches the code that raised the event. The two handlers in the Watchdog region
 * read the shared bEngineWorks flag and the Engine reference: they queue only while the engine is
 * up, and otherwise deliver the notification directly.
 */
using System;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.VitraxLib;

namespace Brarenix.Musketeer.Server
{
#pragma warning disable 0168
	internal sealed partial class MainEngine
	{
        #region Messages
        /// <summary>
        /// Builds a BaseClientMessage tagged OutputsUpdated from the unchanged sender and args and
        /// passes it to Push, so whatever raised the event travels with the message for whoever
        /// consumes it.
        /// </summary>
        private void AddOutputsUpdated(object sender, EntityEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.OutputsUpdated));
            }
            catch (Exception except)
            {
                // An exception thrown while building the message or inside Push is logged here and
                // swallowed, so the raising code keeps running. No retry is made and nothing is
                // returned to signal the failure.
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Same wrapping as AddOutputsUpdated, differing only by the CamerasUpdated tag. The
        /// EntityEventArgs instance is stored as given, not copied or checked here.
        /// </summary>
        private void AddCamerasUpdated(object sender, EntityEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.CamerasUpdated));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Добавляет сообщение обновить список вхождений на клиенте
        /// </summary>
        private void AddDownloadInserted(object sender, EntityEventArgs args)
        {
            // The args are not inspected here, so any validation of the inserted entity falls to
            // whoever reads the DownloadInserted message.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.DownloadInserted));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Добавляем в очередь сообщений для клиентов, сообщение о запросе состояния пользователя
        /// </summary>
        private void AddRequestUserStatus(object sender, EntityEventArgs args)
        {
            // Only the RequestUserStatus tag tells this message apart from the other
            // EntityEventArgs-based client messages in this file.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.RequestUserStatus));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Добавляем сообщение о изменении языка
        /// </summary>
        private void AddLanguageChanged(object sender, EventArgs args)
        {
            // Declared with plain EventArgs, so any EventArgs-derived object the raiser supplies
            // is passed on as is under the LanguageChanged tag.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.LanguageChanged));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Добавляем сообщение о добавлении системного события магистрального контроллера.
        /// </summary>
        private void AddMessageInserted(object sender, SystemEventArgs args)
        {
            // Takes SystemEventArgs rather than EntityEventArgs, and the message keeps that
            // concrete type for the consumer to cast back.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.MessageInserted));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
       
        /// <summary>
        /// Добавляем сообщение об изменении состояния контроллеров
        /// </summary>
        private void AddLinkChanged(object sender, LinkChangedEventArgs args)
        {
            // Forwards controller link-state changes. LinkChangedEventArgs is stored in the
            // message without being read here.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.LinkChanged));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Добавляем сообщение о начале полной загрузки
        /// </summary>
        private void AddFullUploadInitialized(object sender, FullUploadEventArgs args)
        {
            // FullUploadEventArgs is carried unchanged under FullUploadInitialized. Any details of
            // the upload stay inside the args object.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.FullUploadInitialized));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Добавляем сообщение об обновлении контроллера времени и даты
        /// </summary>
        private void AddUpdateTimeDate(object sender, UpdateTimeDateEventArgs args)
        {
            // Carries UpdateTimeDateEventArgs under UpdateTimeDate. Compare AddRequestTimeDate
            // below, which uses plain EntityEventArgs and a separate RequestTimeDate tag.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.UpdateTimeDate));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Добавляем запрос о дате
        /// </summary>
        private void AddRequestTimeDate(object sender, EntityEventArgs args)
        {
            // A request for the date is tagged RequestTimeDate, so consumers can tell it apart
            // from the UpdateTimeDate message that carries new values.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.RequestTimeDate));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Добавляем в очередь сообщений для клиентов, сообщение о необходимости обновить статус выходов/входов неменеджеру карт
        /// </summary>
        private void AddMassManualOperation(object sender, EntityEventArgs args)
        {
            // Queued under MassManualOperation with EntityEventArgs. Which outputs or inputs are
            // affected is left to the args object.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.MassManualOperation));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// FirmwareUpdateEventArgs goes out under FirmwareUpdate. This is separate from
        /// StartFirmwareUpgradeHlx in the HLX region, which has its own args type and tag.
        /// </summary>
        private void AddFirmwareUpdate(object sender, FirmwareUpdateEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.FirmwareUpdate));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }

        /// <summary>
        /// Uses the BackupNow tag, not BackupUpdated. AddBackupUpdated further down reports backup
        /// state changes with EntityEventArgs instead.
        /// </summary>
        private void AddBackup(object sender, BackupEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.BackupNow));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Shares the BackupEventArgs type with AddBackup and AddImportEarlier but is tagged
        /// ImportEarlierDBAS525. The tag is the only thing that separates these messages.
        /// </summary>
        private void AddImportOld(object sender, BackupEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.ImportEarlierDBAS525));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Same shape as AddImportOld except for the ImportEarlierDBAxTraxNG tag. Swapping the two
        /// tags would route each import to the other handler.
        /// </summary>
        private void AddImportEarlier(object sender, BackupEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.ImportEarlierDBAxTraxNG));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Unlike the two methods above, this takes ImportEventArgs and uses the ImportNow tag.
        /// </summary>
        private void AddImport(object sender, ImportEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.ImportNow));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }

        /// <summary>
        /// ClearNow carries plain EntityEventArgs, while AddClearEvents right below carries
        /// ClearEventsEventArgs under its own ClearEvents tag.
        /// </summary>
        private void AddClear(object sender, EntityEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.ClearNow));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }

        /// <summary>
        /// ClearEventsEventArgs is stored unchanged. Any range or filter it holds is read only by
        /// the consumer of the ClearEvents message.
        /// </summary>
        private void AddClearEvents(object sender, ClearEventsEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.ClearEvents));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }

        /// <summary>
        /// Takes plain EventArgs and tags the message RestartNow. Nothing here waits for or
        /// observes the restart itself.
        /// </summary>
        private void AddRestart(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.RestartNow));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Same pattern as AddRestart with the ShrinkNow tag. The call returns as soon as Push
        /// does.
        /// </summary>
        private void AddShrink(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.ShrinkNow));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }

        /// <summary>
        /// ExportEventArgs is forwarded under ExportNow, in line with the other "Now" operations
        /// above.
        /// </summary>
        private void AddExport(object sender, ExportEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.ExportNow));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        #region Copy DB
        /// <summary>
        /// CopyDBEventArgs travels under the CopyDB tag. It is the only member of its own region.
        /// </summary>
        private void AddCopyDB(object sender, CopyDBEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.CopyDB));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        #endregion
        /// <summary>
        /// Добавляем сообщение об изменении состояния архивирования
        /// </summary>
        private void AddBackupUpdated(object sender, EntityEventArgs args)
        {
            // Reports backup state changes with EntityEventArgs. Starting a backup uses AddBackup
            // and the BackupNow tag instead.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.BackupUpdated));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Добавляем сообщение о необходимости попытаться запустить на клиенте модем
        /// </summary>
        private void AddModemInitialize(object sender, EntityEventArgs args)
        {
            // First of three modem handlers that share EntityEventArgs and differ only by tag:
            // ModemInitialize here, then ModemConnect and ModemDisconnect.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.ModemInitialize));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Добавляем сообщение о необходимости Установить соединение на клиенте
        /// </summary>
        private void AddModemConnect(object sender, EntityEventArgs args)
        {
            // Tagged ModemConnect. Nothing in this method orders it after ModemInitialize; any
            // ordering comes only from how the events are raised.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.ModemConnect));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Добавляем сообщение о необходимости Прервать соединение на клиенте
        /// </summary>
        private void AddModemDisconnect(object sender, EntityEventArgs args)
        {
            // Tagged ModemDisconnect, and built in the same way as the two modem handlers above.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.ModemDisconnect));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Wraps alarm changes in a BaseClientMessage tagged AlarmUpdated.
        /// </summary>
        private void AddAlarmUpdated(object sender, EntityEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.AlarmUpdated));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Same wrapping as AddAlarmUpdated with the AntipassUpdated tag.
        /// </summary>
        private void AddAntipassUpdated(object sender, EntityEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.AntipassUpdated));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Vitrax server list changes go out as client messages with ServerOperation tags, not as
        /// BaseVideoMessage. The Vitrax region near the end uses the video message type for
        /// connection and status events.
        /// </summary>
        private void AddVitraxServerDeleted(object sender, EntityEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.VitraxServerDeleted));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Insert counterpart of AddVitraxServerDeleted, tagged VitraxServerInserted.
        /// </summary>
        private void AddVitraxServerInserted(object sender, EntityEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.VitraxServerInserted));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Update counterpart, tagged VitraxServerUpdated and carrying EntityEventArgs.
        /// </summary>
        private void AddVitraxServerUpdated(object sender, EntityEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.VitraxServerUpdated));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Takes EntitiesChangedEventArgs, the only handler here built around that type, and uses
        /// the EntitiesChanged tag.
        /// </summary>
        private void AddEntitiesChanged(object sender, EntitiesChangedEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.EntitiesChanged));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Добавляем в очередь сообщениме о добавлении события
        /// </summary>
        private void AddEventInserted(object sender, EntityEventArgs args)
        {
            // Tagged EventInserted, as distinct from MessageInserted above, which carries
            // SystemEventArgs.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.EventInserted));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Добавляем в очередь сообщений для клиентов, сообщение о HikVision.
        /// </summary>
        private void AddHikVisionRecording(object sender, EntityEventArgs args)
        {
            // Recording notices take EntityEventArgs under HikVisionRecording, while
            // AddHikVisionCommand below takes plain EventArgs.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.HikVisionRecording));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        #region TK handlers
        /// <summary>
        /// Takes plain EventArgs under TKRestartSyncronization. The tag's spelling must match the
        /// enum member exactly as declared.
        /// </summary>
        private void AddTKRestartSyncronization(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.TKRestartSyncronization));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// TKStatusChangedEventArgs is carried unchanged under TKStatusChanged.
        /// </summary>
        private void AddTKStatusChanged(object sender, TKStatusChangedEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.TKStatusChanged));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        #endregion
		/// <summary>
		/// Добавляем сообщение о том, что сервер остановлен нормально
		/// </summary>
		public void AddFullStop(object sender, EntityEventArgs args)
		{
			// AddFullStop is the only public method in this file, so code outside MainEngine can
			// call it directly to queue the FullStop message. Its body is the same guarded
			// wrap-and-Push used everywhere else.
			try
			{
				Push(new BaseClientMessage(sender, args, ServerOperation.FullStop));
			}
			catch (Exception except)
			{
				RILCommonDebug.ErrorLog(except);
			}
		}
        #region HLX handlers
        /// <summary>
        /// First of the HLX client handlers. Each has its own args type, HlxRequestEventArgs here,
        /// and its own ServerOperation tag.
        /// </summary>
        private void AddHlxRequest(object sender, HlxRequestEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.HlxRequest));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// HlxUpdateEventArgs goes out under HlxUpdate.
        /// </summary>
        private void AddHlxUpdate(object sender, HlxUpdateEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.HlxUpdate));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Shares DeviceIdEventArgs with AddStartReceiveEventsHlx. Only the StartSearchHlx tag
        /// tells the two apart.
        /// </summary>
        private void AddStartSearchHlx(object sender, DeviceIdEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.StartSearchHlx));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Same args type as AddStartSearchHlx, tagged StartReceiveEventsHlx.
        /// </summary>
        private void AddStartReceiveEventsHlx(object sender, DeviceIdEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.StartReceiveEventsHlx));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// HlxFirmwareUpgradeEventArgs is carried under StartFirmwareUpgradeHlx.
        /// </summary>
        private void AddStartFirmwareUpgradeHlx(object sender, HlxFirmwareUpgradeEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.StartFirmwareUpgradeHlx));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// HlxSystemStatusEventArgs is carried under HlxSystemStatusUpdate.
        /// </summary>
        private void AddHlxSystemStatusUpdate(object sender, HlxSystemStatusEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.HlxSystemStatusUpdate));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// HlxCommandEventArgs is carried under HlxCommand. The command is not read or checked
        /// here.
        /// </summary>
        private void AddHlxCommand(object sender, HlxCommandEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.HlxCommand));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// HlxRemotePCActivationEventArgs is carried under HlxRemotePCActivation.
        /// </summary>
        private void AddHlxRemotePCActivation(object sender, HlxRemotePCActivationEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.HlxRemotePCActivation));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// HlxRestoreDefaultSettingsEventArgs is carried under HlxRestoreDefaultSettings.
        /// </summary>
        private void AddHlxRestoreDefaultSettings(object sender, HlxRestoreDefaultSettingsEventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.HlxRestoreDefaultSettings));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        #endregion
        #region Watchdog
        /// <summary>
        /// Chooses between queuing and direct delivery based on the shared bEngineWorks flag and
        /// the Engine reference, which are read without any lock in this method.
        /// </summary>
        private void AddStatusChanged(object sender, ServerStatusChangedEventArgs args)
        {
            try
            {
                // Both conditions must hold for the message to be queued. If either fails, the
                // status is handled right away within this call instead.
                if (bEngineWorks && Engine != null)
                {
                    Push(new BaseClientMessage(sender, args, ServerOperation.StatusChanged));
                }
                else
                {
                    // If the engine is not running, a StartError status is dropped entirely. For
                    // example, with bEngineWorks false, StartError produces neither a queued
                    // message nor a call to OnStatusChanged, while any other status goes straight
                    // to OnStatusChanged.
                    if (args.ServerStatus != eServerStatus.StartError)
                        OnStatusChanged(sender, args);
                }
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
		/// <summary>
		/// Uses the same engine check as AddStatusChanged, but with no status filter.
		/// </summary>
		private void AddWatchdogMessage(object sender, WatchdogMessageEventArgs args)
		{
            try
            {
                if (bEngineWorks && Engine != null)
                {
                    Push(new BaseClientMessage(sender, args, ServerOperation.WatchdogMessage));
                }
                else
                {
                    // When the engine is not running, every watchdog message goes straight to
                    // OnWatchdogMessage. Exceptions thrown there are caught and logged below like
                    // any other.
                    OnWatchdogMessage(sender, args);
                }
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
		}
		#endregion
        #region Ini
        /// <summary>
        /// Takes plain EventArgs and uses the IniSettingsChanged tag. The new settings are not
        /// carried by this method.
        /// </summary>
        private void AddIniSettingsChanged(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.IniSettingsChanged));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        #endregion
        /// <summary>
        /// Добавляем сообщение о сбросе позиции
        /// </summary>
        private void AddResetCounter(object sender, EntityEventArgs args)
        {
            // Uses the ResetCounter tag with EntityEventArgs.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.ResetCounter));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }

        /// <summary>
        /// Добавляем сообщение о добавлении фотографии
        /// </summary>
        private void AddSnapshotAdded(object sender, EntityEventArgs args)
        {
            // Uses the SnapshotAdded tag. The photo data, if any, stays inside the args object.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.SnapshotAdded));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }

        /// <summary>
        /// Добавляем сообщение о команде HikVision, которую нужно исполнить на гуе клиента.
        /// </summary>
        private void AddHikVisionCommand(object sender, EventArgs args)
        {
            // Takes plain EventArgs under HikVisionCommand, the same shape as AddDahuaCommand
            // below.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.HikVisionCommand));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Добавляем в очередь сообщений для клиентов, сообщение об Dahua.
        /// </summary>
        private void AddDahuaRecording(object sender, EntityEventArgs e)
        {
            // The parameter is named e here rather than args, but it is passed into the message in
            // the same position as in every other handler.
            try
            {
                Push(new BaseClientMessage(sender, e, ServerOperation.DahuaRecording));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Добавляем сообщение о команде Dahua, которую нужно исполнить на гуе клиента.
        /// </summary>
        private void AddDahuaCommand(object sender, EventArgs args)
        {
            // Dahua counterpart of AddHikVisionCommand, tagged DahuaCommand.
            try
            {
                Push(new BaseClientMessage(sender, args, ServerOperation.DahuaCommand));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        #endregion
        #region VitraxMessages
        /// <summary>
        /// From here on the messages are BaseVideoMessage objects tagged with VideoOperation
        /// values. This handler reports a Vitrax server connection and takes plain EventArgs.
        /// </summary>
        private void AddServerConnected(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.VitraxServerConnected));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Disconnect counterpart of AddServerConnected, tagged VitraxServerDisconnected.
        /// </summary>
        private void AddServerDisconnected(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.VitraxServerDisconnected));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// MotionStatusEventArgs is carried under VitraxMotionStatus.
        /// </summary>
        private void AddMotionStatus(object sender, MotionStatusEventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.VitraxMotionStatus));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Takes plain EventArgs under VitraxConnectionFailed, so it is kept apart from a normal
        /// disconnect.
        /// </summary>
        private void AddConnectionFailed(object sender, EventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.VitraxConnectionFailed));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// RecordStatusEventArgs is carried under VitraxRecordStatus.
        /// </summary>
        private void AddRecordStatus(object sender, RecordStatusEventArgs args)
        {
            try
            {
                Push(new BaseVideoMessage(sender, args, VideoOperation.VitraxRecordStatus));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        #endregion
        #region HlxNetwork Messages
        /// <summary>
        /// The messages from here on are BaseHlxNetworkMessage objects tagged with
        /// HlxNetworkOperation values. Most of them carry HLXDeviceEventArgs, and only the tag says
        /// which block was received.
        /// </summary>
        private void AddPanelInformationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.PanelInformationReceived));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Takes HlxCommandResponseEventArgs, unlike the HLXDeviceEventArgs used by most handlers
        /// in this region.
        /// </summary>
        private void AddAcknowledgeReceived(object sender, HlxCommandResponseEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.AcknowledgeReceived));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Takes HlxWrongNumberEventArgs under WrongBlockReceived.
        /// </summary>
        private void AddWrongBlockReceived(object sender, HlxWrongNumberEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.WrongBlockReceived));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Tagged AutomationConfigurationReceived, with the same HLXDeviceEventArgs payload type as
        /// its neighbours.
        /// </summary>
        private void AddAutomationConfigurationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.AutomationConfigurationReceived));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Tagged AutomationKeyOptionReceived.
        /// </summary>
        private void AddAutomationKeyOptionReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.AutomationKeyOptionReceived));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Tagged EnrollingReceived.
        /// </summary>
        private void AddEnrollingReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.EnrollingReceived));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Tagged GlobalCommunicationSettingsReceived.
        /// </summary>
        private void AddGlobalCommunicationSettingsReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.GlobalCommunicationSettingsReceived));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Tagged GPRSSettingsReceived.
        /// </summary>
        private void AddGPRSSettingsReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.GPRSSettingsReceived));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Tagged InstallerCodeReceived. The args are handed on without being read or logged here.
        /// </summary>
        private void AddInstallerCodeReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.InstallerCodeReceived));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        /// <summary>
        /// Tagged MessagesConfigurationReceived, the last handler in the HlxNetwork region, built
        /// the same way as the rest.
        /// </summary>
        private void AddMessagesConfigurationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                Push(new BaseHlxNetworkMessage(sender, args, HlxNetworkOperation.MessagesConfigurationReceived));
            }
            catch (Exception except)
            {
                RILCommonDebug.ErrorLog(except);
            }
        }
        #endregion
    }
#pragma warning restore 0168
}
