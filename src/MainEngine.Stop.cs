/*
 * Stops the running engine in one pass under the queue lock. It closes the queue, halts the minute
 * timer and the TimeKeeper sync, and discards pending messages. It then detaches and stops every
 * AC-215 and HLX network, detaches the ViTrax servers and removes the HikVision and Dahua cameras.
 * Finally it saves events through DB, drops the engine's subscriptions to DB's events, signals
 * areReactor and blocks clients from the database. The small static and instance helpers that
 * follow are one-line lookups on the engine's dictionaries and entity fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.VitraxLib;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Server.ACDAL;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine
    {
        /// <summary>
        /// All of the work runs inside objQueueLock. The outer catch only logs, so an exception at
        /// any step ends the method there and skips every later step, DbBlocked included.
        /// </summary>
        private void StopEngine()
        {
            try
            {
                lock (objQueueLock)
                {
                    // Cleared first, so the queue counts as closed before any device is touched.
                    // The test fixture's Works check reads this same field.
                    bEngineWorks = false;
                    // Passing Timeout.Infinite as both due time and period disables the timer
                    // without disposing it, so a later start can re-arm it with Change.
                    tmrMinute.Change(Timeout.Infinite, Timeout.Infinite);
                    if (tksSync.IsRunning)
                        tksSync.Stop();
                    // Queued messages are dropped unprocessed, not handled before the stop.
                    lstMessages.Clear();

                    #region Networks
                    // Each network's handlers are removed before StopNetwork, so nothing it raises
                    // while stopping reaches the engine's handlers.
                    foreach (var panel in dctNetworks.Values)
                    {
                        RemoveBaseNetworkEventHandlers(panel);
                        panel.StopNetwork();
                    }
                    dctNetworks.Clear();
                    #endregion

                    #region HLXNetworks
                    foreach (var panel in dctHlxNetworks.Values)
                    {
                        RemoveHlxNetworkEventHandlers(panel);
                        panel.StopNetwork();
                    }
                    dctHlxNetworks.Clear();
                    #endregion

                    #region VITRAX
                    // ViTrax servers only lose their handlers here; no stop call is made. Clear
                    // sits outside the try, so the dictionary is emptied even when a removal
                    // throws.
                    try
                    {
                        foreach (var server in dctVitrax.Values)
                        {
                            RemoveVitraxEventHandlers(server);
                        }
                    }
                    catch (Exception ex)
                    {
                        RILCommonDebug.ErrorLog(ex);
                    }
                    dctVitrax.Clear();
                    #endregion

                    #region HIKVISION
                    // The keys are copied first, so the loop does not enumerate the dictionary
                    // itself; enumerating it would throw if RemoveHikVisionCamera changed it. One
                    // failing camera ends the loop, leaving the later cameras in place.
                    int[] arrayIdHk = dctHikVisionCameras.Keys.ToArray();
                    try
                    {
                        foreach (int id in arrayIdHk)
                        {
                            int camId = id;
                            RemoveHikVisionCamera(camId);
                        }
                    }
                    catch (Exception ex)
                    {
                        RILCommonDebug.ErrorLog(ex);
                    }
                    #endregion

                    #region DAHUA
                    // Same pattern as the HikVision cameras: a key snapshot, one removal per
                    // camera, and a logged failure that stops the remaining removals.
                    var list = dctDahuaCameras.Keys.ToArray();
                    if (list != null)
                    {
                        try
                        {
                            foreach (int id in list)
                            {
                                int camId = id;
                                RemoveDahuaCamera(camId);
                            }
                        }
                        catch (Exception ex)
                        {
                            RILCommonDebug.ErrorLog(ex);
                        }
                    }
                    #endregion

                    // Runs after every device is detached, so no device handler is left attached
                    // while SaveEvents runs.
                    DB.Instance.SaveEvents();
                    // Just to initialize RemotingServer instance before stopping !!!
                    srvRemoting.DoNothing();

                    // Each line mirrors a subscription that StartEngine makes. Removing a handler
                    // that was never added changes nothing, so running this block twice is
                    // harmless.
                    DB.Instance.PanelManualOperat -= AddPanelManualOperat;
                    DB.Instance.PanelTest -= AddPanelTest;
                    DB.Instance.StartedFindPanel -= AddStartedFindPanel;
                    DB.Instance.StoppedFindPanel -= AddStoppedFindPanel;
                    DB.Instance.DoorsUpdated -= AddDoorsUpdated;
                    DB.Instance.InputsUpdated -= AddInputsUpdated;
                    DB.Instance.ReadersUpdated -= AddReadersUpdated;
                    DB.Instance.OutputsUpdated -= AddOutputsUpdated;
                    DB.Instance.CamerasUpdated -= AddCamerasUpdated;
                    DB.Instance.DownloadInserted -= AddDownloadInserted;
                    DB.Instance.RequestUserStatus -= AddRequestUserStatus;
                    DB.Instance.UpdateTimeDate -= AddUpdateTimeDate;
                    DB.Instance.RequestTimeDate -= AddRequestTimeDate;
                    DB.Instance.MassManualOperation -= AddMassManualOperation;
                    DB.Instance.FirmwareUpdate -= AddFirmwareUpdate;
                    DB.Instance.Backup -= AddBackup;
                    DB.Instance.Import -= AddImport;
                    DB.Instance.ImportOld -= AddImportOld;
                    DB.Instance.ImportEarlier -= AddImportEarlier;
                    DB.Instance.Clear -= AddClear;
                    DB.Instance.ClearEvents -= AddClearEvents;
                    DB.Instance.Restart -= AddRestart;
                    DB.Instance.Shrink -= AddShrink;
                    DB.Instance.CopyDB -= AddCopyDB;

                    DB.Instance.BackupUpdated -= AddBackupUpdated;
                    DB.Instance.ModemInitialize -= AddModemInitialize;
                    DB.Instance.ModemConnect -= AddModemConnect;
                    DB.Instance.ModemDisconnect -= AddModemDisconnect;
                    DB.Instance.AlarmUpdated -= AddAlarmUpdated;
                    DB.Instance.AntipassUpdated -= AddAntipassUpdated;
                    DB.Instance.VitraxServerDeleted -= AddVitraxServerDeleted;
                    DB.Instance.VitraxServerInserted -= AddVitraxServerInserted;
                    DB.Instance.VitraxServerUpdated -= AddVitraxServerUpdated;
                    DB.Instance.EntitiesChanged -= AddEntitiesChanged;
                    DB.Instance.EventInserted -= AddEventInserted;
                    DB.Instance.RecordStatus -= AddRecordStatus;
                    DB.Instance.LanguageChanged -= AddLanguageChanged;
                    DB.Instance.MessageInserted -= AddMessageInserted;
                    DB.Instance.LinkChanged -= AddLinkChanged;
                    DB.Instance.FullUploadInitialized -= AddFullUploadInitialized; // HLXSupport

                    DB.Instance.HlxRequest -= AddHlxRequest; // HLXSupport
                    DB.Instance.HlxUpdate -= AddHlxUpdate;// HLXSupport
                    DB.Instance.StartSearchHlx -= AddStartSearchHlx;// HLXSupport
                    DB.Instance.StartReceiveEventsHlx -= AddStartReceiveEventsHlx;// HLXSupport
                    DB.Instance.StartFirmwareUpgradeHlx -= AddStartFirmwareUpgradeHlx;// HLXSupport
                    DB.Instance.HlxSystemStatusUpdate -= AddHlxSystemStatusUpdate;// HLXSupport
                    DB.Instance.HlxCommand -= AddHlxCommand;// HLXSupport
                    DB.Instance.IniSettingsChanged -= AddIniSettingsChanged;// HLXSupport
                    DB.Instance.HlxRemotePCActivation -= AddHlxRemotePCActivation;
                    DB.Instance.ResetCounter -= AddResetCounter;

                    DB.Instance.SnapshotAdded -= AddSnapshotAdded;
                    DB.Instance.HlxRestoreDefaultSettings -= AddHlxRestoreDefaultSettings;
                    DB.Instance.HikVisionRecording -= AddHikVisionRecording;
                    DB.Instance.DoRestartSyncronization -= AddTKRestartSyncronization;
                    DB.Instance.HikVisionCommand -= AddHikVisionCommand;
                    // These two events belong to DB's DahuaCamera member, not to DB itself.
                    DB.Instance.DahuaCamera.DahuaCommand -= AddDahuaCommand;
                    DB.Instance.DahuaCamera.DahuaRecording -= AddDahuaRecording;

                    // This is the subscription the test fixture's Started check looks for; once it
                    // is removed, that check reads the engine as no longer started.
                    tksSync.StatusChanged -= AddTKStatusChanged;

                    areReactor.Set();
                    // Set last, so clients stay out of the database from here until something
                    // clears the flag.
                    DB.DbBlocked = true;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #region HLX

        // HLXSupport
        // ReSharper disable once UnusedMember.Local
        private bool IsAntipassSlotNetworkLoaded(GlobalAntipUserSlotInfo info)
        {
            // True only when the slot's network is one of the AC-215 networks loaded right now.
            return dctNetworks.ContainsKey(info.NetworkId);
        }

        #region Events

        /// <summary>
        /// True only when the activation's HLX panel is among the loaded HLX networks.
        /// </summary>
        private bool IsDoorActivationHlxLoaded(HLXDoorRemoteActivationInfo info)
        {
            return dctHlxNetworks.ContainsKey(info.HLXId);
        }

        private bool IsReaderActivationHlxLoaded(HLXReaderRemoteActivationInfo ra)
        {
            return dctHlxNetworks.ContainsKey(ra.HLXId);
        }
        #endregion
        #endregion

        /// <summary>
        /// Returns the format's own Formats collection, not a copy.
        /// </summary>
        private static IEnumerable<ReaderFormatRuleInfo> GetReaderFormatRules(ReaderFormatInfo rf)
        {
            return rf.Formats;
        }
        private static bool FormatRuleDescContainsB(ReaderFormatRuleInfo f)
        {
            // string.Contains is an ordinal, case-sensitive match, so "b" does not count, and a
            // null tDesc throws.
            return f.tDesc.Contains("B");
        }

        #region LPR
        private static bool IsPopupEnabled(DoorWarningInfo info)
        {
            return info.bPopupEnabled;
        }
        private static CameraViTraxInfo GetPlateAgentInfo(LPR_Server.IPlateDetectionAgent plate)
        {
            return plate.Info;
        }
        /// <summary>
        /// Both the group and the camera must match. For example, a row with group 5 and camera 9
        /// matches (5, 9) but not (5, 8).
        /// </summary>
        private static bool IsGroupMatchingCamera(VehicleAccessGrpCameraTZInfo tz, int idVehicleAccessGroup, int idLprCamera)
        {
            return tz.IdVehicleAccessGroup == idVehicleAccessGroup && tz.IdLPRCamera == idLprCamera;
        }

        private static int GetTimeZoneId(VehicleAccessGrpCameraTZInfo tz)
        {
            return tz.IdTimeZone;
        }
        #endregion
    }
}
