/*
 * Drives one network that holds at most one panel over two TCP links. Commands go out on a Winsock
 * connection to the configured address and port. The panel pushes frames to a listener on that
 * port plus one, and those frames are acknowledged. A pooling thread reconnects, sends queued
 * network messages first, then takes the panel's own queue, gating each message by panel status
 * and by a run ticket learned from the firmware-version answer. Frames from both links pass
 * through Received, which checks header bytes against the last sent command, updates panel info
 * and raises answer events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Collections;

using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
	using Brarenix.Musketeer.Server.Messages.Protocol825; // inside the namespace: its message classes win over the AC-215 ones of the same names

	/// <summary>
	/// 825 network
	/// </summary>
	internal sealed class Ac825Network : AcNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825Panel, Ac825PanelInfo, Ac825ByteBuffer>
	{
		#region constants
		/// <summary>
		/// Joined into VERSION_CONTROL, which is used as a regular expression against the firmware
		/// string the panel reports, so changing it changes which firmware passes the check.
		/// </summary>
		internal const string FIRMWARE_VERSION = "00_01_";

		private const string VERSION_CONTROL = "ac825v" + FIRMWARE_VERSION;
		/// <summary>
		/// Used as a regular expression against the reported bootloader string; a mismatch clears
		/// bVersionOK unless DisableBootCheck is set.
		/// </summary>
		private const string BOOTLOADER_CONTROL = "btl_ac825v_01";
		/// <summary>
		/// Returned by GetMessageTimeout for INIT_PANEL messages instead of REQUEST_TIMEOUT.
		/// </summary>
		private const int DELETE_PANEL_TIMEOUT = 100 * 1000; // 100 sec
		#endregion

		#region private members
		/// <summary>
		/// Number of pooling wakeups to pass without trying to connect. OpenConnection sets it to
		/// SKIP on every third failure, Pooling counts it down, and OnEnabledChanged resets it.
		/// </summary>
		private int iSkip = 0;
		/// <summary>
		/// Count of failed OpenConnection attempts. It wraps to 0 before it would pass
		/// int.MaxValue, and only the value 6 triggers the disconnected state.
		/// </summary>
		private int iTimeouts = 0;
		/// <summary>
		/// The network's single panel, set by UpdatePanel(Ac825PanelInfo, links); StartPooling does
		/// nothing until it is set, and most members use it without a null check.
		/// </summary>
		private Ac825Panel pnlPanel = null;

		/// <summary>
		/// Listener for the second link, on which the panel sends frames unprompted; its reads are
		/// decoded through bufReceivedIn, not bufIn.
		/// </summary>
		private readonly PortListner plsReceiveConnection = null;
		/// <summary>
		/// Buffer for the listening link. AnswerRequired skips the expected-response check in
		/// Received and makes event frames get an AcknowledgeMessage back. Because it is not the
		/// main buffer, its faults land in bSocket1ReceiveFault and it never resumes pooling.
		/// </summary>
		private readonly Ac825ByteBuffer bufReceivedIn = null;
		/// <summary>
		/// Count of failed attempts to start listening; wraps to 0 before overflowing.
		/// </summary>
		private int iReceiveTimeouts = 0;
		/// <summary>
		/// Local address the listener binds to, read from the StaticIP setting.
		/// </summary>
		private string strStaticIP;
		/// <summary>
		/// Run key from the firmware-version answer, stamped on outgoing messages and passed to
		/// CheckAnswer. Null means unknown, which makes Pooling send a firmware request in place of
		/// any message that is not BaseTicket. It is dropped on firmware programming, on firmware
		/// requests, on send or decode faults, and on a header mismatch.
		/// </summary>
		private byte[] arrRunTicket = null;
		/// <summary>
		/// Set through SetReceiveFault for the non-main buffer. OnReceiveDataRead clears it before
		/// decoding and checks it after.
		/// </summary>
		private bool bSocket1ReceiveFault = false;
		#endregion

		#region ctor
		internal Ac825Network(Ac825NetworkInfo ni)
		{
			try
			{
				// Marks the command link's buffer as main, so SetReceiveFault passes its faults to
				// the base class and Received resumes pooling after decoding from it.
				bufIn.IsMainBuffer = true;
				// The listening buffer shares this network's checksum and pooling-continue
				// delegates, so CRC handling matches the command link.
				this.bufReceivedIn = new Ac825ByteBuffer
				{
					VerifyChecksum = this.VerifyChecksum,
					ContinuePooling = this.ContinuePooling,
					AnswerRequired = true,
				};

				// Info has to be assigned before ReadIniSettings, which reads Info.wStatus.
				// strStaticIP has to be loaded before the listener below is built with it.
				this.Info = ni;
				ReadIniSettings();

				this.strNetworkName = "Ac825Network" + this.Info.ID;
				CreatePoolingThread();

				tmrPoolingLoop = new Timer(OnTick);
				this.plsReceiveConnection = new PortListner(strStaticIP);
				this.plsReceiveConnection.SockRead += OnReceiveDataRead;
				this.plsReceiveConnection.SockConnected += OnReceiveConnected;
				this.plsReceiveConnection.SockDisconnected += OnReceiveDisconnected;
			}
			catch(Exception ex) { RILCommonDebug.ErrorLog(ex); }
		}

		public override void ReadIniSettings()
		{
			try
			{
				base.ReadIniSettings();

				this.bDisableBootCheck = IniFile.GetValue("DisableBootCheck", "0") == "1";
				// Fast download is switched off on the device only on a change from enabled to
				// disabled; turning it on only sets the flag.
				bool bOld = this.bEnableFastDownload;
				this.bEnableFastDownload = IniFile.GetValue("EnableFastDownload", "1") == "1";
				if (bOld && !this.bEnableFastDownload)
				{
					this.SetFastDownload(false);
				}

				// strIPOld holds the newly read StaticIP value. If it differs from the current one
				// while the command link is up, the listener is rebound, and an empty setting
				// falls back to PortListner.GetLocalIP.
				string strIPOld = IniFile.GetValue("StaticIP", "");

				if (strIPOld != this.strStaticIP && Connected)
				{
					this.plsReceiveConnection.SetLocalIp(string.IsNullOrEmpty(strIPOld) ? PortListner.GetLocalIP() : strIPOld);
				}
				this.strStaticIP = strIPOld;

				this.bLowerPriorityProblenNetworks = IniFile.GetValue("LowerPriorityProblenNetworks", "0") == "1";
				// Priority drops to BelowNormal only when LowerPriorityProblenNetworks is on and
				// the network is not STATUS_OK; otherwise it is restored to Normal.
				SetThreadPriority(this.bLowerPriorityProblenNetworks && Info.wStatus != (int)eNetworkStatus.STATUS_OK ? ThreadPriority.BelowNormal : ThreadPriority.Normal);
			}
			catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
		}
		#endregion

		#region INetwork Members
		/// <summary>
		/// Panel with ID(board)
		/// </summary>
		public override IPanel this[int id]
		{
			get
			{
				try
				{
					// Both the global panel id and the receiver id resolve to the single panel;
					// any other id gives null, which is what HasPanel tests.
					return (id == (int)eIdHardware.HW_ID_GLOBAL_PANEL || id == (int)eIdHardware.HW_ID_RECEIVER) ? pnlPanel : null;
				}
				catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return null; }
			}
		}

		/// <summary>
		/// Receive socket is connected
		/// </summary>
		private bool ReceiveConnected
		{
			get
			{
				try
				{
					return plsReceiveConnection != null && plsReceiveConnection.Connected;
				}
				catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
				return false;
			}
		}

		/// <summary>
		/// Panels
		/// </summary>
		public override IEnumerable<IPanel> Panels { get { return pnlPanel == null ? new Ac825Panel[0] : new Ac825Panel[] { pnlPanel }; } }

		public static string VersionControl { get { return VERSION_CONTROL; } }

		protected override int SizeOffset { get { return 4; } }
		#endregion

		#region pubic metods
		internal void UpdatePanel(Ac825PanelInfo pnl, IEnumerable<LinksPanelInfo> links)
		{
			try
			{
				// check panel info for old version
				CorrectPanelInfo(pnl);
				// Each call replaces the panel object, and the handlers below are attached to the
				// new one.
				this.pnlPanel = new Ac825Panel(pnl, () => itInfo);

				// A panel stored in the middle of programming cannot resume. It comes back as
				// BootOnly and disabled, and a status-changed event is raised carrying
				// FirmvareProgramming as the old status.
				if (pnlPanel.Info.wStatus == (byte)ePanelStatus.FirmvareProgramming)
				{
					pnlPanel.Info.wStatus = (byte)ePanelStatus.BootOnly;
					pnlPanel.Info.bEnabled = false;
					this.OnPanelStatusChanged(pnlPanel, new EntityStatusChangedEventArgs((byte)ePanelStatus.FirmvareProgramming));
				}

				pnlPanel.PanelFailed += OnPanelFailed;
				pnlPanel.PanelFailCanceled += OnPanelFailCanceled;
				pnlPanel.StatusChanged += OnPanelStatusChanged;
				pnlPanel.DownloadStatusChanged += OnDownloadStatusChanged;
				pnlPanel.EnabledChanged += OnPanelEnabledChanged;
				// A disabled panel gets Disabled status. An enabled panel in WaitInit is
				// initialised, a pollable or Disabled one gets its status recomputed, and one
				// whose recomputed status is ConfigurationDifferences takes that status. Other
				// stored statuses stay as they are.
				if (!pnlPanel.Info.bEnabled)
				{
					pnlPanel.Info.wStatus = (byte)ePanelStatus.Disabled;
				}
				else
				{
					if (pnlPanel.Info.wStatus == (byte)ePanelStatus.WaitInit)
					{
						InitPanel(pnlPanel);
					}
					else if (pnlPanel.CanPooling || pnlPanel.Info.wStatus == (byte)ePanelStatus.Disabled)
					{
						pnlPanel.Info.wStatus = GetPanelStatus(pnlPanel.Info, false);
					}
					else if (GetPanelStatus(pnlPanel.Info, false) == (byte)ePanelStatus.ConfigurationDifferences)
					{ // do not need to reconnect
						pnlPanel.Info.wStatus = (byte)ePanelStatus.ConfigurationDifferences;
					}
					CheckPanelStatuses();
				}

				// Only global-output links whose IdPanel matches this panel are attached, keyed by
				// link ID.
				foreach (var link in links.Where(link => link.IdPanel == pnl.ID && link.bGlobalOutput))
				{
					pnlPanel.GlobalLinks.Add(link.ID, link);
				}
			}
			catch(Exception ex) { RILCommonDebug.ErrorLog(ex); }
		}

		public override void UpdatePanel(BasePanelInfo info) 
		{
			UpdatePanel(info as Ac825PanelInfo);
		}

		public override bool AddMessage(BaseAc825ProtocolMessage msg)
		{
			try
			{
				if (!Enabled) return false;

				// A firmware programming message resets the panel. It drops the run ticket, calls
				// Clear(true) on the panel, blanks the firmware string and forces
				// FirmvareProgramming status with the panel enabled, so the pooling loop will send
				// to it.
				if (msg is FirmwareProgrammingMessage)
				{
					arrRunTicket = null;
					pnlPanel.Clear(true);
					pnlPanel.Info.tFirmware = "";
					pnlPanel.Info.wStatus = (byte)ePanelStatus.FirmvareProgramming;
					pnlPanel.Info.bEnabled = true;
				}
				else if (!pnlPanel.Info.bEnabled && !(msg is RequestFirmwareMessage || msg is InitPanelMessage))
				{
					return false;
				}
				pnlPanel.Push(msg);
				return true;
			}
			catch(Exception ex) { RILCommonDebug.ErrorLog(ex); }
			return false;
		}

		public override BaseAc825ProtocolMessage[] AddMessages(BaseAc825ProtocolMessage[] msgs)
		{
			try
			{
				if (!Enabled) return msgs;

				// Returns the messages that were not queued. When the network is disabled, or an
				// exception occurs, the whole input is returned. Example: three messages, one of
				// them a RequestFirmwareMessage, panel disabled: that one is queued and the other
				// two are returned.
				BaseAc825ProtocolMessage[] failedMessages = msgs;

				if (msgs.Any(msg => msg is FirmwareProgrammingMessage))
				{
					arrRunTicket = null;
					pnlPanel.Clear(true);
					pnlPanel.Info.tFirmware = "";
					pnlPanel.Info.wStatus = (byte)ePanelStatus.FirmvareProgramming;
					pnlPanel.Info.bEnabled = true;
				}
				else if(!pnlPanel.Info.bEnabled)
				{
					msgs = msgs.Where(msg => msg is RequestFirmwareMessage || msg is InitPanelMessage).ToArray();
					if (!msgs.Any())
					{
						return failedMessages;
					}
				}

				// Except removes the queued messages from the original set, leaving only the
				// refused ones in the result.
				failedMessages = failedMessages.Except(msgs).ToArray();
				pnlPanel.MassPush(msgs);
				return failedMessages;
			}
			catch (Exception ex) {
				RILCommonDebug.ErrorLog(ex);
				return msgs;
			}
		}

		public override bool AddMessage(DownloadInfo dwn)
		{
			// CreateMessage gives null for an unmapped command or on an exception, and that is
			// reported as false.
			var msg = CreateMessage(dwn);
			if (msg != null)
			{
				return AddMessage(msg);
			}
			return false;
		}

		public override bool AddMessages(DownloadInfo[] dwn)
		{
			// Records CreateMessage cannot map are dropped before queuing, so true means every
			// built message was queued, not every record.
			var msgs = dwn.Select(d => CreateMessage(d)).Where(d => d != null).ToArray();
			return AddMessages(msgs).Length == 0;
		}


		/// <summary>
		/// Create and add request firmware message
		/// </summary>
		/// <param name="pnlid">Panel id</param>
		/// <param name="isdouble">Double panel</param>
		public override bool AddFirmwareRequest(int pnlid, bool isdouble)
		{
			return AddMessage(new RequestFirmwareMessage(0, Info.ID, pnlid, false, false, true)
			{
				PanelType = isdouble ? PanelType.DoublePanel : PanelType.SinglePanel
			});
		}

		/// <summary>
		/// Create and add full area message
		/// </summary>
		/// <param name="acc">Acces area info</param>
		public override bool AddFullAreaMessage(int pnlid, byte subgrp, bool full, AccAreaInfo acc)
		{
			// Eight reader flags are sent. Slot j is set when the area lists a non-exit reader
			// whose id matches the panel's j-th reader. Example: only Readers[1] matches an entry
			// reader, which gives false, true, false, and so on.
			var readers = new bool[8];
			for (int j = 0; j < pnlPanel.Readers.Length; j++)
			{
				readers[j] = acc.AreaReaders.Any(r => r.IdReader == pnlPanel.Readers[j].ID && !r.bExit);
			}
			return AddMessage(new FullAreaMessage(0, Info.ID, pnlPanel.Info.ID, subgrp, readers, full));
		}

		/// <summary>
		/// Create and add manual door operation message
		/// </summary>
		/// <param name="manual">Manual type</param>
		public override bool AddManualOperation(ManualOperaionInfo manual, int pnlid)
		{
			// Each manual type maps to its own message class; unknown types return false. The
			// antipassback case uses only the first id in arrId.
			BaseAc825ProtocolMessage msg;
			switch (manual.ManualType)
			{
				case eManual.MANUAL_INPUT_READER:
					msg = new InputManualMessage(0, Info.ID, (int)eIdHardware.HW_ID_GLOBAL_PANEL, manual);
					break;

				case eManual.MANUAL_RELAY:
					msg = new OutputManualMessage(0, Info.ID, (int)eIdHardware.HW_ID_GLOBAL_PANEL, manual);
					break;

				case eManual.MANUAL_READER:
					msg = new ReaderManualMessage(0, Info.ID, (int)eIdHardware.HW_ID_GLOBAL_PANEL, manual);
					break;

				case eManual.MANUAL_SOUNDER:
					msg = new SounderManualMessage(0, Info.ID, manual);
					break;

				case eManual.MANUAL_ANTIPASSBACK:
					msg = new ForgiveAntipassbackMessage(0, Info.ID, (int)eIdHardware.HW_ID_GLOBAL_PANEL, manual.iType, manual.arrId[0], manual.iUserSlot);
					break;

				default:
					return false;
			}
			return AddMessage(msg);
		}

		public override bool AddRequestUserStatus(int pnlid, int[] usrs, bool savetodb)
		{
			return AddMessage(new RequestUsersStatusMessage(0, Info.ID, usrs, savetodb));
		}
		public override bool AddUpdateTime(int pnlid, bool automatic)
		{
			// Sends the stored panel offset as is, without the daylight span that UpdateTimeDate
			// adds.
			return AddMessage(new UpdateTimeDateMessage(0, Info.ID, new TimeSpan(pnlPanel.Info.lTimespanTicks), automatic));
		}

		public override bool AddRequestTime(int pnlid)
		{
			return AddMessage(new RequestTimeDateMessage(0, Info.ID));
		}

		public bool AddStartFullUpload()
		{
			// The three overloads queue a GetFullUploadMessage with -1, a FullUploadMessage with a
			// date, or a GetFullUploadMessage with the event number that Received takes from a
			// START_FULL_UPLOAD frame.
			return AddMessage(new GetFullUploadMessage(0, Info.ID, -1));
		}

		public bool AddStartFullUpload(DateTime dt)
		{
			return AddMessage(new FullUploadMessage(0, Info.ID, dt));
		}

		public bool AddStartFullUpload(int from)
		{
			return AddMessage(new GetFullUploadMessage(0, Info.ID, from));
		}

		public override bool AddFirmwareUpgrade(int pnlid, string firmware)
		{
			return AddMessage(new FirmwareProgrammingMessage(0, Info.ID, firmware));
		}

		public override void AddGlobalAntipass(GlobalAntipUserSlotInfo info)
		{
			try
			{
				pnlPanel.PushGlobalAntipass(info);
			}
			catch(Exception ex) { RILCommonDebug.ErrorLog(ex); }
		}

		internal void UpdatePanel(Ac825PanelInfo info)
		{
			try
			{
				if (info != null && pnlPanel != null)
				{
					CorrectPanelInfo(info);
					// The event and full-upload counters are kept from the live panel, because
					// Received advances them and the incoming info would otherwise overwrite them.
					int eventNum = pnlPanel.Info.iEventNum;
					int fullNum = pnlPanel.Info.iFullUploadNum;
					pnlPanel.Info = info;
					pnlPanel.Info.iEventNum = eventNum;
					pnlPanel.Info.iFullUploadNum = fullNum;
					CheckPanelStatuses();
				}
			}
			catch(Exception ex) { RILCommonDebug.ErrorLog(ex); }
		}

		public override void UpdateTimeDate()
		{
			try
			{
				TimeSpan ts;
				lock (objDictonaryLock)
				{
					// Sends only for an enabled panel whose status equals STATUS_OK. The
					// adjustment is the stored offset plus the daylight span, or zero when
					// NetworkDaylight is null. dLastTimeUpdate advances even when nothing is sent,
					// so Pooling tries again only after UPDATE_TIME_PERIOD.
					if (pnlPanel != null && pnlPanel.Info.bEnabled && pnlPanel.Info.wStatus == (byte)eNetworkStatus.STATUS_OK)
					{
						TimeSpan zoneTick = Info.NetworkDaylight == null ? new TimeSpan(0) : Info.NetworkDaylight.GetTimespan();
						ts = zoneTick;
						pnlPanel.Push(new UpdateTimeDateMessage(0, this.Info.ID, new TimeSpan(pnlPanel.Info.lTimespanTicks).Add(ts), true));
					}
				}
				dLastTimeUpdate = DateTime.Now;
			}
			catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
		}
		#endregion

		#region overrides
		public override void StartPooling()
		{
			if (pnlPanel != null) base.StartPooling(); // waits for its panel
		}

		protected override void Pooling()
		{
			// Counts passes without a working command link. Above 10, the network is set to
			// STATUS_OFFLINE and the count restarts.
			int iTimes = 0;
			this.UpdateTimeDate();
			while (true)
			{
				int iPoolingCount;
				try
				{
					if (!Enabled)
					{
						BeforeThreadStop();
						return;
					}
					if (!Connected)
					{
						iTimes++;
						// While iSkip is positive, each wakeup only decrements it, which spaces
						// out reconnect attempts after every third failure.
						if (iSkip > 0)
						{
							iSkip--;
							Thread.Sleep(0);
							arePooling.WaitOne();
							continue;
						}
						if (!OpenConnection())
						{
							RILCommonDebug.DBG($"{nameof(Ac825Network)} {this.Info.ID} connection failed");
							if (iTimes > 10)
							{
								Info.wStatus = (byte)eNetworkStatus.STATUS_OFFLINE;
								iTimes = 0;
							}
							Thread.Sleep(0);
							arePooling.WaitOne();
							continue;
						}
					}

					// The listener is restarted whenever it is not listening, both here and on
					// every pass of the inner loop.
					if(!plsReceiveConnection.IsListen)
					{
						RILCommonDebug.DBG($"{nameof(Ac825Network)} {this.Info.ID} receive socket !open");
						OpenReceiveConnection();
					}

					iPoolingCount = 0;
					while (true)
					{
						Thread.Sleep(0);
						// The inner loop sends at most one message, or one linked part, per signal
						// of arePooling.
						arePooling.WaitOne();
						if (!Enabled)
						{
							BeforeThreadStop();
							return;
						}

						if (!this.Connected)
						{
							RILCommonDebug.DBG($"{nameof(Ac825Network)} {this.Info.ID} !connected");
							if (iTimes > 10)
							{
								Info.wStatus = (byte)eNetworkStatus.STATUS_OFFLINE;
								iTimes = 0;
							}
							break;
						}

						if (!plsReceiveConnection.IsListen)
						{
							RILCommonDebug.DBG($"{nameof(Ac825Network)} {this.Info.ID} receive socket !open");
							OpenReceiveConnection();
						}

						// A pass with a live link lifts WARNING or OFFLINE back to OK; other
						// network states are left for CheckPanelStatuses.
						switch ((eNetworkStatus)Info.wStatus)
						{
							case eNetworkStatus.STATUS_WARNING:
							case eNetworkStatus.STATUS_OFFLINE:
								Info.wStatus = (byte)eNetworkStatus.STATUS_OK;
								break;
						}

						iTimes = 0;

						if (DateTime.Now - dLastTimeUpdate > UPDATE_TIME_PERIOD) this.UpdateTimeDate();

						// Network-level messages in lstMessages go before the panel queue. A
						// linked message is removed first, and its parts are sent in order until
						// one fails; it finishes as a success only if no parts remain. A plain
						// message is removed whether or not its send succeeded.
						if (MessageCount > 0)
						{
							lock (objQueueLock)
							{
								MoveFromBufferToQueue();
								msgLastCommand = lstMessages[0];
								msgLastCommand.Ticket = arrRunTicket;
								if (msgLastCommand is LinkedMessage)
								{
									lstMessages.RemoveAt(0);
									LinkedMessage lm = (LinkedMessage)msgLastCommand;
									while ((msgLastCommand = lm.PopLinkedMessage()) != null)
									{
										if (!SendMessage(msgLastCommand)) break;
									}
									RaiseLinkedMessageFinished(!lm.HasMessages, lm, null);
								}
								else
								{
									if(!SendMessage(msgLastCommand))
									{
									}
									lstMessages.RemoveAt(0);
								}
							}
						}
						else
						{
							lock (objPoolingLock)
							{
								try
								{
									// check run status again after lock
									if (!Enabled)
									{
										BeforeThreadStop();
										return;
									}
									lock (pnlPanel.PanelLock)
									{
										if (!pnlPanel.Skip())
										{
											// A pending reconnect closes and reopens the command
											// link. If that fails, the inner loop is left so the
											// outer loop retries the connection.
											if (pnlPanel.NeedReconnect)
											{
												RILCommonDebug.DBG("Need reconnect");
												this.CloseConnection();
												if (!this.OpenConnection())
												{
													RILCommonDebug.DBG($"{nameof(Ac825Network)} {this.Info.ID} !connected");
													break;
												}
												pnlPanel.NeedReconnect = false;
											}

											BaseAc825ProtocolMessage msg = pnlPanel.Top();
											// Without a run ticket only BaseTicket messages can be
											// sent, so any other message, or an empty queue, is
											// replaced by a firmware request that obtains the
											// ticket. During firmware programming the pass ends
											// instead.
											if (arrRunTicket == null && (msg == null || !msg.BaseTicket))
											{
												if (pnlPanel.Info.wStatus != (byte)ePanelStatus.FirmvareProgramming)
												{
													msg = new RequestFirmwareMessage(0, Info.ID, pnlPanel.Info.ID, false, false, false);
												}
												else
												{
													RILCommonDebug.DBG("Unknown key. Status:" + (ePanelStatus)pnlPanel.Info.wStatus + " " + msg.Command);
													continue;
												}
											}

											LinkedMessage lm = null;
											GlobalAntipUserSlotInfo[] info = null;
											// An empty queue on a panel in OK status is used to
											// send pending global antipassback slots; if none are
											// pending, the pass ends.
											if (msg == null)
											{
												if (pnlPanel.Info.wStatus != (byte)eNetworkStatus.STATUS_OK) continue;
												info = pnlPanel.PopGlobalAntipass();
												if (info.Length != 0)
												{
													msg = new RefreshGlobalAntipMessage(0, Info.ID, (int)eIdHardware.HW_ID_GLOBAL_PANEL, info);
												}
												else
												{
													continue;
												}
											}
											else if (msg is LinkedMessage)
											{
												// A linked message sends one part per pass; an
												// exhausted one is reported as finished
												// successfully.
												lm = (LinkedMessage)msg;
												msg = lm.PopLinkedMessage();
												if (msg == null)
												{
													RaiseLinkedMessageFinished(true, lm, pnlPanel);
													continue;
												}
											}

											// Disabled, when bEnabled is false, and
											// ConfigurationDifferences, NotAnswer and BootOnly let
											// only manual or after-upgrade firmware requests
											// through. WaitInit lets only parts of an
											// InitPanelMessage through; otherwise it calls
											// WaitInit(), and a false result marks the panel
											// NotAnswer. Any other status sends everything.
											switch ((ePanelStatus)pnlPanel.Info.wStatus)
											{
												case ePanelStatus.Disabled:
													if (!pnlPanel.Info.bEnabled && !(msg is RequestFirmwareMessage && (((RequestFirmwareMessage)msg).Manual || ((RequestFirmwareMessage)msg).AfterFirmwareUpgrade))) continue;
													break;
												case ePanelStatus.WaitInit:
													if (!(lm is InitPanelMessage))
													{
														if (!this.pnlPanel.WaitInit())
														{
															pnlPanel.Info.wStatus = (byte)ePanelStatus.NotAnswer;
														}
														continue;
													}
													break;
												case ePanelStatus.ConfigurationDifferences:
												case ePanelStatus.NotAnswer:
												case ePanelStatus.BootOnly:
													if (!(msg is RequestFirmwareMessage && (((RequestFirmwareMessage)msg).Manual || ((RequestFirmwareMessage)msg).AfterFirmwareUpgrade))) continue;
													break;
											}

											msg.Ticket = arrRunTicket;
											msg.PanelType = pnlPanel.Info.bDoublePanel ? PanelType.DoublePanel : PanelType.SinglePanel;
											pnlPanel.NoEvents = false;

											if (msg is StartBootloaderProgramMessage) RaiseFirmwareProgrammingStatus(pnlPanel, eDownloadFirmwareStatus.DownloadFirmwareStarted);
											pnlPanel.LastSentMessage = msg;
											// On a failed send with bAbortSending clear, panel
											// Timeouts grows, restarting at 1 if the increment
											// throws OverflowException. A plain message spends one
											// PossibleTimeouts and is deleted once none are left.
											// A linked message puts the part back on top while its
											// PossibleTimeouts last; after that it finishes, as a
											// success only for a FirmwareProgrammingMessage whose
											// MessageNumber is 0.
											if (!SendMessage(msg))
											{
												if (!bAbortSending)
												{
													if (lm == null)
													{
														try { pnlPanel.Timeouts++; } catch (OverflowException) { pnlPanel.Timeouts = 1; }
														if (msg.PossibleTimeouts > 0)
														{
															msg.PossibleTimeouts--;
															RILCommonDebug.DBG($"{msg.Command} Possible tiemouts:{msg.PossibleTimeouts}");
														}
														else
														{
															pnlPanel.Delete(msg);
														}
													}
													else
													{
														if (lm.PossibleTimeouts > 0)
														{
															lm.PossibleTimeouts--;
															lm.PushToTopLinkedMessage(msg);
															RILCommonDebug.DBG($"{lm.GetType().Name} {msg.Command} Possible tiemouts:{lm.PossibleTimeouts}");
														}
														else
														{
															RaiseLinkedMessageFinished((lm is FirmwareProgrammingMessage && lm.MessageNumber == 0), lm, pnlPanel);
														}
													}
												}
												else
												{
													// bAbortSending is set by Received when two header
													// checks failed together; a firmware request is then
													// sent directly to fetch a new run key.
													SendMessage(new RequestFirmwareMessage(0, Info.ID, pnlPanel.Info.ID, false, false, false));
												}

												// Antipassback slots popped for this send are queued
												// again so they are not lost.
												if (info != null && info.Length > 0)
												{
													pnlPanel.PushGlobalAntipass(info);
												}
											}
											else
											{
												// A successful send resets Timeouts. A plain message
												// is deleted from the queue. A linked message
												// updates download progress and, for firmware data
												// blocks, acts on the acknowledge that Received
												// stored.
												pnlPanel.Timeouts = 0;
												if (lm != null)
												{
													pnlPanel.CalculateMessages();
													OnDownloadStatusChanged(pnlPanel, null);
													if (msg is DownloadDataBlockMessage)
													{
														RILCommonDebug.DBG(((DownloadDataBlockMessage)msg).Acknowlege.ToString());
														// PART_FAILED resends the block until
														// MessageFailed() reports it exhausted, then aborts.
														// PART_ERASED always resends the same block.
														// PART_REJECTED and PART_FOR_GROUP_ACK abort the
														// transfer. Any other acknowledge moves on to the
														// next block.
														switch (((DownloadDataBlockMessage)msg).Acknowlege)
														{
															case eFirmwareAck.PART_FAILED:
																if (((DownloadDataBlockMessage)msg).MessageFailed())
																{
																	RaiseLinkedMessageFinished(false, lm, pnlPanel);
																}
																else
																{
																	lm.PushToTopLinkedMessage(msg);
																}
																break;

															case eFirmwareAck.PART_ERASED:
																lm.PushToTopLinkedMessage(msg);
																break;

															case eFirmwareAck.PART_REJECTED:
															case eFirmwareAck.PART_FOR_GROUP_ACK:
																RaiseLinkedMessageFinished(false, lm, pnlPanel);
																break;
														}
													}
													if (!lm.HasMessages)
													{
														RaiseLinkedMessageFinished(true, lm, pnlPanel);
													}
												}
												else
												{
													pnlPanel.Delete(msg);
												}
											}
										}
									}
									Thread.Sleep(5);

									// iPoolingCount counts consecutive passes that end with
									// NoEvents set, saturating at int.MaxValue. NoEvents is
									// cleared before each send and set by Received when an event
									// poll had nothing new.
									if (pnlPanel.NoEvents)
									{
										if (iPoolingCount < int.MaxValue) iPoolingCount += 1;
									}
									else
									{
										iPoolingCount = 0;
									}
								}
								catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
							}
						}
					}
				}
				catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
			}
		}

		protected override bool SendMessage(BaseAc825ProtocolMessage msg)
		{
			// A firmware request is how the run ticket is learned, so the stored ticket is dropped
			// before sending one. Other ticketed messages without a ticket are only logged and
			// still sent.
			if (msg is RequestFirmwareMessage)
			{
				arrRunTicket = null;
			}
			if (!msg.BaseTicket && arrRunTicket == null)
			{
				RILCommonDebug.DBG("Unknown ticket: " + msg.Command);
			}
			return base.SendMessage(msg);
		}

		/// <summary>
		/// Invoked then pooling thread stop
		/// </summary>
		private void BeforeThreadStop()
		{
			RILCommonDebug.DBG("Thread stop " + Info.ID);
			if (conConnection != null)
				conConnection.Disconnect();
			if (plsReceiveConnection != null)
				plsReceiveConnection.StopListen();
			SetNetworkDisconnected();
		}

		public override void StopPooling(bool sync)
		{
			try
			{
				// The listener is stopped before the base class stops the thread.
				if (plsReceiveConnection != null) plsReceiveConnection.StopListen();
			}
			catch(Exception ex) { RILCommonDebug.ErrorLog(ex); }
			base.StopPooling(sync);
		}

		/// <summary>
		/// Send answer to received message
		/// </summary>
		/// <param name="msg"></param>
		private void SendAnswer(BaseAc825ProtocolMessage msg)
		{
			try
			{
				msg.Ticket = arrRunTicket;

				// Answers go only over the listening link; with no peer connected, the answer is
				// dropped with a log line.
				if (!ReceiveConnected)
				{
					RILCommonDebug.DBG($"{nameof(Ac825Network)} {this.Info.ID} receive socket !connected");
					return;
				}

				// Acknowledges are framed with their own MessageId, taken from the frame they
				// answer; other messages use the current bytMsgNum.
				var bytArrFrame = msg.GetMessage(msg is AcknowledgeMessage ? (byte)msg.MessageId : bytMsgNum);
				if (msg.Command != AC215Commands.ACK)
				{
					RILCommonDebug.DBG(this.Info.ID + "-" + msg.PanelId + " " + msg.Command + " " + msg);
				}
				try
				{
					// The inner try lets LogPing still run after a send exception.
					Send(bytArrFrame, plsReceiveConnection);
				}
				catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
				LogPing();
			}
			catch(Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				LogPing();
			}
		}

		protected override void OnSendingFault(BaseAc825ProtocolMessage msg, int totalretries)
		{
			// A failed ticketed send drops the run ticket unless a receive fault is also set, so
			// the next pass asks for firmware first.
			if (!msg.BaseTicket && !bReceiveFault)
			{
				arrRunTicket = null;
			}
		}

		protected override void SetReceiveFault(bool value, Ac825ByteBuffer buff)
		{
			// Faults on the listening buffer stay in bSocket1ReceiveFault and leave the base fault
			// state of the command link unchanged.
			if (buff.IsMainBuffer)
			{
				base.SetReceiveFault(value, buff);
			}
			else
			{
				bSocket1ReceiveFault = value;
			}
		}

		/// <summary>
		/// Open tcp connection
		/// </summary>
		protected override bool OpenConnection()
		{
			try
			{
				if (!Enabled) return false;
				try
				{
					// The old connection is disconnected and its read handler detached before it
					// is replaced, so reads from it stop reaching OnDataRead.
					if (conConnection != null)
					{
						conConnection.Disconnect();
						conConnection.SockRead -= OnDataRead;
					}
					var arrIp = new[]{ this.Info.wIp1, this.Info.wIp2, this.Info.wIp3, this.Info.wIp4 };
					conConnection = new Winsock(arrIp, this.Info.iPort, 4096);
					conConnection.SockRead += OnDataRead;
					if (conConnection.Connect())
					{
						Thread.Sleep(0);
						if (Connected)
						{
							RaiseTransportState(TransportResponse.TransportOnline);
							RILCommonDebug.DBG($"{nameof(Ac825Network)} {this.Info.ID} connected");
							return true;
						}
					}
					
					// Every third failure sets iSkip to SKIP. The sixth failure also marks the
					// network disconnected and raises a general transport error. Example: failures
					// 3 and 9 only set the skip, while 6 sets the skip and reports the error.
					if (iTimeouts == int.MaxValue) iTimeouts = 0;
					iTimeouts++;

					RILCommonDebug.DBG($"{nameof(Ac825Network)} {this.Info.ID} timeout {iTimeouts}");

					LogPing();

					if (iTimeouts % 3 == 0)
					{
						iSkip = SKIP;
						if (iTimeouts == 6)
						{
							SetNetworkDisconnected();
							RaiseTransportState(TransportResponse.TransportGeneralError);
						}
					}
					return false;
				}
				catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
			}
			catch(Exception ex) { RILCommonDebug.ErrorLog(ex); }
			return false;
		}

		/// <summary>
		/// Open receive tcp connection
		/// </summary>
		private void OpenReceiveConnection()
		{
			try
			{
				if (Enabled)
				{
					if (plsReceiveConnection != null)
					{
						// Any current listen is stopped so the port can be bound again; the
						// listener uses the command port plus one, for example 5001 for port 5000.
						plsReceiveConnection.StopListen();
					}
					this.plsReceiveConnection.StartListen(Info.iPort + 1);
					if (plsReceiveConnection.IsListen)
					{
						RaiseTransportState(TransportResponse.TransportOnline);
						RILCommonDebug.DBG($"{nameof(Ac825Network)} {this.Info.ID} recive socket is listen");
					}
					else
					{
						if (iReceiveTimeouts == int.MaxValue) iReceiveTimeouts = 0;
						iReceiveTimeouts++;

						RILCommonDebug.DBG($"{nameof(Ac825Network)} {this.Info.ID} recive socket timeout {iReceiveTimeouts}");
					}
				}
			}
			catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
		}

		/// <summary>
		/// Handle received answer data
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void OnReceiveDataRead(object sender, DataReadEventArgs args)
		{
			// prevent prot breakdown 
			if (!Enabled || !pnlPanel.Info.bEnabled) return;

			// The flag is cleared first, so only a fault raised while decoding this read drops the
			// run ticket.
			bSocket1ReceiveFault = false;
			Received(args.Data, bufReceivedIn);
			if (bSocket1ReceiveFault)
			{
				RILCommonDebug.DBG("Decoding message from Socket1 fault");
				arrRunTicket = null;
			}
		}

		private void OnReceiveConnected(object sender, EventArgs e)
		{
			RILCommonDebug.DBG($"{nameof(Ac825Network)} {this.Info.ID} recive socket connected");
		}

		private void OnReceiveDisconnected(object sender, EventArgs e)
		{
			RILCommonDebug.DBG($"{nameof(Ac825Network)} {this.Info.ID} recive socket disconnected");
		}

		protected override void SetNetworkDisconnected()
		{
			Info.wStatus = (byte)(Enabled ? eNetworkStatus.STATUS_WARNING : eNetworkStatus.STATUS_DISABLED);
			// A panel still in WaitInit is demoted to NotAnswer, unless a reconnect is pending, in
			// which case it keeps WaitInit through the disconnect.
			if (pnlPanel.Info.wStatus == (byte)ePanelStatus.WaitInit && !pnlPanel.NeedReconnect)
			{
				pnlPanel.Info.wStatus = (byte)ePanelStatus.NotAnswer;
			}
		}

		/// <summary>
		/// Handle answer received
		/// </summary>
		/// <param name="data"></param>
		/// <param name="buff"></param>
		protected override void Received(byte[] data, Ac825ByteBuffer buff)
		{
			try
			{
				if (bLogAllMessages)
					RILCommonDebug.DBG(ByteBuffer.ByteArrToString(data));

				lock (objMessageLock)
				{
					// CheckAnswer returns the frame start, or -1 when no valid frame is found. On
					// the command link, a reply to a BaseTicket command is checked without a
					// ticket; every other frame is checked against arrRunTicket.
					int iOffset = buff.CheckAnswer(data, !buff.AnswerRequired, bytMsgNum,
						(buff.IsMainBuffer && msgLastCommand != null && msgLastCommand.BaseTicket) ? null : arrRunTicket);

					if (iOffset == -1)
					{
						// invalid ticket, maybe garbage didn't dispose yet
						if (!ByteBuffer.IsArrayUniform(data, 0))
						{
							// Data made entirely of zero bytes is ignored without a fault; any
							// other unreadable data is a receive fault.
							SetReceiveFault(true, buff);
						}
						return;
					}
					if (this.msgLastCommand == null)
					{
						if (bLogHeaderErrors)
						{
							RILCommonDebug.DBG("Last command is null", true);
						}
						return;
					}

					// Header bytes relative to the frame start: 4 is the data length, 7 the panel
					// type, 8 the source panel id, 9 the message id, 10 the command; data starts
					// at 11. A wrong source id and a wrong response each count one error, while a
					// type mismatch is only logged. Two errors together are taken as a wrong run
					// key.
					int iCheckErr = 0;
					if (buff[iOffset + 8] != this.msgLastCommand.PanelId)
					{
						if (bLogHeaderErrors)
						{
							RILCommonDebug.DBG("Invalid source ID. Received: " + buff[iOffset + 8] + " Expected: " + this.msgLastCommand.PanelId, true);
						}
						SetReceiveFault(true, buff);
						iCheckErr++;
					}
					if (buff[iOffset + 7] != (int)this.msgLastCommand.PanelType)
					{
						if (bLogHeaderErrors)
						{
							RILCommonDebug.DBG($"Invalid source sys. Received: {buff[iOffset + 7]} Expected: {(int)this.msgLastCommand.PanelType}", true);
						}
					}
					AC215Commands cmd = (AC215Commands)buff[iOffset + 10];
					// The expected-response check applies only to the command link, where
					// AnswerRequired is false. There, a command that is neither expected response
					// fails it, and so does ILLEGAL_COMMAND.
					if (!buff.AnswerRequired && (cmd != msgLastCommand.ExpectedResponse && cmd != msgLastCommand.AlternativeExpectedResponse || cmd == AC215Commands.ILLEGAL_COMMAND))
					{
						if (bLogHeaderErrors)
						{
							RILCommonDebug.DBG($"Invalid response {cmd} to command {msgLastCommand.Command}", true);
						}
						if ((int)cmd == 0x81) // 20150525 Panel not response after firmware
						{
							// This reply queues a firmware request and clears the fault instead of
							// raising one, but it still counts as an error.
							RILCommonDebug.DBG(@"No firmware, bootloader acknowledge received");
							AddFirmwareRequest(pnlPanel.Info.IdHardware, pnlPanel.Info.bDoublePanel);
							SetReceiveFault(false, buff);
						}
						else
						{
							SetReceiveFault(true, buff);
						}
						iCheckErr++;
					}

					if (iCheckErr > 0)
					{
						if (iCheckErr > 1)
						{
							RILCommonDebug.DBG("Perhaps invalid run key");
							arrRunTicket = null;
							bAbortSending = true;
						}
						return;
					}

					// iDataLength is the length byte plus the 11 header bytes; a length byte of 9
					// gives 20, the size the firmware answer treats as having no firmware.
					int iDataLength = buff[iOffset + 4] + 11;
					int iDataStart = iOffset + 11;

					if (bLogAllMessages)
					{
						RILCommonDebug.DBG("Received after check: " + buff.ToString(iOffset, 4));
					}

					SetReceiveFault(false, buff);

					RILCommonDebug.DBG(cmd.ToString());

					switch (cmd)
					{
						// response on message with zero data field length, 
						// on panel format/upload firmware and bootloader or invalid panel status
						case AC215Commands.ACK80_NO_CMD_EXEC:
							// The meaning of ACK80 depends on the last command. A time update sets
							// the panel clock to now plus the offset. An ACK puts the panel in
							// BootOnly, disabled and with bVersionOK false. A bootloader start
							// calls SetSkipAfterEnterBoot.
							if (pnlPanel != null)
							{
								switch (msgLastCommand.Command)
								{
									case AC215Commands.UPDATE_TIME: // update time
										pnlPanel.Info.dtPanelClock = DateTime.Now + new TimeSpan(pnlPanel.Info.lTimespanTicks);
										break;

									case AC215Commands.ACK:
										pnlPanel.Info.bVersionOK = false; // upload firmware after finishing boot
										pnlPanel.Info.bEnabled = false;
										pnlPanel.Info.wStatus = (byte)ePanelStatus.BootOnly;
										break;

									case AC215Commands.START_BOOT_PROG: // bootloader
										pnlPanel.SetSkipAfterEnterBoot();
										break;
								}
							}
							RaiseAnswerAck80(pnlPanel, msgLastCommand);
							break;

						// protocol v2
						case AC215Commands.GET_USERS_STATUS:
							byte[] bytArrUSrOld = new byte[2];
							List<UserStatusInfo> lstUsrOld = new List<UserStatusInfo>();
							// Eight 4-byte records, each a big-endian user slot and then two bytes
							// whose top bit is the counter flag and whose other 15 bits are a
							// big-endian counter; FF FF means no counter. Example: 00 05 80 03
							// gives slot 5, bCounter true, iCounter 3. Records whose slot maps to
							// employee id 0 are dropped.
							for (int i = 0; i < 8; i++)
							{
								UserStatusInfo uinf = new UserStatusInfo();
								int from = iDataStart + (i << 2);
								// reverse due to endian fault :)
								buff.CopyTo(from, bytArrUSrOld);
								if (System.BitConverter.IsLittleEndian) System.Array.Reverse(bytArrUSrOld);
								uinf.PanelId = pnlPanel != null ? pnlPanel.Info.ID : 0;
								uinf.IdEmp = DB.Instance.GetUserIdBySlot(System.BitConverter.ToInt16(bytArrUSrOld, 0), uinf.PanelId);
								if ((!(buff[from + 2] == 255 && buff[from + 3] == 255)) && uinf.IdEmp > 0)
								{
									uinf.bCounter = ((buff[from + 2] & 128) > 0);

									buff.CopyTo(from + 2, bytArrUSrOld);
									bytArrUSrOld[0] &= 127;
									if (System.BitConverter.IsLittleEndian) System.Array.Reverse(bytArrUSrOld);
									uinf.iCounter = System.BitConverter.ToInt16(bytArrUSrOld, 0);
								}
								if (uinf.IdEmp != 0) lstUsrOld.Add(uinf);
							}
							RaiseAnswerUsersStatus(pnlPanel, msgLastCommand, lstUsrOld.ToArray(), ((RequestUsersStatusMessage)msgLastCommand).SaveToDB);
							break;

						case AC215Commands.GET_TIME_DATE_RESPONSE:
							if (pnlPanel != null)
							{
								// Data bytes are read as year past 2000, month, then day, hour,
								// minute and second at offsets 3 to 6; offset 2 is skipped.
								pnlPanel.Info.dtPanelClock = new System.DateTime(buff[iDataStart] + 2000, buff[iDataStart + 1], buff[iDataStart + 3], buff[iDataStart + 4], buff[iDataStart + 5], buff[iDataStart + 6]);
								RaiseAnswerTime(pnlPanel, msgLastCommand, pnlPanel.Info.dtPanelClock);
							}
							break;

						case AC215Commands.GET_FIRM_VERSION_RESPONSE:
							// Works on a clone, so the live panel info changes only when it is
							// saved below.
							Ac825PanelInfo pnl = (pnlPanel == null) ? new Ac825PanelInfo() { IdHardware = msgLastCommand.PanelId, IdNetwork = Info.ID } :
								(Ac825PanelInfo)pnlPanel.Info.Clone();
							char[] skip = { '\0' };
							// A 20-byte answer holds only an 8-byte bootloader string and means no
							// firmware. A longer answer has 16 bytes of firmware string, a 16-byte
							// bootloader at +16, a 3-byte event number at +32, the board type in
							// the low two bits of +35, and a 16-byte run key at +36.
							if (iDataLength == 20)
							{
								bytArrUSrOld = new byte[8];
								buff.CopyTo(iDataStart, bytArrUSrOld);
							}
							else
							{
								bytArrUSrOld = new byte[16];
								buff.CopyTo(iDataStart + 16, bytArrUSrOld);
							}

							pnl.tBootloader = System.Text.Encoding.ASCII.GetString(bytArrUSrOld).Trim(skip);
							if (!bDisableBootCheck)
							{
								Regex rgxBootControl = new Regex(BOOTLOADER_CONTROL);
								pnl.bVersionOK = rgxBootControl.IsMatch(pnl.tBootloader);
								if (!pnl.bVersionOK)
								{
									RILCommonDebug.DBG("Invalid bootloader");
								}
							}
							else
							{
								pnl.bVersionOK = true;
							}

							bool flag = false;
							if (iDataLength == 20)
							{
								pnl.tFirmware = "";
								pnl.bVersionOK = false;
								flag = true;
								arrRunTicket = null;
								pnlPanel.BootOnly = true;
								RILCommonDebug.DBG("No firmware");
							}
							else
							{
								pnl.tFirmware = buff.GetString(iDataStart, 16).Trim(skip);
								pnlPanel.BootOnly = string.IsNullOrEmpty(pnl.tFirmware);
								Regex rgxFirmControl = new Regex(VERSION_CONTROL);
								if (!rgxFirmControl.IsMatch(pnl.tFirmware))
								{
									pnl.bVersionOK = false;
									flag = true;
									RILCommonDebug.DBG("Invalid firmware");
								}

								bytArrUSrOld = new byte[3];
								buff.CopyTo(iDataStart + 32, bytArrUSrOld);
								// A leading zero byte turns the 3 bytes into a big-endian 32-bit
								// value; for example 01 02 03 becomes 0x00010203, which is 66051.
								bytArrUSrOld =
									new byte[] { 00 }.Concat(bytArrUSrOld).ToArray();
								if (System.BitConverter.IsLittleEndian) System.Array.Reverse(bytArrUSrOld);
								pnl.iEventNum = System.BitConverter.ToInt32(bytArrUSrOld, 0);
								// A full upload still pending on the clone is reported finished,
								// and the counter is cleared, since the event number was just
								// taken from the panel.
								if (pnl.iFullUploadNum > 0 && pnlPanel != null)
								{
									pnlPanel.Info.wStatus = (byte)eNetworkStatus.STATUS_OK;
									RaiseFullUploadStatus(pnlPanel.Info, true);
								}
								pnl.iFullUploadNum = 00;
								switch (buff[iDataStart + 35] & 0x03)
								{
									case 0:
										pnl.wACType = eACType.AC_TYPE_825_2;
										pnl.wIODOBoardExist = eACIODOBoardExist.AC_IODO_BOARD_NONE;
										break;

									case 1:
										pnl.wACType = eACType.AC_TYPE_825_4_IO;
										pnl.wIODOBoardExist = eACIODOBoardExist.AC_IODO_BOARD_IO;
										break;

									case 2:
										pnl.wACType = eACType.AC_TYPE_825_2_RELAY;
										pnl.wIODOBoardExist = eACIODOBoardExist.AC_IODO_BOARD_RELAY;
										break;

									case 3:
										pnl.wACType = eACType.AC_TYPE_825_4_IO_PDU;
										pnl.wIODOBoardExist = eACIODOBoardExist.AC_IODO_BOARD_PDU;
										break;
								}

								bytArrUSrOld = buff.GetArray(iDataStart + 36, 16);
								RILCommonDebug.DBG("RunKey " + ByteBuffer.ByteArrToString(bytArrUSrOld));
								// An all-zero run key counts as no ticket.
								arrRunTicket = ByteBuffer.IsArrayUniform(bytArrUSrOld, 0) ? null : bytArrUSrOld;
							}
							pnl.dtLastDate = System.DateTime.Now;
							// A type byte of 2 means single panel; any other value is taken as
							// double.
							pnl.bDoublePanel = !(buff[7 + iOffset] == 2);

							bool bEnabledOld = pnl.bEnabled;
							// Status is left alone while firmware is being programmed. Otherwise a
							// failed firmware check gives BootOnly, and a failed version check
							// also disables the panel. The database and the live panel info are
							// updated only when SaveCounter is set or the enabled flag changed.
							if (!(pnl.wStatus == (byte)ePanelStatus.FirmvareProgramming))
							{
								pnl.wStatus = flag ? (byte)ePanelStatus.BootOnly : GetPanelStatus(pnl, false);
								pnl.bEnabled &= pnl.bVersionOK;
								if (((RequestFirmwareMessage)msgLastCommand).SaveCounter || bEnabledOld != pnl.bEnabled)
								{
									pnl.wStatus = flag ? (byte)ePanelStatus.BootOnly : (pnl.bEnabled ? pnlPanel.Info.wStatus : (byte)ePanelStatus.Disabled);
									DB.Instance.UpdatePanel(pnl, false, true);
									pnlPanel.Info = pnl;
								}
							}
							RaiseAnswerFirmVer(pnlPanel, msgLastCommand, pnl, ((RequestFirmwareMessage)msgLastCommand).SaveCounter,
											pnlPanel.Info.iEventNum, pnlPanel.Info.iFullUploadNum);
							break;

						case AC215Commands.DOWNLOAD_DATA_BLOCK:
							{
								// The acknowledge is only stored on the sent message; Pooling
								// reads it after SendMessage returns.
								eFirmwareAck ack = (eFirmwareAck)buff[iDataStart];
								((DownloadDataBlockMessage)msgLastCommand).Acknowlege = ack;
								RaiseAnswerFirmwareAck(pnlPanel, msgLastCommand, ack);
								break;
							}

						case AC215Commands.GET_EVENT_BUFF:
							{
								// Data holds 32 status bytes and up to four 20-byte records, each
								// a 3-byte big-endian number, one unused byte and 16 event bytes.
								// Record i starts at 32 + 20i and is read only if it ends within
								// the length byte. Example: length 72 reads records at 32 and 52
								// and stops before 72. Records filled with 255 or 221 are counted
								// but not stored, and an all-zero record ends the scan.
								byte[][] events = new byte[4][];
								byte[][] ids = new byte[4][];
								byte[] status = new byte[32];
								buff.CopyTo(iDataStart, status);
								int count = 0;

								for (int i = 0; i < 4; i++)
								{
									int iEventStart = 32 + (i << 2) + (i << 4);
									if (iEventStart + 20 > buff[iOffset + 4]) break;

									bytArrUSrOld = new byte[3];
									buff.CopyTo(iDataStart + iEventStart, bytArrUSrOld);
									if (System.BitConverter.IsLittleEndian) System.Array.Reverse(bytArrUSrOld);
									ids[i] = bytArrUSrOld;

									bytArrUSrOld = new byte[16];
									buff.CopyTo(iDataStart + iEventStart + 4, bytArrUSrOld);
									// check for uniform
									if (!ByteBuffer.IsArrayUniform(bytArrUSrOld, 255) && !ByteBuffer.IsArrayUniform(bytArrUSrOld, 221))
									{
										if (ByteBuffer.IsArrayUniform(bytArrUSrOld, 0)) break;
										events[i] = bytArrUSrOld;
									}
									count++;
								}
								// New records advance iEventNum by their count through
								// ValidEventNum, and a full upload finishes when the number
								// reaches iFullUploadNum or one past it. With no records, a status
								// worth saving and iFullUploadNum at -1, a full upload starts: the
								// current number is kept, the next event becomes current and the
								// status changes to IncrementalUpload.
								if (count > 0 || pnlPanel.NeedSaveStatus(status))
								{
									int eventNum = pnlPanel.Info.iEventNum;
									if (count > 0)
									{
										pnlPanel.Info.iEventNum = pnlPanel.Info.ValidEventNum(pnlPanel.Info.iEventNum + count);
										// check for full reupload end
										if (pnlPanel.Info.iFullUploadNum != 0 &&
											(pnlPanel.Info.iEventNum == pnlPanel.Info.iFullUploadNum ||
											pnlPanel.Info.iEventNum == PanelInfo.ValidEventNum(pnlPanel.Info.iFullUploadNum + 1, pnlPanel.Info.wACType)))
										{
											FinishFullUpload(pnlPanel);
										}
										RaiseEventNumChanged(pnlPanel, pnlPanel.Info.iEventNum, pnlPanel.Info.iFullUploadNum);
									}
									// check for full upload start
									else if (pnlPanel.Info.iFullUploadNum == -1)
									{
										pnlPanel.Info.iFullUploadNum = pnlPanel.Info.iEventNum;
										pnlPanel.Info.iEventNum++; // evn first event in cache
										RILCommonDebug.DBG(@"Full upload started on panel " + pnlPanel.Info.tDesc);
										pnlPanel.Info.wStatus = (byte)ePanelStatus.IncrementalUpload;
										RaiseFullUploadStatus(pnlPanel.Info, false);
										RaiseEventNumChanged(pnlPanel, pnlPanel.Info.iEventNum, pnlPanel.Info.iFullUploadNum);
									}
									// Status goes out with the events whenever a record was
									// stored. Otherwise it goes out only when it should be saved
									// and differs from LastSavedStatus, and NoEvents is set.
									if (events.Any(ev => ev != null))
									{
										RaiseAnswerEvents(pnlPanel, status, events, eventNum);
										pnlPanel.StatusSaving(status);
									}
									else
									{
										if (pnlPanel.NeedSaveStatus(status))
										{
											if (pnlPanel.LastSavedStatus == null || !ByteBuffer.CompareArrays(pnlPanel.LastSavedStatus, status))
											{
												RaiseAnswerEvents(pnlPanel, status, events, eventNum);
											}
											pnlPanel.StatusSaving(status);
										}
										pnlPanel.NoEvents = true;
									}
								}
								else if (pnlPanel.Info.iFullUploadNum > 0)
								{
									// after reset ip
									pnlPanel.Info.iEventNum++;
									// During a full upload with nothing to report, the event
									// number still moves up by one per poll until it equals
									// iFullUploadNum.
									if (pnlPanel.Info.iEventNum == pnlPanel.Info.iFullUploadNum)
									{
										FinishFullUpload(pnlPanel);
									}
									RaiseEventNumChanged(pnlPanel, pnlPanel.Info.iEventNum, pnlPanel.Info.iFullUploadNum);
								}
								else
								{
									pnlPanel.NoEvents = true;
								}
								if (buff.AnswerRequired)
								{
									// The acknowledge echoes the frame's message id (byte 9) and
									// panel type (byte 7) after a 100 ms pause.
									System.Threading.Thread.Sleep(100);
									SendAnswer(new AcknowledgeMessage(buff[iOffset + 9], Info.ID) { PanelType = (PanelType)buff[iOffset + 7] });
								}
								break;
							}
						case AC215Commands.START_FULL_UPLOAD:
							{
								// The 3 bytes form a big-endian event number, for example 00 01 2C
								// gives 300, and a GetFullUploadMessage is queued from it.
								int evn = 00;
								for (int i = 0; i < 3; i++)
								{
									evn <<= 8;
									evn += buff[iDataStart + i];
								}
								AddStartFullUpload(evn);
								break;
							}

						case AC215Commands.GET_EVENT_BUFF_NUM:
							{
								// Eight 16-byte records follow the 3-byte number, record i at data
								// offset 16i + 4; all-255 records stay null, and no status bytes
								// are raised with them.
								int eventNum = 00;
								for (int i = 0; i < 3; i++)
								{
									eventNum <<= 8;
									eventNum += buff[iDataStart + i];
								}

								// skip event n
								byte[][] events = new byte[8][];
								for (int i = 0; i < events.Length; i++)
								{
									bytArrUSrOld = new byte[16];
									buff.CopyTo(iDataStart + (i << 4) + 4, bytArrUSrOld);
									if (!ByteBuffer.IsArrayUniform(bytArrUSrOld, 255))
										events[i] = bytArrUSrOld;
								}

								RaiseAnswerEvents(pnlPanel, null, events, eventNum);
								if (buff.AnswerRequired)
								{
									SendAnswer(new AcknowledgeMessage(buff[iOffset + 9], Info.ID) { PanelType = (PanelType)buff[iOffset + 7] });
								}
								break;
							}
					}
					// The buffer is cleared after every decoded frame, including commands with no
					// case here. Only the command link resumes pooling, with true after decoding
					// and false after an exception.
					buff.ClearBuffer();
					if (buff.IsMainBuffer)
					{
						this.ContinuePooling(true);
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				if (buff.IsMainBuffer)
				{
					this.ContinuePooling(false);
				}
			}
		}

		protected override int GetRetries(BaseAc825ProtocolMessage msg)
		{
			// One try for ACKs, for firmware requests while FastCommand is on, and for panel id
			// 255; three tries otherwise.
			return (msg.Command == AC215Commands.ACK ||
						(msg.Command == AC215Commands.GET_FIRM_VERSION && FastCommand) || msg.PanelId == 255) ? 1 : 3;
		}

		private BaseAc825ProtocolMessage CreateMessage(DownloadInfo info)
		{
			try
			{
				// Maps a stored download record to a protocol message, reading configuration from
				// DB. Unmapped commands and exceptions give null, which the AddMessage overloads
				// treat as not queued.
				var panel = this.pnlPanel.Info;
				switch (info.eCommand)
				{
					case AC215Commands.ADDRESS_SET:
						return new RequestPanelPasswordMessage(info.ID, info.IdNetwork, (int)eIdHardware.HW_ID_GLOBAL_PANEL);

					case AC215Commands.START_BOOTLOADER:
						return new StartBootloaderProgramMessage(info.ID, info.IdNetwork);

					case AC215Commands.STRCT_DOORS_CONFIG:
						return new UpdateDoorConfigurationsMessage(info.ID, info.IdNetwork, (int)eIdHardware.HW_ID_GLOBAL_PANEL, DB.Instance.GetDoorById(info.IdRecord));

					case AC215Commands.STRCT_EVENT_FILTER:
						return new UpdateEventFilterMessage(info.ID, info.IdNetwork, (int)eIdHardware.HW_ID_GLOBAL_PANEL, DB.Instance.GetFilterByIdPanel(panel.ID));

					case AC215Commands.STRCT_GLOBAL_ANTIP:
						return new UpdateGlobalAntipassbackMessage(info.ID, info.IdNetwork, (int)eIdHardware.HW_ID_GLOBAL_PANEL, DB.Instance.GetReadersForCommand(info.IdPanel));

					case AC215Commands.STRCT_HOLIDAYS:
						return new UpdateHolidaysMessage(info.ID, info.IdNetwork, DB.Instance.GetHolidaysEnabled());

					case AC215Commands.STRCT_DOORS:
						var doors = DB.Instance.GetDoorsByPanel(info.IdPanel);
						// Interlock bitmap over the first eight doors, with bit i set for door i;
						// for example, doors 0 and 2 interlocked give 0b101, which is 5.
						byte iInterlock = 0;
						for (int i = 0; i < 8 && i < doors.Length; i++)
						{
							if (doors[i].bInterlock) iInterlock |= (byte)(1 << i);
						}
						var readers = DB.Instance.GetReadersByPanel(info.IdPanel);
						var doorAntips = new DoorAntip[readers.Length];
						// Each reader's antipassback entry pairs its own enable flag with the
						// panel-wide soft mode and timezone.
						for (int i = 0; i < readers.Length; i++)
						{
							doorAntips[i] = new DoorAntip(readers[i].bAntipassEnabled, panel.bAntipassSoft, panel.IdTimezoneAntipass);
						}
						// The communication timeout is stored as a DateTime; subtracting
						// DateTime(0) turns it into the TimeSpan the message takes.
						return new UpdatePanelConfigurationsMessage(info.ID, info.IdNetwork, (int)eIdHardware.HW_ID_GLOBAL_PANEL, iInterlock,
							panel.wEventFilter > 0, doorAntips, panel.wUSBAlarmRange, panel.iTimeZoneLocation, 
							panel.bDayLight, panel.dtCommunicationTimeout - new DateTime(0));

					case AC215Commands.STRCT_READERS:
						return new FullUpdateReaderMessage(info.ID, info.IdNetwork, (int)eIdHardware.HW_ID_GLOBAL_PANEL, DB.Instance.GetReaderById(info.IdRecord));

					case AC215Commands.STRCT_TIME_INTERVALS:
						var tzone = DB.Instance.GetTimezoneById(info.IdRecord);
						// A timezone that DB returns with ID 0 is given the requested record id.
						if (tzone.ID == 0) tzone.ID = info.IdRecord;
						return new UpdateTimezonesMessage(info.ID, info.IdNetwork, tzone, info.iTemp1);

					case AC215Commands.STRCT_USERS:
						var user = DB.Instance.GetUserByPanel(info.IdRecord, info.IdPanel);
						// A user without a slot is sent as a UserInfo built only from iTemp1.
						return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, user.iEmpSlot == 0 ? new UserInfo((ushort)info.iTemp1) :
							new UserInfo(user, info.IdPanel));

					case AC215Commands.STRCT_IDS:
						var card = DB.Instance.GetCardByPanel(info.IdRecord, info.IdPanel);
						// A card missing its card slot or user slot is sent with iTemp1 as its
						// card slot through the (true, null) Code constructor; otherwise it is
						// sent with the reader format for its card type.
						if (card.IdCardSlot == 0 || card.IdUserSlot == 0)
						{
							card.IdCardSlot = info.iTemp1;
							return new UpdateIdCodesMessage(info.ID, info.IdNetwork, new Code(card, true, null));
						}
						else
						{
							return new UpdateIdCodesMessage(info.ID, info.IdNetwork, new Code(card, NetworkBase.ReaderFormats[(int)card.eCardType]));
						}

					case AC215Commands.STRCT_IO:
						return new FullUpdateInputsConfigurationsMessage(info.ID, info.IdNetwork, (int)eIdHardware.HW_ID_GLOBAL_PANEL, DB.Instance.GetInputsByPanel(info.IdPanel), panel);

					case AC215Commands.STRCT_IO_GROUPS:
						return new FullInputGroupMessage(info.ID, info.IdNetwork, (int)eIdHardware.HW_ID_GLOBAL_PANEL, DB.Instance.GetInputPanelByPanel(info.IdPanel));

					case AC215Commands.STRCT_RELAYS:
						return new FullOutputGroupMessage(info.ID, info.IdNetwork, (int)eIdHardware.HW_ID_GLOBAL_PANEL, DB.Instance.GetOutputPanelByPanel(info.IdPanel));

					case AC215Commands.STRCT_LINKS:
						var link_ = info.IdRecord > 0 ? DB.Instance.GetLinksPanelById(info.IdRecord) : null;
						byte src_;
						byte i1 = 0;
						byte by_ = 0;
						if (link_ != null)
						{
							// Input-group sources below 16 are shifted up by 16 in iTemp1.
							// Biometric sources put the source type into i1 and iTemp1 and the
							// source number into by_. Without a DB link, iTemp1 is the source, and
							// a negative record id gives by_ as its absolute value, for example -3
							// gives 3.
							if (link_.eSourceType == eLinkSorce.INPUT_GROUP && info.iTemp1 < 16) info.iTemp1 += 16;
							src_ = link_.wSource;
							
							if (link_.eSourceType == eLinkSorce.BIOMETRIC)
							{
								i1 = (byte)link_.eSourceType;
								info.iTemp1 = (byte)link_.eSourceType;
								by_ = link_.wSource;
							}
						}
						else
						{
							src_ = (byte)info.iTemp1;
							// for test
							if (info.IdRecord < 0) by_ = (byte)-info.IdRecord;
						}
						return new UpdateLinksConfigurationsMessage(info.ID, info.IdNetwork, (int)eIdHardware.HW_ID_GLOBAL_PANEL,
							DB.Instance.GetLinksPanelCountBySource(info.IdPanel, src_, i1), (byte)info.iTemp1, by_);

					case AC215Commands.INIT_PANEL:
						return new InitPanelMessage(info.ID, info.IdNetwork, (int)eIdHardware.HW_ID_GLOBAL_PANEL, true, pnlPanel.Info.bDoublePanel ? PanelType.DoublePanel : PanelType.SinglePanel);

					case AC215Commands.GET_TIME_DATE:
						return new RequestTimeDateMessage(info.ID, info.IdNetwork);

					case AC215Commands.GET_FIRM_VERSION:
						return new RequestFirmwareMessage(info.ID, info.IdNetwork, (int)eIdHardware.HW_ID_GLOBAL_PANEL, true, false, true);

					case AC215Commands.UPDATE_IDS:
						var cards = DB.Instance.GetCardsByDownloadId(info.ID, info.IdPanel);
						var codes = (from crd in cards select new Code(crd, NetworkBase.ReaderFormats[(int)crd.eCardType])).ToArray();
						return new UpdateIdCodesMessage(info.ID, info.IdNetwork, codes);

					case AC215Commands.UPDATE_USERS:
						var employees = DB.Instance.GetEmployeesByDownloadId(info.ID, info.IdPanel);
						return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, employees.Select(t => new UserInfo(t, info.IdPanel)).ToList());

					case AC215Commands.DELETE_PANEL:
						return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, new UserInfo((ushort)info.iTemp1));

					case AC215Commands.DELETE_ID:
						return new UpdateIdCodesMessage(info.ID, info.IdNetwork, new Code(new CardInfo(info.iTemp1, info.ID), true, null));

					case AC215Commands.DELETE_STRCT_2:
						var codes_ = info.MassIds.Select(crd => new Code(new CardInfo(crd, info.ID), true, null)).ToArray();
						return new UpdateIdCodesMessage(info.ID, info.IdNetwork, codes_);

					case AC215Commands.DELETE_IDS:
						return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, info.MassIds.Select(t => new UserInfo((ushort)t)).ToList());

					default:
						return null;
				}
			}
			catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return null; }
		}

		protected override bool VerifyChecksum(byte[] pdu, int startByte, int endByte)
		{
			if(msgLastCommand == null)
			{
				return false;
			}
			else if( msgLastCommand.IsCRC )
			{
				// CRC commands carry a big-endian 16-bit CRC in the two bytes after endByte,
				// compared with GetCRC over startByte to endByte inclusive. Example: start 0 and
				// end 19 covers 20 bytes and reads the CRC from bytes 20 and 21. Without a last
				// command every checksum fails.
				UInt16 uiPackedCrc = (UInt16)((pdu[endByte + 1] << 8) + pdu[endByte + 2]);
				UInt16 uicrc = BaseProtocolMessage.GetCRC(pdu.ToArray(), startByte, endByte - startByte + 1);
				return (uicrc == uiPackedCrc);
			}
			else return base.VerifyChecksum(pdu, startByte, endByte);
		}

		protected override void CheckPanelStatuses()
		{
			// With one panel, iFailedPanels is 1 only for a failed, enabled panel, which makes the
			// network FAILED; otherwise it becomes OK, replacing WARNING or OFFLINE.
			iFailedPanels = Convert.ToInt32(pnlPanel.Failed && pnlPanel.Info.bEnabled);

			if (iFailedPanels != 0) Info.wStatus = (byte)eNetworkStatus.STATUS_FAILED;
			else Info.wStatus = (byte)eNetworkStatus.STATUS_OK;
		}

		protected override bool HasPanel(int id)
		{
			return this[id] != null;
		}

		protected override void OnEnabledChanged(object sender, EventArgs args)
		{
			base.OnEnabledChanged(sender, args);
			iTimeouts = 0;
			iSkip = 0;
			// Enabling connects, starts the thread only if the connection succeeded and the thread
			// is not running, and opens the listener in either case. Disabling clears both queues,
			// moves pending downloads to failed in DB, resets the panel, stops pooling without
			// waiting and closes the links.
			if (Enabled)
			{
				if (OpenConnection() && !trdPooling.IsAlive) StartPooling();

				OpenReceiveConnection();
			}
			else
			{
				SetNetworkDisconnected();
				lock (objQueueLock)
				{
					lock (objBufferLock) { lstBufferMessages.Clear(); }
					lstMessages.Clear();
				}
				try
				{
					lock (objDictonaryLock)
					{
						DB.Instance.MoveDownloadsToFailed(Info.ID);
						foreach (Ac825Panel panel in Panels)
						{
							panel.Timeouts = 0;
							panel.Clear(false);
						}
					}
				}
				catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
				StopPooling(false); // threads deadlock
				CloseConnection();
			}
		}

		protected override void OnChangingInfo(Ac825NetworkInfo oldinfo)
		{
			// A change of address or port reconnects both links at once, with the listener moving
			// to the new port plus one.
			if (oldinfo.iPort != Info.iPort || oldinfo.IPAddress() != Info.IPAddress())
			{
				CloseConnection();
				OpenConnection();
				OpenReceiveConnection();
			}
			base.OnChangingInfo(oldinfo);
		}

		protected override int GetMessageTimeout(BaseAc825ProtocolMessage msg)
		{
			switch (msg.Command)
			{
				case AC215Commands.INIT_PANEL:
					return DELETE_PANEL_TIMEOUT;
				case AC215Commands.GET_FIRM_VERSION:
					// A firmware request after an upgrade waits INFO_REQUEST_AFTER_FW_UPGRADE
					// instead of REQUEST_TIMEOUT.
					return ((RequestFirmwareMessage)msg).AfterFirmwareUpgrade ? INFO_REQUEST_AFTER_FW_UPGRADE : REQUEST_TIMEOUT;

			}
			return REQUEST_TIMEOUT;
		}

		protected override byte GetPanelStatus(Ac825PanelInfo pnl, bool afterfirmware)
		{
			// While a reconnect is pending, the stored status is kept instead of being recomputed.
			return pnlPanel.NeedReconnect ? pnl.wStatus : base.GetPanelStatus(pnl, afterfirmware);
		}

		protected override void CloseConnection()
		{
			base.CloseConnection();
			try
			{
				// After the base closes the command link, the listener is stopped only if a peer
				// is connected to it.
				if (ReceiveConnected)
				{
					plsReceiveConnection.StopListen();
				}
			}
			catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
		}
		#endregion
	}
}
