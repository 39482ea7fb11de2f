/*
 * These are the server engine's event handlers. Status, message, recording and tracking
 * notifications are forwarded to remote clients through srvRemoting. Link, upload and language
 * changes are applied to the live networks held in dctNetworks and dctHlxNetworks. HLX request,
 * update and command events are turned into HLX protocol messages and queued on the HlxNetwork
 * keyed by the event's id. Any message a network will not take is passed to OnHlxTimeoutNow, the
 * same path a timeout uses. Each handler logs its entry through RILCommonDebug.DBG, and any
 * exception is caught and logged, so none reaches the code that raised the event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using RILUtils = Brarenix.Musketeer.Shared.RILShared;
using System.Windows.Forms;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;

namespace Brarenix.Musketeer.Server 
{
    internal sealed partial class MainEngine
    {
        /// <summary>
        /// Logs the call and walks the inserted entities, keeping only non-null EventPanelInfo
        /// items that are access events. The Cast throws if an entity is of another type, and the
        /// catch logs that.
        /// </summary>
        private void OnEventInserted(object sender, EntityEventArgs args)
        {
            try
            {              
                RILUtils.RILCommonDebug.DBG("OnEventInserted");

                foreach (var evt in args.entArr.Cast<EventPanelInfo>().Where(evt=>evt!=null && evt.IsAccessEvent()))
                {                
                }
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnHikVisionRecording(object sender, EntityEventArgs args)
        {
            try
            {
                RILUtils.RILCommonDebug.DBG("OnHikVisionRecording");
                // Forwards the entity unchanged to remote clients, tagged with the
                // eOnHikVisionRecording command so they can tell it apart from other pooled
                // events.
                srvRemoting.FirePoolingEvent(AC215Commands.eOnHikVisionRecording, args.ent);
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnTKStatusChanged(object sender, TKStatusChangedEventArgs args)
        {
            try
            {
                RILUtils.RILCommonDebug.DBG("OnTKStatusChanged " + args.PrevStatus + " " + args.CurStatus);
                // Passes the original args to remote clients, so they receive both the previous
                // and the current tracking status that were just logged.
                srvRemoting.FireTKStatusChanged(args);
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnTKRestartSyncronization(object sender, EventArgs args)
        {
            try
            {
                RILUtils.RILCommonDebug.DBG("OnTKRestartSyncronization");
                // Does nothing when tksSync is null; otherwise it restarts the synchronizer with
                // Start.
                if (tksSync != null)
                    tksSync.Start();
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Process when Server status is changed
        /// </summary>
        private void OnStatusChanged(object sender, ServerStatusChangedEventArgs args)
        {
            try
            {
                eServerStatus curStatus = args.ServerStatus;
                // Init is not forwarded as it stands; CheckServerStatus supplies the status to
                // report instead, and the log line shows both the raised and the resolved status.
                if (curStatus == eServerStatus.Init)
                    curStatus = CheckServerStatus();

                RILUtils.RILCommonDebug.DBG("OnStatusChanged " + args.ServerStatus + " " + curStatus);
                // A new args object is built so the resolved status can be sent while DbWork and
                // MessageType are carried over from the raised event.
                srvRemoting.FireServerStatusChanged(new ServerStatusChangedEventArgs(curStatus, args.DbWork, args.MessageType));
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnLanguageChanged(object sender, Shared.ACCSInterface.LanguageChangedEventArgs args)
        {
            try
            {
                RILUtils.RILCommonDebug.DBG("OnLanguageChanged " + args.CurrentCulture.Name + " " + args.CurrentUICulture.Name);
                // Only the thread running this handler takes the new cultures; each network is
                // then told separately through ChangeLanguage.
                Thread.CurrentThread.CurrentCulture = args.CurrentCulture;
                Thread.CurrentThread.CurrentUICulture = args.CurrentUICulture;
                foreach (IAcNetwork acNet in dctNetworks.Values)
                {
                    acNet.ChangeLanguage(args);
                }
                foreach (HlxNetwork hlxNet in dctHlxNetworks.Values)
                {
                    hlxNet.ChangeLanguage(args);
                }
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnMessageInserted(object sender, SystemEventArgs args)
        {
            try
            {
                RILUtils.RILCommonDebug.DBG("OnMessageInserted " + args.Message.tDetailsEng + " " + args.Date);
                srvRemoting.FireSystemEvent(args);
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnLinkChanged(object sender, LinkChangedEventArgs args)
        {
            try
            {
                RILUtils.RILCommonDebug.DBG("OnLinkChanged " + args.Action);
                // The link entity is cast to LinksPanelInfo, so linkInfo and args.ent are the same
                // object. Its panel record is read from the database to find the network id and
                // the hardware id.
                var linkInfo = (LinksPanelInfo)args.ent;
                var panelInfo = DB.Instance.GetPanelsById(linkInfo.IdPanel);
                if (dctNetworks.ContainsKey(panelInfo.IdNetwork))
                {                    
                    // Finds the live panel by hardware id. If the network or the panel is not
                    // loaded, the change is ignored.
                    var panel = dctNetworks[panelInfo.IdNetwork].Panels.FirstOrDefault(i =>i.BaseInfo.IdHardware == panelInfo.IdHardware);
                    if (panel != null)
                    {
                        switch (args.Action)
                        {
                            case EntityAction.ADDED:
                               // Only links with bGlobalOutput set are kept in GlobalLinks. An id
                               // that is already present is left as it is rather than added twice.
                               if (linkInfo.bGlobalOutput)
                                  if (!panel.GlobalLinks.ContainsKey (args.ent.ID))
                                    panel.GlobalLinks.Add(args.ent.ID, (LinksPanelInfo)args.ent);
                               break;
                            case EntityAction.UPDATED:
                               // An update can move a link in or out of the table. A tracked link
                               // that is still global is replaced, one that is no longer global is
                               // removed, and an untracked link that has become global is added.
                               if (panel.GlobalLinks.ContainsKey(args.ent.ID))
                               {
                                   if (linkInfo.bGlobalOutput)
                                   {
                                     // If the operation, destination type and destination are all
                                     // unchanged, the new object keeps the stored ToggleClose
                                     // state. For example, a link updated with the same
                                     // wDestination keeps its toggle, while a new wDestination
                                     // keeps whatever ToggleClose the incoming object carries.
                                     if (linkInfo.eOperation == panel.GlobalLinks[args.ent.ID].eOperation &&
                                         linkInfo.eDestinationType == panel.GlobalLinks[args.ent.ID].eDestinationType &&
                                         linkInfo.wDestination == panel.GlobalLinks[args.ent.ID].wDestination)
                                        ((LinksPanelInfo)args.ent).ToggleClose = panel.GlobalLinks[args.ent.ID].ToggleClose;
                                     panel.GlobalLinks[args.ent.ID] = (LinksPanelInfo)args.ent;
                                   }
                                   else 
                                       panel.GlobalLinks.Remove(args.ent.ID);
                               }
                               else
                                   if (linkInfo.bGlobalOutput)
                                     panel.GlobalLinks.Add(args.ent.ID, (LinksPanelInfo)args.ent);
                            break;
                            case EntityAction.DELETED:
                                // Removing an id that was never tracked, such as a non-global
                                // link, does nothing.
                                if (panel.GlobalLinks.ContainsKey(args.ent.ID))
                                    panel.GlobalLinks.Remove(args.ent.ID);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnFullUploadInitialized(object sender, FullUploadEventArgs args)
        {
            try
            {
                RILUtils.RILCommonDebug.DBG("OnFullUploadInitialized " + args.Panel.tDesc);
                // Panels with no network id (IdNetwork 0) are skipped, and so are networks not
                // loaded in dctNetworks.
                if (args.Panel != null && args.Panel.IdNetwork != 0 )
                {
                    if (dctNetworks.ContainsKey(args.Panel.IdNetwork))
                    {
                        IAcNetwork network = dctNetworks[args.Panel.IdNetwork];
                        if (network is Ac825Network)
                        {
                            // For an Ac825Network the start point is chosen in order. A FromDate
                            // other than DEFAULT_DATE wins, then a non-zero FromNum, and otherwise
                            // the upload starts from the beginning.
                            if (args.FromDate != BaseEntityInfo.DEFAULT_DATE)
                            {
                                var machine = (Ac825Network)network;
                                machine.AddStartFullUpload(args.FromDate);
                            }
                            else
                                if (args.FromNum != 0 )
                                {
                                    var machine = (Ac825Network)network;
                                    machine.AddStartFullUpload(args.FromNum);
                                }
                                else
                                {
                                    var machine = (Ac825Network)network;
                                    machine.AddStartFullUpload();
                                }
                        }
                        else
                        {
                            // Other networks get no upload command. The panel found by hardware id
                            // has iFullUploadNum set to -1, and that value is written to the
                            // database through UpdateEventNum for the panel's id.
                            IPanel panel = network[args.Panel.IdHardware];               
                            panel.BaseInfo.iFullUploadNum = -1;
                            DB.Instance.UpdateEventNum(args.Panel.ID, panel.BaseInfo.iFullUploadNum);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }
 
        private void OnHlxRequest(object sender, HlxRequestEventArgs e)
        {
            try
            {
                RILUtils.RILCommonDebug.DBG("OnHlxRequest " + e.HlxId);
                // Requests for an HLX id with no network are ignored. Otherwise one request
                // message is built per action, in the order the actions are given, and all are
                // queued together.
                if (dctHlxNetworks.ContainsKey(e.HlxId))
                {
                    var network = dctHlxNetworks[e.HlxId];
                    var messages = new List<BaseHlxMessage>();
                    // In this switch, continue and break both end the current action and move to
                    // the next one, because break only leaves the switch. Actions that match no
                    // case add nothing.
                    foreach(eHlxActions hlxAction in e.Actions) 
                    {
                        switch (hlxAction)
                        {
                            case eHlxActions.SystemStatus:
                            {
                                messages.AddRange(SystemStatusRequests(e.HlxId, network));
                            }
                            continue;
                            case eHlxActions.PanelInformation:
                            {
                                // && binds tighter than ||, so the short request is used when
                                // fDBVersion is 0, or when an HLX_40 panel has a version other
                                // than 2.8. Any other panel with a known version gets the full
                                // request.
                                if (network.Info.fDBVersion == 0 ||
                                    network.Info.eHLXPanelType == eHLXPanelType.HLX_40 && network.Info.fDBVersion != (double)2.8)
                                    messages.Add(new PanelInformationRequestMessage(e.HlxId, network.Info.AuthCode.ToArray()));
                                else
                                    messages.Add(new FullPanelInformationRequestMessage(e.HlxId, network.Info.AuthCode.ToArray()));
                            }
                            continue;
                            case eHlxActions.ZoneInformation:
                            {
                                messages.Add(new ZoneInformationRequestMessage(e.HlxId, network.Info.AuthCode.ToArray()));
                            }
                            continue;
                            case eHlxActions.Enrolling:
                            {
                                // The last argument tells the enrolling request whether the
                                // panel's Info is an HLX40PanelInfo.
                                messages.Add(new FullEnrollingRequestMessage(e.HlxId, network.Info.AuthCode.ToArray(), 
                                    network.Info is HLX40PanelInfo));
                            }
                            continue;
                            case eHlxActions.SecurityConfiguration:
                            {
                                messages.Add(new SecurityConfigurationRequestMessage(e.HlxId, network.Info.AuthCode.ToArray()));
                            }
                            continue;
                            case eHlxActions.Communication:
                            {
                                messages.Add(new FullCommunicationRequestMessage(e.HlxId, network.Info.AuthCode.ToArray()));
                            }
                            continue;
                            case eHlxActions.Automation:
                            {
                                messages.Add(new FullAutomationConfigurationRequestMessage(e.HlxId, network.Info.AuthCode.ToArray()));
                            }
                            continue;
                            case eHlxActions.MessagesConfiguration:
                            {
                                messages.Add(new MessagesConfigurationRequestMessage(e.HlxId, network.Info.AuthCode.ToArray()));
                            }
                            break;
                        }
                    }
                    // AddMessages returns the messages it could not queue. Each is sent to
                    // OnHlxTimeoutNow wrapped in TimeOutNowEventArgs, just as a single message is
                    // when AddMessage returns false.
                    var errors = network.AddMessages(messages.ToArray());
                    foreach (var error in errors)
                        OnHlxTimeoutNow(network, new TimeOutNowEventArgs(error));
              }
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnHlxUpdate(object sender, HlxUpdateEventArgs e)
        {
            try
            {
                RILUtils.RILCommonDebug.DBG("OnHlxUpdate " + e.Hlx.tDesc);
                if (dctHlxNetworks.ContainsKey(e.Hlx.ID))
                {
                    var network = dctHlxNetworks[e.Hlx.ID];
                    // The network's Info is replaced before any message is built, so every
                    // download below uses the updated panel data and its auth code.
                    network.Info = e.Hlx;
                    
                    var messages = new List<BaseHlxMessage>();
                    foreach (eHlxActions hlxAction in e.Actions)
                    {
                        switch (hlxAction)
                        {
                            case eHlxActions.PanelInformation:
                                {                                
                                // The whole updated panel record e.Hlx is passed, so the panel
                                // information download is built from the new settings.
                                messages.Add(new PanelInformationDownloadMessage(e.Hlx.ID, network.Info.AuthCode.ToArray(), e.Hlx));
                                }
                                continue;
                            case eHlxActions.ZoneInformation:
                                {
                                    // The zone list comes from the panel info cast to its generic
                                    // HLX-20 or HLX-40 form. Any Info that is not HLX20PanelInfo
                                    // is cast to HLX40PanelInfo, and another type throws, which
                                    // the catch logs.
                                    messages.Add(network.Info is HLX20PanelInfo
                                    ? (BaseHlxMessage)
                                        new ZoneInformationDownloadMessage(e.Hlx.ID, network.Info.AuthCode.ToArray(),
                                            ((HLXPanelInfo<HlxZone20Info, Enrollment20Info, HlxSecurity20Info,
                                                HlxDelays20Info, HlxGeneralSecurity20Info, HlxMiscellaneousInfo>)((HLX20PanelInfo)network.Info)).ZoneInfo.ToArray())
                                    : new ZoneInformationDownloadMessage(e.Hlx.ID, network.Info.AuthCode.ToArray(),
                                            ((HLXPanelInfo<HlxZone40Info, Enrollment40Info, HlxSecurity40Info,
                                                HlxDelays40Info, HlxGeneralSecurityInfo, HlxMiscellaneous40Info>)((HLX40PanelInfo)network.Info)).ZoneInfo.ToArray()));
                                }
                                continue;
                            case eHlxActions.Enrolling:
                                {
                                    messages.Add(new FullEnrollingDownloadMessage(e.Hlx.ID, network.Info.AuthCode.ToArray(),
                                        network.Info));
                                }
                                continue;
                            case eHlxActions.SecurityConfiguration:
                                {
                                    // Security data is chosen the same way as zone data:
                                    // HLX20PanelInfo supplies the HLX-20 securityInfo, and
                                    // anything else is cast to HLX40PanelInfo.
                                    messages.Add(network.Info is HLX20PanelInfo
                                        ? (BaseHlxMessage)
                                            new SecurityInfoDownloadMessage(e.Hlx.ID, network.Info.AuthCode.ToArray(),
                                                ((HLXPanelInfo<HlxZone20Info, Enrollment20Info, HlxSecurity20Info,
                                                    HlxDelays20Info, HlxGeneralSecurity20Info, HlxMiscellaneousInfo>)((HLX20PanelInfo)network.Info)).securityInfo)
                                        : new SecurityInfoDownloadMessage(e.Hlx.ID, network.Info.AuthCode.ToArray(),
                                                ((HLXPanelInfo<HlxZone40Info, Enrollment40Info, HlxSecurity40Info,
                                                    HlxDelays40Info, HlxGeneralSecurityInfo, HlxMiscellaneous40Info>)((HLX40PanelInfo)network.Info)).securityInfo));
                                }
                                continue;
                            case eHlxActions.Communication:
                                {
                                    messages.Add(new FullCommunicationDownloadMessage(e.Hlx.ID, network.Info.AuthCode.ToArray(), network.Info));
                                }
                                continue;
                            case eHlxActions.Automation:
                                {
                                    messages.Add(new FullAutomationConfigurationDownloadMessage(e.Hlx.ID, network.Info.AuthCode.ToArray(), network.Info));
                                }
                                continue;
                            case eHlxActions.MessagesConfiguration:
                                // Only the messageInfo part of the panel info is sent, whereas the
                                // enrolling, communication and automation downloads receive the
                                // whole Info.
                                messages.Add(new MessagesConfigurationDownloadMessage(e.Hlx.ID, network.Info.AuthCode.ToArray(), network.Info.messageInfo));
                                break;
                        }
                    }
                    // Downloads that could not be queued take the same timeout path as the request
                    // messages in OnHlxRequest.
                    var errors = network.AddMessages(messages.ToArray());
                    foreach (var error in errors)
                        OnHlxTimeoutNow(network, new TimeOutNowEventArgs(error));
                }
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnStartSearchHlx(object sender, DeviceIdEventArgs e)
        {
            try
            {
                RILUtils.RILCommonDebug.DBG("OnStartSearchHlx " + e.Id);
                if (dctHlxNetworks.ContainsKey(e.Id))
                {
                    var network = dctHlxNetworks[e.Id];
                    // Starts the network's baudrate search, and does nothing if the id is unknown.
                    network.StartSearchBaudrate();

                }
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnStartReceiveEventsHlx(object sender, DeviceIdEventArgs e)
        {
            try
            {
                RILUtils.RILCommonDebug.DBG("OnStartReceiveEventsHlx " + e.Id);
                if (dctHlxNetworks.ContainsKey(e.Id))
                {
                    var network = dctHlxNetworks[e.Id];
                    // Receiving events starts by asking the panel for its events log index, using
                    // the network's own Info.ID rather than the event id.
                    var msg = new EventsLogIndexRequestMessage(network.Info.ID,network.Info.AuthCode.ToArray());
                    
                    if (!network.AddMessage(msg))
                        OnHlxTimeoutNow(network, new TimeOutNowEventArgs(msg));
                }
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnStartFirmwareUpgradeHlx(object sender, HlxFirmwareUpgradeEventArgs e)
        {
            try
            {
                RILUtils.RILCommonDebug.DBG("OnStartFirmwareUpgradeHlx " + e.Id);
                if (dctHlxNetworks.ContainsKey(e.Id))
                {
                    var network = dctHlxNetworks[e.Id];
                    // The firmware image and the block length from the event are passed to a
                    // single upgrade message.
                    var msg = new FullFirmwareUpgradeMessage(e.Id, network.Info.AuthCode.ToArray(), e.Firmware, e.BlockLength);

                    if (!network.AddMessage(msg))
                        OnHlxTimeoutNow(network, new TimeOutNowEventArgs(msg));
                }
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnHlxSystemStatusUpdate(object sender, HlxSystemStatusEventArgs e)
        {
            try
            {
                RILUtils.RILCommonDebug.DBG("OnHlxSystemStatusUpdate " + e.ID);
                if (dctHlxNetworks.ContainsKey(e.ID))
                {
                    var network = dctHlxNetworks[e.ID];
                    // The time sent is the local time now plus the event's Timespan. For example,
                    // a Timespan of one hour raised at 10:00 sends 11:00.
                    var msg = new SystemStatusDownloadMessage(e.ID, network.Info.AuthCode.ToArray(), DateTime.Now + e.Timespan);

                    if (!network.AddMessage(msg))
                        OnHlxTimeoutNow(network, new TimeOutNowEventArgs(msg));
                }
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>The system status requests of an HLX panel: one for each of an HLX-20's four partitions, else one.</summary>
        private static BaseHlxMessage[] SystemStatusRequests(int hlxid, HlxNetwork network)
        {
            // Each call builds new message objects, so OnHlxRequest and OnHlxCommand can both
            // queue them without sharing instances.
            if (network.Info is HLX20PanelInfo)
                return Enumerable.Range(1, 4).Select(i => (BaseHlxMessage)new SystemStatusRequestMessage(hlxid, network.Info.AuthCode.ToArray(), i)).ToArray();
            return new BaseHlxMessage[] { new SystemStatusRequestMessage(hlxid, network.Info.AuthCode.ToArray()) };
        }

        private void OnHlxCommand(object sender, HlxCommandEventArgs e)
        {
            try
            {
                RILUtils.RILCommonDebug.DBG("OnHlxCommand " + e.Command + " " + e.ID);
                if (dctHlxNetworks.ContainsKey(e.ID))
                {
                    var network = dctHlxNetworks[e.ID];
                    switch (e.Command)
                    {
                        // BEEP and e_Hlx_Cmd_Sys_Status take the same path and both queue the
                        // system status requests. Other commands queue nothing.
                        case eHlxCommands.BEEP:
                        case eHlxCommands.e_Hlx_Cmd_Sys_Status:
                            {
                                var errors = network.AddMessages(SystemStatusRequests(e.ID, network));
                                foreach (var error in errors)
                                    OnHlxTimeoutNow(network, new TimeOutNowEventArgs(error));
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnHlxRemotePCActivation(object sender, HlxRemotePCActivationEventArgs e)
        {
            try
            {
                RILUtils.RILCommonDebug.DBG("OnHlxRemotePCActivation " + e.ID + " " + e.ActivationType + " " + e.ZoneNumber);
                if (dctHlxNetworks.ContainsKey(e.ID))
                {
                    var network = dctHlxNetworks[e.ID];
                    // HLX-40 panels get the activation without a partition number. Every other
                    // panel type also receives e.PartitionNumber.
                    var msg = network.Info is HLX40PanelInfo? 
                        new SystemStatusRemotePcActivationMessage(e.ID, network.Info.AuthCode.ToArray(),e.ActivationType, e.ZoneNumber):
                    new SystemStatusRemotePcActivationMessage(e.ID, network.Info.AuthCode.ToArray(),e.ActivationType, e.ZoneNumber,e.PartitionNumber);
                    if (!network.AddMessage(msg))
                        OnHlxTimeoutNow(network, new TimeOutNowEventArgs(msg));
                }
            }
            catch (Exception ex)
            {
                RILUtils.RILCommonDebug.ErrorLog(ex);
            }
        }
    }
}
