/*
 * Relays HLX panel notifications to remote clients through srvRemoting, and turns network-layer
 * and server-layer events into messages handed to Push. Most HLX handlers log the sender's
 * description and forward the args unchanged. A few also write to the database first: status
 * changes, wrong panel type detection and received events. Received events can also trigger linked
 * relay operations or camera popups, and download progress is totalled across all HLX networks and
 * reported only when it changes. The handlers in the second half only wrap sender and args with an
 * operation tag, and every handler catches and logs its own exceptions instead of letting them
 * reach the raiser.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.ServiceModel;

using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.VitraxLib;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.DahuaCamera;


namespace Brarenix.Musketeer.Server
{
	sealed partial class MainEngine
	{
		#region HlxSentOuts

		private void OnCommunicationNumbersAndCodesReceived(object sender, HLXDeviceEventArgs args)
		{
			try
			{
				// The description comes from the args entity, not from the sender, so this handler
				// does not depend on the sender being an HlxNetwork.
				RILCommonDebug.DBG("OnCommunicationNumbersAndCodesReceived " + args.Entity.tDesc);

				srvRemoting.FireHlxCommunicationNumbersAndCodesReceived(args);
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void OnSystemStatusReceived(object sender, HLXDeviceEventArgs args)
		{
			try
			{
				// The sender is hard-cast to HlxNetwork. If another type raises this event, the
				// cast throws, the forward below is skipped, and only the error log records it.
				RILCommonDebug.DBG("OnSystemStatusReceived " + ((HlxNetwork)sender).Info.tDesc);

				srvRemoting.FireHlxSystemStatusReceived(args);
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void OnRSSIReceived(object sender, HLXDeviceEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnRSSIReceived " + ((HlxNetwork)sender).Info.tDesc);

				srvRemoting.FireHlxRSSIReceived(args);
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void OnWrongDateReceived(object sender, HLXDeviceEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnWrongDateReceived " + ((HlxNetwork)sender).Info.tDesc);

				srvRemoting.FireHlxWrongDateReceived(args);
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void OnEraseEndedReceived(object sender, HLXDeviceEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnEraseEndedReceived " + ((HlxNetwork)sender).Info.tDesc);

				srvRemoting.FireHlxEraseEndedReceived(args);
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void OnSearchStatusChanged(object sender, HlxSearchStatusEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnSearchStatusChanged " + ((HlxNetwork)sender).Info.tDesc + " " + args.Baudrate + " " + args.Status);

				srvRemoting.FireHlxSearchStatusChanged(args);
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void OnHlxStatusChanged(object sender, StatusChangedEventArgs args)
		{
			try
			{
				// args.Info is hard-cast here for logging, so a non-HLX info throws before the
				// database update. The lines below use 'as' instead and would pass null onward.
				RILCommonDebug.DBG("OnHlxStatusChanged " + ((HlxNetwork)sender).Info.tDesc + " " + (eHlxStatus)((AbstractHlxPanelInfo)args.Info).wStatus);

				// The new status is stored before clients are told. The notification is wrapped as
				// an AckOwnerApplicationStatus device event so clients receive it on the same path
				// as other device events.
				DB.Instance.UpdateHlxPanelInfoStatus(args.Info as AbstractHlxPanelInfo);
				srvRemoting.FireHlxStatusChanged(new HLXDeviceEventArgs(eHlxCommands.AckOwnerApplicationStatus, args.Info as AbstractHlxPanelInfo));

				// This is reached only if both the database update and the notification above
				// succeed.
				SendSystemStatus();
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void OnHlxTimeoutNow(object sender, TimeOutNowEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnHlxTimeOutNow " + ((HlxNetwork)sender).Info.tDesc + " " + args.Message);

				// Only the command and network id of the timed-out message are forwarded. The
				// message must be a BaseHlxMessage or the cast throws and is logged.
				srvRemoting.FireHlxTimeOutNow(new HlxTimeoutEventArgs(((BaseHlxMessage)args.Message).Command, args.Message.NetworkId));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void OnHlxLinkedMessageFinished(object sender, HlxLinkedMessageFinishedEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnHlxLinkedMessageFinished " + ((HlxNetwork)sender).Info.tDesc + " " + args.Command + " " + args.Success);

				srvRemoting.FireHlxLinkedMessageFinished(args);
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void OnHlxEventsReceived(object sender, HlxEventsReceivedEventArgs args)
		{
			try
			{
				var oNetwork = (HlxNetwork)sender;

				RILCommonDebug.DBG("OnHlxEventsReceived " + oNetwork.Info.tDesc + " " + args.Offset + " " + args.Events.Length);

				// A null result from InsertHlxEvent counts as no events. Only events flagged
				// SavedNow are kept, so events the insert did not newly save are neither
				// re-announced nor used to trigger links in the polling branch.
				HlxEventInfo[] arrNewEvents = (DB.Instance.InsertHlxEvent(args.Events) ?? new HlxEventInfo[0]).Where(evt => evt.SavedNow).ToArray();

				if (args.Pooling)
				{
					if (arrNewEvents.Length > 0)
					{
						// The filtered array overwrites the Events of the same args object that is
						// then fired.
						args.Events = arrNewEvents;
						srvRemoting.FireHlxEventsReceived(args);

						foreach (var evt1 in arrNewEvents)
						{
							// A link matches when controller and event code are equal and the
							// event sub-code ANDed with the link mask equals MaskedEventSubMask.
							// For example, sub-code 23 with mask 15 gives 7, which matches a link
							// whose masked value is 7. Several links can match one event, and each
							// is acted on in turn.
							foreach (var link in oNetwork.Links.Where(item => item.ControllerId == evt1.ControllerId && item.EventCode == evt1.bEventCode && item.MaskedEventSubMask == ((int)evt1.bEventSubCode & item.fEventSubCodeMask)))
							{
								// The panel is read once per matching link. Only the relay
								// branches use it, for IdPanel and IdHardware.
								var oPanel = DB.Instance.GetPanelsById(link.PanelId);
								switch (link.eHLXACLinkDestinType)
								{
									case eHLXACLinkDestinationType.ServerRemoteRelay:
										// A relay link whose network id is not in dctNetworks is
										// skipped without logging. The operation is queued on that
										// network with the link's time, operation and single
										// destination id.
										if (dctNetworks.ContainsKey(link.NetworkId))
										{
											IAcNetwork ac = dctNetworks[link.NetworkId];
											ac.AddManualOperation(new ManualOperaionInfo
											{
												IdPanel = oPanel.ID,
												ManualType = eManual.ppServerRemoteRelay,
												dtTime = link.dtTime,
												iType = (int)link.wOperation,
												arrId = new int[] { link.DestinationId }
											}, oPanel.IdHardware);
										}
										break;
									case eHLXACLinkDestinationType.ServerVitrax:
										HLXACLinkInfo vitraxLink = link;
										BaseEntityInfo oDestination = null;
										// The camera is resolved by type. Vitrax needs the server
										// entry and a non-null camera at DestinationId, HikVision
										// needs the camera present and connected, and Dahua needs
										// only presence. Any other type leaves oDestination null.
										if (link.eCameraType == eCameraType.Vitrax && dctVitrax.ContainsKey(link.ServerVitraxId) &&
											dctVitrax[link.ServerVitraxId][vitraxLink.DestinationId] != null)
										{
											oDestination = dctVitrax[link.ServerVitraxId][vitraxLink.DestinationId].Info;
										}
										else if (link.eCameraType == eCameraType.HikVision && dctHikVisionCameras.ContainsKey(vitraxLink.DestinationId) &&
											dctHikVisionCameras[vitraxLink.DestinationId].IsConnected)
										{
											oDestination = dctHikVisionCameras[vitraxLink.DestinationId].Info;
										}
										else if (link.eCameraType == eCameraType.Dahua && dctDahuaCameras.ContainsKey(vitraxLink.DestinationId))
										{
											oDestination = dctDahuaCameras[vitraxLink.DestinationId].Info;
										}

										// With no resolved camera, no snapshot, recording or popup
										// happens for this link.
										if (oDestination != null)
										{
											CameraSnapshotsInfo oSnapshot = null;
											// Only the Snapshots option produces a snapshot.
											// Recording starts a recording for dtVitraxRecording
											// and leaves the snapshot null, and any other option
											// fires the popup with a null snapshot.
											switch (link.eCameraPopupOption)
											{
												case eCameraPopupOption.Snapshots:
													oSnapshot = CreateSnapshot(evt1, oDestination);
													break;
												case eCameraPopupOption.Recording:
													StartRecording(oDestination, vitraxLink.dtVitraxRecording);
													break;
											}

											// The network info is cloned for each fired popup. The
											// popup also carries the video-popup info read from
											// the database by the link id.
											srvRemoting.FireHlxCameraLinkReceived(new HlxCameraLinkEventArgs(oNetwork.Info.Clone() as AbstractHlxPanelInfo, oDestination, link, evt1, oSnapshot, 
																							DB.Instance.GetHLXACLinkVideoPopupInfoLinkId(vitraxLink.ID)));
										}
										break;
									// This branch matches the server relay branch except that the
									// manual type is ppRemoteRelay.
									case eHLXACLinkDestinationType.ServerRemoteAcRelay:
										if (dctNetworks.ContainsKey(link.NetworkId))
										{
											IAcNetwork ac = dctNetworks[link.NetworkId];
											ac.AddManualOperation(new ManualOperaionInfo
											{
												IdPanel = oPanel.ID,
												ManualType = eManual.ppRemoteRelay,
												dtTime = link.dtTime,
												iType = (int)link.wOperation,
												arrId = new int[] { link.DestinationId }
											}, oPanel.IdHardware);
										}
										break;
								}
							}
						}
					}
				}
				else
				{
					srvRemoting.FireHlxEventsReceived(args);
				}
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void OnHlxDownloadStatusChanged(object sender, DownloadStatusEventArgs args)
		{
			try
			{
				// The totals are recomputed across all HLX networks on every call, whichever
				// network raised the event, and args is not read. A panel counts as upgrading when
				// its TotalUpgradeMessages is above zero.
				long lHlxDownloadsNum = dctHlxNetworks.Values.Sum(net => net.DownloadsNum);
				int iHlxUpgradePanels = dctHlxNetworks.Values.Count(net => net.TotalUpgradeMessages > 0);
				long lHlxUpgradeMessages = dctHlxNetworks.Values.Sum(net => net.UpgradeMessages);
				long lHlxTotalUpgradeMessages = dctHlxNetworks.Values.Sum(net => net.TotalUpgradeMessages);

				// Firing happens only when one of the four totals differs from the cached values.
				// For example, cached 3/10 and now 4/10 upgrade messages fires once, while an
				// unchanged repeat fires nothing.
				if (lHlxDownloadsNum != this.lHlxDownloadsNum || iHlxUpgradePanels != this.iHlxUpgradePanels ||
					lHlxUpgradeMessages != this.lHlxUpgradeMessages || this.lHlxTotalUpgradeMessages != lHlxTotalUpgradeMessages)
				{
					// The cache is updated before firing, so a throw in the fire below still
					// leaves the new totals cached and that change is not reported again.
					this.lHlxDownloadsNum = lHlxDownloadsNum;
					this.iHlxUpgradePanels = iHlxUpgradePanels;
					this.lHlxUpgradeMessages = lHlxUpgradeMessages;
					this.lHlxTotalUpgradeMessages = lHlxTotalUpgradeMessages;

					RILCommonDebug.DBG("OnHlxDownloadsStatusChanged " + lHlxDownloadsNum + " " + iHlxUpgradePanels + " " + lHlxUpgradeMessages + "/" + lHlxTotalUpgradeMessages);

					srvRemoting.FireHlxDownloadStatusChanged(lHlxDownloadsNum, iHlxUpgradePanels, lHlxUpgradeMessages, lHlxTotalUpgradeMessages);
				}
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void OnWrongTypeDetected(object sender, HLXDeviceEventArgs args)
		{
			try
			{
				// Because of the 'as' cast, a non-panel entity gives null and then a
				// NullReferenceException, which is logged before anything is deleted.
				var oPanel = args.Entity as AbstractHlxPanelInfo;
				RILCommonDebug.DBG("OnWrongTypeDetected " + oPanel.tDesc + " " + oPanel.tFWVersion);

				// The stored record is deleted and then reinserted with the other type: an HLX20
				// panel becomes HLX40, and anything else becomes HLX20. If the insert fails after
				// the delete, the panel is left without a record.
				DB.Instance.DeleteHlxPanelInfo(oPanel.ID);

				var newPanel = (AbstractHlxPanelInfo)(oPanel is HLX20PanelInfo ? new HLX40PanelInfo() : new HLX20PanelInfo());

				// The ID is kept, so references by panel id stay valid. Only the listed
				// connection, owner and format fields carry over, and every other setting takes
				// the new type's defaults.
				newPanel.ID = oPanel.ID;
				newPanel.tDesc = oPanel.tDesc;
				newPanel.iPort = oPanel.iPort;
				newPanel.iSpeed = oPanel.iSpeed;
				newPanel.wType = oPanel.wType;
				newPanel.wIp = oPanel.wIp;
				newPanel.tOwnerAddress = oPanel.tOwnerAddress;
				newPanel.tOwnerMobile = oPanel.tOwnerMobile;
				newPanel.tOwnerName = oPanel.tOwnerName;
				newPanel.tOwnerPhone = oPanel.tOwnerPhone;
				newPanel.eDateFormat = oPanel.eDateFormat;
				newPanel.eTimeFormat = oPanel.eTimeFormat;

				DB.Instance.InsertHlxPanelInfo(newPanel);

				// Clients receive the original args, which still hold the old panel object, not
				// newPanel.
				srvRemoting.FireHlxWrongTypeDetected(args);
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void OnHlxKeepAliveStatusReceived(object sender, HlxKeepAliveStatusReceivedEventArgs args)
		{
			try
			{
				var oNetwork = (HlxNetwork)sender;

				RILCommonDebug.DBG("OnHlxKeepAliveStatusReceived " + oNetwork.Info.tDesc);

				// Keep-alive status is only logged and forwarded, with no database update.
				srvRemoting.FireHlxKeepAliveStatusReceived(args);
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void OnHlxSystemBypassStatusReceived(object sender, HlxSystemBypassStatusReceivedEventArgs args)
		{
			try
			{
				var oNetwork = (HlxNetwork)sender;

				RILCommonDebug.DBG("OnSystemBypassStatusReceived " + oNetwork.Info.tDesc);

				// Bypass status is likewise only logged and forwarded.
				srvRemoting.FireHlxSystemBypassStatusReceived(args);
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		#endregion

		#region Network Events

		private void AddAnswerFirmVer(object sender, AnswerFirmVerEventArgs args)
		{
			try
			{
				// Each network handler in this region wraps sender and args in a
				// BaseNetworkMessage tagged with a NetworkOperation value. Push receives it and
				// does no further work here, so the tag is the only thing that tells the message
				// types apart.
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.AnswerFirmVer));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddTimeOutNow(object sender, TimeOutNowEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.TimeOutNow));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddTransportState(object sender, TransportStateEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.TransportState));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddPanelFailed(object sender, PanelFailedEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.PanelFailed));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddPanelFailCanceled(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.PanelFailCanceled));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddAnswerAck80(object sender, AnswerAck80EventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.AnswerAck80));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddAnswerUsersStatus(object sender, AnswerUsersStatusEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.AnswerUsersStatus));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddAnswerTime(object sender, AnswerTimeEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.AnswerTime));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddAnswerFirmware(object sender, AnswerFirmwareEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.AnswerFirmware));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddAnswerEvents(object sender, AnswerEventsEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.AnswerEvents));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddNetworkFailed(object sender, EventArgs args)
		{
			try
			{
				// This is raised with plain EventArgs, so the message carries no detail beyond the
				// sender and the tag.
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.NetworkFailed));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddEventNumChanged(object sender, EventNumChangedEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.EventNumChanged));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddPanelPassword(object sender, PanelPasswordEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.PanelPassword));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddManualOperationState(object sender, ManualOperationStateEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.ManualOperationState));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddPanelDetected(object sender, PanelDetectedEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.PanelDetected));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddPanelStatusChanged(object sender, StatusChangedEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.PanelStatusChanged));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddNetworkStatusChanged(object sender, StatusChangedEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.NetworkStatusChanged));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddLinkedMessageFinished(object sender, LinkedMessageFinishedEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.LinkedMessageFinished));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

        private void AddModemCommandEvent(object sender, ModemCommandEventArgs args)
		{
            try
            {
                Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.ModemCommandEvent));
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        private void AddDownloadStatusChanged(object sender, DownloadStatusEventArgs args)
		{
			try
			{
				// Unlike OnHlxDownloadStatusChanged, this only tags and pushes the args and
				// computes no totals.
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.DownloadStatusChanged));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddFirmwareProgrammingStatus(object sender, FirmwareProgrammingEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.FirmwareProgrammingStatus));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddFullUploadStatus(object sender, FullUploadEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.FullUploadStatus));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}
		
		private void AddPanelsUpdated(object sender, EventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseNetworkMessage(sender, args, Messages.NetworkOperation.PanelsUpdated));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}
		
		#endregion

		#region Server Events

		private void AddPanelManualOperat(object sender, EntityEventArgs args)
		{
			try
			{
				// Server-side handlers wrap their args in BaseClientMessage with a ServerOperation
				// tag instead of a network message, and are otherwise identical to the network
				// handlers.
				Push(new Brarenix.Musketeer.Server.Messages.BaseClientMessage(sender, args, Messages.ServerOperation.PanelManualOperation));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddHaspChanged(object sender, HaspStatusEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseClientMessage(sender, args, Messages.ServerOperation.HaspChanged));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddPanelTest(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseClientMessage(sender, args, Messages.ServerOperation.PanelTest));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddStartedFindPanel(object sender, EntityEventArgs args)
		{
			try
			{
				// The started and stopped find-panel events are tagged StartFindPanel and
				// StopFindPanel.
				Push(new Brarenix.Musketeer.Server.Messages.BaseClientMessage(sender, args, Messages.ServerOperation.StartFindPanel));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddStoppedFindPanel(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseClientMessage(sender, args, Messages.ServerOperation.StopFindPanel));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddDoorsUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				// The doors, inputs and readers updates each get their own tag, though all three
				// carry EntityEventArgs.
				Push(new Brarenix.Musketeer.Server.Messages.BaseClientMessage(sender, args, Messages.ServerOperation.DoorsUpdated));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddInputsUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseClientMessage(sender, args, Messages.ServerOperation.InputsUpdated));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}

		private void AddReadersUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				Push(new Brarenix.Musketeer.Server.Messages.BaseClientMessage(sender, args, Messages.ServerOperation.ReadersUpdated));
			}
			catch (Exception exc)
			{
				RILCommonDebug.ErrorLog(exc);
			}
		}
		#endregion
	}
}
