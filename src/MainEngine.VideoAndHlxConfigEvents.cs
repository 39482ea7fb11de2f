/*
 * Handlers in this part of MainEngine react to events from video servers, IP cameras, plate
 * detection agents and HLX panel networks. Most handlers log through RILCommonDebug.DBG and pass
 * the event arguments on to remote clients through one of the srvRemoting Fire methods. Some first
 * look up live objects in the engine's ID-keyed dictionaries (dctHlxNetworks, dctNetworks,
 * dctCarParkings, dctVitrax and the camera dictionaries), change them, and write events or
 * counters through DB.Instance. Most bodies sit in a try block whose catch passes the exception to
 * RILCommonDebug.ErrorLog, so a failure there stops that handler's remaining steps and does not
 * propagate back to whatever raised the event.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Shared.VitraxLib;
using Brarenix.Musketeer.LPR_Server;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    sealed internal partial class MainEngine
    {
        #region Event handlers
        /// <summary>
        /// Sends a restore-to-defaults message to the HLX network registered under e.ID. An ID with
        /// no entry in dctHlxNetworks is ignored and nothing is sent.
        /// </summary>
        private void OnHlxRestoreDefaultSettings(object sender, HlxRestoreDefaultSettingsEventArgs e)
        {
            try
            {
                RILCommonDebug.DBG("OnHlxRestoreDefaultSettings " + e.ID + " " + e.DefaultMode);

                if (dctHlxNetworks.ContainsKey(e.ID))
                {
                    HlxNetwork hlxNetwork = dctHlxNetworks[e.ID];
                    // The message carries the network's authorization code as a new array from
                    // ToArray, plus the requested default mode. The same e.ID is used both as the
                    // dictionary key and as the message address.
                    Messages.HlxProtocol.RestorePanelToDefaultsMessage restoreMessage = new Messages.HlxProtocol.RestorePanelToDefaultsMessage(e.ID, hlxNetwork.Info.AuthCode.ToArray(), e.DefaultMode);
                    // When AddMessage refuses the message, OnHlxTimeoutNow is called at once with
                    // it. A message that was never queued therefore goes down the same path as one
                    // that timed out.
                    if (!hlxNetwork.AddMessage(restoreMessage))
                        OnHlxTimeoutNow(hlxNetwork, new TimeOutNowEventArgs(restoreMessage));
                }
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Passes the watchdog arguments on to remote clients unchanged.
        /// </summary>
        private void OnWatchdogMessage(object sender, WatchdogMessageEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnWatchdogMessage " + args.MessageType);
                srvRemoting.FireWatchdogMessage(args);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Re-reads INI settings in a fixed order: every access-control network, then every HLX
        /// network, then the engine itself. All three steps share one try block, so an exception
        /// from any network skips the networks after it and the engine's own ReadIniSettings call.
        /// </summary>
        private void OnIniSettingsChanged(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnIniSettingsChanged");

                foreach (IAcNetwork network in dctNetworks.Values)
                {
                    network.ReadIniSettings();
                }

                foreach (HlxNetwork network in dctHlxNetworks.Values)
                {
                    network.ReadIniSettings();
                }

                ReadIniSettings();
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Resets a parking counter to zero and tells the area about it. An AccAreaInfo resets the
        /// whole area's counter. A UserGroupCarParkingInfo resets one user group's counter inside
        /// its area. Any other entity type, or an area ID not in dctCarParkings, does nothing.
        /// </summary>
        private void OnResetCounter(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnResetCounter " + args.ent.tDesc);

                if (args.ent is AccAreaInfo)
                {
                    if (dctCarParkings.ContainsKey(args.ent.ID))
                    {
                        // The in-memory counter is zeroed before the database update and the area
                        // message, so both receive the object with its counter already at zero.
                        dctCarParkings[args.ent.ID].iCarParkingCurrCounter = 0;
                        DB.Instance.UpdateAccessAreaCounter(dctCarParkings[args.ent.ID]);
                        // The area-level reset passes 0x00 here, where the group reset below
                        // passes the group entry's ID.
                        SendFullAreaMessage(dctCarParkings[args.ent.ID], 0x00, false);
                    }
                }
                else if (args.ent is UserGroupCarParkingInfo)
                {
                    UserGroupCarParkingInfo info = (UserGroupCarParkingInfo)args.ent;

                    if (dctCarParkings.ContainsKey(info.iAccessAreaId))
                    {
                        // First throws when no entry in the area has this UserGroupId. The outer
                        // catch then logs the exception, and no counter is reset or message sent.
                        UserGroupCarParkingInfo ugcp = dctCarParkings[info.iAccessAreaId].UserGroupCarParkings.First(vo => vo.UserGroupId == info.UserGroupId);
                        if (ugcp != null)
                        {
                            ugcp.iCarParkingCurrCount = 0;
                            DB.Instance.UpdateUserGroupCarParkingCounter(ugcp);
                            // The entity ID is cast to byte, so only its low 8 bits are sent. For
                            // example, an ID of 300 goes out as 44.
                            SendFullAreaMessage(dctCarParkings[info.iAccessAreaId], (byte)info.ID, false);
                        }
                    }
                }
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Wraps a newly added snapshot together with the event it belongs to and sends both to
        /// remote clients. args.ent must be a CameraSnapshotsInfo; any other type throws
        /// InvalidCastException, which is logged.
        /// </summary>
        private void OnSnapshotAdded(object sender, EntityEventArgs args)
        {
            try
            {
                CameraSnapshotsInfo snapshotInfo = (CameraSnapshotsInfo)args.ent;

                RILCommonDebug.DBG("OnSnapshotAdded " + snapshotInfo.tSnapLocation + " " + snapshotInfo.IdEvent + " " + snapshotInfo.IdHlxEvent);

                SnapshotReceivedEventArgs newargs;
                // A non-zero IdEvent links the snapshot to a regular event. Only when IdEvent is 0
                // is the HLX event loaded by IdHlxEvent, whatever that value is.
                if (snapshotInfo.IdEvent != 0)
                    newargs = new SnapshotReceivedEventArgs(snapshotInfo, DB.Instance.GetEvent(snapshotInfo.IdEvent));
                else
                    newargs = new SnapshotReceivedEventArgs(snapshotInfo, DB.Instance.GetHlxEvent(snapshotInfo.IdHlxEvent));

                srvRemoting.FireSnapshotReceived(newargs);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Carries out a client command on the camera registered under args.Info.ID. An unknown ID
        /// does nothing, and so does any command value outside the four cases.
        /// </summary>
        private void OnHikVisionCommand(object sender, HikVisionCommandEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHikVisionCommand " + args.Info.tDesc + " " + args.Command);

                if (dctHikVisionCameras.ContainsKey(args.Info.ID))
                {
                    switch (args.Command)
                    {
                        case eHikVisionCommand.StartMotion:
                            {
                                dctHikVisionCameras[args.Info.ID].StartMotionDetect();
                                break;
                            }
                        case eHikVisionCommand.StopMotion:
                            {
                                dctHikVisionCameras[args.Info.ID].StopMotionDetect();
                                break;
                            }
                        case eHikVisionCommand.StartRecording:
                            {
                                // args.RecordingDuration is used only by the start-recording case.
                                dctHikVisionCameras[args.Info.ID].StartRecording(args.RecordingDuration);
                                break;
                            }
                        case eHikVisionCommand.StopRecording:
                            {
                                // Recording is stopped by assigning false to the Recording
                                // property, not by calling a stop method.
                                dctHikVisionCameras[args.Info.ID].Recording = false;
                                break;
                            }
                    }
                }
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Forwards the entity to clients as a polling event tagged with PoolDahuaEventsCommand.
        /// </summary>
        private void OnDahuaRecording(object sender, EntityEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnDahuaRecording");

                srvRemoting.FirePoolingEvent(AC215Commands.PoolDahuaEventsCommand, args.ent);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Same dispatch as OnHikVisionCommand but for dctDahuaCameras. The argument type is
        /// written out in full to pick the one from the ACDAL namespace, and stopping here calls
        /// StopRecording.
        /// </summary>
        private void OnDahuaCommand(object sender, Brarenix.Musketeer.Server.ACDAL.DahuaCommandEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnDahuaCommand " + args.Info.tDesc + " " + args.Command);

                if (dctDahuaCameras.ContainsKey(args.Info.ID))
                {
                    switch (args.Command)
                    {
                        case eDahuaCommand.StartMotion:
                            {
                                dctDahuaCameras[args.Info.ID].StartMotionDetection();
                                break;
                            }
                        case eDahuaCommand.StopMotion:
                            {
                                dctDahuaCameras[args.Info.ID].StopMotionDetection();
                                break;
                            }
                        case eDahuaCommand.StartRecording:
                            {
                                dctDahuaCameras[args.Info.ID].StartRecording(args.RecordingDuration);
                                break;
                            }
                        case eDahuaCommand.StopRecording:
                            {
                                dctDahuaCameras[args.Info.ID].StopRecording();
                                break;
                            }
                    }
                }
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Passes the HASP status change on to remote clients unchanged.
        /// </summary>
        private void OnHaspChanged(object sender, HaspStatusEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHaspChanged " + args.HaspExists);
                srvRemoting.FireHaspStatusChanged(args);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Only logs. The sender must be a VitraxServerObject, otherwise the cast throws and is
        /// logged. OnServerDisconnected and OnConnectionFailed follow the same pattern.
        /// </summary>
        private void OnServerConnected(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnVitraxServerConnected " + ((VitraxServerObject)sender).Info.tDesc);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }


        private void OnServerDisconnected(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnVitraxServerDisconnected " + ((VitraxServerObject)sender).Info.tDesc);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Records a motion start or stop reported by a video server as an event. It may take a
        /// snapshot, and it then notifies clients with the camera's options, the stored event and
        /// the snapshot.
        /// </summary>
        private void OnMotionStatus(object sender, MotionStatusEventArgs args)
        {
            try
            {
                VitraxServerObject server = (VitraxServerObject)sender;

                RILCommonDebug.DBG("OnMotionStatus " + args.Camera.tCameraIdent + " " + args.Motion);

                // args.Motion true gives event type 4 and false gives 5. The upload time comes
                // from the server's clock and the real time from the local clock.
                EventPanelInfo eventInfo = new EventPanelInfo
                {
                    IdPanel = args.Camera.PanelId,
                    IdNetwork = args.Camera.NetworkId,
                    iEventType = (byte)(args.Motion ? 4 : 5),
                    iEventSource = args.Camera.GetEventSource(),
                    tDesc = args.Camera.tDesc,
                    CameraId = args.Camera.ID,
                    dtEventUpload = server.ServerTime,
                    dtEventReal = DateTime.Now
                };

                // A null result from the database becomes an empty array, so Any below returns
                // false and clients receive an empty options array, not null.
                CameraOptionsInfo[] cameraOptions = DB.Instance.GetCameraOptionsByCamera(args.Camera.ID, eCameraType.AC) ?? new CameraOptionsInfo[0];

                // True when at least one option set has a motion popup without live video. For
                // example, options {popup, live} and {popup, no live} give true; {popup, live}
                // alone gives false.
                bool bMotionPopupWithoutRecord = cameraOptions.Any(opt => opt.bPopupMotion && !opt.bLiveVideo);

                // The object InsertEvent returns replaces eventInfo, so CreateSnapshot and the
                // client notification both use the stored event.
                eventInfo = DB.Instance.InsertEvent(eventInfo);

                CameraSnapshotsInfo csi = null;

                // When neither the camera's motion-snapshot flag nor the popup rule applies, csi
                // stays null and clients receive null for the snapshot.
                if (args.Camera.bMotionSnapshot || bMotionPopupWithoutRecord)
                    csi = CreateSnapshot(eventInfo, args.Camera);

                srvRemoting.FireMotionStatus(new MotionStatusReceivedEventArgs(args.Camera, args.Motion, cameraOptions, eventInfo, csi));
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        private void OnConnectionFailed(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnVitraxConnectionFailed " + ((VitraxServerObject)sender).Info.tDesc);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Handles a camera's recording state change. It saves the camera, updates the cached state
        /// on the video server and on the owning panel, stores a record event, and notifies
        /// clients.
        /// </summary>
        private void OnRecordStatus(object sender, RecordStatusEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnRecordStatus " + args.Camera.tCameraIdent + " " + args.Recording);

                DB.Instance.UpdateCameraViTrax(args.Camera);

                // Unlike OnMotionStatus there is no empty-array fallback here, so a null result is
                // passed to clients as is.
                CameraOptionsInfo[] cameraOptions = DB.Instance.GetCameraOptionsByCamera(args.Camera.ID, eCameraType.AC);

                VitraxServerObject server = null;
                // server stays null when the camera's ServerVitraxId is not in dctVitrax. That
                // later sends UNKNOWN_DATE as the upload time.
                if (dctVitrax.ContainsKey(args.Camera.ServerVitraxId))
                {
                    server = dctVitrax[args.Camera.ServerVitraxId];
                    // The server's cached LastRecordStatus changes only when the event was raised
                    // by DB and the server knows the camera by tCameraIdent.
                    if ((sender is DB) && server[args.Camera.tCameraIdent] != null)
                    {
                        server[args.Camera.tCameraIdent].LastRecordStatus = args.Recording;
                    }
                }

                if (dctNetworks.ContainsKey(args.Camera.NetworkId))
                {
                    // The as-cast yields null for any panel that is not a Panel, and then no
                    // channel flag is changed.
                    Panel panel = dctNetworks[args.Camera.NetworkId][args.Camera.PanelId] as Panel;
                    if (panel != null)
                    {
                        // bChanelB selects which of the panel's two camera channels gets the new
                        // recording state; false means channel A.
                        if (args.Camera.bChanelB)
                        {
                            panel.CameraBRecordingNow = args.Recording;
                        }
                        else
                        {
                            panel.CameraARecordingNow = args.Recording;
                        }
                    }
                }

                EventPanelInfo eventInfo = new EventPanelInfo
                {
                    iEventType = (byte)(args.Recording ? 1 : 2),
                    CameraId = args.Camera.ID,
                    tDesc = args.Camera.tDesc + "-" + (args.CompName == string.Empty ? "AxTraxNG " + Strings.strServer : args.CompName),
                    IdPanel = args.Camera.PanelId,
                    IdNetwork = args.Camera.NetworkId,
                    iEventSource = args.Camera.GetEventSource(),
                    dtEventUpload = ((server != null && server.Connected) ? server.ServerTime : EventPanelInfo.UNKNOWN_DATE),
                    dtEventReal = args.Real
                };

                eventInfo = DB.Instance.InsertEvent(eventInfo);

                srvRemoting.FireRecordStatus(new RecordStatusReceivedEventArgs(args.Camera, args.Recording, cameraOptions, eventInfo));
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Only logs. OnHikVisionDisconnected and OnHikVisionRecordStatusChanged below also only
        /// log, and the record status arguments go unused.
        /// </summary>
        private void OnHikVisionConnected(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHikVisionConnected");
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        private void OnHikVisionDisconnected(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHikVisionDisconnected");
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// The sender must be a HikVisionCameraObject. Its Info goes to HikVisionMotion with true
        /// here and with false in OnHikVisionMotionStop.
        /// </summary>
        private void OnHikVisionMotionStart(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHikVisionMotionStart");

                HikVisionMotion(((HikVisionCameraObject)sender).Info, true);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        private void OnHikVisionMotionStop(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHikVisionMotionStop");

                HikVisionMotion(((HikVisionCameraObject)sender).Info, false);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        private void OnHikVisionRecordStatusChanged(object sender, HikVisionRecordStatusEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnHikVisionRecordStatusChanged");
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Only logs. This handler has no try block, and neither do OnDahuaDisconnected and
        /// OnDahuaRecordStatusChanged.
        /// </summary>
        private void OnDahuaConnected(object sender, EventArgs args)
        {
            RILCommonDebug.DBG("OnDahuaConnected");
        }

        private void OnDahuaDisconnected(object sender, EventArgs args)
        {
            RILCommonDebug.DBG("OnDahuaDisconnected");
        }

        /// <summary>
        /// The sender must be a DahuaCameraObject. Its Info goes to DahuaMotion with true here and
        /// with false in OnDahuaMotionStop.
        /// </summary>
        private void OnDahuaMotionStart(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnDahuaMotionStart");

                DahuaMotion(((DahuaCameraObject)sender).Info, true);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        private void OnDahuaMotionStop(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnDahuaMotionStop");

                DahuaMotion(((DahuaCameraObject)sender).Info, false);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        private void OnDahuaRecordStatusChanged(object sender, DhuaRecordStatusEventArgs args)
        {
            RILCommonDebug.DBG("OnDahuaRecordStatusChanged");
        }

        /// <summary>
        /// The sender must implement IPlateDetectionAgent and args must be a PlateList. Any other
        /// type throws InvalidCastException, which is logged, and no detection is handled.
        /// </summary>
        private void OnPlateDetected(object sender, EventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnPlateDetected");

                LuxPlateDetected((IPlateDetectionAgent)sender, (PlateList)args);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Forwards panel information to clients. Before that, it writes the version fields to the
        /// database when either the database version or the firmware version differs from the
        /// previous state. When both match, the database is not touched.
        /// </summary>
        private void OnPanelInformationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnPanelInformationReceived " + args.Entity.tDesc);

                if (((AbstractHlxPanelInfo)args.Entity).fDBVersion != ((AbstractHlxPanelInfo)args.PreviousState).fDBVersion ||
                    ((AbstractHlxPanelInfo)args.Entity).tFWVersion != ((AbstractHlxPanelInfo)args.PreviousState).tFWVersion)
                    DB.Instance.UpdateHlxPanelInfoVersion((AbstractHlxPanelInfo)args.Entity);

                srvRemoting.FireHlxPanelInformationReceived(args);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Handles an HLX panel's reply to a command. A failed reply is stored as a message, every
        /// reply is forwarded to clients, and a successful SetInstallerCode reply is then written
        /// to the database.
        /// </summary>
        private void OnAcknowledgeReceived(object sender, HlxCommandResponseEventArgs args)
        {
            try
            {
                // The log line casts the sender to HlxNetwork, so a sender of any other type
                // throws here and nothing else in the handler runs.
                RILCommonDebug.DBG("OnAcknowledgeReceived " + ((HlxNetwork)sender).Info.tDesc + " " + args.Command + " " + args.Acknowledge);

                if (args.Acknowledge != eHlxAcknowledgeResponse.Success)
                {
                    // The response text is built from a clone of the network's Info, not from the
                    // live Info object.
                    AbstractHlxPanelInfo info = (AbstractHlxPanelInfo)((HlxNetwork)sender).Info.Clone();

                    DB.Instance.InsertMessage(new MessageInfo(Strings.strDownload + " " + Strings.strFailed, "Download failed", (byte)MessageInfo.eMessageTypes.EventMessage, false,
                        info.HlxAcknowledgeResponse(args.Acknowledge), "HLX panel", ((HlxNetwork)sender).Info.tDesc, "AxTraxNG Server"));
                }

                srvRemoting.FireHlxAcknowledgeReceived(args);

                // The installer-code update runs only for SetInstallerCode with Success, and it
                // happens after clients have been notified.
                if (args.Command == eHlxCommands.SetInstallerCode && args.Acknowledge == eHlxAcknowledgeResponse.Success)
                {
                    DB.Instance.UpdateHlxPanelInfoInstallerCodeOld(((HlxNetwork)sender).Info);
                }
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Forwards the wrong-block report, which includes the command and the block number, to
        /// clients. The sender must be an HlxNetwork for the log line.
        /// </summary>
        private void OnWrongBlockReceived(object sender, HlxWrongNumberEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnWrongBlockReceived " + ((HlxNetwork)sender).Info.tDesc + " " + args.Command + " " + args.BlockNumber);

                srvRemoting.FireHlxWrongBlockReceived(args);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Plain forwarder. It and the HLX handlers after it log the entity description and pass
        /// args unchanged to the matching srvRemoting Fire method.
        /// </summary>
        private void OnAutomationConfigurationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnAutomationConfigurationReceived " + args.Entity.tDesc);

                srvRemoting.FireHlxAutomationConfigurationReceived(args);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        private void OnAutomationKeyOptionReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnAutomationKeyOptionReceived " + args.Entity.tDesc);

                srvRemoting.FireHlxAutomationKeyOptionReceived(args);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        private void OnEnrollingReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnEnrollingReceived " + args.Entity.tDesc);

                srvRemoting.FireHlxEnrollingReceived(args);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        private void OnGlobalCommunicationSettingsReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnGlobalCommunicationSettingsReceived " + args.Entity.tDesc);

                srvRemoting.FireHlxGlobalCommunicationSettingsReceived(args);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        private void OnGPRSSettingsReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnGPRSSettingsReceived " + args.Entity.tDesc);

                srvRemoting.FireHlxGPRSSettingsReceived(args);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        /// <summary>
        /// Here the log line reads the sender's Info, not args.Entity, so a sender that is not an
        /// HlxNetwork throws before the forward. OnMessagesConfigurationReceived does the same.
        /// </summary>
        private void OnInstallerCodeReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnInstallerCodeReceived " + ((HlxNetwork)sender).Info.tDesc);

                srvRemoting.FireHlxInstallerCodeReceived(args);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        private void OnMessagesConfigurationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnMessagesConfigurationReceived " + ((HlxNetwork)sender).Info.tDesc);

                srvRemoting.FireHlxMessagesConfigurationReceived(args);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        private void OnZoneInformationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnZoneInformationReceived " + args.Entity.tDesc);

                srvRemoting.FireHlxZoneInformationReceived(args);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        private void OnSecurityConfigurationReceived(object sender, HLXDeviceEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnSecurityConfigurationReceived " + args.Entity.tDesc);

                srvRemoting.FireHlxSecurityConfigurationReceived(args);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }
        #endregion
    }
}
