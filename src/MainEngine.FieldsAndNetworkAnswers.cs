#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Brarenix.Musketeer.Shared.VitraxLib;

using Brarenix.Musketeer.Shared.RILShared;

using Brarenix.Musketeer.LPR_Server;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;

using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.HikVisionLib;
using VehiclesGroup = Brarenix.Musketeer.Shared.ACEntities.VehicleAccessGrpCameraTZInfo;
using Resources = Brarenix.Musketeer.Shared.SharedResources.Resources.Strings;


#if __MonitorWithAlarmsOverIP

using RILAlarmsCommonSignalR;

#endif

#endregion

namespace Brarenix.Musketeer.Server
{
	// MainEngine does two tasks. Communicates with panels connected to network by messages
	// and provides means for upper program to access info from panels via remoting.

	internal sealed partial class MainEngine
	{
		#region Private fields

		public const string COMP_NAME = "AxtraxNGServer";
		private const int MESSAGES_TO_PAUSE = 200;

		private static readonly DateTime UP_TIME = DateTime.Now;
		private static readonly TimeSpan STATUS_SENT_PERIOD = TimeSpan.FromMinutes (1);
		private static readonly TimeSpan TIMER_LOOP = TimeSpan.FromSeconds (10);
		private static readonly TimeSpan UPDATE_TIME_PERIOD = TimeSpan.FromHours (1);
		private static readonly TimeSpan TIME_SYNC_DET = TimeSpan.FromMinutes (1);
		private static readonly TimeSpan CLEAR_DUPLICATE_PERIOD = TimeSpan.FromMinutes (1);
		private static readonly TimeSpan GLOBAL_LINK_PERIOD = TimeSpan.FromMinutes (1);
		private static readonly TimeSpan PAUSE_PERIOD = TimeSpan.FromSeconds (10);
		private static readonly TimeSpan TIMEOUT_BEFORE_INCREASE_PRIORITY = TimeSpan.FromMinutes (5);
		private static readonly TimeSpan LONG_MESSAGE_TIME = TimeSpan.FromSeconds (4);

		private static readonly MainEngine engInstance;

		private readonly List<BaseMessage> lstMessages;
		private readonly Dictionary<int, IAcNetwork> dctNetworks;
		private readonly Dictionary<int, HlxNetwork> dctHlxNetworks;
		private Dictionary<int, AccAreaInfo> dctCarParkings;
		private readonly Dictionary<int, VitraxServerObject> dctVitrax;
		private readonly Dictionary<int, HikVisionCameraObject> dctHikVisionCameras;
		private readonly Dictionary<int, DahuaCameraObject> dctDahuaCameras;
		private readonly Dictionary<int, IPlateDetectionAgent> luxLprCameras;
		private readonly AutoResetEvent areReactor;
		private readonly System.Threading.Timer tmrMinute;
		private RemotingServer srvRemoting;
		private readonly TimeKeeperSync tksSync;
		private BaseDbMessage bdmDbWork;
		private BackupInfo[] infNextBackups;
		private ExtraActionInfo[] infNextExtraActions;
		private DateTime dtCurrentTime;

		private LogonServerInfo lsiLogon;
		private bool bEngineWorks;
		private long lDownloadsNum;
		private int iUpgradePanels;
		private long lUpgradeMessages;
		private long lTotalUpgradeMessages;

		private long lHlxDownloadsNum;
		private int iHlxUpgradePanels;
		private long lHlxUpgradeMessages;
		private long lHlxTotalUpgradeMessages;
		private bool bIsService;
		private bool bLogQueue;
		private bool bHaspExists;
		private EventHandler ehNotify;
		private bool bThreadFlag;
		private Thread thrWorker;

		#endregion

		#region Server events

		private void OnNetworkDeleted (BaseNetworkInfo info)
		{
			try {
				if (dctNetworks.ContainsKey (info.ID)) {
					RemoveNetwork (info.ID);
					DB.Instance.DeleteDownloadByNetwork (info.ID);
					RenewServerStatus ();
				}

				SendSystemStatus ();
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

		// Dedicated to add panel work-over network
		private void OnNetworkInserted (BaseNetworkInfo info)
		{
			try {
				if (!dctNetworks.ContainsKey (info.ID)) {
					IAcNetwork net;
					if (info is NetworkInfo) {
						net = AddNetwork ((NetworkInfo) info);
					}
					else if (info is Ac825NetworkInfo) {
						net = AddNetwork ((Ac825NetworkInfo) info);
					}
					else {
						return;
					}

					net.StartPooling ();
					RenewServerStatus ();
				}

				SendSystemStatus ();
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

		private void OnNetworkUpdated (BaseNetworkInfo info)
		{
			try {
				if (info.ID != 0) {
					IAcNetwork net;
					if (dctNetworks.ContainsKey (info.ID)) {
						net = dctNetworks[info.ID];
						net.StopPooling (true);
						net.Info = info;
					}
					else {
						if (info is NetworkInfo) {
							net = AddNetwork ((NetworkInfo) info);
						}
						else if (info is Ac825NetworkInfo) {
							net = AddNetwork ((Ac825NetworkInfo) info);
						}
						else {
							return;
						}
					}

					Thread.Sleep (0);
					net.StartPooling ();
				}

				SendSystemStatus ();
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

		private void OnPanelDeleted (BasePanelInfo info)
		{
			try {
				if (info.IdNetwork != 0) {
					if (dctNetworks.ContainsKey (info.IdNetwork)) {
						var net = dctNetworks[info.IdNetwork] as Network;
						if (net != null) {
							net.DeletePanel (info.IdHardware);
						}
					}

					DB.Instance.DeleteDownloadByPanel (info.ID);
				}
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

		// Dedicated to add new or replace existing
		private void OnPanelInserted (BasePanelInfo info)
		{
			try {
				if (info.IdNetwork != 0) {
					if (dctNetworks.ContainsKey (info.IdNetwork)) {
						var net = dctNetworks[info.IdNetwork] as Network;
						if (net != null) {
							net.InsertPanel (info as PanelInfo, true);
						}
						else if (dctNetworks[info.IdNetwork] is Ac825Network ac825 && ac825.Panels.All (p => p.BaseInfo.ID != info.ID)) {
							ac825.UpdatePanel ((Ac825PanelInfo) info, DB.Instance.GetLinksPanel ());
							ac825.StartPooling ();
						}
					}
				}
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

		//Dedicated to update info
		private void OnPanelUpdated (BasePanelInfo info)
		{
			try {
				if (info.IdNetwork != 0) {
					if (dctNetworks.ContainsKey (info.IdNetwork)) {
						var net = dctNetworks[info.IdNetwork];
						if (!net.Enabled) {
							IPanel panel = net[info.IdHardware];
							if (panel != null && info.bEnabled != panel.BaseInfo.bEnabled) {
								info.bEnabled = panel.BaseInfo.bEnabled;
								srvRemoting.FirePanelStatusEvent (AC215Commands.Disconnected, info);
							}
						}

						net.UpdatePanel (info);
					}
				}
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

		#endregion

		#region Network events

		private void OnAnswerFirmVer (object sender, AnswerFirmVerEventArgs args)
		{
			try {
				BasePanelInfo info = args.Info;

				RILCommonDebug.DBG ("OnAnswerFirmVer " + info.IdNetwork + "-" + info.IdHardware, false);

				if (args.SaveCounter)
				{
					DB.Instance.UpdatePanel (info, true, true);
					DB.Instance.UpdateEventNum (info.IdHardware, args.PanelEventNum, args.FullUploadNum);
				}

				if (args.Message.MessageId != 0)
				{
					DB.Instance.DeleteDownload (args.Message.MessageId);
				}

				srvRemoting.FireDeviceEvent (AC215Commands.AnswerFirmwareVersion, new BaseEntityInfo[] {info},
					true);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

		private void OnTimeOutNow (object sender, TimeOutNowEventArgs args)
		{
			try {
				var panel = (IPanel) sender;

				SaveMessage (panel, (BaseAcProtocolMessage) args.Message, false);

				if (((!(args.Message is IUpdateTimeDateMessage)) || (! ((IUpdateTimeDateMessage) args.Message).Automatic)) &&
					(args.Message.MessageId != 0 || args.Message is IRequestFirmwareMessage)) {
					DB.Instance.MoveDownloadToFailed (args.Message.MessageId);
					srvRemoting.FireDeviceEvent (((BaseAcProtocolMessage) args.Message).Command, new BaseEntityInfo[] {panel.BaseInfo}, false);
				}

				RILCommonDebug.DBG ("OnTimeOutNow " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware, false);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

		private static void OnTransportState (object sender, TransportStateEventArgs args)
		{
			try {
				var info = (BaseNetworkInfo) sender;
				RILCommonDebug.DBG ("OnTransportState " + info.ID + " " + args.Response, false);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

		private void OnPanelFailed (object sender, PanelFailedEventArgs args)
		{
			try {
				var panel = (IPanel) sender;
				RILCommonDebug.DBG ("OnPanelFailed " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware, false);
				srvRemoting.FirePanelStatusEvent (AC215Commands.Disconnected, panel.BaseInfo);
				if (DB.Instance.SavePanelFailedMessage) {
					DB.Instance.InsertMessageForm (Resources.strCommunicationProblems,
						Resources.GetEngByName ("strCommunicationProblems"),
						panel.BaseInfo.tDesc, panel.BaseInfo.tDesc,
						panel.BaseNetInfo.tDesc, panel.BaseNetInfo.tDesc,
						panel.BaseInfo.ID);
				}
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

		private void OnPanelFailCanceled (object sender, EntityEventArgs args)
		{
			try {
				var panel = (IPanel) sender;
				RILCommonDebug.DBG ("OnPanelFailCanceled " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware, false);
				if (DB.Instance.SavePanelFailedMessage) {
					DB.Instance.InsertMessageForm (Resources.strCommunication_was_established,
						Resources.GetEngByName ("strCommunication_was_established"),
						panel.BaseInfo.tDesc, panel.BaseInfo.tDesc,
						panel.BaseNetInfo.tDesc, panel.BaseNetInfo.tDesc,
						panel.BaseInfo.ID);
				}
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

		private void OnAnswerAck80 (object sender, AnswerAck80EventArgs args)
		{
			try {
				var panel = (IPanel) sender;
				if (panel == null) {
					RILCommonDebug.DBG ("OnAnswerAck80 panel is null " + args.Message.Command, false);
					return;
				}

				RILCommonDebug.DBG ("OnAnswerAck80 " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware + " " +
				                    args.Message.Command, false);
				SaveMessage (panel, args.Message, true);

				if (args.Message.MessageId != 0) {
					DB.Instance.DeleteDownload (args.Message.MessageId);
				}
				if ((args.Message is IUpdateTimeDateMessage) && (!(args.Message as IUpdateTimeDateMessage).Automatic)) {
					srvRemoting.FireDeviceEvent (args.Message.Command, new BaseEntityInfo[] {panel.BaseInfo}, true);
				}
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

		private void OnAnswerUsersStatus (object sender, AnswerUsersStatusEventArgs args)
		{
			try {
				var panel = (IPanel) sender;
				RILCommonDebug.DBG ("OnAnswerUsersStatus " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware, false);

				if (args.Message.MessageId != 0) {
					DB.Instance.DeleteDownload (args.Message.MessageId);
				}

				if (args.SaveToDB) {
					DB.Instance.UpdateUserStatuses (args.Statuses);
				}

				srvRemoting.FireDeviceEvent (AC215Commands.AnswerUserStatus, args.Statuses.Cast<BaseEntityInfo> ().ToArray (),
					true);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

		private void OnAnswerTime (object sender, AnswerAck80EventArgs args)
		{
			try {
				var panel = (IPanel) sender;
				RILCommonDebug.DBG ("OnAnswerTime " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware, false);

				if (args.Message.MessageId != 0) {
					DB.Instance.DeleteDownload (args.Message.MessageId);
				}

				srvRemoting.FireDeviceEvent (AC215Commands.AnswerTime, new BaseEntityInfo[] {panel.BaseInfo}, true);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

		private void OnAnswerFirmware (object sender, AnswerAck80EventArgs args)
		{
			try {
				var panel = (IPanel) sender;
				RILCommonDebug.DBG ("OnAnswerFirmware " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware, false);

				if (args.Message.MessageId != 0)
				{
					DB.Instance.DeleteDownload (args.Message.MessageId);
				}

				srvRemoting.FireDeviceEvent (AC215Commands.SwitchFirmware, new BaseEntityInfo[] {panel.BaseInfo}, true);
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

		private void OnAnswerEvents (object sender, AnswerEventsEventArgs args)
		{
			try {
				var panel = (IPanel) sender;

				int iNum = 0;

				if (panel.LastEvent == EventPanelInfo.UNKNOWN_DATE) {
					panel.LastEvent = DB.Instance.GetDateOfLastEvent (panel.BaseInfo.ID);
				}

				bool bReloadPanel = false;

				int iEventNum = 0;

				foreach (byte[] evnt in args.Events.Where (evnt => evnt != null)) {
					if (evnt[5] > 16 && evnt[5] < 208) {
						EventPanelInfo info = SendEvent (panel, evnt, iEventNum, args.PanelEventNum);
						iEventNum++;
						if (info != null) {
							if (panel.BaseInfo.iFullUploadNum == 0 && panel.LastEvent != EventPanelInfo.UNKNOWN_DATE) {
								TimeSpan tsi = panel.LastEvent - info.dtEventReal;
								if (tsi.TotalDays > 1) {
									bReloadPanel = true;
								}
							}
							else {
								if (args.PanelEventNum != -1 &&
								    (args.PanelEventNum == panel.BaseInfo.iFullUploadNum ||
								     panel.BaseInfo.ValidEventNum (args.PanelEventNum + 1) == panel.BaseInfo.iFullUploadNum)) {
									RILCommonDebug.DBG ("Full upload finished on panel " + panel.BaseInfo.tDesc, false);
									panel.BaseInfo.iFullUploadNum = 0;
									panel.BaseInfo.wStatus = (byte) ePanelStatus.Enabled;
									DB.Instance.UpdateEventNum (panel.BaseInfo.ID, panel.BaseInfo.iFullUploadNum);
									OnFullUploadStatus (sender,
										new FullUploadEventArgs (panel.BaseInfo, true));
								}
							}

							if (panel.LastEvent < info.dtEventReal && info.dtEventReal < DateTime.Now) {
								panel.LastEvent = info.dtEventReal;
							}
						}
					}
					iNum++;
				}

				if (iNum > 0) {
					RILCommonDebug.DBG ("OnAnswerEvents " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware, false);
				}

				if (bReloadPanel) {
					RILCommonDebug.DBG ("ReloadPanel " + panel.BaseNetInfo.ID + "-" + panel.BaseInfo.IdHardware, false);
					panel.LastEvent = EventPanelInfo.UNKNOWN_DATE;
					dctNetworks[panel.BaseInfo.IdNetwork].AddFirmwareRequest(panel.BaseInfo.IdHardware, panel.BaseInfo.bDoublePanel);
				}
				else {
					if (args.Status != null) {
						if (panel is Panel) {
							SavePanelStatus ((Panel) panel, args.Status);
							SavePanelInputsStatus((Panel) panel, args.Status);
							SavePanelOutputsStatus((Panel) panel, args.Status);
							SavePanelReadersStatus((Panel) panel, args.Status);
							SavePanelCameraStatus((Panel) panel, args.Status);
						}
						else if (panel is Ac825Panel) {
							SavePanelStatus ((Ac825Panel) panel, args.Status);
							SavePanelInputsStatus ((Ac825Panel) panel, args.Status);
							SavePanelOutputsStatus ((Ac825Panel) panel, args.Status);
							SavePanelReadersStatus ((Ac825Panel) panel, args.Status);
						}
					}

					if (DateTime.Now - dLastStatusSent >= STATUS_SENT_PERIOD) {
						SendSystemStatus ();
					}
				}
			}
			catch (Exception exc) {
				RILCommonDebug.ErrorLog (exc);
			}
		}

        private void OnNetworkFailed(object sender, EventArgs args)
        {
            try
            {
                var network = (IAcNetwork)sender;

                RILCommonDebug.DBG("OnNetworkFailed " + network.Info.ID, false);

                switch (srvRemoting.ServerStatus)
                {
                    case eServerStatus.Upgrade:
                    case eServerStatus.AxessUpgrade:
                    case eServerStatus.AxessUpgrade825:
                    case eServerStatus.AxessUpgradeBeta:
                        srvRemoting.FireServerStatusChanged(new ServerStatusChangedEventArgs(CheckServerStatus()));
                        break;
                }

                srvRemoting.FireNetworkStatusEvent(AC215Commands.Disconnected, network.Info);
                SendSystemStatus();
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }
        #endregion
    }
}
