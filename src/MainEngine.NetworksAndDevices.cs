/*
 * Keeps the engine's registries of device networks and video sources (dctNetworks, dctHlxNetworks,
 * dctVitrax, dctHikVisionCameras, dctDahuaCameras) in step with database records, keyed by record
 * ID. Adding an object wires its events to the engine's handler methods and stores it. Removing it
 * stops polling, detaches those same handlers and drops the entry, so each subscribe list must
 * stay matched with its unsubscribe list. The ViTrax and HikVision updates rebuild their
 * registries from scratch, while the Dahua update only toggles motion detection on a camera
 * already held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Shared.VitraxLib;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine 
    {
        /// <summary>
        /// Builds and registers an access-control network from its record. Handlers are attached
        /// before the entry is stored and before panels and cameras load, so events raised during
        /// loading already reach the engine.
        /// </summary>
        private Network AddNetwork(NetworkInfo ni)
        {
            // The record's status is read before the Network is built; if the built network
            // reports a different status, a status-changed notification goes through the same
            // handler the StatusChanged event uses.
            var dwStatus = ni.wStatus;
            var network = new Network(ni);
            AddEventHandlersToNetwork(network);
            network.PanelPassword += AddPanelPassword;
            network.ModemCommandEvent += AddModemCommandEvent;
            dctNetworks.Add(ni.ID, network);

            if (dwStatus != network.Info.wStatus)
                AddNetworkStatusChanged(network, new StatusChangedEventArgs(network.Info, ni.wStatus));

            // ID 0 gets no panels, links or ViTrax cameras from the database; any other ID loads
            // all three.
            if (ni.ID != 0)
            {
                network.UpdatePanels(DB.Instance.GetPanelsByNet(ni.ID).Cast<PanelInfo>(), DB.Instance.GetLinksPanel());
                network.UpdateCameras(DB.Instance.GetCameraViTraxByNetworkId(ni.ID));
            }
            return network;
        }

        /// <summary>
        /// AC825 variant of AddNetwork. It attaches only the shared IAcNetwork handlers, not
        /// PanelPassword or ModemCommandEvent.
        /// </summary>
        private Ac825Network AddNetwork(Ac825NetworkInfo ni)
        {
            var dwStatus = ni.wStatus;
            var ac825 = new Ac825Network(ni);
            AddEventHandlersToNetwork(ac825);
            dctNetworks.Add(ni.ID, ac825);
            if (dwStatus != ac825.Info.wStatus)
                AddNetworkStatusChanged(ac825, new StatusChangedEventArgs(ac825.Info, ni.wStatus));

            // Only the first panel record for the network is used. Cast throws
            // InvalidCastException if a record is not an Ac825PanelInfo. ID 0, or a network with
            // no panels, leaves panel null, so no panel update runs.
            Ac825PanelInfo panel = ni.ID != 0 ? DB.Instance.GetPanelsByNet(ni.ID).Cast<Ac825PanelInfo>().FirstOrDefault() : null;
            if (panel != null)
                ac825.UpdatePanel(panel,
                    DB.Instance.GetLinksPanel());
            return ac825;
        }

        /// <summary>
        /// Shared subscription for both network kinds through IAcNetwork. Each handler here has a
        /// matching removal in RemoveBaseNetworkEventHandlers. A handler added here without its
        /// removal there would keep calling the engine after the network is removed.
        /// </summary>
        private void AddEventHandlersToNetwork(IAcNetwork net)
        {
            net.AnswerAck80 += AddAnswerAck80;
            net.AnswerEvents += AddAnswerEvents;
            net.AnswerFirmVer += AddAnswerFirmVer;
            net.AnswerFirmwareAck += AddAnswerFirmware;
            net.AnswerTime += AddAnswerTime;
            net.AnswerUsersStatus += AddAnswerUsersStatus;
            net.EventNumChanged += AddEventNumChanged;
            net.NetworkFailed += AddNetworkFailed;
            net.PanelFailed += AddPanelFailed;
            net.PanelFailCanceled += AddPanelFailCanceled;
            net.TimeOutNow += AddTimeOutNow;
            net.TransportState += AddTransportState;
            net.ManualOperationState += AddManualOperationState;
            net.PanelDetected += AddPanelDetected;
            net.PanelStatusChanged += AddPanelStatusChanged;
            net.LinkedMessageFinished += AddLinkedMessageFinished;
            net.DownloadStatusChanged += AddDownloadStatusChanged;
            net.FirmwareProgrammingStatus += AddFirmwareProgrammingStatus;
            net.FullUploadStatus += AddFullUploadStatus;
            net.PanelsUpdated += AddPanelsUpdated;
            net.StatusChanged += AddNetworkStatusChanged;
        }

        /// <summary>
        /// Builds an HLX network for one panel record and registers it under that panel's ID. Every
        /// handler attached here is detached in RemoveHlxNetworkEventHandlers.
        /// </summary>
        private HlxNetwork AddHlxNetwork(AbstractHlxPanelInfo hpi)
        {
            HlxNetwork hlx = new HlxNetwork(hpi);
            hlx.AcknowledgeReceived += AddAcknowledgeReceived;
            hlx.AutomationConfigurationReceived += AddAutomationConfigurationReceived;
            hlx.AutomationKeyOptionReceived += AddAutomationKeyOptionReceived;
            hlx.EnrollingReceived += AddEnrollingReceived;
            hlx.EraseEndedReceived += AddEraseEndedReceived;
            hlx.GlobalCommunicationSettingsReceived += AddGlobalCommunicationSettingsReceived;
            hlx.GPRSSettingsReceived += AddGPRSSettingsReceived;
            hlx.InstallerCodeReceived += AddInstallerCodeReceived;
            hlx.MessagesConfigurationReceived += AddMessagesConfigurationReceived;
            hlx.PanelInformationReceived += AddPanelInformationReceived;
            hlx.RSSIReceived += AddRSSIReceived;
            hlx.SearchStatusChanged += AddSearchStatusChanged;
            hlx.StatusChanged += AddHlxStatusChanged;
            hlx.SystemStatusReceived += AddSystemStatusReceived;
            hlx.WrongBlockReceived += AddWrongBlockReceived;
            hlx.WrongDateReceived += AddWrongDateReceived;
            hlx.ZoneInformationReceived += AddZoneInformationReceived;
            hlx.CommunicationNumbersAndCodesReceived += AddCommunicationNumbersAndCodesReceived;
            hlx.SecurityConfigurationReceived += AddSecurityConfigurationReceived;
            hlx.TimeOutNow += AddHlxTimeoutNow;
            hlx.LinkedMessageFinished += AddHlxLinkedMessageFinished;
            hlx.EventsReceived += AddHlxEventsReceived;
            hlx.DownloadStatusChanged += AddHlxDownloadStatusChanged;
            hlx.WrongTypeDetected += AddHlxWrongTypeDetected;
            hlx.KeepAliveStatusReceived += AddHlxKeepAliveStatusReceived;
            hlx.SystemBypassStatusReceived += AddSystemBypassStatusReceived;


            // A failure while loading the HLX-to-access-control links is only logged. The network
            // is still stored and returned, just without those links.
            try
            {
                hlx.AddLinks(DB.Instance.GetHLXACLinkInfoByHlxPanel(hpi.ID));
                
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            dctHlxNetworks.Add(hpi.ID, hlx);
            return hlx;
        }

        /// <summary>
        /// Tears down one access-control network in this order: modem disconnect, stop polling,
        /// detach handlers, drop the entry, delete its download rows. An unknown ID returns
        /// quietly. Any exception is logged and swallowed, so a failure part-way leaves the later
        /// steps undone.
        /// </summary>
        private void RemoveNetwork(int id)
        {
            try
            {
                RILCommonDebug.DBG("RemoveNetwork " + id);
                if (!dctNetworks.ContainsKey(id)) return;

                var net = dctNetworks[id];
                // Only a Network can be a modem network. The modem is disconnected only when it is
                // both connected and modem-based.
                if (net is Network)
                {
                    var _net = ((Network)net);

                    if (_net.Connected && _net.IsModemNetwork)
                        _net.DisconnectModem();
                }

                // Polling stops before handlers are detached and the entry is dropped.
                net.StopPooling(false);
                RemoveBaseNetworkEventHandlers(net);
                dctNetworks.Remove(id);
                DB.Instance.DeleteDownloadByNetwork(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// HLX counterpart of RemoveNetwork, with no exception handling and no database cleanup. An
        /// unknown ID returns quietly.
        /// </summary>
        private void RemoveHlxNetwork(int id)
        {
            RILCommonDebug.DBG("RemoveHlxNetwork " + id);
            if (!dctHlxNetworks.ContainsKey(id)) return;

            var hlx = dctHlxNetworks[id];

            hlx.StopPooling(false);
            RemoveHlxNetworkEventHandlers(hlx);

            dctHlxNetworks.Remove(id);

        }


        /// <summary>
        /// Besides the shared IAcNetwork handlers, a Network also has its OnMainTimerTick unhooked
        /// from the engine's TimerTick, along with its PanelPassword and ModemCommandEvent
        /// handlers.
        /// </summary>
        private void RemoveBaseNetworkEventHandlers(IAcNetwork net)
        {
            if (net is Network)
            {
                TimerTick -= ((Network)net).OnMainTimerTick;
                ((Network)net).PanelPassword -= AddPanelPassword;
                ((Network)net).ModemCommandEvent -= AddModemCommandEvent;
            }
            
            net.AnswerAck80 -= AddAnswerAck80;
            net.AnswerEvents -= AddAnswerEvents;
            net.AnswerFirmVer -= AddAnswerFirmVer;
            net.AnswerFirmwareAck -= AddAnswerFirmware;
            net.AnswerTime -= AddAnswerTime;
            net.AnswerUsersStatus -= AddAnswerUsersStatus;
            net.EventNumChanged -= AddEventNumChanged;
            net.NetworkFailed -= AddNetworkFailed;
            net.PanelFailed -= AddPanelFailed;
            net.PanelFailCanceled -= AddPanelFailCanceled;
            net.TimeOutNow -= AddTimeOutNow;
            net.TransportState -= AddTransportState;
            net.ManualOperationState -= AddManualOperationState;
            net.PanelDetected -= AddPanelDetected;
            net.PanelStatusChanged -= AddPanelStatusChanged;
            net.StatusChanged -= AddNetworkStatusChanged;
            net.LinkedMessageFinished -= AddLinkedMessageFinished;
            net.DownloadStatusChanged -= AddDownloadStatusChanged;
            net.FirmwareProgrammingStatus -= AddFirmwareProgrammingStatus;
            net.FullUploadStatus -= AddFullUploadStatus;
            net.PanelsUpdated -= AddPanelsUpdated;
           
        }

        /// <summary>
        /// Mirror of the subscription list in AddHlxNetwork; the two must be changed together.
        /// </summary>
        private void RemoveHlxNetworkEventHandlers(HlxNetwork net)
        {
            net.AcknowledgeReceived -= AddAcknowledgeReceived;
            net.AutomationConfigurationReceived -= AddAutomationConfigurationReceived;
            net.AutomationKeyOptionReceived -= AddAutomationKeyOptionReceived;
            net.EnrollingReceived -= AddEnrollingReceived;
            net.EraseEndedReceived -= AddEraseEndedReceived;
            net.GlobalCommunicationSettingsReceived -= AddGlobalCommunicationSettingsReceived;
            net.GPRSSettingsReceived -= AddGPRSSettingsReceived;
            net.InstallerCodeReceived -= AddInstallerCodeReceived;
            net.MessagesConfigurationReceived -= AddMessagesConfigurationReceived;
            net.PanelInformationReceived -= AddPanelInformationReceived;
            net.RSSIReceived -= AddRSSIReceived;
            net.SearchStatusChanged -= AddSearchStatusChanged;
            net.StatusChanged -= AddHlxStatusChanged;
            net.SystemStatusReceived -= AddSystemStatusReceived;
            net.WrongBlockReceived -= AddWrongBlockReceived;
            net.WrongDateReceived -= AddWrongDateReceived;
            net.ZoneInformationReceived -= AddZoneInformationReceived;
            net.CommunicationNumbersAndCodesReceived -= AddCommunicationNumbersAndCodesReceived;
            net.SecurityConfigurationReceived -= AddSecurityConfigurationReceived;
            net.TimeOutNow -= AddHlxTimeoutNow;
            net.LinkedMessageFinished -= AddHlxLinkedMessageFinished;
            net.EventsReceived -= AddHlxEventsReceived;
            net.DownloadStatusChanged -= AddHlxDownloadStatusChanged;
            net.WrongTypeDetected -= AddHlxWrongTypeDetected;
            net.KeepAliveStatusReceived -= AddHlxKeepAliveStatusReceived;
            net.SystemBypassStatusReceived -= AddSystemBypassStatusReceived;
        }

        /// <summary>
        /// Full rebuild of the ViTrax registry. Every server has its handlers detached and is
        /// disposed, the registry is cleared, and each server record is added again.
        /// </summary>
        private void UpdateVitraxServers()
        {
            try
            {
                foreach (var srv in dctVitrax.Values)
                {
                    RemoveVitraxEventHandlers(srv);
                    srv.Dispose();
                }
                // Because the registry is empty after this, the ContainsKey filter below only
                // skips repeated IDs within the returned records. For IDs [4, 7, 4], servers 4 and
                // 7 are added once each, and the second record with ID 4 is ignored.
                dctVitrax.Clear();
                var info = DB.Instance.GetTraxServers();
                if (info != null)
                    foreach (var info2 in info.Where(info2 => !dctVitrax.ContainsKey(info2.ID)))
                        AddVitraxServer(info2);
                // A null camera list is treated as empty. Only cameras with bLPREnabled are passed
                // to UpdateLuxLpr.
                foreach (var lpr in (DB.Instance.GetCameraViTraxs() ?? new CameraViTraxInfo[0]).Where(c => c.bLPREnabled))
                    UpdateLuxLpr(lpr);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Creates a ViTrax server object together with its cameras, wires its events, registers it
        /// and connects. A null result adds nothing to the registry and only writes a localized
        /// failure message carrying the server description.
        /// </summary>
        private void AddVitraxServer(ViTraxServerInfo info)
        {
            try
            {
                var obj = VitraxServerObject.CreateVitraxServer(info,
                    DB.Instance.GetCameraViTraxByVitraxServerId(info.ID));
                if (obj != null)
                {
                    obj.ServerConnected += AddServerConnected;
                    obj.ServerDisconnected += AddServerDisconnected;
                    obj.MotionStatus += AddMotionStatus;
                    obj.ConnectionFailed += AddConnectionFailed;
                    obj.RecordStatus += AddRecordStatus;

                    // ServerMode is set and the entry stored before Connect, so the server is
                    // already in the registry when Connect is called.
                    obj.ServerMode = true;
                    dctVitrax.Add(info.ID, obj);
                    obj.Connect();
                }
                else
                    DB.Instance.InsertMessageForm(Strings.strViTraxServer, Strings.GetEngByName("strViTraxServer"),
                        Strings.strFailed, Strings.GetEngByName("strFailed"), info.tDesc, info.tDesc, 0, "", 0, "", "",
                        "");
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Disposes and removes a single server. It does not detach event handlers as the rebuild
        /// path does. An unknown ID is ignored.
        /// </summary>
        private void RemoveVitraxServer(int id)
        {
            RILCommonDebug.DBG("RemoveVitraxServer");
            if (dctVitrax.ContainsKey(id))
            {
                dctVitrax[id].Dispose();
                dctVitrax.Remove(id);
            }
        }

        /// <summary>
        /// Detaches the five handlers attached in AddVitraxServer. An exception is logged, not
        /// thrown, so the rebuild loop still goes on to Dispose.
        /// </summary>
        private void RemoveVitraxEventHandlers(VitraxServerObject srv)
        {
            try
            {
                srv.ServerConnected -= AddServerConnected;
                srv.ServerDisconnected -= AddServerDisconnected;
                srv.MotionStatus -= AddMotionStatus;
                srv.ConnectionFailed -= AddConnectionFailed;
                srv.RecordStatus -= AddRecordStatus;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Full rebuild of the HikVision registry. Keys are copied to a list first because
        /// RemoveHikVisionCamera removes entries while the loop runs.
        /// </summary>
        private void UpdateHikVisionCameras()
        {
            try
            {
                foreach (var id in dctHikVisionCameras.Keys.ToList())
                    RemoveHikVisionCamera(id);
                dctHikVisionCameras.Clear();
                var info = DB.Instance.GetHikVisionCameras();
                // Cameras are added back only when bHaspExists is true; otherwise the registry
                // stays empty after the teardown.
                if (info != null && bHaspExists)
                    foreach (var info2 in info.Where(info2 => !dctHikVisionCameras.ContainsKey(info2.ID)))
                        AddHikVisionCamera(info2);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Creates a HikVision camera, wires its events and registers it. The camera is stored only
        /// if every step succeeds; an exception is logged and the ID stays unregistered.
        /// </summary>
        private void AddHikVisionCamera(HikVisionCameraInfo info)
        {
            try
            {
                var camera = new HikVisionCameraObject(info);
                camera.Connected += AddHikVisionConnected;
                camera.Disconnected += AddHikVisionDisconnected;
                camera.MotionStart += AddHikVisionMotionStart;
                camera.MotionStop += AddHikVisionMotionStop;
                camera.RecordStatusChanged += AddHikVisionRecordStatusChanged;
                // Blocks the calling thread for 10 seconds per camera, so a rebuild with 3 cameras
                // spends at least 30 seconds here.
                System.Threading.Thread.Sleep(10000);

                // Motion detection starts only for records with bMotionDetector set.
                if (info.bMotionDetector)
                    camera.StartMotionDetect();
                dctHikVisionCameras.Add(info.ID, camera);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Unregisters a HikVision camera. Handlers are detached first, then motion detection and
        /// live view are stopped if active, and only then is the camera disposed. An unknown ID is
        /// ignored.
        /// </summary>
        private void RemoveHikVisionCamera(int id)
        {
            RILCommonDebug.DBG("RemoveHikVisionCamera");
            if (dctHikVisionCameras.ContainsKey(id))
            {
                var camera = dctHikVisionCameras[id];
                camera.Connected -= AddHikVisionConnected;
                camera.Disconnected -= AddHikVisionDisconnected;
                camera.MotionStart -= AddHikVisionMotionStart;
                camera.MotionStop -= AddHikVisionMotionStop;
                camera.RecordStatusChanged -= AddHikVisionRecordStatusChanged;

                if (camera.MotionDetection) camera.StopMotionDetect();
                if (camera.LiveViewStarted) camera.StopLiveView();

                camera.Dispose();
                dctHikVisionCameras.Remove(id);
            }
        }


        /// <summary>
        /// Passes every Dahua camera record from the database to AddDahuaCamera. A null result adds
        /// nothing, and no exception is caught here.
        /// </summary>
        private void LoadDahuaCamera()
        {
            var dahuaCameras = DB.Instance.DahuaCamera.GetEntitys<DahuaCameraInfo>();
            if (dahuaCameras != null)
                foreach (var info in dahuaCameras)
                    AddDahuaCamera(info);
        }

        /// <summary>
        /// Applies only the motion-detection flag to a Dahua camera already in the registry. An
        /// unregistered ID is ignored, and no other setting is reapplied.
        /// </summary>
        private void UpdateDahuaCameras(DahuaCameraInfo info)
        {
            try
            {

                if(dctDahuaCameras.ContainsKey(info.ID))
                {
                    var camera = dctDahuaCameras[info.ID];

                    // True starts motion detection and false stops it, whatever the camera's
                    // current state.
                    if(info.IsMotionDetection)
                    {
                        camera.StartMotionDetection();
                    }
                    else
                    {
                        camera.StopMotionDetection();
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

    }
}
