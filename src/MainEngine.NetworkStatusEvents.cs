/*
 * Handlers in the MainEngine partial class that react to events raised by panels and networks.
 * They turn those events into database changes through DB.Instance and forward notifications to
 * connected clients through srvRemoting. Each handler casts its sender or event args to the type
 * it expects, writes a debug line, and does its work inside a try/catch, so an exception is logged
 * by RILCommonDebug.ErrorLog instead of being thrown back to the raiser. Shared state is
 * dctNetworks, the live networks keyed by network ID, and the cached download and upgrade counters
 * that OnDownloadStatusChanged compares. The status handlers move queued downloads between the
 * pending and failed sets as panels and networks go up and down, then push a fresh system status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using System.Net.NetworkInformation;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources;
using Strings = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings;

namespace Brarenix.Musketeer.Server
{
	internal sealed partial class MainEngine
	{
		/// <summary>
		/// Saves the panel's latest event number and the full-upload flag under the panel's
		/// database ID. The sender must be an IPanel, or the cast throws and only the error log
		/// records it.
		/// </summary>
		private void OnEventNumChanged(object sender, EventNumChangedEventArgs args)
		{
			try
			{
				IPanel panel = (IPanel)sender;
				RILCommonDebug.DBG("OnEventNumChanged " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware, false);

				DB.Instance.UpdateEventNum(panel.BaseInfo.ID, args.EventNum, args.FullUpload);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}

			return;
		}

		/// <summary>
		/// Removes the queued download that produced this acknowledgement, then tells clients that
		/// COMM_SET_PMUID finished for this panel.
		/// </summary>
		private void OnPanelPassword(object sender, AnswerAck80EventArgs args)
		{
			try
			{
				IPanel panel = (IPanel)sender;
				RILCommonDebug.DBG("OnPanelPassword " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware, false);

				// A zero MessageId skips the delete, so only messages with an ID remove a download
				// row.
				if (args.Message.MessageId != 0)
				{
					DB.Instance.DeleteDownload(args.Message.MessageId);
				}

				srvRemoting.FireDeviceEvent(AC215Commands.COMM_SET_PMUID, new BaseEntityInfo[] { panel.BaseInfo }, true);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
			return;
		}

		/// <summary>
		/// Handles the panel's reply to a manual operation. For each entity whose operation is not
		/// NoChange, it logs a message and collects the entity, then raises one client event for
		/// the whole command.
		/// </summary>
		private void OnManualOperationState(object sender, ManualOperationStateEventArgs args)
		{
			try
			{
				IPanel panel = (IPanel)sender;
				RILCommonDebug.DBG("OnManualOperationState " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware, false);

				switch (args.Message.Command)
				{
					case AC215Commands.COMM_SET_MANUAL_INPUTS:
						IInputManualMessage imMsg = (IInputManualMessage)args.Message;
						List<InOutInfo> imLst = new List<InOutInfo>();
						// The loop stops at the shorter of the operations array and the panel's
						// inputs. With 8 operations and 4 inputs, only indexes 0 to 3 are checked,
						// so extra operations never index past the inputs.
						for (int iInput = 0; iInput < imMsg.Operations.Length && iInput < panel.Inputs.Length; iInput++)
						{
							if (imMsg.Operations[iInput] != InputOperation.NoChange)
							{
								InOutInfo inf = panel.Inputs[iInput];
								imLst.Add(inf);
								// One log row is written per changed input, in both localized and
								// English text, under the input's own IdPanel.
								DB.Instance.InsertMessageDownload(args.Received, Strings.strManualOperation + " " + inf.tDesc,
							 Strings.GetEngByName("strManualOperation") + " " + inf.tDesc, panel.BaseInfo.tDesc,
							 inf.IdPanel);
							}
						}

						// The event fires even when imLst is empty, that is, when every operation
						// was NoChange.
						srvRemoting.FireDeviceEvent(imMsg.Command, imLst.Cast<BaseEntityInfo>().ToArray(), args.Received);
						break;
					case AC215Commands.COMM_SET_MANUAL_OUTPUT:
						IOutputManualMessage omMsg = (IOutputManualMessage)args.Message;
						imLst = new List<InOutInfo>();
						// Outputs and doors are merged into one array, so operation index i refers
						// to position i of this combined list and not to panel.Outputs alone.
						InOutInfo[] outputs = panel.BaseInfo.PanelOutputsAndDoorArrray(panel.Outputs, panel.Doors);
						for (int iInput = 0; iInput < omMsg.Operations.Length && iInput < outputs.Length; iInput++)
						{
							if (omMsg.Operations[iInput].OpType != OutputOperationType.NoChange)
							{
								InOutInfo inf = outputs[iInput];
								imLst.Add(inf);
								// Unlike the input and reader branches, this log row uses the
								// panel's BaseInfo.ID rather than the entity's IdPanel.
								DB.Instance.InsertMessageDownload(args.Received, Strings.strManualOperation + " " + inf.tDesc,
							 Strings.GetEngByName("strManualOperation") + " " + inf.tDesc, panel.BaseInfo.tDesc,
							 panel.BaseInfo.ID);
							}
						}

						srvRemoting.FireDeviceEvent(omMsg.Command, imLst.Cast<BaseEntityInfo>().ToArray(), args.Received);
						break;
					case AC215Commands.COMM_SET_MANUAL_MODE_READER:
						IReaderManualMessage rmMsg = (IReaderManualMessage)args.Message;
						List<ReaderInfo> drLst = new List<ReaderInfo>();
						// The bound works as in the inputs loop: the shorter of the operations
						// array and panel.Readers.
						for (int iDoor = 0; iDoor < rmMsg.Operations.Length && iDoor < panel.Readers.Length; iDoor++)
						{
							if (rmMsg.Operations[iDoor] != ReaderOperation.NoChange)
							{
								ReaderInfo inf = panel.Readers[iDoor];
                                drLst.Add(inf);
								DB.Instance.InsertMessageDownload(args.Received, Strings.strManualOperation + " " + inf.tDesc,
								 Strings.GetEngByName("strManualOperation") + " " + inf.tDesc, panel.BaseInfo.tDesc,
								 inf.IdPanel);
							}
						}

						// The collected readers are passed to clients as base entities, in
						// operation order.
						srvRemoting.FireDeviceEvent(rmMsg.Command, drLst.Cast<BaseEntityInfo>().ToArray(), args.Received);
						break;
					case AC215Commands.COMM_DO_ACTIVATE_USERS_ON_PANEL:
						srvRemoting.FireDeviceEvent(args.Message.Command, new BaseEntityInfo[] { panel.BaseInfo }, args.Received);
						break;
					case AC215Commands.COMM_SET_ANTIPASSBACK_SEQUENCE_RESET:
                        IForgiveAntipassbackMessage fbMsg = (IForgiveAntipassbackMessage)args.Message;
                        // The reader and user are both resolved by slot number within this panel,
                        // and the employee is then found by the resolved user ID.
                        ReaderInfo iRdr = DB.Instance.GetReaderBySlot(fbMsg.Reader, panel.BaseInfo.ID);
                        // get user id by selection
						int userId = DB.Instance.GetUserIdBySlot(fbMsg.UserSelection, panel.BaseInfo.ID);
                        EmployeeInfo iEmp = DB.Instance.GetEmployeeByNumber(userId, false);
						DB.Instance.InsertMessageDownload(args.Received, Strings.strAntipassbackForgiveManually + " " + iRdr.tDesc,
					 Strings.GetEngByName("strAntipassbackForgiveManually") + " " + iRdr.tDesc, iEmp.tDesc,
					 iRdr.IdPanel);
						// Clients receive the reader and the employee together as the affected
						// entities.
						srvRemoting.FireDeviceEvent(fbMsg.Command, new BaseEntityInfo[] { iRdr, iEmp }, args.Received);
						break;
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
			return;
		}

		private void OnPanelDetected(object sender, PanelDetectedEventArgs args)
		{
			try
			{
				// A null PanelInfo is logged as "stop" and is still forwarded inside the array
				// with COMM_DETECT_PANELS_END.
				RILCommonDebug.DBG("OnPanelDetected " + (args.PanelInfo != null ? args.PanelInfo.IdNetwork + "-" + args.PanelInfo.IdHardware : "stop"), false);
				srvRemoting.FireDeviceEvent(AC215Commands.COMM_DETECT_PANELS_END, new BaseEntityInfo[] { args.PanelInfo }, true);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
			return;
		}

		/// <summary>
		/// Adjusts the download queue for the panel's new status, then saves the status and
		/// broadcasts it whichever case matched.
		/// </summary>
		private void OnPanelStatusChanged(object sender, StatusChangedEventArgs args)
		{
			try
			{
				BasePanelInfo info = (BasePanelInfo)args.Info;

				RILCommonDebug.DBG("OnPanelStatusChanged " + info.IdNetwork + "-" + info.IdHardware + " " + (eComponentStatus)info.wStatus, false);
				switch ((eComponentStatus)info.wStatus)
				{
					case eComponentStatus.eComponentStatus_NotConnected:
					case eComponentStatus.eComponentStatus_NotRespond:
						// A panel that is not connected or not responding has its queued downloads
						// removed, keyed by hardware ID rather than database ID.
						DB.Instance.DeleteDownloadByPanel(info.IdHardware);
						break;
					case eComponentStatus.eComponentStatus_Pooling:
						// Only a move from Unknown to Pooling queues a full configuration
						// download. Any other route into Pooling, such as recovery after Failed,
						// restores downloads parked as failed instead.
						if (args.PrevStatus == (int)eComponentStatus.eComponentStatus_Unknown)
						{
							DB.Instance.DownloadPanel(info);
							IAcNetwork network = sender as IAcNetwork;
							if (network is Network && ((Network)network).IsModemNetwork)
							{
								// On modem networks a COMM_CHECK_COM download with zero parameters
								// is also queued for the panel.
								DB.Instance.InsertDownload(new DownloadInfo(network.Info.ID, info.ID, AC215Commands.COMM_CHECK_COM, 0, 0, 0));
							}
						}
						else
						{
							DB.Instance.MoveDownloadsOfPanelFromFailed(info.ID);
						}
						break;
					case eComponentStatus.eComponentStatus_Failed:
						// Failed panels keep their downloads, but these are moved aside so they
						// can be restored when the panel returns to Pooling.
						DB.Instance.MoveDownloadsOfPanelToFailed(info.ID);
						break;
				}

				// These calls run after the switch, so the database and clients see the status
				// after the queue changes.
				DB.Instance.UpdatePanelStatus(info);
				srvRemoting.FirePanelStatusEvent(AC215Commands.NONE, info);
				SendSystemStatus();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Mirrors the panel status handler at network level and also re-evaluates
		/// licensing-related server status.
		/// </summary>
		private void OnNetworkStatusChanged(object sender, StatusChangedEventArgs args)
		{
			try
			{
				BaseNetworkInfo info = (BaseNetworkInfo)args.Info;

                RILCommonDebug.DBG("OnNetworkStatusChanged " + info.ID + " " + (eComponentStatus)info.wStatus, false);
				switch ((eComponentStatus)info.wStatus)
				{
					case eComponentStatus.eComponentStatus_NotConnected:
					case eComponentStatus.eComponentStatus_Failed:
						// For NotConnected and Failed, the network's downloads are parked as
						// failed. Modem networks also have their connection time reset.
						DB.Instance.MoveDownloadsToFailed(info.ID);
						if (info is NetworkInfo && ((NetworkInfo)info).IsModemNetwork)
						{
							info.dtConnected = NetworkInfo.NOT_CONNECTED;
							// UpdateNetwork's return value replaces info, so the later status
							// update and client event use the record it returns.
							info = DB.Instance.UpdateNetwork(info);
							SendSystemStatus();
						}
						break;
					case eComponentStatus.eComponentStatus_Pooling:
						DB.Instance.MoveDownloadsFromFailed(info.ID);
						if (info is NetworkInfo && ((NetworkInfo)info).IsModemNetwork)
						{
							// When a modem network starts polling, its connection time is stamped.
							// A user-list request is then queued for each enabled panel on that
							// network.
							info.dtConnected = DateTime.Now;
							info = DB.Instance.UpdateNetwork(info);
							SendSystemStatus();
							BasePanelInfo[] aPanels = DB.Instance.GetPanelsEnabledByNet(info.ID, true);
							foreach (BasePanelInfo pi in aPanels)
							{
								DB.Instance.InsertDownload(new DownloadInfo(info.ID, pi.ID, AC215Commands.COMM_DO_REQUEST_USERS_ON_PANEL, 0, 0, 0));
							}
						}

						break;
				}

				DB.Instance.UpdateNetworkStatus(info.ID, (eNetworkStatus)info.wStatus);
				// Server status is recomputed with CheckServerStatus only while the server is
				// Initialized or blocked by a license limit, so a network change can lift or apply
				// a limit. Other states are left unchanged.
				switch (srvRemoting.ServerStatus)
				{
					case eServerStatus.Initialized:
					case eServerStatus.NoMoreLicensedNetworks:
					case eServerStatus.NoMoreLicensedPanels:
					case eServerStatus.NoMoreLicensedEmployees:
						srvRemoting.FireServerStatusChanged(new ServerStatusChangedEventArgs(CheckServerStatus()));
						break;
					default:
						break;
				}

				srvRemoting.FireNetworkStatusEvent(AC215Commands.NONE, info);
				// For modem networks SendSystemStatus has already run inside the switch, so it
				// runs twice on those paths.
				SendSystemStatus();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
			return;
		}

		private void OnLinkedMessageFinished(object sender, LinkedMessageFinishedEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnLinkedMessageFinished " + args.Message.NetworkId + "-" + args.Message.PanelId + " " + args.Message.GetType().Name + " " + args.Success, false);

				// As in OnPanelPassword, only a non-zero MessageId deletes a queued download.
				if (args.Message.MessageId != 0)
				{
					DB.Instance.DeleteDownload(args.Message.MessageId);
				}
				// The counters are recalculated straight away, passing null args, which
				// OnDownloadStatusChanged does not read.
				OnDownloadStatusChanged(sender, null);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
			return;
		}

		private void OnModemCommandEvent(object sender, ModemCommandEventArgs args)
		{
			try
			{
				IAcNetwork network = (IAcNetwork)sender;
				RILCommonDebug.DBG("OnModemCommandFinished " + network.Info.ID + " " + args.Command, false);
				// Clients are told of every modem command result before the ID-0 cleanup below.
				srvRemoting.FireModemCommandStatus(args.Command, network.Info.ID);
				switch (args.Command)
				{
					case eModemStatus.start_ok:
					case eModemStatus.stopped:
						// A network with ID 0 is removed from dctNetworks once its modem reports
						// start_ok or stopped.
						if (network.Info.ID == 0)
						{
							dctNetworks.Remove(0);
						}
						break;
				}

				SendSystemStatus();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
			return;
		}

		private void OnDownloadStatusChanged(object sender, DownloadStatusEventArgs args)
		{
			try
			{
				// The four totals are summed over every live network on each call, so the result
				// does not depend on which network raised the event.
				long lNewDownloadsNum = dctNetworks.Values.Sum(net => net.DownloadsNum);
				int iNewUpgradePanels = dctNetworks.Values.Sum(net => net.UpgradePanels);
				long lNewUpgradeMessages = dctNetworks.Values.Sum(net => net.UpgradeMessages);
				long lNewTotalUpgradeMessages = dctNetworks.Values.Sum(net => net.TotalUpgradeMessages);
				// Clients are notified only when at least one total changed. For example, if
				// downloads fall from 12 to 11 and the upgrade figures stay the same, the cache is
				// updated and one event is sent. A repeat call with 11 sends nothing.
				if (lNewDownloadsNum != lDownloadsNum ||
					iNewUpgradePanels != iUpgradePanels ||
					lNewUpgradeMessages != lUpgradeMessages ||
					lTotalUpgradeMessages != lNewTotalUpgradeMessages)
				{
					lDownloadsNum = lNewDownloadsNum;
					iUpgradePanels = iNewUpgradePanels;
					lUpgradeMessages = lNewUpgradeMessages;
					lTotalUpgradeMessages = lNewTotalUpgradeMessages;

					RILCommonDebug.DBG("OnDownloadsStatusChanged " + lDownloadsNum + " " + iUpgradePanels + " " + lUpgradeMessages + "/" + lTotalUpgradeMessages, false);
					srvRemoting.FireDownloadStatusChanged(lDownloadsNum, iUpgradePanels, lUpgradeMessages, lTotalUpgradeMessages);
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
			return;
		}

		private void OnFirmwareProgrammingStatus(object sender, FirmwareProgrammingEventArgs args)
		{
			try
			{
				IPanel panel = (IPanel)sender;
				RILCommonDebug.DBG("OnFirmwareProgrammingStatus " + panel.BaseInfo.IdNetwork + "-" + panel.BaseInfo.IdHardware + " " + args.Status, false);

				// Statuses other than Started, Finished and Failure leave both descriptions empty,
				// but a message row is still written.
				string strDesc = "";
				string strDescEng = "";
				switch (args.Status)
				{
					case eDownloadFirmwareStatus.Started:
						strDesc = Strings.strStarted;
						strDescEng = Strings.GetEngByName("strStarted");
						break;
					case eDownloadFirmwareStatus.Finished:
						strDesc = Strings.strComplete;
						strDescEng = Strings.GetEngByName("strComplete");
						break;
					case eDownloadFirmwareStatus.Failure:
						strDesc = Strings.strFailed;
						strDescEng = Strings.GetEngByName("strFailed");
						break;
				}
				// The panel description fills both the localized and English panel fields, and a
				// fixed source label is written with zero and empty trailing values.
				DB.Instance.InsertMessageForm(strDesc, strDescEng, Strings.strFirmware_update, Strings.GetEngByName("strFirmware_update"),
					panel.BaseInfo.tDesc, panel.BaseInfo.tDesc, panel.BaseInfo.ID,
					"AxTraxNG",
					0, "", "", "");
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}

			return;
		}

		private void OnFullUploadStatus(object sender, FullUploadEventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnFullUploadStatus " + args.Panel.tDesc + " " + args.Finished, false);
				if (args.Finished)
				{
					// Duplicate events are cleared only when the re-upload finishes, before the
					// finish message is logged.
					DB.Instance.ClearDuplicateEvents();
				}

				string strDesc = "";
				string strDescEng = "";
				if (args.Finished)
				{
					strDesc = Strings.strFinish;
					strDescEng = Strings.GetEngByName("strFinish");
				}
				else
				{
					strDesc = Strings.strStart;
					strDescEng = Strings.GetEngByName("strStart");
				}

				DB.Instance.InsertMessageForm(Strings.strReupload_all_events_from_panel_memory, Strings.GetEngByName("strReupload_all_events_from_panel_memory"),
					strDesc, strDescEng, args.Panel.tDesc, args.Panel.tDesc, args.Panel.ID,
					"AxTraxNG",
					0, "", "", "");
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnPanelsUpdated(object sender, EventArgs args)
		{
			try
			{
				RILCommonDebug.DBG("OnPanelsUpdated", false);
				SendSystemStatus();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
			return;
		}

		private void OnPanelManualOperat(object sender, EntityEventArgs args)
		{
			try
			{
				// entArr must hold the panel at index 0 and the manual operation at index 1. A
				// wrong type gives null and skips the work, while a shorter array throws and is
				// logged.
				BasePanelInfo info = (args.entArr[0]) as BasePanelInfo;
				ManualOperaionInfo mOpInfo = (args.entArr[1]) as ManualOperaionInfo;
				if (info != null && mOpInfo != null)
				{
					RILCommonDebug.DBG("OnPanelManualOperat " + info.IdNetwork + "-" + info.IdHardware + " " + mOpInfo.ManualType, false);
					// An operation for a network not in dctNetworks is dropped without notice.
					if (dctNetworks.ContainsKey(info.IdNetwork))
					{
						dctNetworks[info.IdNetwork].AddManualOperation(mOpInfo, info.IdHardware);
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnPanelTest(object sender, EntityEventArgs args)
		{
			try
			{
				BasePanelInfo info = (args.ent) as BasePanelInfo;
				// Network ID 0 is excluded, so only panels on a real network get a firmware
				// request.
				if (info != null && info.IdNetwork != 0)
				{
					RILCommonDebug.DBG("OnPanelTest " + info.IdNetwork + "-" + info.IdHardware, false);
					if (dctNetworks.ContainsKey(info.IdNetwork))
					{
						// The request is queued on the live network with the panel's hardware ID
						// and its double-panel flag.
						dctNetworks[info.IdNetwork].AddFirmwareRequest(info.IdHardware, info.bDoublePanel);
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}


		private void OnStartedFindPanel(object sender, EntityEventArgs args)
		{
			try
			{
				NetworkInfo info = (args.ent) as NetworkInfo;
				// Requests without a NetworkInfo or with ID 0 are ignored.
				if (info != null && info.ID != 0)
				{
					RILCommonDebug.DBG("OnStartedFindPanel " + info.ID, false);
					Network network;
					if (!dctNetworks.ContainsKey(info.ID))
					{
						// An unknown network is added and starts polling before panel detection is
						// switched on, so detection can begin on a network that was not running.
						network = AddNetwork(info);
						network.StartPooling();
					}
					else
					{
						// The as-cast gives null for an entry that is not a Network, and then
						// DetectPanels is left unchanged.
						network = dctNetworks[info.ID] as Network;
					}
					if (network != null)
					{
						network.DetectPanels = true;
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
			return;
		}

		private void OnStoppedFindPanel(object sender, EntityEventArgs args)
		{
			try
			{
				NetworkInfo info = (args.ent) as NetworkInfo;
				if (info != null && info.ID != 0)
				{
					RILCommonDebug.DBG("OnStoppedFindPanel " + info.ID, false);
					// Stopping detection never creates or removes a network. It only clears the
					// flag on an existing Network.
					if (dctNetworks.ContainsKey(info.ID))
					{
						Network network = dctNetworks[info.ID] as Network;
						if (network != null)
						{
							network.DetectPanels = false;
						}
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
			return;
		}

		private void OnDoorsUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				BasePanelInfo info = args.ent as BasePanelInfo;
				if (info != null)
				{
					RILCommonDebug.DBG("OnDoorUpdated " + info.IdNetwork + "-" + info.IdHardware, false);
					// Get only from DB
					if (dctNetworks.ContainsKey(info.IdNetwork))
					{
						IAcNetwork network = dctNetworks[info.IdNetwork];
						// The network's indexer finds the panel by hardware ID, and a null result
						// means the panel is not loaded, so nothing is refreshed.
						IPanel panel = network[info.IdHardware];
						if (panel != null)
						{
							// The panel reloads its doors itself. This handler only routes the
							// request to the right live panel.
							panel.UpdateDoors();
						}
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void OnInputsUpdated(object sender, EntityEventArgs args)
		{
			try
			{
				BasePanelInfo info = args.ent as BasePanelInfo;
				if (info != null)
				{
					RILCommonDebug.DBG("OnInputsUpdated " + info.IdNetwork + "-" + info.IdHardware, false);
					// Get only from DB
					if (dctNetworks.ContainsKey(info.IdNetwork))
					{
						IAcNetwork network = dctNetworks[info.IdNetwork];
						// Lookup follows the same path as OnDoorsUpdated: network by IdNetwork,
						// then panel by IdHardware.
						IPanel panel = network[info.IdHardware];
						if (panel != null)
						{
							// The panel reloads its inputs, and an unknown network or panel is
							// skipped without any log entry beyond the debug line.
							panel.UpdateInputs();
						}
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
