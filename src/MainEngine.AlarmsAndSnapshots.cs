/*
 * Handles alarm events from panels. It looks up each event's link settings, then either takes a
 * camera snapshot or starts camera recording, alerts clients, and may send a global link to other
 * panels. Snapshots and recordings go to ViTrax, HikVision or Dahua camera objects, held in
 * dictionaries keyed by server, camera identifier or camera ID. A captured image is stored as a
 * snapshot event row plus a snapshot record. The same engine also works out the overall server
 * status from database and network states, and logs the outcome of each panel download. Most
 * methods catch and log exceptions instead of letting them reach the caller.
 */
using System;
using System.Data;

using System.Runtime.Serialization.Json;
using System.ServiceModel;

using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.VitraxLib;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol;



namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine
    {


        #region Static Methods

        

        /// <summary>
        /// Turns one panel event into an alarm alert. The database link lookup supplies the event
        /// description, the linked camera, the popup option and the recording period. Camera work
        /// runs in its own try block, so a camera failure is logged and the client alert is still
        /// sent.
        /// </summary>
        private void AlarmEventHandle(IPanel pnl, EventPanelInfo evnt_pnl)
        {
            try
            {
                var AlarmInfo = DB.Instance.GetAlarmsLinkHandler(evnt_pnl);
                // The link's event description replaces the event's full name before the alert
                // carries it to clients.
                evnt_pnl.tFullName = AlarmInfo.EventInfo.LinksInfo.tEventDesc;
                try
                {
                    // A camera number of zero or less means no camera is linked, so no snapshot or
                    // recording happens.
                    if (AlarmInfo.EventInfo.LinksInfo.iCamera > 0)
                    {
                        var cam = DB.Instance.GetCameraByTypeAndID(AlarmInfo.EventInfo.LinksInfo.eCameraType, AlarmInfo.EventInfo.LinksInfo.iCamera);
                        switch (AlarmInfo.EventInfo.LinksInfo.eCameraPopupOption)
                        {
                            case eCameraPopupOption.ePopupOption_CameraSnapshot:
                                // A snapshot is captured only if the event info has none yet.
                                // CameraId is set only when CreateSnapshot actually returned a
                                // record.
                                if (AlarmInfo.EventInfo.CameraSnapshot == null)
                                {
                                    AlarmInfo.EventInfo.CameraSnapshot = CreateSnapshot(evnt_pnl, cam);
                                    if (AlarmInfo.EventInfo.CameraSnapshot != null) { AlarmInfo.EventInfo.CameraId = cam.ID; }
                                }
                                break;
                            case eCameraPopupOption.ePopupOption_VitraxLiveView:
                                // Only the minute and second of dtVitraxRecording become the
                                // recording length for HikVision and Dahua cameras; see
                                // StartRecording.
                                StartRecording(cam, AlarmInfo.EventInfo.LinksInfo.dtVitraxRecording);
                                break;
                        }
                            
                    }

                }
                catch (Exception Ex)
                { RILCommonDebug.ErrorLog(Ex); }

                // The alert goes out whether or not the camera step succeeded, because camera
                // errors are absorbed by the inner catch.
                srvRemoting.FireAlarmsEvent(AC215Commands.PcEventLinkAlert, AlarmInfo);
                // Subtracting the panel's stored tick offset from the panel-reported event time
                // gives a server-side time. For example, 10:05:00 with a five-minute offset
                // becomes 10:00:00.
                DateTime GlobalTime = evnt_pnl.dtEventReal - new TimeSpan(pnl.BaseInfo.lTimespanTicks);
                TimeSpan diff = GlobalTime - DateTime.Now;
                // Takes the absolute gap, so an event 30 seconds in the future and one 30 seconds
                // in the past are treated alike.
                if (diff.TotalSeconds < 0) diff = diff.Negate();
                // The global link is sent only for events close to the current time that also
                // happened after UP_TIME. Events uploaded long after they happened, or from before
                // start-up, do not trigger it.
                if ((diff < GLOBAL_LINK_PERIOD) && (GlobalTime > UP_TIME))
                    SendGlobalLink(pnl, AlarmInfo.EventInfo.LinksInfo);
            }
            catch (Exception Ex)
            { RILCommonDebug.ErrorLog(Ex); }
        }

        /// <summary>
        /// Records a server-raised alarm for a camera that is recording. The event is written to
        /// the database and then pushed to connected clients as a pooling alarm event. The upload
        /// time is the camera's clock, while the real time is the server's clock at creation.
        /// </summary>
        private void SetFireEvent(BaseEntityInfo pCameraInfo, DateTime pDateTime, eEventLocation pEventLoaction)
        {
        
            var evnt_pnl = new EventPanelInfo()
            {
                iEventType = (byte)eEventType.sEventTypeAlarm,
                CameraId = pCameraInfo.ID,
                tDesc = pCameraInfo.tDesc + " AxTraxNG " + Strings.strServer,
                iEventSource = (byte)pEventLoaction,
                dtEventUpload = pDateTime,
                dtEventReal = DateTime.Now,
            };

            DB.Instance.InsertEvent(evnt_pnl);
            
            srvRemoting.FirePoolingEvent(AC215Commands.PcAlarmEvent, evnt_pnl);
        }

        /// <summary>
        /// Starts recording on a linked camera, choosing the path by its runtime type. Exceptions
        /// are logged, not rethrown.
        /// </summary>
        private void StartRecording(BaseEntityInfo pCameraInfo, DateTime period)
        {
            try
            {
                if (pCameraInfo is CameraViTraxInfo)
                {
                    CameraViTraxInfo cam = (CameraViTraxInfo)pCameraInfo;
                    // ViTrax cameras sit in a two-level lookup: first by ViTrax server ID, then by
                    // camera identifier. The entry must exist and be non-null before recording
                    // starts.
                    if (dctVitrax.ContainsKey(cam.ServerVitraxId) && (dctVitrax[cam.ServerVitraxId][cam.tCameraIdent] != null))
                    dctVitrax[cam.ServerVitraxId][cam.tCameraIdent].StartRecord(period);
                }
                else if (pCameraInfo is HikVisionCameraInfo)
                {
                    if (dctHikVisionCameras.ContainsKey(pCameraInfo.ID))
                    {
                        HikVisionCameraObject cam = dctHikVisionCameras[pCameraInfo.ID];

                        // The recording length uses only the period's minute and second, so an
                        // hour part is dropped. For example, 01:02:30 gives 2 min 30 s. An alarm
                        // event is raised if the camera is connected and either started recording
                        // now or was already recording. If StartRecording succeeds, the Recording
                        // check is skipped.
                        if (cam.IsConnected && (cam.StartRecording(new TimeSpan(0, period.Minute, period.Second)) || cam.Recording)) SetFireEvent(pCameraInfo, cam.GetDateTime(), eEventLocation.eEventLocation_HikVisionDC);
                    }
                }
                else if (pCameraInfo is DahuaCameraInfo)
                {
                    if (dctDahuaCameras.ContainsKey(pCameraInfo.ID))
                    {
                        DahuaCameraObject cam = dctDahuaCameras[pCameraInfo.ID];

                        // Same rule as the HikVision branch, with the event marked as coming from
                        // a Dahua camera.
                        if (cam.IsConnected && (cam.StartRecording(new TimeSpan(0, period.Minute, period.Second)) || cam.Recording)) SetFireEvent(pCameraInfo, cam.GetDateTime(), eEventLocation.eEventLocation_DahuaDC);
                    }
                }

                // This debug line runs for every camera type, even when nothing was started.
                RILCommonDebug.DBG("StartRecording " + pCameraInfo.tDesc + " " + period.ToString("mm:ss"));
            }
            catch (Exception Ex)
            {
                RILCommonDebug.ErrorLog(Ex);
            }

            
        }

        /// <summary>
        /// Builds a server snapshot event and inserts it, returning the object handed back by
        /// InsertEvent. If the insert throws, the locally built, uninserted object is returned
        /// instead. Null is returned only if building the object itself fails.
        /// </summary>
        private EventPanelInfo InsertEventSnapshot(byte iEventSource, string tDesc, int CameraId, DateTime dtEventUpload, DateTime dtEventReal, int IdPanel)
        {
            EventPanelInfo evnt_pnl = null;
            try
            {
                evnt_pnl = new EventPanelInfo()
                {
                    iEventType = (byte)eEventType.sEventTypeSnapshot,
                    iEventSubType = (byte)eEventTypeSnapshot.eEventTypeSnapshot_Server,
                    iEventSource = iEventSource,
                    tDesc = tDesc,
                    tFullName = Strings.strSave_current_snapshot,
                    CameraId = CameraId,
                    dtEventUpload = dtEventUpload,
                    dtEventReal = dtEventReal,
                    IdPanel = IdPanel
                };

                // The database's returned event replaces the local one, so callers read its ID
                // afterwards.
                evnt_pnl = DB.Instance.InsertEvent(evnt_pnl);
            }
            catch (Exception Ex) { RILCommonDebug.ErrorLog(Ex); }

            return evnt_pnl;
        }

        /// <summary>
        /// Stores the image bytes, file location and owning event IDs as a snapshot record tagged
        /// with this computer's name. IdHlxEvent is 0 for panel events. The object is built before
        /// the insert, so it is returned even if the insert fails and the error is logged.
        /// </summary>
        private CameraSnapshotsInfo InsertCameraSnapshotInfo(byte[] img, string file, int IdEvent, int CameraId, int IdHlxEvent)
        {
            CameraSnapshotsInfo snapshot = null;
            try
            {
                snapshot = new CameraSnapshotsInfo()
                {
                    Snapshot = img,
                    tCompName = COMP_NAME,
                    tSnapLocation = file,
                    IdEvent = IdEvent,
                    CameraId = CameraId,
                    IdHlxEvent = IdHlxEvent
                };

                DB.Instance.InsertCameraSnapshots(snapshot);
            }
            catch (Exception Ex) { RILCommonDebug.ErrorLog(Ex); }

            return snapshot;
        }

        /// <summary>
        /// Captures a camera image for a panel event or an Hlx event and stores it. It returns null
        /// if the camera type is not handled, the camera is not in its dictionary, capture gives no
        /// image, or the event is neither supported type.
        /// </summary>
        private CameraSnapshotsInfo CreateSnapshot(BaseEntityInfo eventPanel, BaseEntityInfo camera)
        {
            CameraSnapshotsInfo snapshot = null;
            try
            {
                // The snapshot file name comes from the event ID before capture, so the camera
                // writes straight to that location.
                var file = DB.Instance.SnapshotFilename(eventPanel.ID);
                byte[] img = null;
                // The event source stays 0 if no camera branch produced an image.
                byte ev_src = 0;
                if (camera is CameraViTraxInfo)
                {
                    CameraViTraxInfo cam = (CameraViTraxInfo)camera;
                    if (dctVitrax.ContainsKey(cam.ServerVitraxId) && (dctVitrax[cam.ServerVitraxId][cam.tCameraIdent] != null))
                    {
                        // Snapshot
                        img = dctVitrax[cam.ServerVitraxId][cam.tCameraIdent].SnapshotNow(file);
                        ev_src = cam.GetEventSource();
                    }
                    else
                        RILCommonDebug.DBG("Unknown camera " + camera.tDesc);
                }
                else if (camera is HikVisionCameraInfo)
                {
                    if (dctHikVisionCameras.ContainsKey(camera.ID))
                    {
                        // Snapshot
                        HikVisionCameraObject cam = dctHikVisionCameras[camera.ID];
                        // A HikVision snapshot needs live view. If it is not running, background
                        // live view is started first; if that fails, no image is taken.
                        if (cam.LiveViewStarted || cam.StartBackgroundLiveView())
                        {
                            img = cam.SnapshotNow(file);
                            ev_src = (byte)eEventLocation.eEventLocation_HikVisionDC;
                        }
                        else RILCommonDebug.DBG("Can't start LiveView on " + camera.tDesc);
                    }
                    else
                        RILCommonDebug.DBG("Unknown camera " + camera.tDesc);
                }
                else if (camera is DahuaCameraInfo)
                {
                    if (dctDahuaCameras.ContainsKey(camera.ID))
                    {
                        // Snapshot
                        DahuaCameraObject cam = dctDahuaCameras[camera.ID];
                        // Dahua snapshots are taken directly, with no live-view step.
                        img = cam.SnapshotNow(file);
                        ev_src = (byte)eEventLocation.eEventLocation_DahuaDC;
                    }
                    else
                        RILCommonDebug.DBG("Unknown camera " + camera.tDesc);
                }

                // Database rows are written only when an image was actually returned.
                if (img != null)
                {
                    RILCommonDebug.DBG("CreateSnapshot");
                    EventPanelInfo evnt_pnl;
                    if (eventPanel is EventPanelInfo)
                    {
                        // For panel events, the original upload and real times and panel ID carry
                        // over to the snapshot event, and no Hlx event ID is stored.
                        evnt_pnl = InsertEventSnapshot(ev_src, eventPanel.tDesc, camera.ID, ((EventPanelInfo)eventPanel).dtEventUpload, ((EventPanelInfo)eventPanel).dtEventReal, ((EventPanelInfo)eventPanel).IdPanel);
                        snapshot = InsertCameraSnapshotInfo(img, file, evnt_pnl.ID, camera.ID, 0);
                    }
                    else if (eventPanel is HlxEventInfo)
                    {
                        // For Hlx events, EventSaved becomes the upload time and EventDate the
                        // real time. The panel ID is 0, and the Hlx event's own ID is stored as
                        // IdHlxEvent.
                        evnt_pnl = InsertEventSnapshot(ev_src, eventPanel.tDesc, camera.ID, ((HlxEventInfo)eventPanel).EventSaved, ((HlxEventInfo)eventPanel).EventDate, 0);
                        snapshot = InsertCameraSnapshotInfo(img, file, evnt_pnl.ID, camera.ID, eventPanel.ID);
                    }
                }
            }
            catch (Exception Ex) { RILCommonDebug.ErrorLog(Ex); }

            return snapshot;
        }

        #endregion
        #region CheckExecuteMessageQueue

        

        /// <summary>
        /// Works out overall server status in priority order. A blocked database comes first. Then
        /// a database that has not started, or having no networks of either kind, gives
        /// NoComponents. Then a system-loss or database-convert status already held by remoting is
        /// kept as is. Otherwise, any network in an error state gives Error, and Normal is returned
        /// if none is.
        /// </summary>
        private eServerStatus CheckServerStatus()
        {
            try
            {
                var ret = eServerStatus.eServerStatus_Normal;

                if (DB.DbBlocked)
                    ret = eServerStatus.eServerStatus_ErrorDb;
                else if (!DB.Instance.Started || ((dctNetworks == null || dctNetworks.Count == 0) && (dctHlxNetworks == null || dctHlxNetworks.Count == 0)))
                    ret = eServerStatus.eServerStatus_NoComponents;
                else switch (srvRemoting.ServerStatus)
                    {
                        case eServerStatus.eServerStatus_ErrorSystemLoss:
                        case eServerStatus.eServerStatus_ErrorDbConvert:
                            ret = srvRemoting.ServerStatus;
                            break;
                        default:
                            foreach (var network in dctNetworks.Values)
                            {
                                switch ((eNetworkStatus)network.Info.wStatus)
                                {
                                    case eNetworkStatus.eNetworkStatus_ErrorNetwork: //network
                                    case eNetworkStatus.eNetworkStatus_ErrorRepository: //network
                                    case eNetworkStatus.eNetworkStatus_ErrorTimeout: //network
                                    case eNetworkStatus.eNetworkStatus_ErrorNoCom: //network
                                        // One failing network is enough. Later networks cannot
                                        // change Error back to Normal, because ret is only ever
                                        // set to Error in these loops.
                                        ret = eServerStatus.eServerStatus_Error;
                                        break;
                                }
                            }

                            foreach (var network in dctHlxNetworks.Values)
                            {
                                switch ((eHlxStatus)network.Info.wStatus)
                                {
                                    // Only timeout and API errors count as failures for Hlx
                                    // networks; any other status leaves ret unchanged.
                                    case eHlxStatus.eHlxStatus_ErrorTimeout: //network
                                    case eHlxStatus.eHlxStatus_ErrorAPI: //network
                                        ret = eServerStatus.eServerStatus_Error;
                                        break;
                                }
                            }
                            break;
                    }

                return ret;
            }
            catch (Exception Ex)
            {
                RILCommonDebug.ErrorLog(Ex);
                // Any exception returns the status enum's zero value.
                return 0;
            }
        }



        /// <summary>
        /// Recomputes and broadcasts server status only while the current status is one of four
        /// ordinary states. System-loss, database-convert and any other status are left alone, so
        /// those states stay until something else changes them. The status-changed event is fired
        /// before the system status is sent.
        /// </summary>
        private void RenewServerStatus()
        {
            switch (srvRemoting.ServerStatus)
            {
                case eServerStatus.eServerStatus_Unknown:
                case eServerStatus.eServerStatus_NoComponents:
                case eServerStatus.eServerStatus_Normal:
                case eServerStatus.eServerStatus_Error:
                    srvRemoting.FireServerStatusChanged(new ServerStatusChangedEventArgs(CheckServerStatus()));
                    SendSystemStatus();
                    break;
                default:
                    return;
            }
        }



        

        #endregion

        #region Network

        /// <summary>
        /// Logs whether a download to a panel succeeded, one database row per item. Each row holds
        /// a localized text and an English text built from GetEngByName on the same resource names,
        /// plus the panel description and ID. Commands not listed here log nothing.
        /// </summary>
        private static void SaveMessage(IPanel pnl, BaseAcProtocolMessage msg, bool success)
        {
            try
            {
                switch (msg.Command)
                {
                    case AC215Commands.PcCloseDoor:
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strInputs
                            , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strInputs"), pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                    case AC215Commands.PcOpenDoor:
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strOutputGroups
                            , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strOutputGroups"), pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                    case AC215Commands.PcSetEvents:
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strLinks
                            , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strLinks"), pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                            break;
                    case AC215Commands.PcSetGroup:
                    case AC215Commands.PcSetUser:
                        // User and group downloads write one row per entry in msg.Infos. An empty
                        // list writes no rows.
                        foreach (var user in msg.Infos)
                            DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strUser + " " + user.tDesc
                                , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strUser") + " " + user.tDesc, pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                    case AC215Commands.PcSetPreferences:
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strPanelEventFilter
                            , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strPanelEventFilter"), pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                    case AC215Commands.PcForgiveAntiPassback:
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strAntipassbackForgiveManually
                            , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strAntipassbackForgiveManually"), pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                    case AC215Commands.PcSetHolidays:
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strHolidays
                            , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strHolidays"), pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                    case AC215Commands.PcSetReaderManual:
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strReaderManual
                            , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strReaderManual"), pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                    case AC215Commands.PcSetInputGroups:
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strInputGroups
                            , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strInputGroups"), pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                    case AC215Commands.PcSetInputManual:
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strInputManual
                            , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strInputManual"), pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                    case AC215Commands.PcSetOutputManual:
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strSounderManual
                            , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strSounderManual"), pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                    case AC215Commands.PcSetZone:
                        // Only the first info entry names the time zone, so msg.Infos must hold at
                        // least one item for this command.
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strTimeZone + " " + msg.Infos[0].tDesc
                            , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strTimeZone") + " " + msg.Infos[0].tDesc, pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                    case AC215Commands.PcSetPanel:
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strPanel
                            , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strPanel"), pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                    case AC215Commands.PcSetPanelPassword:
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strPanel + " " + Strings.strPassword
                            , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strPanel") + " " + Strings.GetEngByName("strPassword"), pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                    case AC215Commands.PcSetReader:
                        // As with time zones, only the first info entry names the reader.
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strReader + " " + msg.Infos[0].tDesc
                            , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strReader") + " " + msg.Infos[0].tDesc, pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                    case AC215Commands.PcSetGlobalAntipasBackGroups:
                        DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strGlobalAntipassbacks
                            , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strGlobalAntipassbacks"), pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                    case AC215Commands.PcSetDoor:
                        {
                            // The message must be an IUpdateDoorConfigurationsMessage here; its
                            // DoorNum indexes the panel's door collection to get the door's
                            // description.
                            var dr = pnl.Doors[((IUpdateDoorConfigurationsMessage)msg).DoorNum];
                            DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strDoor + " " + dr.tDesc
                                , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strDoor") + " " + dr.tDesc, pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        }
                        break;
                    case AC215Commands.PcDeleteUser:
                    case AC215Commands.PcDeleteUsers:
                        // Card deletions also write one row per entry, labelled with the card
                        // resource string instead of the user one.
                        foreach (var user in msg.Infos)
                            DB.Instance.InsertMessageDownload(success, Strings.strDownload + " " + Strings.strCard + " " + user.tDesc
                                , Strings.GetEngByName("strDownload") + " " + Strings.GetEngByName("strCard") + " " + user.tDesc, pnl.BaseInfo.tDesc, pnl.BaseInfo.ID);
                        break;
                }
            }
            catch (Exception Ex) { RILCommonDebug.ErrorLog(Ex); }
        }

        #endregion

        
    }
}
