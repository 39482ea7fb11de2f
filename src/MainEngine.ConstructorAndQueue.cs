/*
 * Builds the single server engine and runs its prioritised message queue, network loading and the
 * handlers for camera motion and licence-plate events. The static constructor sets the timing
 * periods and creates the one instance. The instance constructor starts local remoting, creates
 * the collections, opens the database and creates the minute timer. Producers call Push and a
 * consumer calls Pop under a shared lock, and the AutoResetEvent signals whether the queue holds
 * messages. The Update methods copy networks, Hlx panels and parking areas from the database into
 * the dictionaries, and the handlers store events and report them through the remoting object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;

using Brarenix.Musketeer.LPR_Server;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Shared.VitraxLib;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.HikVisionLib;

using Timer = System.Threading.Timer;
using Brarenix.Musketeer.Server.Messages;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Musketeer Main Managing Class
    /// </summary>
    internal sealed partial class MainEngine
    {
        #region Private Fields

        /// <summary>
        /// DateTime(0) is the minimum value, so any elapsed-time check against these two fields
        /// counts as overdue the first time it runs.
        /// </summary>
        private DateTime dtLastVitraxUpdate = new DateTime(0);
        private DateTime dtLastClearDuplicate = new DateTime(0);

        /// <summary>
        /// Unlike the other timestamps, this one starts at construction time, so the first status
        /// period is measured from start-up.
        /// </summary>
        private DateTime dLastStatusSent = DateTime.Now;

        #endregion

        #region Internal Details

        /// <summary>
        /// Guards lstMessages and the queue signal in Push and Pop, so an insert, a removal and the
        /// pause-time reordering never run at once.
        /// </summary>
        private readonly object objQueueLock = new object();
        private readonly object objTimerLock = new object();

        /// <summary>
        /// Time of the last MashElimenation run; Push uses it to allow at most one run per
        /// PAUSE_PERIOD.
        /// </summary>
        private DateTime dtLastPause = new DateTime(0);

        #endregion

        // Constructor

        private MainEngine()
        {
            // Every failure is logged and swallowed, so the instance always exists, but fields
            // assigned after a failing step stay null.
            try
            {
                RILCommonDebug.DBG("MainEngine started. Server version " + RunInfo.iVersionServerCurrent +
                    ", DB version " + RunInfo.iVersionDBCurrent, true);
                // The registry is updated before remoting starts, and it is the only step that
                // runs whether or not remoting comes up.
                UpdateRegistry();

                // The rest of the set-up depends on this result; if remoting fails, the queue,
                // dictionaries, database and timer are never created.
                IsRemotingStarted = StartLocalRemoting();
                if (IsRemotingStarted)
                {
                    lstMessages = new List<BaseMessage>();
                    dctNetworks = new Dictionary<int, IAcNetwork>();
                    dctHlxNetworks = new Dictionary<int, HlxNetwork>();
                    dctCarParkings = new Dictionary<int, AccAreaInfo>();
                    // Only the Vitrax dictionary gets its own try, so a failure there is logged
                    // and the remaining cameras and the database are still set up.
                    try
                    {
                        dctVitrax = new Dictionary<int, VitraxServerObject>();
                    }
                    catch (Exception ex)
                    {
                        RILCommonDebug.ErrorLog(ex);
                    }
                    dctHikVisionCameras = new Dictionary<int, HikVisionCameraObject>();
                    dctDahuaCameras = new Dictionary<int, DahuaCameraObject>();
                    luxLprCameras = new Dictionary<int, IPlateDetectionAgent>();

                    // The handlers are attached before InitDB, so status changes and watchdog
                    // messages raised during initialisation reach the engine.
                    DB.Instance.DBStatusChanged += AddStatusChanged;
                    DB.Instance.WatchdogMessage += AddWatchdogMessage;
                    DB.Instance.InitDB();
                    if (DB.Instance.Started)
                    {
                        // The database language value is used as a culture identifier, so later
                        // resource strings such as the HASP messages use that language.
                        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo((int)DB.Instance.CurLanguage);
                        lsiLogon = new LogonServerInfo()
                        {
                            LogonTime = DateTime.Now,
                            LastInLiveTime = DateTime.Now
                        };
                        // The logon record is written first, and the ID the database returns is
                        // stored back on it for later updates of the same row.
                        lsiLogon.ID = DB.Instance.InsertLogonServer(lsiLogon);
                    }

                    tksSync = new TimeKeeperSync();

                    // Created unsignalled, since the queue starts empty; Push sets it and Pop
                    // resets it once the last message is taken.
                    areReactor = new AutoResetEvent(false);

                    // The HASP result is read once at start-up and kept in a field.
                    bHaspExists = HaspObject.ValidHaspExist();

                    string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    // This Timer constructor sets only the callback and does not start it; it
                    // stays idle until Change is called with a due time and period.
                    tmrMinute = new Timer(OnTimerTick);

                    // Grants full file access to the folder that holds the executing assembly,
                    // through a code-access-security Assert.
                    FileIOPermission perm = new FileIOPermission(FileIOPermissionAccess.AllAccess, path);
                    perm.Assert();
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        /// <summary>
        /// Every period is assigned before the instance is created, because the instance
        /// constructor runs inside this static constructor.
        /// </summary>
        static MainEngine()
        {
            UP_TIME = DateTime.Now;
            // Timing constants: status every 20 s, main loop 1 min, update 1 h, time sync 15 min,
            // duplicate clearing 24 h, global link 10 min, queue pause 10 s, priority boost after
            // 30 s, long message 2 s.
            STATUS_SENT_PERIOD = new TimeSpan(0, 0, 20);
            TIMER_LOOP = new TimeSpan(0, 1, 0);
            UPDATE_TIME_PERIOD = new TimeSpan(1, 0, 0);
            TIME_SYNC_DET = new TimeSpan(0, 15, 0);
            CLEAR_DUPLICATE_PERIOD = new TimeSpan(24, 0, 0);
            GLOBAL_LINK_PERIOD = new TimeSpan(0, 10, 0);
            PAUSE_PERIOD = new TimeSpan(0, 0, 10);
            TIMEOUT_BEFORE_INCREASE_PRIORITY = new TimeSpan(0, 0, 30);
            LONG_MESSAGE_TIME = new TimeSpan(0, 0, 2);
            engInstance = new MainEngine();
        }

        /// <summary>
        /// The instance is created once by the static constructor, so every caller gets the same
        /// object.
        /// </summary>
        public static MainEngine Instance
        {
            get
            {
                return engInstance;
            }
        }

        /// <summary>
        /// Reads the live value from the remoting server and returns false when that server does
        /// not exist.
        /// </summary>
        public bool IsService
        {
            get
            {
                return srvRemoting != null && srvRemoting.IsService;
            }
            set
            {
                if (srvRemoting != null)
                {
                    srvRemoting.IsService = value;
                }
                // The value is also kept locally, so it is not lost when srvRemoting is still
                // null.
                bIsService = value;
            }
        }

        public bool IsRemotingStarted
        {
            get
            {
                return isRemotingStarted;
            }
            private set
            {
                isRemotingStarted = value;
            }
        }

        public Thread Engine
        {
            get
            {
                return engineThread;
            }
            private set
            {
                engineThread = value;
            }
        }

        /// <summary>
        /// Handlers are added and removed without a lock: each pass combines with the handler it
        /// last read and stores the result only if timerTick still equals it.
        /// </summary>
        public event EventHandler TimerTick
        {
            add
            {
                EventHandler previousHandler;

                EventHandler currentHandler = timerTick;
                do
                {
                    previousHandler = currentHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(
                        ref timerTick, newHandler, previousHandler);
                } while (currentHandler != previousHandler);
            }
            remove
            {
                EventHandler previousHandler;

                EventHandler currentHandler = timerTick;
                do
                {
                    previousHandler = currentHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(
                        ref timerTick, newHandler, previousHandler);
                } while (currentHandler != previousHandler);
            }
        }

        /// <summary>
        /// Runs the pending database job at most once and reports its start and end to the remoting
        /// clients.
        /// </summary>
        public void DoDbWork()
        {
            try
            {
                if (bdmDbWork != null)
                {
                    RILCommonDebug.DBG("DoDbWork", true);
                    eDataBaseAction action = bdmDbWork.Action;
                    // Clients are told that database work has started, and which action it is,
                    // before the job runs.
                    srvRemoting.FireServerStatusChanged(new ServerStatusChangedEventArgs(eServerStatus.DBWork, action));
                    srvRemoting.FireDBEvent(action, false);
                    bdmDbWork.Run();
                    // The job is cleared only after Run succeeds; if Run throws, the job stays
                    // pending and the completion notifications are not sent.
                    bdmDbWork = null;
                    // After the work finishes, the real status is computed again and sent,
                    // followed by the finished DBEvent for the same action.
                    srvRemoting.FireServerStatusChanged(new ServerStatusChangedEventArgs(CheckServerStatus()));
                    srvRemoting.FireDBEvent(action, true);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Inserts a message into the queue by its priority
        /// </summary>
        private void Push(BaseMessage msg)
        {
            // While the engine is stopped, messages are dropped without being queued.
            if (bEngineWorks)
            {
                lock (objQueueLock)
                {
                    try
                    {
                        // The list is kept in ascending Priority order, so a lower value is
                        // handled sooner. A new message goes before the first one with a larger
                        // value, which keeps equal priorities in arrival order: with [1,3,3,5],
                        // pushing 3 puts it at index 3.
                        for (int i = 0; i < lstMessages.Count; i++)
                        {
                            if (msg.Priority < lstMessages[i].Priority)
                            {
                                lstMessages.Insert(i, msg);
                                // Wakes the consumer waiting on areReactor.
                                areReactor.Set();
                                return;
                            }
                        }
                        // No queued message has a larger value, so the new one goes to the end.
                        lstMessages.Add(msg);
                        areReactor.Set();
                    }
                    catch (Exception ex)
                    {
                        RILCommonDebug.ErrorLog(ex);
                    }
                    finally
                    {
                        // The finally block runs after the early return too, so logging and the
                        // overload check follow every insert.
                        if (bLogQueue)
                        {
                            RILCommonDebug.DBG("Push " + msg + " " + lstMessages.Count, false);
                        }
                        // Overload check: once the queue is longer than MESSAGES_TO_PAUSE and more
                        // than 10 s have passed since the last run, the networks are paused and
                        // old messages are moved forward. This runs while the queue lock is still
                        // held.
                        if (lstMessages.Count > MESSAGES_TO_PAUSE)
                        {
                            if (DateTime.Now - dtLastPause > PAUSE_PERIOD)
                            {
                                MashElimenation();
                                dtLastPause = DateTime.Now;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first message from the queue
        /// </summary>
        private BaseMessage Pop()
        {
            // Returns null when the engine is stopped, the queue is empty or the removal throws.
            if (bEngineWorks)
            {
                lock (objQueueLock)
                {
                    try
                    {
                        if (lstMessages.Count != 0)
                        {
                            // The head of the list has the lowest Priority value, so it is handled
                            // first.
                            BaseMessage msg = lstMessages[0];
                            lstMessages.RemoveAt(0);
                            if (lstMessages.Count == 0)
                            {
                                // Resetting the signal only when the queue becomes empty, while
                                // the lock is held, keeps it set exactly as long as messages
                                // remain.
                                areReactor.Reset();
                            }
                            if (bLogQueue)
                            {
                                RILCommonDebug.DBG("Pop " + msg + " " + lstMessages.Count, false);
                            }
                            return msg;
                        }
                    }
                    catch (Exception ex)
                    {
                        RILCommonDebug.ErrorLog(ex);
                    }
                }
            }
            RILCommonDebug.DBG("Pop null " + lstMessages.Count, false);
            return null;
        }

        /// <summary>
        /// Loads networks the engine does not hold yet, starts their polling, and then checks the
        /// HASP panel limit.
        /// </summary>
        private void UpdateNetworks()
        {
            try
            {
                BaseNetworkInfo[] networks = DB.Instance.GetNetworks();
                if (networks != null)
                {
                    // Networks whose ID is already in dctNetworks are skipped, so repeated calls
                    // only add new ones.
                    foreach (BaseNetworkInfo info in networks.Where(ni => !dctNetworks.ContainsKey(ni.ID)))
                    {
                        // A new network is marked not connected in the database before polling
                        // starts.
                        if (info.dtConnected != BaseNetworkInfo.NOT_CONNECTED)
                        {
                            info.dtConnected = BaseNetworkInfo.NOT_CONNECTED;
                            DB.Instance.UpdateNetwork(info);
                        }

                        IAcNetwork network;
                        // The info object's runtime type picks the AddNetwork overload, and any
                        // other type is skipped without being started.
                        if (info is NetworkInfo)
                        {
                            network = AddNetwork((NetworkInfo)info);
                        }
                        else if (info is Ac825NetworkInfo)
                        {
                            network = AddNetwork((Ac825NetworkInfo)info);
                        }
                        else
                        {
                            continue;
                        }
                        network.StartPooling();
                    }
                    // The limit check runs after the new networks are added, so they count toward
                    // the panel total.
                    CheckNetworksByHasp();
                    DB.Instance.UpdateAllSlots();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void UpdateHlxNetworks()
        {
            try
            {
                AbstractHlxPanelInfo[] panels = DB.Instance.GetHlxPanelInfos();
                if (panels != null)
                {
                    // Select is lazy, so AddHlxNetwork runs for each new panel just before that
                    // network starts polling.
                    foreach (HlxNetwork network in panels
                        .Where(ni => !dctHlxNetworks.ContainsKey(ni.ID))
                        .Select(ni => AddHlxNetwork(ni)))
                    {
                        network.StartPooling();
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void UpdateCarParkings()
        {
            try
            {
                // The whole dictionary is replaced. If two parking areas share an ID, ToDictionary
                // throws, and the previous dictionary stays in place.
                dctCarParkings = DB.Instance.GetAccessArea()
                    .Where(area => area.IsParking)
                    .ToDictionary(area => area.ID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Disables networks beyond the HASP panels limit
        /// </summary>
        private void CheckNetworksByHasp()
        {
            // Adds up the enabled panels of every enabled network, asking the database for each
            // network's count.
            int enabledPanels = dctNetworks.Values
                .Where(n => n.Enabled)
                .Sum(net => DB.Instance.GetEnabledPanelCountByNet(net.Info.ID));

            // Networks are disabled from the end of the enumeration until the total is within the
            // limit. For example, with a limit of 10 and networks with 4, 5 and 6 panels (15 in
            // all), the last one is disabled, leaving 9.
            foreach (IAcNetwork network in dctNetworks.Values.Reverse())
            {
                if (enabledPanels <= HaspObject.PanelsHaspLimit())
                {
                    break;
                }

                int panelsCount = DB.Instance.GetEnabledPanelCountByNet(network.Info.ID);
                // A network with no enabled panels does not lower the total, so it is left
                // enabled.
                if (panelsCount > 0)
                {
                    RILCommonDebug.DBG(network.Info.tDesc + " disabled by HASP", true);
                    string pcName = DB.Instance.GetServerPCName();
                    // A HASP message naming the network is stored in the database.
                    MessageInfo message = new MessageInfo(Strings.strHASPNotInserted, "strHASPNotInserted",
                        Strings.strNetworkInactive, "strNetworkInactive", network.Info.tDesc, "Network", 0, "Server", 0,
                        pcName);
                    DB.Instance.InsertMessage(message);
                    network.Info.bEnabled = false;
                    enabledPanels -= panelsCount;
                }
            }
        }

        /// <summary>
        /// Pauses the networks and raises the priority of messages waiting too long
        /// </summary>
        private void MashElimenation()
        {
            // All access-control and Hlx networks are paused first.
            foreach (IAcNetwork network in dctNetworks.Values)
            {
                network.PauseNetwork();
            }
            foreach (HlxNetwork network in dctHlxNetworks.Values)
            {
                network.PauseNetwork();
            }

            // Messages created more than 30 s ago have their Priority value lowered by 10, so they
            // move forward. For example, a message from 40 s ago with priority 15 becomes 5.
            DateTime dtTimeout = DateTime.Now - TIMEOUT_BEFORE_INCREASE_PRIORITY;
            int count = 0;
            foreach (BaseMessage msg in lstMessages.Where(m => m.Created < dtTimeout))
            {
                msg.Priority -= 10;
                count++;
            }

            if (count > 0)
            {
                RILCommonDebug.DBG("MashElimenation " + count, false);
                // The list is sorted again only when something changed, in the same ascending
                // order that Push keeps.
                lstMessages.Sort((msg1, msg2) =>
                    msg1.Priority == msg2.Priority ? 0 : msg1.Priority < msg2.Priority ? -1 : 1);
            }
        }

        // "private" handlers

        /// <summary>
        /// Handles HikVision Cameras motion
        /// </summary>
        private void HikVisionMotion(HikVisionCameraInfo hikVisionCameraInfo, bool bMotion)
        {
            // Upload time and real time both take the moment the notification arrives.
            EventPanelInfo epi =
                new EventPanelInfo
                {
                    iEventType = bMotion ? (byte)EventType.evMotionDetected : (byte)EventType.evMotionDetectionStopped,
                    iEventSource = (byte)eCameraType.cmHikVision,
                    tDesc = hikVisionCameraInfo.tDesc,
                    CameraId = hikVisionCameraInfo.ID,
                    dtEventUpload = DateTime.Now,
                    dtEventReal = DateTime.Now
                };

            // A null result from the database becomes an empty array, so Any below is safe and the
            // options passed to clients are never null.
            CameraOptionsInfo[] cos = DB.Instance.GetCameraOptionsByCamera(hikVisionCameraInfo.ID, eCameraType.cmHikVision) ?? new CameraOptionsInfo[0];
            // A snapshot is also needed when any option pops up on motion without live video, so
            // clients still get an image.
            bool popupMotionNotLiveVideo = cos.Any(opt => opt.bPopupMotion && !opt.bLiveVideo);
            // The event is stored first, and the returned instance replaces the local one, so the
            // snapshot and clients get the stored event.
            epi = DB.Instance.InsertEvent(epi);
            CameraSnapshotsInfo csi = null;
            if (hikVisionCameraInfo.bMotionSnapshot || popupMotionNotLiveVideo)
            {
                csi = CreateSnapshot(epi, hikVisionCameraInfo);
            }

            // Clients receive the motion state together with the camera options, the stored event
            // and the snapshot, which may be null.
            srvRemoting.FireMotionStatus(new MotionStatusReceivedEventArgs(hikVisionCameraInfo, bMotion, cos,
                epi, csi));
        }

        /// <summary>
        /// Handles Dahua Cameras motion
        /// </summary>
        private void DahuaMotion(DahuaCameraInfo daCameraInfo, bool isMotion)
        {
            // Built the same way as in HikVisionMotion, but with the Dahua source type.
            EventPanelInfo epi =
                new EventPanelInfo
                {
                    iEventType = isMotion ? (byte)EventType.evMotionDetected : (byte)EventType.evMotionDetectionStopped,
                    iEventSource = (byte)eCameraType.cmDahua,
                    tDesc = daCameraInfo.tDesc,
                    CameraId = daCameraInfo.ID,
                    dtEventUpload = DateTime.Now,
                    dtEventReal = DateTime.Now
                };

            CameraOptionsInfo[] cos = DB.Instance.GetCameraOptionsByCamera(daCameraInfo.ID, eCameraType.cmDahua) ?? new CameraOptionsInfo[0];
            bool popupMotionNotLiveVideo = cos.Any(opt => opt.bPopupMotion && !opt.bLiveVideo);
            epi = DB.Instance.InsertEvent(epi);
            CameraSnapshotsInfo csi = null;
            // A snapshot is taken if the camera's SaveSnapshot flag is set or any option needs a
            // popup image without live video.
            if (daCameraInfo.SaveSnapshot || popupMotionNotLiveVideo)
            {
                csi = CreateSnapshot(epi, daCameraInfo);
            }

            srvRemoting.FireMotionStatus(new MotionStatusReceivedEventArgs(daCameraInfo, isMotion, cos,
                epi, csi));
        }

        /// <summary>
        /// Handles Lux Cameras plate detection
        /// </summary>
        private void LuxPlateDetected(IPlateDetectionAgent detectionInfo, PlateList plates)
        {
            RILCommonDebug.DBG("LuxPlateDetected", false);

            // Only the first plate in the list is used.
            PlateData platesInfo = plates.GetPlates().First();

            CameraViTraxInfo mLprcamerainfo = detectionInfo.Info;

            LPROutputInfo[] mLproutput = null;

            // Outputs are loaded only for a camera whose Type and TransmitTo both equal 2; for any
            // other camera mLproutput stays null and nothing is sent.
            if (platesInfo != null)
            {
                try
                {
                    //Gets LPR Cameras Outputs Details Relays
                    CameraViTraxInfo lpr = mLprcamerainfo != null && mLprcamerainfo.Type == 2 /*refers to the 'Output Device' option*/
                                && mLprcamerainfo.TransmitTo == 2 /*refers to the 'Panel' option*/ ? mLprcamerainfo : null;
                    if (lpr != null)
                    {
                        mLproutput = DB.Instance.GetLPROutputByLPRCameraId(lpr.ID);
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                }
            }

            // With no outputs, the detection is only logged: no event is stored and no gate is
            // opened.
            if (mLproutput == null || mLproutput.Length == 0)
            {
                RILCommonDebug.DBG(
                    string.Format("No Outputs Panel Exist For LPR {0}", mLprcamerainfo.ID)
                    , true);
            }
            else
            {
                foreach (LPROutputInfo output in mLproutput)
                {
                    #region Prepare Event Base

                    // One event is prepared for each output panel, with the recognition time as
                    // the real event time.
                    EventPanelInfo epi =
                        new EventPanelInfo
                        {
                            IdPanel = output.PanelId,
                            tDesc = mLprcamerainfo.tDesc,
                            CameraId = mLprcamerainfo.ID,
                            dtEventReal = platesInfo.RecogniztionDate
                        };

                    #endregion Prepare event base

                    bool accOK = false;
                    eEventDetailsAccessDenied denied = eEventDetailsAccessDenied.Unknown;
                    // A plate that fails validation is only logged, with no gate action and no
                    // event.
                    if (!VehicleInfo.ValidatePlate(platesInfo.RecognizedPlate))
                    {
                        RILCommonDebug.DBG(
                            string.Format("Wrong Vehicle Plate Characther {0}", platesInfo.RecognizedPlate)
                            , false);
                    }
                    else
                    {
                        VehicleInfo mVehicle = DB.Instance.GetVehicleByPlateNumber(platesInfo.RecognizedPlate);
                        if (mVehicle == null)
                        {
                            RILCommonDebug.DBG(
                                string.Format("No Vehicle With Plate {0} Exist In Records", platesInfo.RecognizedPlate)
                                , true);
                        }
                        else
                        {
                            // A vehicle in the unlimited access group is granted access without
                            // any time-zone check.
                            if (mVehicle.AccessGroup == (int)VehicleAccessGroupInfo.Unlimited)
                            {
                                accOK = true;
                            }
                            else
                            {
                                VehicleAccessGrpCameraTZInfo[] vehicletzs = DB.Instance.GetVehicleAccessGrpCameraTZ();
                                if (vehicletzs.Length == 0)
                                {
                                    RILCommonDebug.DBG(
                                        "No Time Zone Exist In Records"
                                        , true);
                                }

                                IEnumerable<int> tzs = null;
                                if (vehicletzs.Length > 0)
                                {
                                    // Keeps the time zones linked to both this vehicle's access
                                    // group and this camera.
                                    tzs =
                                        vehicletzs.Where(
                                            tz => tz.IdVehicleAccessGroup == mVehicle.AccessGroup && tz.IdLPRCamera == mLprcamerainfo.ID)
                                            .Select(
                                                tz => tz.IdTimeZone);
                                }

                                // No matching time zone counts as a denial with the time-zone
                                // reason.
                                if (tzs == null || !tzs.Any())
                                {
                                    denied = eEventDetailsAccessDenied.NotValidatTimeZone;
                                    RILCommonDebug.DBG(
                                        string.Format("No Time Zone Exist For For Vehicle {0}", mVehicle.VehiclePlateInfo)
                                        , true);
                                }
                                else
                                {
                                    // Access is granted if any one of the matching time zones is
                                    // active now.
                                    bool tzRes = tzs.Any(tz => TimezoneChecker.Instance.IsTimezoneNow(tz));

                                    if (tzRes)
                                    {
                                        accOK = true;
                                    }
                                    else
                                    {
                                        denied = eEventDetailsAccessDenied.NotValidatTimeZone;
                                    }
                                }
                            }

                            #region Open Gate or Not

                            if (accOK)
                            {
                                // The open-gate delay is split into a whole-seconds part and a
                                // second computed part.
                                int iOpenGateDelaySeconds = (int)mLprcamerainfo.dOpenGateDelay;
                                int iOpenGateDelayTenth = Convert.ToInt32(mLprcamerainfo.dOpenGateDelay - iOpenGateDelaySeconds) * 10;
                                BasePanelInfo bpi = DB.Instance.GetPanelsById(output.PanelId);

                                // The gate is pulsed only if the panel's network is loaded in
                                // dctNetworks, but the event below is still recorded either way.
                                if (dctNetworks.ContainsKey(bpi.IdNetwork))
                                {
                                    // A one-time short pulse on the output slot is queued on the
                                    // panel's network. The delay travels in the seconds and
                                    // milliseconds fields of a DateTime on a fixed placeholder
                                    // day.
                                    dctNetworks[bpi.IdNetwork].AddManualOperation(
                                    new ManualOperaionInfo()
                                    {
                                        arrId = new[] { output.wOtputSlot }
                                        ,
                                        iType = (byte)eOutput.EOUT_SHORT
                                        ,
                                        dtTime =
                                            new DateTime(2000, 1,
                                                1, 0, 0,
                                                iOpenGateDelaySeconds,
                                                iOpenGateDelayTenth)
                                        ,
                                        ManualType = eManual.OneTime
                                    }, bpi.IdHardware);
                                }
                                // A granted event always gets the unlimited-access subtype,
                                // whichever way access was granted.
                                epi.iEventType = (int)EventType.evVehicleGrantedAccessNory;
                                epi.iEventSubType = (int)eEventDetailsAccessGranted.UnlimitedAccessControl;
                            }
                            else
                            {
                                epi.iEventType = (int)EventType.evVehicleDeniedAccess;

                                // The denial reason is set only in the time-zone branches, and
                                // starts as Unknown.
                                epi.iEventSubType = (byte)denied;
                            }

                            #endregion Open Gate or Not

                            epi.tFullName = platesInfo.RecognizedPlate;
                            epi.iEventSource = (byte)eCameraType.cmTSeriesLR;

                            // The plate's UsedForEvent flag lets it produce only one stored and
                            // fired event. With several outputs, only the first output's event is
                            // saved and sent, but later outputs can still open their gates.
                            if (!platesInfo.UsedForEvent)
                            {
                                epi = DB.Instance.InsertEvent(epi);
                                srvRemoting.FireAccessEvent(AC215Commands.LPRPlateDetected, epi);
                                platesInfo.UsedForEvent = true;
                            }
                        }
                    }
                }
            }
        }
    }
}
