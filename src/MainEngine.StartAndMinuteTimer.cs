/*
 * Starts the server engine and runs its periodic timer work, and also sets up the .NET Remoting
 * client proxy. StartEngine prepares the database, loads networks and settings when the DB is up,
 * and starts the engine thread. It then loads pending downloads and scheduled actions, starts
 * tmrMinute and subscribes handlers to the DB's events. OnTimerTick, serialized by objTimerLock,
 * keeps a logon-server heartbeat row and runs scheduled backups and extra actions. It also resyncs
 * network and camera clocks after a clock jump, tracks HASP presence and asks for auto reports
 * through srvRemoting. StartLocalRemoting creates the srvRemoting proxy that the tick later uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Reflection;
using System.Globalization;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.VitraxLib;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Properties;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine
    {
        #region Remoting

        /// <summary>
        /// Returns false if the remoting config file throws a RemotingException, or if TcpPort or
        /// ServerAdderss is empty; otherwise srvRemoting holds a proxy and the result is true.
        /// </summary>
        private bool StartLocalRemoting()
        {
            // The config file is expected next to the assembly with ".config" appended to its full
            // path, e.g. a path ending in Server.exe reads Server.exe.config.
            String sConfigFile = typeof (ServerRoot).Module.Assembly.Location;

            // Configure remoting TCP via config file
            try
            {
                // The second argument (ensureSecurity) is false, so channels are registered
                // exactly as the file describes.
                RemotingConfiguration.Configure(sConfigFile + ".config", false);
            }
            catch (RemotingException ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return false;
            }

            // The URL is built and logged before the settings are checked, so with empty settings
            // the logged address has empty host or port parts.
            var sTempPath = "tcp://" + Settings.Default.ServerAdderss + ":" + Settings.Default.TcpPort + "/Connect";

            RILCommonDebug.DBG(sTempPath, false);

            if (!String.IsNullOrEmpty(Settings.Default.TcpPort) && !String.IsNullOrEmpty(Settings.Default.ServerAdderss))
            {
                //get the remote object 
                srvRemoting = (RemotingServer) Activator.GetObject(typeof(RemotingServer), sTempPath);
                srvRemoting.IsService = bIsService;
            }
            else
            {
                RILCommonDebug.DBG("Remote configuration failure.", true);
                return false;
            }

            RILCommonDebug.DBG("Remote configuration success.", true);
            return true;
        }
        #endregion Remoting

        /// <summary>
        /// Loads every pending download, using "" as the filter. It drops entries with IdPanel 0 or
        /// whose network isn't in dctNetworks and hands each remaining group to its network in one
        /// AddMessages call. E.g. downloads for networks 3, 3 and 5, with 5 not loaded, give a
        /// single call to network 3 with two items. A refused group is logged with its command
        /// names, and any exception is logged and swallowed.
        /// </summary>
        private void ReadMessages()
        {
            try
            {
                DateTime dtStart = DateTime.Now;
                RILCommonDebug.DBG("Start ReadMessages", false);

                IEnumerable<DownloadInfo> infDownloads = DB.Instance.GetDownloads("");
                if (infDownloads != null)
                {
                    var query =
                        from info in infDownloads
                        where info.IdPanel != 0 && dctNetworks.ContainsKey(info.IdNetwork)
                        group info by info.IdNetwork
                            into g
                            select g;

                    foreach (var downloads in query)
                    {
                        IAcNetwork network = dctNetworks[downloads.Key];
                        if (!network.AddMessages(downloads.ToArray()))
                        {
                            RILCommonDebug.DBG("Can't add download to " + network.Info.tDesc + ": " + string.Join(",", (from d in downloads
                                                                                                                 select d.eCommand.ToString()).ToArray()), false);
                        }
                    }
                }

                RILCommonDebug.DBG("Stop ReadMessages", false);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        private void ReadIniSettings()
        {
            // Only the exact text "1" turns queue logging on; a missing key falls back to "0", and
            // values such as "true" leave it off.
            bLogQueue = IniFile.GetValue("LogQueue", "0") == "1";
        }

        private static void UpdateReaderFormats()
        {
            try
            {
                // Pushes the reader formats from the database into NetworkBase's shared setting; a
                // failure is only logged, so the previous formats stay in place.
                NetworkBase.UpdateReaderFormats(DB.Instance.GetReaderFormats());
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        /// <summary>
        /// Timers the minute.
        /// </summary>
        /// <param name="state">The state.</param>
        private void OnTimerTick(Object state)
        {
            // The lock keeps ticks from overlapping when one runs longer than the timer period, so
            // the shared fields below are only touched by one tick at a time.
            lock (objTimerLock)
            {
            try
            {
                if(timerTick != null)
                {
                    // Subscribers of timerTick run first, inside the lock, on every tick.
                    timerTick(this, new EventArgs());
                }

                if (DB.Instance.Started)
                {
                    // The first tick with the DB up inserts a logon row and keeps its ID; later
                    // ticks only refresh LastInLiveTime on that row, acting as a heartbeat.
                    if (lsiLogon == null)
                    {
                        lsiLogon = new LogonServerInfo()
                        {
                            LogonTime = DateTime.Now,
                            LastInLiveTime = DateTime.Now
                        };
                        lsiLogon.ID = DB.Instance.InsertLogonServer(lsiLogon);
                    }
                    else
                    {
                        lsiLogon.LastInLiveTime = DateTime.Now;
                        DB.Instance.UpdateLogonServer(lsiLogon);
                    }
                }
                else
                {
                    // Make sure that we are communicating with the DB.
                    // If the DB is still off-line and we've already passed the time in which 
                    // we are supposed to restart the DB then restart it.
                    if (DB.Instance.AutoRestartTime.Ticks != 0 && DB.Instance.AutoRestartTime <= DateTime.Now)
                    {
                        RILCommonDebug.DBG("Trying to automatically restart DB connection", false);
                        DB.Instance.RestartServer();
                        return;
                    }
                }



                // Runs on each tick that gets this far, whether or not the DB reported Started.
                DB.Instance.SaveEvents();

                if (infNextBackups != null)
                {
                    // Only the first due entry with a non-zero iPeriodDays is dispatched per tick.
                    // The list is not reloaded here, so any other due entries are left for later
                    // ticks.
                    BackupInfo infCurrAction = infNextBackups.FirstOrDefault(b => b.iPeriodDays != 0 && b.dtDataBaseAction <= DateTime.Now);
                    if (infCurrAction != null)
                    {
                        switch (infCurrAction.eDataBaseAction)
                        {
                            case eDataBaseAction.backup:
                                AddBackup(this, new BackupEventArgs(infCurrAction.tBackUpFolder, infCurrAction.tFilePrefix, true));
                                break;
                            case eDataBaseAction.clear_events:
                                AddClearEvents(this, new ClearEventsEventArgs());
                                break;
                            case eDataBaseAction.export:
                                AddExport(this, new ExportEventArgs(infCurrAction.tExportDBName, infCurrAction.bExportAccDenied, infCurrAction.bExportAccGrant, infCurrAction.bExportAccRecord));
                                break;
                        }
                    }
                }

                if (infNextExtraActions != null)
                {
                    // Only the first entry with DoAction set is handled per tick. The list is
                    // reloaded from the DB afterwards even when tPath is empty and nothing was
                    // exported.
                    ExtraActionInfo infCurrAction = infNextExtraActions.FirstOrDefault(act => act.DoAction);
                    if (infCurrAction != null)
                    {
                        switch (infCurrAction.eAction)
                        {
                            case eExtraAction.export_visitors:
                                if (!string.IsNullOrEmpty(infCurrAction.tPath))
                                {
                                    DB.Instance.ExportVisitors(infCurrAction.tPath);
                                    infCurrAction.dtLastAction = DateTime.Now;
                                    DB.Instance.UpdateExtraAction(infCurrAction);
                                }

                                break;
                        }

                        infNextExtraActions = DB.Instance.GetExtraActions();
                    }
                }


                // Wall time elapsed since the previous tick; dtCurrentTime is reset right away, so
                // a clock jump triggers the resync below only once.
                TimeSpan currentTimeSpan = DateTime.Now - dtCurrentTime;                

                dtCurrentTime = DateTime.Now;
                // A clock moved backwards yields a negative span, which is made positive so it is
                // treated like a forward jump. E.g. a one-minute interval with the clock set back
                // ten minutes gives -9 minutes, handled as 9 minutes.
                if(currentTimeSpan.TotalSeconds < 0)
                {
                    currentTimeSpan = currentTimeSpan.Negate();
                }
                
                // Everything below is skipped while the DB is not started or DbBlocked is set.
                if (DB.Instance.Started && !DB.DbBlocked)
                {
                    CheckNetworksByHasp();
     
                    // HikVision cameras are loaded when a valid HASP appears and removed when it
                    // disappears. HaspChanged fires only on a change, not on every tick.
                    bool isExists = HaspObject.ValidHaspExist();
                    if(bHaspExists != isExists)
                    {
                        bHaspExists = isExists;
                        if(bHaspExists)
                        {
                            UpdateHikVisionCameras();
                        }
                        else
                        {
                            // Keys are copied first so the dictionary can change during removal;
                            // one failing removal ends the loop and leaves the later cameras in
                            // place.
                            var cameraIds = dctHikVisionCameras.Keys.ToArray();
                            try
                            {
                                foreach (var v in cameraIds)
                                {
                                    RemoveHikVisionCamera(v);
                                }
                            }
                            catch (Exception e)
                            {
                                RILCommonDebug.ErrorLog(e);
                            }
                        }
                        AddHaspChanged(this, new HaspStatusEventArgs(bHaspExists));
                    }

                    // Device clocks of all Hlx and other networks are pushed only after a clock
                    // jump larger than TIME_SYNC_DET.
                    if (currentTimeSpan > TIME_SYNC_DET)
                    {
                        var hlxs = dctHlxNetworks.Values.ToArray();
                        foreach (var hlxNetwork in hlxs)
                        {
                            hlxNetwork.UpdateTimeDate();
                        }

                        foreach (var network in dctNetworks.Values)
                        {
                            network.UpdateTimeDate();
                        }
                    }

                    // Camera clocks are set after a jump or once UPDATE_TIME_PERIOD has passed.
                    // dtLastVitraxUpdate advances only when some camera was updated, so with no
                    // cameras this block runs again on every tick.
                    if (currentTimeSpan > TIME_SYNC_DET || dtLastVitraxUpdate + UPDATE_TIME_PERIOD < DateTime.Now)
                    {
                        bool bAnyUpdatedCamera = false;

                        CameraViTraxInfo[] arrCameraVitraxs = DB.Instance.GetCameraViTraxs();

                        var vitraxIPsList = new List<string>();

                        foreach (CameraViTraxInfo camVitrax in arrCameraVitraxs)
                        {
                            try
                            {
                                NetworkInfo network = DB.Instance.GetNetworkByCamera(camVitrax.ID);

                                // A Vitrax camera is updated only if its server is loaded and the
                                // server knows its identifier; errors per camera are logged and
                                // the loop goes on.
                                if (dctVitrax.ContainsKey(camVitrax.ServerVitraxId) &&
                                    dctVitrax[camVitrax.ServerVitraxId][camVitrax.tCameraIdent] != null)
                                {
                                    if (network != null && (network.wType == eNetworkType.TCPIP) && !vitraxIPsList.Contains(network.IPAddress()))
                                    {
                                        vitraxIPsList.Add(network.IPAddress());
                                    }

                                    dctVitrax[camVitrax.ServerVitraxId][camVitrax.tCameraIdent].UpdateCameraTime();

                                    bAnyUpdatedCamera = true;
                                }
                            }
                            catch (Exception e)
                            {
                                RILCommonDebug.ErrorLog(e);
                            }
                        }

                        var cams = dctHikVisionCameras.Values.ToArray();
                        foreach (var cam in cams)
                        {
                            try
                            {
                                cam.SetDateTime(DateTime.Now);
                                bAnyUpdatedCamera = true;
                            }
                            catch (Exception e)
                            {
                                RILCommonDebug.ErrorLog(e);
                            }
                        }

                        var dahuaCams = dctDahuaCameras.Values.ToArray();
                        // Dahua calls have no per-camera catch, so an exception from one goes to
                        // the outer catch and ends the rest of this tick.
                        if (dahuaCams.Length > 0)
                        {
                            foreach (var cam in dahuaCams)
                                cam.SetDateTime(DateTime.Now);

                            bAnyUpdatedCamera = true;
                        }

                        if (bAnyUpdatedCamera) dtLastVitraxUpdate = DateTime.Now;
                    }

                    // Duplicate events are cleared at most once per CLEAR_DUPLICATE_PERIOD.
                    if (dtLastClearDuplicate + CLEAR_DUPLICATE_PERIOD < DateTime.Now)
                    {
                        DB.Instance.ClearDuplicateEvents();
                        dtLastClearDuplicate = DateTime.Now;
                    }

                    // The auto report request goes through srvRemoting, which StartLocalRemoting
                    // must have set; an exception here is caught by the outer handler.
                    ReportObject infReport = DB.Instance.GetNextReportAuto();
                    if (infReport != null)
                        srvRemoting.FireAutoReportNeed(new AutoReportEventArgs(infReport));
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            }
        }

        private static void UpdateRegistry()
        {
            try
            {
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }
        internal void StartEngine()
        {
            try
            {
                // Clears the blocked flag first so the timer work guarded by DbBlocked can run
                // again.
                DB.DbBlocked = false;

                // After a requested restart the connection strings are rebuilt and the DB is
                // initialized again. Otherwise only the schema version of an already started DB is
                // checked.
                if (DB.RestartDb)
                {
                    DB.RenewConnectionStrings();
                    DB.Instance.InitDB();
                    DB.RestartDb = false;
                }
                else
                {
                    if (DB.Instance.Started)
                    {
                        DB.Instance.CheckDBVersion(DB.GetRunWithoutDBChecking());
                    }
                }
                // Set before the engine thread is created, so the thread sees the engine as
                // working from its start.
                bEngineWorks = true;

                // Settings, reader formats, networks, Hlx networks and car parkings are loaded
                // only when the DB is up, before the engine thread starts.
                if (DB.Instance.Started)
                {
                    ReadIniSettings();

                    UpdateReaderFormats();

                    UpdateNetworks();

                    UpdateHlxNetworks();

                    UpdateCarParkings();

                    SendSystemStatus();
                }

                Engine = new Thread(EngineLoop) { Name="MainEngine", Priority = ThreadPriority.Highest };
                Engine.SetApartmentState(ApartmentState.MTA);
                // The thread's UI culture comes from the DB language value cast to a culture
                // identifier.
                Engine.CurrentUICulture = new CultureInfo((int)DB.Instance.CurLanguage);
                Engine.Start();

                if (DB.Instance.Started)
                {
                    // Pending downloads are queued after the thread has started, and the backup
                    // and extra action schedules used by OnTimerTick are loaded.
                    ReadMessages();
                    infNextBackups = DB.Instance.GetNextDataBaseActions();
                    infNextExtraActions = DB.Instance.GetExtraActions();
                }

                // Setting the reference time before starting the timer keeps the first tick from
                // seeing a large span and resyncing clocks.
                dtCurrentTime = DateTime.Now;

                // A due time of 0 fires the first tick immediately, then once per TIMER_LOOP.
                tmrMinute.Change(0,
                                 (int)TIMER_LOOP.TotalMilliseconds);

                // Handlers are added with +=, so every call of StartEngine adds one more
                // subscription to each of these events.
                DB.Instance.PanelManualOperat += AddPanelManualOperat;
                DB.Instance.PanelTest += AddPanelTest;
                DB.Instance.StartedFindPanel += AddStartedFindPanel;
                DB.Instance.StoppedFindPanel += AddStoppedFindPanel;

                DB.Instance.DoorsUpdated += AddDoorsUpdated;
                DB.Instance.InputsUpdated += AddInputsUpdated;
                DB.Instance.ReadersUpdated += AddReadersUpdated;
                DB.Instance.OutputsUpdated += AddOutputsUpdated;
                DB.Instance.CamerasUpdated += AddCamerasUpdated;

                DB.Instance.DownloadInserted += AddDownloadInserted;
                DB.Instance.RequestUserStatus += AddRequestUserStatus;

                DB.Instance.UpdateTimeDate += AddUpdateTimeDate;
                DB.Instance.RequestTimeDate += AddRequestTimeDate;

                DB.Instance.MassManualOperation += AddMassManualOperation;

                DB.Instance.FirmwareUpdate += AddFirmwareUpdate;
                DB.Instance.Backup += AddBackup;
                DB.Instance.Import += AddImport;
                DB.Instance.ImportOld += AddImportOld;
                DB.Instance.ImportEarlier += AddImportEarlier;
                DB.Instance.Clear += AddClear;
                DB.Instance.ClearEvents += AddClearEvents;
                DB.Instance.Restart += AddRestart;
                DB.Instance.Shrink += AddShrink;

                DB.Instance.CopyDB += AddCopyDB;
                DB.Instance.BackupUpdated += AddBackupUpdated;

                DB.Instance.ModemInitialize += AddModemInitialize;
                DB.Instance.ModemConnect += AddModemConnect;
                DB.Instance.ModemDisconnect += AddModemDisconnect;

                DB.Instance.AlarmUpdated += AddAlarmUpdated;
                DB.Instance.AntipassUpdated += AddAntipassUpdated;

                DB.Instance.VitraxServerDeleted += AddVitraxServerDeleted;
                DB.Instance.VitraxServerInserted += AddVitraxServerInserted;
                DB.Instance.VitraxServerUpdated += AddVitraxServerUpdated;

                DB.Instance.EntitiesChanged += AddEntitiesChanged;
                DB.Instance.EventInserted += AddEventInserted;

                DB.Instance.RecordStatus += AddRecordStatus;

                DB.Instance.LanguageChanged += AddLanguageChanged;

                DB.Instance.MessageInserted += AddMessageInserted;

                DB.Instance.LinkChanged += AddLinkChanged;
                DB.Instance.FullUploadInitialized += AddFullUploadInitialized;

                DB.Instance.HlxRequest += AddHlxRequest;
                DB.Instance.HlxUpdate += AddHlxUpdate;
                DB.Instance.StartSearchHlx += AddStartSearchHlx;
                DB.Instance.StartReceiveEventsHlx += AddStartReceiveEventsHlx;
                DB.Instance.StartFirmwareUpgradeHlx += AddStartFirmwareUpgradeHlx;
                DB.Instance.HlxSystemStatusUpdate += AddHlxSystemStatusUpdate;
                DB.Instance.HlxCommand += AddHlxCommand;
                DB.Instance.IniSettingsChanged += AddIniSettingsChanged;
                DB.Instance.HlxRemotePCActivation += AddHlxRemotePCActivation;
                DB.Instance.ResetCounter += AddResetCounter;
                DB.Instance.SnapshotAdded += AddSnapshotAdded;

                DB.Instance.HlxRestoreDefaultSettings += AddHlxRestoreDefaultSettings;

                DB.Instance.HikVisionRecording += AddHikVisionRecording;
                DB.Instance.DoRestartSyncronization += AddTKRestartSyncronization;

                DB.Instance.HikVisionCommand +=AddHikVisionCommand;

                DB.Instance.DahuaCamera.DahuaCommand += AddDahuaCommand;
                DB.Instance.DahuaCamera.DahuaRecording += AddDahuaRecording;

                tksSync.StatusChanged += AddTKStatusChanged;

                // The work status is announced even when the DB is not started.
                OnStatusChanged(this, new ServerStatusChangedEventArgs(eServerStatus.work));

                if (DB.Instance.Started)
                {
                    RunInfo infRun = DB.Instance.GetRun();

                    #region T&K Sync

                    // The T&K synchronization starts only when the run settings enable it.
                    if(infRun.bTimeKeeper)
                    {
                        tksSync.Start();
                    }

                    #endregion T&K Sync

                }
            }
            catch (Exception exc)
            {
                // Any exception is logged and swallowed, which can leave the engine partly started
                // with bEngineWorks already true.
                RILCommonDebug.ErrorLog(exc);
            }
        }
    }
}
