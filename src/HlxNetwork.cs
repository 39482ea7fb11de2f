/*
 * Drives one HLX panel over a TCP/IP, COM or USB link. Callers queue messages through
 * AddMessage/AddMessages, and a background thread (Pooling) sends them one at a time with
 * SendMessage, retrying and waiting on areAnswer. Incoming bytes reach Received, which finds a
 * framed answer, parses its payload by command code into a clone of the panel info, and raises a
 * typed event. Received and SendMessage share msgLastCommand, bytMsgNum, _linkedMessage and
 * _currentMessage across threads. Received finishes each answer by calling ContinuePooling. While
 * idle the loop queues its own polling requests, and a flag switches it into a COM baud-rate
 * search.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
/// <summary>
/// Network specialised for HLX panels: messages are BaseHlxMessage, answer bytes collect in a
/// ByteBuffer, and the panel's state lives in Info.
/// </summary>
public sealed class HlxNetwork : NetworkBase<BaseHlxMessage, AbstractHlxPanelInfo, ByteBuffer>
	{
		/// <summary>
		/// Wait in milliseconds per send attempt, used instead of REQUEST_TIMEOUT only when the
		/// message being sent is a StartFirmwareUpgradeMessage.
		/// </summary>
		private const int FIRMWARE_UPGRADE_TIMEOUT = 40000;
		/// <summary>
		/// Combined with the panel ID to form strNetworkName, e.g. ID 3 gives "HlxNetwork3".
		/// </summary>
		private const string DEFAULT_NETWORK_NAME = "HlxNetwork";
		/// <summary>
		/// Set by StartSearchBaudrate on the caller's thread and read by the polling loop; the loop
		/// clears it when the search succeeds, fails, or the link is not COM.
		/// </summary>
		private bool bSearchBaudrate;
		/// <summary>
		/// Last first-event index reported by the panel; a polling index reply equal to it is
		/// ignored so the full log is not fetched again.
		/// </summary>
		private int iNumEvents;
		/// <summary>
		/// Container message at the head of the queue while its sub-messages are sent; null for
		/// plain messages. Received reads it when a wrong-block answer arrives.
		/// </summary>
		private HlxLinkedMessage _linkedMessage;
		/// <summary>
		/// Message actually sent this turn: either the queue head or the sub-message popped from
		/// _linkedMessage.
		/// </summary>
		private BaseHlxMessage _currentMessage;
		/// <summary>
		/// Last status that was raised; polling statuses that differ from it only in PanelTime are
		/// not raised again.
		/// </summary>
		private HlxSystemStatusInfo hssLastStatus;
		/// <summary>
		/// Links keyed by link ID; a second link with the same ID replaces the first.
		/// </summary>
		private readonly Dictionary<int, HLXACLinkInfo> dctLinks;
		/// <summary>
		/// Latch so WrongDateReceived fires once per run of default-date statuses; a valid date
		/// clears it.
		/// </summary>
		private bool bWrongDateRaised;
		/// <summary>
		/// Info must be assigned before strNetworkName is built from Info.ID. The thread is created
		/// here but started only by StartPooling. Exceptions are logged and not rethrown.
		/// </summary>
		public HlxNetwork(AbstractHlxPanelInfo hpi)
		{
			try
			{
				ReadIniSettings();
				dctLinks = new Dictionary<int, HLXACLinkInfo>();
				Info = hpi;
				strNetworkName = DEFAULT_NETWORK_NAME + Info.ID;
				CreatePoolingThread();
				// The single-argument Timer has an infinite due time, so OnTick does not run until
				// the timer is started through StartTimerLoop in StartPooling.
				tmrPoolingLoop = new Timer(OnTick);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}
		/// <summary>
		/// These events are raised synchronously. Events raised from Received run while
		/// objMessageLock is held, so a slow handler delays processing of the next answer.
		/// </summary>
		public event EventHandler<HLXDeviceEventArgs> PanelInformationReceived;
		public event EventHandler<HlxCommandResponseEventArgs> AcknowledgeReceived;
		public event EventHandler<HlxWrongNumberEventArgs> WrongBlockReceived;
		public event EventHandler<HLXDeviceEventArgs> AutomationConfigurationReceived;
		public event EventHandler<HLXDeviceEventArgs> AutomationKeyOptionReceived;
		public event EventHandler<HLXDeviceEventArgs> EnrollingReceived;
		public event EventHandler<HLXDeviceEventArgs> GlobalCommunicationSettingsReceived;
		public event EventHandler<HLXDeviceEventArgs> GPRSSettingsReceived;
		public event EventHandler<HLXDeviceEventArgs> InstallerCodeReceived;
		public event EventHandler<HLXDeviceEventArgs> MessagesConfigurationReceived;
		public event EventHandler<HLXDeviceEventArgs> ZoneInformationReceived;
		public event EventHandler<HLXDeviceEventArgs> SystemStatusReceived;
		public event EventHandler<HLXDeviceEventArgs> RSSIReceived;
		public event EventHandler<HLXDeviceEventArgs> WrongDateReceived;
		public event EventHandler<HLXDeviceEventArgs> EraseEndedReceived;
		public event EventHandler<HlxSearchStatusEventArgs> SearchStatusChanged;
		public event EventHandler<TimeOutNowEventArgs> TimeOutNow;
		public event EventHandler<HLXDeviceEventArgs> SecurityConfigurationReceived;
		public event EventHandler<HLXDeviceEventArgs> CommunicationNumbersAndCodesReceived;
		public event EventHandler<HlxLinkedMessageFinishedEventArgs> LinkedMessageFinished;
		public event EventHandler<HlxEventsReceivedEventArgs> EventsReceived;
		public event EventHandler<DownloadStatusEventArgs> DownloadStatusChanged;
		public event EventHandler<HLXDeviceEventArgs> WrongTypeDetected;
		public event EventHandler<HlxKeepAliveStatusReceivedEventArgs> KeepAliveStatusReceived;
		public event EventHandler<HlxSystemBypassStatusReceivedEventArgs> SystemBypassStatusReceived;
		/// <summary>
		/// Does nothing when disabled or when the polling thread is already alive. A thread that
		/// was never started is reused; any other state gets a new thread, since a Thread object
		/// cannot be started twice.
		/// </summary>
		public override void StartPooling()
		{
			try
			{
				if (!Enabled || trdPooling.IsAlive)
				{
					return;
				}
				RILCommonDebug.DBG(@"StartPolling HLX" + Info.ID);
				switch (trdPooling.ThreadState)
				{
				case ThreadState.Running:
				case ThreadState.Background:
				case ThreadState.WaitSleepJoin:
					StopPooling(true);
					CreatePoolingThread();
					break;
				case ThreadState.Unstarted: break;
				default:
					CreatePoolingThread();
					break;
				}
				trdPooling.Start();
				StartTimerLoop();
				// Queued first because AddMessage accepts a PanelInformationRequestMessage even
				// while IsVersionValid is false, and the reply is what updates the version.
				AddMessage(new PanelInformationRequestMessage(Info.ID, Info.AuthCode.ToArray()));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}
		/// <summary>
		/// Returns false when the panel is disabled, or when the version is not valid and the
		/// message is neither a panel info request nor a full firmware upgrade. The finally block
		/// reports download status for non-polling messages even when they were rejected.
		/// </summary>
		public override bool AddMessage(BaseHlxMessage msg)
		{
			try
			{
				if (!Info.bEnabled || (!Info.IsVersionValid && !(msg is PanelInformationRequestMessage) && !(msg is FullFirmwareUpgradeMessage)))
				{
					return false;
				}
				AddMessageToBuffer(msg);
				return true;
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				return false;
			}
			finally
			{
				if (!msg.Pooling)
				{
					RaiseDownloadStatusChanged();
				}
			}
		}
		/// <summary>
		/// All-or-nothing. If the version is invalid and even one message is of another type, the
		/// whole array is returned unqueued. For example, [PanelInformationRequest, ZoneRequest]
		/// comes back with both messages. An empty result means every message was queued.
		/// </summary>
		public override BaseHlxMessage[] AddMessages(BaseHlxMessage[] msgs)
		{
			try
			{
				if (!Info.bEnabled || (!Info.IsVersionValid && msgs.Any(msg => !(msg is PanelInformationRequestMessage) && !(msg is FullFirmwareUpgradeMessage))))
				{
					return msgs;
				}
				AddMessagesToBuffer(msgs);
				return new BaseHlxMessage[0];
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				return msgs;
			}
			finally
			{
				if (msgs.Any(msg => !msg.Pooling))
				{
					RaiseDownloadStatusChanged();
				}
			}
		}
		/// <summary>
		/// Only raises the flag; the polling thread does the search on its following wake-ups.
		/// </summary>
		public void StartSearchBaudrate()
		{
			bSearchBaudrate = true;
		}
		/// <summary>
		/// Only TCP/IP panels are pinged; COM and USB links are skipped.
		/// </summary>
		public override void LogPing()
		{
			if (Info.wType == eHlxNetworkType.TCPIP)
			{
				LogPing(Info.IPAddress());
			}
		}
		/// <summary>
		/// Throttled to one update per UPDATE_TIME_PERIOD. The timestamp is stored before queueing,
		/// and the same value is sent as the panel time.
		/// </summary>
		public override void UpdateTimeDate()
		{
			try
			{
				if (DateTime.Now - dLastTimeUpdate <= NetworkBase<BaseHlxMessage, AbstractHlxPanelInfo,
					    ByteBuffer>.UPDATE_TIME_PERIOD)
				{
					return;
				}
				dLastTimeUpdate = DateTime.Now;
				AddMessage(new SystemStatusDownloadMessage(Info.ID, Info.AuthCode.ToArray(), dLastTimeUpdate));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}
		/// <summary>
		/// The polling loop reopens a closed connection on its next turn, so it is stopped before
		/// the connection is closed.
		/// </summary>
		public override void StopNetwork()
		{
			StopPooling(true);
			CloseConnection();
		}
		/// <summary>
		/// DownloadsNum, UpgradeMessages and TotalUpgradeMessages are rebuilt from the queue by
		/// CalculateMessages and reported through DownloadStatusChanged.
		/// </summary>
		public long DownloadsNum { get; private set; }
		public long UpgradeMessages { get; private set; }
		public long TotalUpgradeMessages { get; private set; }
		/// <summary>
		/// Returns the dictionary's live value collection, not a snapshot, so later AddLink or
		/// DeleteLink calls show through it.
		/// </summary>
		public IEnumerable<HLXACLinkInfo> Links
		{
			get { return dctLinks.Values; }
		}
		/// <summary>
		/// Each turn waits on arePooling, then does at most one step: one baud-rate trial, or one
		/// message send. msgE counts turns that start disconnected. bCurrentBaudRate holds the
		/// speed saved when a search begins, with 0 meaning no search in progress.
		/// </summary>
		protected override void Pooling()
		{
			var msgE = 0;
			var bCurrentBaudRate = 0;
			var iBaudrateIndex = 0;
			while (true)
			{
				try
				{
					// Yields the processor before blocking on the wait handle.
					Thread.Sleep(0);
					arePooling.WaitOne();
					if (bSearchBaudrate)
					{
						// The search applies only to COM links. For any other type the flag is
						// cleared; if a search was already running, the saved speed is restored
						// and Failed is reported.
						if (Info.wType != eHlxNetworkType.COM)
						{
							bSearchBaudrate = false;
							if (bCurrentBaudRate != 0)
							{
								Info.iSpeed = bCurrentBaudRate;
								bCurrentBaudRate = 0;
								CloseConnection();
								RaiseSearchStatusChanged(eBaudrateSearchStatus.Failed, 0);
							}
							continue;
						}

						if (Connected)
						{
							CloseConnection();
						}

						// First turn of a search: saves the configured speed, starts from the
						// first entry of BAUDRATES and reports InProgress.
						if (bCurrentBaudRate == 0)
						{
							bCurrentBaudRate = Info.iSpeed;
							iBaudrateIndex = 0;
							RaiseSearchStatusChanged(eBaudrateSearchStatus.InProgress, 0);
							RILCommonDebug.DBG(@"Search baudrate started " + Info.ID);
						}

						// Tries one rate per turn. The connection is reopened at Info.iSpeed, and
						// an answered panel info request means the panel talks at that rate.
						Info.iSpeed = AbstractHlxPanelInfo.BAUDRATES[iBaudrateIndex];
						RILCommonDebug.DBG(@"Baudrate " + Info.iSpeed + @" " + Info.ID);
						if (OpenConnection())
						{
							BaseHlxMessage msg = new PanelInformationRequestMessage(Info.ID, Info.AuthCode.ToArray());
							if (SendMessage(msg))
							{
								bCurrentBaudRate = 0;
								bSearchBaudrate = false;
								RaiseSearchStatusChanged(eBaudrateSearchStatus.Success, Info.iSpeed);
								RILCommonDebug.DBG(@"Search baudrate finished " + Info.ID);
								continue;
							}
						}
						// When the list is exhausted, the search is reported as Failed and the
						// index is rewound.
						iBaudrateIndex++;
						if (iBaudrateIndex >= AbstractHlxPanelInfo.BAUDRATES.Length)
						{
							bSearchBaudrate = false;
							bCurrentBaudRate = Info.iSpeed;
							iBaudrateIndex = 0;
							RaiseSearchStatusChanged(eBaudrateSearchStatus.Failed, 0);
							RILCommonDebug.DBG(@"Search baudrate failed "	 + Info.ID);
						}
						// No queued traffic is sent while a search runs; each trial uses up one
						// wake-up of the loop.
						continue;
					}
					// Returning ends the thread for good; StartPooling must create a new one.
					if (!Enabled)
					{
						return;
					}

					if (!Connected)
					{
						// The counter is reset only once it passes 10 together with a failed open.
						// For example, 11 failed opens in a row set Disconnected once, and
						// counting then starts again. A failed open does not skip the send step;
						// SendMessage then rejects the message because the link is not connected.
						msgE++;
						if (!OpenConnection())
						{
							RILCommonDebug.DBG(@"Network HLX" + Info.ID + @" connection failed");
							if (msgE > 10)
							{
								SetStatus(eHlxStatus.Disconnected);
								msgE = 0;
							}
						}
					}

					// When the queue is idle, polling requests are added, all flagged as polling
					// so they do not count as downloads: system status only for HLX40 panels,
					// panel info while the DB version is still 0, and always the events log index.
					if (MessageCount == 0 && Info.bPooling)
					{
						if (Info is HLX40PanelInfo)
						{
							AddMessage(new SystemStatusRequestMessage(Info.ID, Info.AuthCode.ToArray(), true));
						}

						if (Info.fDBVersion == 0)
						{
							AddMessage(new PanelInformationRequestMessage(Info.ID, Info.AuthCode.ToArray(), true));
						}

						AddMessage(new EventsLogIndexRequestMessage(Info.ID, Info.AuthCode.ToArray(), true));
					}
					if (MessageCount > 0)
					{
						// SendMessage, including all its retries, runs while objQueueLock is held.
						// CalculateMessages on other threads therefore waits for the whole
						// exchange. The head message stays in lstMessages until it is finished.
						lock (objQueueLock)
						{
							MoveFromBufferToQueue();
							_currentMessage = lstMessages[0];
							_linkedMessage = null;
							// A linked message gives up one sub-message per turn and stays at the
							// head of the queue. When it has none left, it is reported as finished
							// successfully and removed.
							if (_currentMessage is HlxLinkedMessage)
							{
								_linkedMessage = (HlxLinkedMessage) _currentMessage;
								_currentMessage = _linkedMessage.PopLinkedMessage();
								if (_currentMessage == null)
								{
									RaiseLinkedMessageFinished(true, _linkedMessage);
									lstMessages.RemoveAt(0);
									RaiseDownloadStatusChanged();
									continue;
								}
							}
							// A failed send drops the whole head entry, the linked container
							// included, and reports the container as failed.
							if (!SendMessage(_currentMessage))
							{
								if (_linkedMessage != null)
								{
									RaiseLinkedMessageFinished(false, _linkedMessage);
								}
								lstMessages.RemoveAt(0);
							}
							else
							{
								// After a successful sub-message the container is removed only
								// once it has no messages left; otherwise it is sent again on the
								// next turn.
								if (_linkedMessage != null)
								{
									if (!_linkedMessage.HasMessages)
									{
										RaiseLinkedMessageFinished(true, _linkedMessage);
										lstMessages.RemoveAt(0);
									}
								}
								else
								{
									lstMessages.RemoveAt(0);
								}
							}
							RaiseDownloadStatusChanged();
						}
					}
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex);
				}
			}
		}
		/// <summary>
		/// Runs for each chunk of incoming data. CheckAnswer looks in buff for an answer that
		/// matches bytMsgNum and returns its start index, or -1. Everything else runs under
		/// objMessageLock, so answers are handled one at a time.
		/// </summary>
		protected override void Received(byte[] data, ByteBuffer buff)
		{
			try
			{
				if (bLogAllMessages)
				{
					RILCommonDebug.DBG(ByteBuffer.ByteArrToString(data));
				}
				lock (objMessageLock)
				{
					var i = buff.CheckAnswer(data, false, bytMsgNum);
					if (i == -1)
					{
						// A buffer of nothing but zero bytes is ignored. Any other unmatched data
						// is marked as a receive fault.
						if (!ByteBuffer.IsArrayUniform(data, 0))
						{
							SetReceiveFault(true, buff);
						}
						return;
					}
					// Frame layout from index i: byte i+9 is the payload length, byte i+10 the
					// command, and the payload starts at i+11. With i = 0 and a length of 5, the
					// payload is buff[11..15] and msgAnswerEnd is 16.
					var msgAnswerEnd = buff[i + 9] + 11;
					var msgAnswerBegin = i + 11;

					if (bLogAllMessages)
					{
						RILCommonDebug.DBG(@"Received after check: " + buff.ToString(i, 9));
					}
					int j;
					var strDataLog = new StringBuilder();
					for (j = msgAnswerBegin; j < msgAnswerEnd; j++)
					{
						strDataLog.Append(buff[j].ToString(@"X"));
						strDataLog.Append(@" ");
					}
					string strLog = strDataLog.ToString();
					var command = (eHlxCommands) buff[i + 10];
					// A command that does not match the expected response is only logged; the
					// answer is still processed.
					if (msgLastCommand != null)
					{
						if (!msgLastCommand.Pooling)
						{
							RILCommonDebug.DBG(msgLastCommand.GetType() + @" " + msgLastCommand.Command + @" " +
							                   command + @" " + strLog + @" HLX" +
							                   Info.ID);
						}
						if (!msgLastCommand.CheckResponse(command))
						{
							RILCommonDebug.DBG(@"CheckResponse " + msgLastCommand.Command + @" " + msgLastCommand.ExpectedResponse + @" " + command);
						}
					}
					// Most parsers write into this clone, not into Info, and the events carry it
					// as the new state. SystemStatusUpload parses through Info itself, and
					// PanelInfoUpload copies only chosen fields back.
					var newPanelInfo = (AbstractHlxPanelInfo) Info.Clone();

					// Any well-framed answer clears the fault flag and marks the panel Connected.
					// SetStatus leaves a WrongVersion status untouched.
					SetReceiveFault(false, buff);
					SetStatus(eHlxStatus.Connected);
					switch (command)
					{
						case eHlxCommands.EraseAll:
						{
							RaiseEraseEndedReceived(command);
						}
							break;
						case eHlxCommands.KeepAlive:
						{
							// Four status records, 4 bytes apart (j << 2), of which only the first
							// two bytes are read. For example, a first byte of 0x0B gives Ready
							// true, Arm (0x0B >> 1) & 3 = 1, and AcFail true from bit 0x08.
							var statuses = new HlxKeepAliveStatusInfo[4];
							for (j = 0; j < statuses.Length; j++)
							{
								statuses[j] = new HlxKeepAliveStatusInfo
								{
									Ready = (buff[msgAnswerBegin + (j << 2)] & 0x01) != 0x00,
									Arm = (eArmMode) ((buff[msgAnswerBegin + (j << 2)] >> 1) & 0x03),
									AcFail = (buff[msgAnswerBegin + (j << 2)] & 0x08) != 0x00,
									LowBattery = (buff[msgAnswerBegin + (j << 2)] & 0x10) != 0x00,
									SystemTamper = (buff[msgAnswerBegin + (j << 2)] & 0x20) != 0x00,
									SystemSupervision = (buff[msgAnswerBegin + (j << 2)] & 0x40) != 0x00,
									RFJamming = (buff[msgAnswerBegin + (j << 2)] & 0x80) != 0x00,
									NoTelephoneLine = (buff[msgAnswerBegin + (j << 2) + 1] & 0x01) != 0x00,
									Panic = (buff[msgAnswerBegin + (j << 2) + 1] & 0x02) != 0x00,
									MemoryAlarm = (buff[msgAnswerBegin + (j << 2) + 1] & 0x04) != 0x00
								};
							}
							RaiseKeepAliveStatusReceived(new HlxKeepAliveStatusReceivedEventArgs(statuses, Info.ID));
						}
							break;
						case eHlxCommands.AutomationConfigurationUpload:
						{
							newPanelInfo.ParseAutomationConfigurationUpload(buff.ToArray(), msgAnswerBegin);
							RaiseAutomationConfigurationReceived(command, newPanelInfo);
						}
							break;
						case eHlxCommands.AutomationKeyOptionUpload:
						{
							newPanelInfo.ParseAutomationKeyOptionUpload(buff.ToArray(), msgAnswerBegin);
							RaiseAutomationKeyOptionReceived(command, newPanelInfo);
						}
							break;
						case eHlxCommands.CommunicationSettingsUpload:
						{
							newPanelInfo.ParseCommunicationsUpload(buff.ToArray(), msgAnswerBegin);
							RaiseCommunicationNumbersAndCodesReceived(command, newPanelInfo);
						}
							break;
						case eHlxCommands.EnrollingUpload:
						{
							newPanelInfo.ParseEnrollingUpload(buff.ToArray(), msgAnswerBegin);
							RaiseEnrollingReceived(command, newPanelInfo);
						}
							break;
						case eHlxCommands.EventsLogIndexUpload:
						{
							// Big-endian 16-bit index, e.g. bytes 0x01 0x2C give 300. A value of 0
							// falls through to the common ending without a log request.
							var firstEvent = (buff[msgAnswerBegin] << 8) + buff[msgAnswerBegin + 1];
							if (firstEvent > 0)
							{
								if(msgLastCommand == null)
								{
									break;
								}

								// An unchanged index seen during polling is skipped. A non-polling
								// request always fetches the full log.
								if(iNumEvents == firstEvent && msgLastCommand.Pooling)
								{
									break;
								}
								iNumEvents = firstEvent;
								RILCommonDebug.DBG(@"EventsLogIndexUpload " + Info.ID + @" " + firstEvent);
								// Repeats the common ending (clear buffer, release polling) before
								// queueing the log request, then returns so that ending does not
								// run twice.
								buff.ClearBuffer();
								ContinuePooling(true);
								AddMessage(new FullEventsLogRequestMessage(Info.ID, Info.AuthCode.ToArray(), firstEvent,
									msgLastCommand.Pooling));
								return;
							}
						}
							break;
						case eHlxCommands.EventsLogUpload:
						{
							var lstEvents = new List<HlxEventInfo>();
							// The sequence byte sits at payload offset 1, and the 8-byte records
							// start at offset 2. From here on, i counts records, because the frame
							// start is no longer needed.
							var seq = buff[msgAnswerBegin + 1];
							if(msgLastCommand == null)
							{
								break;
							}
							
							// Records are read while j + 6 is below the payload length, since
							// msgAnswerEnd - 11 is the length byte. A length of 250 allows j =
							// 2..242, which is 31 records.
							for (j = 2, i = 0; (j + 6) < (msgAnswerEnd - 11); j += 8, i++)
							{
								// All-zero records are skipped but still advance i, so EventNum
								// keeps each record's position.
								if (buff.Skip(msgAnswerBegin + j).Take(8).All(b => b == 0))
								{
									continue;
								}
								// Record layout: [0] type, [1] reporter, [2] minute, [3] hour,
								// [4..5] little-endian day number starting at 1, [6] year offset
								// from 2008. For example, day bytes 0x20 0x00 with year byte 1
								// give 2009-01-01 plus 31 days, which is 2009-02-01. An hour of 24
								// or more, or a minute of 60 or more, becomes 0.
								int d = ((buff[msgAnswerBegin + j + 5] << 8) + buff[msgAnswerBegin + j + 4]) - 1;
								int h = buff[msgAnswerBegin + j + 3];
								int m = buff[msgAnswerBegin + j + 2];
								// Records whose type byte is 0xFF are not turned into events.
								if(buff[msgAnswerBegin + j] != 0xff)
								{
									var ev = new HlxEventInfo
									{
										EventType = (eHlxEventType)buff[msgAnswerBegin + j],
										EventReporter = buff[msgAnswerBegin + j + 1],
										EventDate = new DateTime(2008 + buff[msgAnswerBegin + j + 6], 1, 1, h < 24 ? h : 0,m < 60 ? m : 0, 0).AddDays(d),
										EventNum = (seq * 31) + i,
										PanelId = Info.ID,
										tDesc = Info.tDesc
									};
									lstEvents.Add(ev);
								}
							}
							RaiseEventsReceived(lstEvents.ToArray(), seq, msgLastCommand.Pooling);
						}
							break;
						case eHlxCommands.GlobalCommSettingsUpload:
						{
							newPanelInfo.ParseGlobalCommunicationSettingsUpload(buff.ToArray(), msgAnswerBegin);
							RaiseGlobalCommunicationSettingsReceived(command, newPanelInfo);
						}
							break;
						case eHlxCommands.GPRSSettingsUpload:
						{
							newPanelInfo.ParseGPRSSettingsUpload(buff.ToArray(), msgAnswerBegin);
							RaiseGPRSSettingsReceived(command, newPanelInfo);
						}
							break;
						case eHlxCommands.InstallerCodeUpload:
						{
							newPanelInfo.ParseInstallerCodeUpload(buff.ToArray(), msgAnswerBegin);
							RaiseInstallerCodeReceived(command, newPanelInfo);
						}
							break;
						case eHlxCommands.KeepAliveSettingsUpload:
							break;
						case eHlxCommands.MessageUpload:
						{
							newPanelInfo.ParseMessageUpload(buff.ToArray(), msgAnswerBegin);
							RaiseMessagesConfigurationReceived(command, newPanelInfo);
						}
							break;
						case eHlxCommands.PanelInfoUpload:
						{
							if (msgLastCommand == null)
							{
								break;
							}
							// A false result raises WrongTypeDetected instead. On success the
							// event is raised before Info is updated, so its current-state clone
							// still holds the old versions.
							if (newPanelInfo.ParsePanelInfoUpload(buff.ToArray(), msgAnswerBegin))
							{
								RaisePanelInformationReceived(msgLastCommand.Command, newPanelInfo);
								// A new, non-zero DB version is copied into Info. If that version
								// is invalid, WrongVersion is written directly; SetStatus refuses
								// to leave WrongVersion, so these direct writes are the only way
								// in and out of it. No StatusChanged event is raised for them.
								if (newPanelInfo.fDBVersion != Info.fDBVersion && newPanelInfo.fDBVersion != 0)
								{
									Info.fDBVersion = newPanelInfo.fDBVersion;
									if (Info.IsVersionValid)
									{
										if (Info.wStatus == (byte) eHlxStatus.WrongVersion)
										{
											Info.wStatus = (byte) eHlxStatus.Connected;
										}
									}
									else
									{
										Info.wStatus = (byte) eHlxStatus.WrongVersion;
									}
								}
								else
								{
									if (Info.IsVersionValid && Info.wStatus == (byte) eHlxStatus.WrongVersion)
									{
										Info.wStatus = (byte) eHlxStatus.Connected;
									}
								}
								// The firmware version string is copied only when it is non-empty
								// and differs from the current one.
								if (newPanelInfo.tFWVersion != Info.tFWVersion && !string.IsNullOrEmpty(newPanelInfo.tFWVersion))
								{
									Info.tFWVersion = newPanelInfo.tFWVersion;
								}
							}
							else
							{
								RaiseWrongTypeDetected(msgLastCommand.Command, (AbstractHlxPanelInfo)Info.Clone());
							}
						}
							break;
						case eHlxCommands.RSSIUpload:
						{
							var rssi = new HlxRSSIInfo {ID = Info.ID};
							// Signed RSSI values at fixed payload offsets: 39 zones at 0..38, then
							// four each of sirens at 39, repeaters at 43 and keypads at 47, up to
							// byte 50.
							for (j = 0; j < 39; j++)
							{
								rssi.Zones[j] = (sbyte) buff[msgAnswerBegin + j];
							}
							for (j = 0; j < 4; j++)
							{
								rssi.Sirens[j] = (sbyte) buff[msgAnswerBegin + 39 + j];
								rssi.Repeaters[j] = (sbyte) buff[msgAnswerBegin + 43 + j];
								rssi.Keypads[j] = (sbyte) buff[msgAnswerBegin + 47 + j];
							}
							RaiseRSSIReceived(command, rssi);
						}
							break;
						case eHlxCommands.SecurityConfigurationUpload:
						{
							newPanelInfo.ParseSecurityUpload(buff.ToArray(), msgAnswerBegin);
							RaiseSecurityConfigurationReceived(command, newPanelInfo);
						}
							break;
						case eHlxCommands.StatusResponse:
						{
							if (msgLastCommand == null)
							{
								break;
							}
							// The first payload byte is the acknowledge code; anything other than
							// ACK is logged before the event is raised.
							var res = (eHlxAcknowledgeResponse) buff[msgAnswerBegin];
							if (res != eHlxAcknowledgeResponse.ACK)
							{
								RILCommonDebug.DBG(res + @" " + msgLastCommand);
							}
							RaiseAcknowledgeReceived(res, msgLastCommand.Command);
						}
							break;
						case eHlxCommands.StatusWrongBlock:
						{
							if (msgLastCommand == null)
							{
								break;
							}
							// Big-endian number of the rejected block. For firmware upgrade and
							// file download containers, the sent sub-message is handed back and
							// the number passed to RepeatMessage, so the loop can pop it again.
							var wrongNum = (buff[msgAnswerBegin] << 8) + buff[msgAnswerBegin + 1];
							RaiseWrongBlockReceived(wrongNum, msgLastCommand.Command);
							if (_linkedMessage is FullFirmwareUpgradeMessage)
							{
								((FullFirmwareUpgradeMessage) _linkedMessage).ReturnMessage(_currentMessage);
								((FullFirmwareUpgradeMessage) _linkedMessage).RepeatMessage(wrongNum);
							}
							else if (_linkedMessage is FullDownloadFileMessage)
							{
								((FullDownloadFileMessage)_linkedMessage).ReturnMessage(_currentMessage);
								((FullDownloadFileMessage)_linkedMessage).RepeatMessage(wrongNum);
							}
						}
							break;
						case eHlxCommands.SystemByPassStatus:
						{
							// Firmware byte: the high nibble is the major number and the low
							// nibble hundredths, e.g. 0x23 gives 2.03. The EEPROM version is
							// big-endian in bytes 2..3.
							var byPassStatus = new SystemBypassInfo(Info.ZoneNumber)
							{
								ID = Info.ID,
								FirmVersion = (buff[msgAnswerBegin] >> 4) + ((buff[msgAnswerBegin] & 0x0f) / 100f),
								SubVersion = buff[msgAnswerBegin + 1],
								EEPromVersion = (buff[msgAnswerBegin + 2] << 8) + buff[msgAnswerBegin + 3]
							};
							// Zone bypass flags are packed least significant bit first from
							// payload byte 4. For zone index 10, b = 1 and m = 4, which means bit
							// 2 of payload byte 5.
							for (j = 0; j < byPassStatus.ZoneBypassed.Length; j++)
							{
								var b = j >> 3;
								var m = 1 << (j & 0x7);
								byPassStatus.ZoneBypassed[j] = (buff[msgAnswerBegin + 4 + b] & m) != 0;
							}
							RaiseSystemByPassStatus(new HlxSystemBypassStatusReceivedEventArgs(byPassStatus, Info));
						}
							break;
						case eHlxCommands.SystemStatusUpload:
						{
							if (msgLastCommand == null)
							{
								break;
							}
							// Parsed by Info itself rather than by the clone. A PanelTime equal to
							// DEFAULT_DATE is taken as an unset clock.
							var hss = Info.ParseSystemStatusUpload(buff.ToArray(), msgAnswerBegin);
							if (hss.PanelTime == BaseEntityInfo.DEFAULT_DATE)
							{
								if (!bWrongDateRaised)
								{
									RaiseWrongDateReceived(command, newPanelInfo);
									bWrongDateRaised = true;
								}
							}
							else
							{
								bWrongDateRaised = false;
							}
							// Polling replies that differ from the last status only in PanelTime
							// are dropped. The common ending still runs, so polling continues.
							// Non-polling replies are always raised.
							if (msgLastCommand.Pooling && hssLastStatus != null)
							{
								if (
									hssLastStatus.GetDifferences(hss)
										.Count(dif => !dif.Equals(@"PanelTime")) == 0)
								{
									break;
								}
							}
							hssLastStatus = hss;
							RaiseSystemStatusReceived(command, hss);
						}
							break;
						case eHlxCommands.ZoneInformationUpload:
						{
							newPanelInfo.ParseZoneInformationUpload(buff.ToArray(), msgAnswerBegin);
							RaiseZoneInformationReceived(command, newPanelInfo);
						}
							break;
					}
					// The common ending for every handled answer: empty the buffer, and release
					// the polling loop when a command was outstanding. Any exception here calls
					// ContinuePooling(false) instead.
					buff.ClearBuffer();
					if (msgLastCommand != null)
					{
						ContinuePooling(true);
					}
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				ContinuePooling(false);
			}
		}
		/// <summary>
		/// Sends one message and waits for its answer, returning true once areAnswer is signalled.
		/// Returns false without a timeout event when the link is down.
		/// </summary>
		protected override bool SendMessage(BaseHlxMessage msg)
		{
			try
			{
				if (!Connected)
				{
					RILCommonDebug.DBG(@"Ignoring command: " + msg.Command + @" " + Info.ID);
					LogPing();
					return false;
				}
				// Non-polling messages get 3 attempts. Polling messages, and any message sent
				// during a baud search, get 1 so a wrong rate is rejected quickly.
				var repeatCount = (!bSearchBaudrate && !msg.Pooling) ? 3 : 1;
				// Set before sending so Received can match the answer against the message it
				// belongs to.
				msgLastCommand = msg;
				// The message number wraps from 0xFF to 0x00, so numbers run ..., 0xFE, 0xFF,
				// 0x00, 0x01. CheckAnswer matches answers against this value.
				if (bytMsgNum == 0xFF)
				{
					bytMsgNum = 0x00;
				}
				else
				{
					bytMsgNum++;
				}
				if(!msg.Pooling)
				{
					RILCommonDebug.DBG(Info.ID + @" " + msg.Command + @" " + msg);
				}
				var data = msg.GetMessage(bytMsgNum);
				var timeout = msgLastCommand is StartFirmwareUpgradeMessage ? FIRMWARE_UPGRADE_TIMEOUT : REQUEST_TIMEOUT;
				try
				{
					// Reset once before the attempts start. Each attempt clears bufIn so leftover
					// bytes from an earlier exchange cannot match.
					areAnswer.Reset();
					while (repeatCount > 0)
					{
						repeatCount--;
						bufIn.ClearBuffer();
						Send(data);
						bReceiveFault = false;
						if (areAnswer.WaitOne(timeout, false))
						{
							return true;
						}
						// A wait that ended with bReceiveFault set gives its attempt back
						// (repeatCount++), so only clean timeouts use up the retry budget.
						if (!bReceiveFault)
						{
							continue;
						}
						if (bLogHeaderErrors)
						{
							RILCommonDebug.DBG(@"Answer receiving fault");
						}
						repeatCount++;
					}
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex);
				}
				// All attempts were used up. RaiseTimeoutNow marks the panel NoResponse, and the
				// link is pinged.
				RILCommonDebug.DBG(@"Timeout " + msgLastCommand.GetType()	+ @" " + msgLastCommand.Command + @" " + Info.ID);
				RaiseTimeoutNow(msg);
				LogPing();
				return false;
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				LogPing();
				return false;
			}
		}
		/// <summary>
		/// Data is dropped without notice when the transport is not connected.
		/// </summary>
		protected override void Send(byte[] bytOut)
		{
			try
			{
				if (!conConnection.Connected)
				{
					return;
				}
				if (bLogAllMessages)
				{
					RILCommonDebug.DBG(@"Sent: " + ByteBuffer.ByteArrToString(bytOut));
				}
				conConnection.SendData(bytOut, bytOut.Length);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}
		/// <summary>
		/// Builds a new transport from Info.wType each time it is called. Returns true only when
		/// Connected holds after Connect().
		/// </summary>
		protected override bool OpenConnection()
		{
			try
			{
				if (!Enabled)
				{
					return false;
				}
				try
				{
					// The old transport is disconnected and its handler detached first, so it can
					// no longer feed OnDataRead once it has been replaced.
					if (conConnection != null)
					{
						conConnection.Disconnect();
						conConnection.SockRead -= OnDataRead;
					}
					switch (Info.wType)
					{
						case eHlxNetworkType.TCPIP:
						{
							conConnection = new Winsock(Info.wIp.ToArray(), Info.iPort, 4096);
						}
							break;
						case eHlxNetworkType.COM:
						case eHlxNetworkType.USB:
						{
							if (!ComPort.PortExists(Info.iPort))
							{
								RILCommonDebug.DBG(@"COM" + Info.iPort + @" doesn't exist");
								return false;
							}
							// COM and USB open by port number at Info.iSpeed with 8 data bits, no
							// parity and one stop bit. This speed is the value the baud search
							// changes.
							conConnection = new ComPort(Info.iPort, Info.iSpeed, Parity.None, 8, StopBits.One);
						}
							break;
						default:
							return false;
					}
					conConnection.SockRead += OnDataRead;
					if (conConnection.Connect())
					{
						Thread.Sleep(0);
						if (Connected)
						{
							// USB links are not marked Connected here; they become Connected when
							// the first valid answer arrives in Received.
							if (Info.wType != eHlxNetworkType.USB)
							{
								SetStatus(eHlxStatus.Connected);
							}
							RILCommonDebug.DBG(@"Network HLX" + Info.ID+ @" connected");
							return true;
						}
					}
					RILCommonDebug.DBG(@"Network HLX" + Info.ID + @" timeout");
					LogPing();
					return false;
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex);
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
			return false;
		}
		/// <summary>
		/// Does nothing if already disconnected. Otherwise ContinuePooling(false) is called before
		/// the transport is closed.
		/// </summary>
		protected override void CloseConnection()
		{
			try
			{
				if (!Connected)
				{
					return;
				}
				ContinuePooling(false);
				RILCommonDebug.DBG(@"Disconnect HLX" + Info.ID);
				conConnection.Disconnect();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}
		/// <summary>
		/// This and the handlers below share one pattern: they check for subscribers and pass the
		/// parsed new state together with a clone of Info, so handlers never receive the live Info
		/// object.
		/// </summary>
		private void RaisePanelInformationReceived(eHlxCommands cmd, BaseEntityInfo newstate)
		{
			if (PanelInformationReceived != null)
			{
				PanelInformationReceived(this,
					new HLXDeviceEventArgs(cmd, newstate, (AbstractHlxPanelInfo) Info.Clone()));
			}
		}
		private void RaiseAutomationConfigurationReceived(eHlxCommands cmd, BaseEntityInfo newstate)
		{
			if (AutomationConfigurationReceived != null)
			{
				AutomationConfigurationReceived(this,
					new HLXDeviceEventArgs(cmd, newstate, (AbstractHlxPanelInfo) Info.Clone()));
			}
		}
		private void RaiseAutomationKeyOptionReceived(eHlxCommands cmd, BaseEntityInfo newstate)
		{
			if (AutomationKeyOptionReceived != null)
			{
				AutomationKeyOptionReceived(this,
					new HLXDeviceEventArgs(cmd, newstate, (AbstractHlxPanelInfo) Info.Clone()));
			}
		}
		private void RaiseEnrollingReceived(eHlxCommands cmd, BaseEntityInfo newstate)
		{
			if (EnrollingReceived != null)
			{
				EnrollingReceived(this, new HLXDeviceEventArgs(cmd, newstate, (AbstractHlxPanelInfo) Info.Clone()));
			}
		}
		private void RaiseGlobalCommunicationSettingsReceived(eHlxCommands cmd, BaseEntityInfo newstate)
		{
			if (GlobalCommunicationSettingsReceived != null)
			{
				GlobalCommunicationSettingsReceived(this,
					new HLXDeviceEventArgs(cmd, newstate, (AbstractHlxPanelInfo) Info.Clone()));
			}
		}
		private void RaiseGPRSSettingsReceived(eHlxCommands cmd, BaseEntityInfo newstate)
		{
			if (GPRSSettingsReceived != null)
			{
				GPRSSettingsReceived(this,
					new HLXDeviceEventArgs(cmd, newstate, (AbstractHlxPanelInfo) Info.Clone()));
			}
		}
		private void RaiseInstallerCodeReceived(eHlxCommands cmd, BaseEntityInfo newstate)
		{
			if (InstallerCodeReceived != null)
			{
				InstallerCodeReceived(this, new HLXDeviceEventArgs(cmd, newstate, (AbstractHlxPanelInfo) Info.Clone()));
			}
		}
		private void RaiseMessagesConfigurationReceived(eHlxCommands cmd, BaseEntityInfo newstate)
		{
			if (MessagesConfigurationReceived != null)
			{
				MessagesConfigurationReceived(this,
					new HLXDeviceEventArgs(cmd, newstate, (AbstractHlxPanelInfo) Info.Clone()));
			}
		}
		private void RaiseZoneInformationReceived(eHlxCommands cmd, BaseEntityInfo newstate)
		{
			if (ZoneInformationReceived != null)
			{
				ZoneInformationReceived(this,
					new HLXDeviceEventArgs(cmd, newstate, (AbstractHlxPanelInfo) Info.Clone()));
			}
		}
		private void RaiseSecurityConfigurationReceived(eHlxCommands cmd, BaseEntityInfo newstate)
		{
			if (SecurityConfigurationReceived != null)
			{
				SecurityConfigurationReceived(this,
					new HLXDeviceEventArgs(cmd, newstate, (AbstractHlxPanelInfo) Info.Clone()));
			}
		}
		private void RaiseCommunicationNumbersAndCodesReceived(eHlxCommands cmd, BaseEntityInfo newstate)
		{
			if (CommunicationNumbersAndCodesReceived != null)
			{
				CommunicationNumbersAndCodesReceived(this,
					new HLXDeviceEventArgs(cmd, newstate, (AbstractHlxPanelInfo) Info.Clone()));
			}
		}
		/// <summary>
		/// Here the clone of Info is passed as the new state, and the current-state argument is
		/// null.
		/// </summary>
		private void RaiseEraseEndedReceived(eHlxCommands cmd)
		{
			if (EraseEndedReceived != null)
			{
				EraseEndedReceived(this,
					new HLXDeviceEventArgs(cmd, (AbstractHlxPanelInfo) Info.Clone(), null));
			}
		}
		/// <summary>
		/// Status, RSSI, wrong-type and wrong-date events pass only the parsed object, with null as
		/// the current state.
		/// </summary>
		private void RaiseSystemStatusReceived(eHlxCommands cmd, BaseEntityInfo info)
		{
			if (SystemStatusReceived != null)
			{
				SystemStatusReceived(this, new HLXDeviceEventArgs(cmd, info, null));
			}
		}
		private void RaiseRSSIReceived(eHlxCommands cmd, BaseEntityInfo info)
		{
			if (RSSIReceived != null)
			{
				RSSIReceived(this, new HLXDeviceEventArgs(cmd, info, null));
			}
		}
		private void RaiseWrongTypeDetected(eHlxCommands cmd, BaseEntityInfo info)
		{
			if (WrongTypeDetected != null)
			{
				WrongTypeDetected(this, new HLXDeviceEventArgs(cmd, info, null));
			}
		}

		private void RaiseKeepAliveStatusReceived(HlxKeepAliveStatusReceivedEventArgs args)
		{
			if (KeepAliveStatusReceived != null)
			{
				KeepAliveStatusReceived(this, args);
			}
		}

		private void RaiseSystemByPassStatus(HlxSystemBypassStatusReceivedEventArgs args)
		{
			if (SystemBypassStatusReceived != null)
			{
				SystemBypassStatusReceived(this, args);
			}
		}
		private void RaiseWrongDateReceived(eHlxCommands cmd, BaseEntityInfo info)
		{
			if (WrongDateReceived != null)
			{
				WrongDateReceived(this, new HLXDeviceEventArgs(cmd, info, null));
			}
		}
		private void RaiseAcknowledgeReceived(eHlxAcknowledgeResponse ack, eHlxCommands cmd)
		{
			if (AcknowledgeReceived != null)
			{
				AcknowledgeReceived(this, new HlxCommandResponseEventArgs(ack, cmd, Info.ID));
			}
		}
		private void RaiseWrongBlockReceived(int num, eHlxCommands cmd)
		{
			if (WrongBlockReceived != null)
			{
				WrongBlockReceived(this, new HlxWrongNumberEventArgs(num, cmd, Info.ID));
			}
		}
		private void RaiseSearchStatusChanged(eBaudrateSearchStatus status, int baudrate)
		{
			if (SearchStatusChanged != null)
			{
				SearchStatusChanged(this, new HlxSearchStatusEventArgs(Info.ID, status, baudrate));
			}
		}
		/// <summary>
		/// Writes NoResponse directly, bypassing SetStatus. It therefore overrides WrongVersion and
		/// raises no StatusChanged event.
		/// </summary>
		private void RaiseTimeoutNow(BaseProtocolMessage msg)
		{
			Info.wStatus = (byte)eHlxStatus.NoResponse;
			if (TimeOutNow != null)
			{
				TimeOutNow(this, new TimeOutNowEventArgs(msg));
			}
		}
		/// <summary>
		/// Reports the container's Command, not the sub-message's.
		/// </summary>
		private void RaiseLinkedMessageFinished(bool success, BaseHlxMessage msg)
		{
			if (LinkedMessageFinished != null)
			{
				LinkedMessageFinished(this,
					new HlxLinkedMessageFinishedEventArgs(msg.Command, (AbstractHlxPanelInfo) Info.Clone(), success));
			}
		}
		/// <summary>
		/// The offset is the sequence byte from the events log answer.
		/// </summary>
		private void RaiseEventsReceived(HlxEventInfo[] events, int offset, bool pooling)
		{
			if (EventsReceived != null)
			{
				EventsReceived(this, new HlxEventsReceivedEventArgs(events, Info.ID, offset, pooling));
			}
		}
		/// <summary>
		/// Raised only when CalculateMessages reports a change in DownloadsNum. Changes in the
		/// upgrade counts alone are not raised.
		/// </summary>
		private void RaiseDownloadStatusChanged()
		{
			if (CalculateMessages())
			{
				if (DownloadStatusChanged != null)
				{
					var e = new DownloadStatusEventArgs(DownloadsNum, 1, UpgradeMessages, TotalUpgradeMessages);
					DownloadStatusChanged(this, e);
				}
			}
		}
		/// <summary>
		/// Logs the new status and forwards the previous one to RaiseStatusChanged.
		/// </summary>
		protected override void OnStatusChanged(object sender, EntityStatusChangedEventArgs args)
		{
			RILCommonDebug.DBG(@"OnStatusChanged " + Info.ID + @" " + (eHlxStatus) Info.wStatus);
			RaiseStatusChanged(args.PrevStatus);
		}
		/// <summary>
		/// Runs under objEnabledLock. Enabling opens the link and starts polling if the thread is
		/// not alive; otherwise the status becomes OutOfService. Disabling empties the buffer and
		/// the queue, taking the queue lock before the buffer lock, then reports counts, stops
		/// polling and closes the link.
		/// </summary>
		protected override void OnEnabledChanged(object sender, EventArgs args)
		{
			lock (objEnabledLock)
			{
				if (Info.bEnabled)
				{
					if (OpenConnection() && !trdPooling.IsAlive)
					{
						StartPooling();
					}
					else
					{
						SetStatus(eHlxStatus.OutOfService);
					}
				}
				else
				{
					SetStatus(eHlxStatus.Disabled);
					lock (objQueueLock)
					{
						lock (objBufferLock)
						{
							lstBufferMessages.Clear();
						}
						lstMessages.Clear();
					}
					RaiseDownloadStatusChanged();
					StopPooling(false);
					CloseConnection();
				}
				base.OnEnabledChanged(sender, args);
			}
		}
		/// <summary>
		/// Recounts from scratch over non-polling messages, moving buffered messages into the queue
		/// first. A plain message counts 1, and a linked message adds its MessageNumber. For
		/// example, one plain message plus a linked message with MessageNumber 20 gives 21. Returns
		/// true only when DownloadsNum changed.
		/// </summary>
		private bool CalculateMessages()
		{
			var oldDownloadsNum = DownloadsNum;
			UpgradeMessages = 0;
			TotalUpgradeMessages = 0;
			DownloadsNum = 0;
			lock (objQueueLock)
			{
				MoveFromBufferToQueue();
				foreach (BaseHlxMessage msg in lstMessages.Where(msg => !msg.Pooling))
				{
					if (msg is HlxLinkedMessage)
					{
						DownloadsNum += ((HlxLinkedMessage)msg).MessageNumber;
						if (msg is FullFirmwareUpgradeMessage)
						{
							TotalUpgradeMessages += ((FullFirmwareUpgradeMessage) msg).TotalMessageCount;
							UpgradeMessages += ((FullFirmwareUpgradeMessage) msg).MessageNumber;
						}
					}
					else
					{
						DownloadsNum++;
					}
				}
			}
			var b = oldDownloadsNum != DownloadsNum;
			return b;
		}
		/// <summary>
		/// WrongVersion is sticky here, and status changes are raised only when the value actually
		/// differs.
		/// </summary>
		private void SetStatus(eHlxStatus status)
		{
			if (Info.wStatus == (byte) eHlxStatus.WrongVersion)
			{
				return;
			}
			byte prev = Info.wStatus;
			Info.wStatus = (byte) status;
			if (prev != Info.wStatus) OnStatusChanged(Info, new EntityStatusChangedEventArgs(prev));
		}
		#region Links

		/// <summary>
		/// Inserts a new link, or replaces the stored one with the same ID.
		/// </summary>
		internal void AddLink(HLXACLinkInfo link)
		{
			if (!dctLinks.ContainsKey(link.ID))
			{
				dctLinks.Add(link.ID, link);
			}
			else
			{
				dctLinks[link.ID] = link;
			}
		}

		internal void AddLinks(IEnumerable<HLXACLinkInfo> links)
		{
			// A null sequence is ignored.
			if (links == null) return;
			foreach (var link in links)
			{
				AddLink(link);
			}
		}

		internal void DeleteLink(int id)
		{
			// Deleting an unknown ID does nothing.
			if (dctLinks.ContainsKey(id))
			{
				dctLinks.Remove(id);
			}
		}

		#endregion
	}
}
