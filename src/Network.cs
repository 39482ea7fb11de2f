/*
 * Drives one access-control network: it keeps the panels that sit on it, turns server requests
 * into protocol messages, and runs a pooling thread that sends them over an Ethernet socket, a
 * serial port or a dial-up modem and parses each reply. Panel inserts, updates and deletes that
 * come from other threads are first queued in lstPanelBuffer. MoveFromBuffer applies them, and the
 * public entry points and the pooling sweep call it before they look up dctPanels. Pooling opens
 * the link and, on modem networks, carries out the Connect or Initialize command stored by
 * SetModemCommand. It then loops: network-level queued messages go first, and otherwise each panel
 * in turn is sent its next queued message or an event request. Replies reach Received, which
 * checks the header against msgLastCommand, updates panel state and raises result events. Modem
 * dialogue swaps the read handler to OnModemDataRead for a while, so that text answers are matched
 * instead of protocol frames.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Network implementation on top of AcNetworkBase. Members used here but not declared here,
    /// such as conConnection, lstMessages, objQueueLock, objDictonaryLock, arePooling, areAnswer
    /// and trdPooling, come from the base. This class adds the panel bookkeeping, the reply parsing
    /// and the modem control.
    /// </summary>
    internal sealed class Network : AcNetworkBase<BaseAcProtocolMessage, NetworkInfo, Panel, PanelInfo, ByteBuffer>
    {
        #region Constants
        /// <summary>
        /// The same text as the suffix that VERSION_CONTROL requires. It is internal so that other
        /// code in the assembly can read it.
        /// </summary>
        internal const string FIRMWARE_VERSION = "04_05";
        /// <summary>
        /// Regex applied to the firmware string in a firmware-version reply. It requires "ac", then
        /// one of 22, 21, 52 or 42, then "5", then "IPv" or "v", then this version. For example
        /// "ac215IPv04_05" and "ac425v04_05" match. The pattern has no anchors, so the text may
        /// appear anywhere in the trimmed string.
        /// </summary>
        private const string VERSION_CONTROL = "ac(22|21|52|42)5(IPv|v)04_05";
        /// <summary>
        /// Regex for the bootloader string, used unless DisableBootCheck is set. Alternation has
        /// the lowest precedence, so the pattern matches either "btl_ac" followed by one of the
        /// three listed suffixes, or the text "04" anywhere in the string.
        /// </summary>
        private const string BOOTLOADER_CONTROL = @"btl_ac(225v_01|425v_02|215IPv3_00)|04";
        /// <summary>
        /// Bootloader text given to a panel whose reply is recognised as an old format, either by
        /// OLD_BOOTLOADERS or by the byte test in the firmware-version branch of Received.
        /// </summary>
        private const string DEFAULT_BOOTLOADER = "04";
        /// <summary>
        /// Number of consecutive quiet pooling sweeps after which a modem network set to wModDisc
        /// == 1 hangs up.
        /// </summary>
        private const int DISC_AFTER_LOOPS = 5;
        /// <summary>
        /// Strings sent to or expected from the modem. Commands end in "\n\r". Answers are matched
        /// case-insensitively as substrings of the accumulated modem text, so "CONN" also matches
        /// inside "CONNECT".
        /// </summary>
        private const string MODEM_ATH = "ATH\n\r";
        private const string MODEM_CONNECT = "CONNECT";
        private const string MODEM_CONN = "CONN";
        /// <summary>
        /// Escape sequence that asks a modem in data mode to return to command mode. ConnectModem
        /// and DisconnectModem send it and then ignore the result.
        /// </summary>
        private const string MODEM_REQUEST = "+++";
        private const string MODEM_OK = "OK";
        private const string MODEM_NO_CARRIER = "NO CARRIER";
        private const string MODEM_AT = "AT\n\r";
        /// <summary>
        /// Prefix of the register command built in InitalizeModem. The retry value from the network
        /// info and MODEM_WZ are appended, so a value of 3 gives "ATS0=3&amp;WZ\n\r".
        /// </summary>
        private const string MODEM_ATS0 = "ATS0=";
        private const string MODEM_WZ = "&WZ\n\r";

        /// <summary>
        /// Four byte patterns that are compared with the 8- or 16-byte bootloader field of a
        /// firmware-version reply. A match marks the panel as old, gives it DEFAULT_BOOTLOADER and
        /// accepts its version without the regex check.
        /// </summary>
        private static readonly byte[][] OLD_BOOTLOADERS =
                    new[]
                        {
                            new byte[] {0xE4, 0xF5, 11, 0x74, 0x99, 0x25, 11, 0xF5, 0x82, 0xE4, 0x34, 0, 0xF5, 0x83, 0x74, 0xFF},
                            new byte[] {0, 0, 0, 0, 0, 0, 0x30, 0x34},
                            new byte[] {0x43, 50, 0x31, 0x35, 0x31, 0x33, 0x30, 0x34},
                            new byte[] {0x43, 50, 0x32, 0x35, 0x31, 0x33, 0x30, 0x34}
                        };
        #endregion

        #region Fields
        /// <summary>
        /// Panels of this network, keyed by hardware id (IdHardware), which is also the id carried
        /// in message headers. DoInsertPanel and DoDeletePanel change it under objDictonaryLock,
        /// and the pooling sweep copies its values under the same lock.
        /// </summary>
        private readonly Dictionary<int, Panel> dctPanels;
        /// <summary>
        /// Guards lstPanelBuffer. MoveFromBuffer applies the whole list while holding it, so an
        /// insert, update or delete queued by another thread waits until the current batch is done.
        /// </summary>
        private readonly object objPanelBufferLock = new object();
        /// <summary>
        /// Number of pooling iterations that a non-modem network skips before it tries to
        /// reconnect. OpenConnection sets it to SKIP after every third failed attempt, and Pooling
        /// counts it down.
        /// </summary>
        private int iSkip;
        /// <summary>
        /// Count of failed connection attempts. It wraps back to 1 at int.MaxValue, and
        /// OnEnabledChanged is the only place that sets it to zero.
        /// </summary>
        private int iTimeouts;
        /// <summary>
        /// Answers that end the current SendModem wait. It is set before each modem command and
        /// read by OnModemDataRead.
        /// </summary>
        private string[] strModemAnswers;
        /// <summary>
        /// Panel inserts, updates and deletes waiting to be applied to dctPanels by MoveFromBuffer,
        /// in the order they were queued.
        /// </summary>
        private readonly List<PanelMessage> lstPanelBuffer;
        /// <summary>
        /// Time of the last hang-up, stamped by DisconnectModem. It is passed to TimezoneChecker
        /// together with the network time zone when deciding whether to dial or to hang up.
        /// </summary>
        private DateTime dLastModemDisconnect;
        /// <summary>
        /// Pending modem command. SetModemCommand writes it and the pooling thread reads and resets
        /// it to Nothing. Both happen under objModemLock.
        /// </summary>
        private ModemCommand mcmCommand = ModemCommand.Nothing;
        private readonly object objModemLock = new object();
        /// <summary>
        /// Collects text from the modem across reads until one of strModemAnswers appears in it. It
        /// is cleared before each modem dialogue and after each match.
        /// </summary>
        private readonly ByteBuffer bufModem;
        private readonly UTF8Encoding encUtf8 = new UTF8Encoding();

        #endregion

        #region Events
        /// <summary>
        /// Raised with each stage of modem dialling, hang-up and initialisation, including failures
        /// reported by BeforeThreadStop.
        /// </summary>
        public event EventHandler<ModemCommandEventArgs> ModemCommandEvent;
        /// <summary>
        /// Raised when a panel returns its password. The sender is the panel, not the network.
        /// </summary>
        public event EventHandler<PanelPasswordEventArgs> PanelPassword;
        #endregion

        #region Actors
        /// <summary>
        /// Info must be assigned before ReadIniSettings, which reads Info.wStatus, and before the
        /// name is built from Info.ID. Any exception is only logged, so a failed construction
        /// leaves an object whose later fields may be unset.
        /// </summary>
        internal Network(NetworkInfo ni)
        {
            try
            {
                bufModem = new ByteBuffer();
                dctPanels = new Dictionary<int, Panel>();
                lstPanelBuffer = new List<PanelMessage>();
                Info = ni;
                ReadIniSettings();
                strNetworkName = "Network" + Info.ID;
                CreatePoolingThread();
                // Timer bound to OnTick but given no due time here, so it does not fire until it
                // is changed elsewhere.
                tmrPoolingLoop = new Timer(OnTick);
                if(IsModemNetwork)
                {
                    // Only modem networks dial on a schedule. OnChangingInfo moves this
                    // subscription when the network type changes between modem and non-modem.
                    MainEngine.Instance.TimerTick += OnMainTimerTick;
                }
            }
            catch(Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Scheduled dial check run on each main engine tick. It only stores a Connect command;
        /// SetModemCommand starts the pooling thread if it is not running, and that thread does the
        /// dialling.
        /// </summary>
        internal void OnMainTimerTick(object sender, EventArgs args)
        {
            // Dials only while the network is enabled, is a modem network, is not connected, and
            // TimezoneChecker reports the network's configured time zone as current relative to
            // the last hang-up.
            if(Enabled && IsModemNetwork && !Connected && 
                TimezoneChecker.Instance.IsTimezoneNow(itInfo.wTimeZone, dLastModemDisconnect, true))
            {
                SetModemCommand(ModemCommand.Connect);
            }
        }
        /// <summary>
        /// On a connected modem network the line is hung up before the base stops the network, so
        /// that the modem is not left in a call.
        /// </summary>
        public override void StopNetwork()
        {
            if (Connected && IsModemNetwork)
            {
                DisconnectModem();
            }
            base.StopNetwork();
        }
        /// <summary>
        /// Reloads INI switches on top of the base settings. The fast-download switch is compared
        /// with its previous value, so SetFastDownload(false) is called only on a change from on to
        /// off. Turning it on takes no extra action here.
        /// </summary>
        public override void ReadIniSettings()
        {
            try
            {
                base.ReadIniSettings();

                bDisableBootCheck = IniFile.GetValue("DisableBootCheck", "0") == "1";
                bool enableFast = bEnableFastDownload;
                bEnableFastDownload = IniFile.GetValue("EnableFastDownload", "1") == "1";
                if (enableFast && !bEnableFastDownload)
                {
                    SetFastDownload(false);
                }
                bLowerPriorityProblenNetworks = IniFile.GetValue("LowerPriorityProblenNetworks", "0") == "1";
                // With LowerPriorityProblenNetworks set, the thread of a network that is not
                // connected runs at BelowNormal. A connected network, or one with the switch off,
                // runs at Normal.
                SetThreadPriority(bLowerPriorityProblenNetworks && Info.wStatus != (byte)eNetworkStatus.Network_connected
                    ? ThreadPriority.BelowNormal
                                      : ThreadPriority.Normal);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Applies any queued change for this id first, so that a panel inserted moments ago can
        /// already be found. Returns null when the panel is unknown or the lookup throws.
        /// </summary>
        public override IPanel this[int id]
        {
            get
            {
                try
                {
                    MoveFromBuffer(id);
                    return dctPanels.ContainsKey(id) ? dctPanels[id] : null;
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns a copy taken with ToArray, so callers can enumerate it while the dictionary
        /// changes.
        /// </summary>
        public override IEnumerable<IPanel> Panels
        {
            get { return dctPanels.Values.ToArray(); }
        }

        /// <summary>
        /// Exposes the firmware regex so other code can validate version strings the same way
        /// Received does.
        /// </summary>
        public static string VersionControl
        {
            get { return VERSION_CONTROL; }
        }

        /// <summary>
        /// When true, the automatic hang-up at the end of a pooling sweep is suppressed.
        /// BeforeThreadStop, OnEnabledChanged and OnChangingInfo clear it.
        /// </summary>
        internal bool ManualModem { private get; set; }
        
        /// <summary>
        /// While true, the pooling loop probes panel ids 1 to 32, and firmware-version replies are
        /// reported through RaisePanelDetected instead of updating known panels. It also drives
        /// FastCommand.
        /// </summary>
        internal bool DetectPanels { get; set; }

        /// <summary>
        /// The last camera list given to UpdateCameras. It is null until the first call.
        /// </summary>
        internal CameraViTraxInfo[] Cameras { get; private set; }

        /// <summary>
        /// True while panels are being detected. GetRetries then sends firmware requests only once,
        /// so the probe of 64 addresses does not wait through retries on empty ones.
        /// </summary>
        protected override bool FastCommand
        {
            get { return DetectPanels; }
        }
        public bool IsModemNetwork
        {
            get { return itInfo.IsModemNetwork; }
        }
        #endregion

        #region Server Methods
        /// <summary>
        /// Rebuilds the panel set from a full list and writes dctPanels directly, without the
        /// buffer. Each panel goes through CorrectPanelInfo and DoInsertPanel and is then given the
        /// links whose IdPanel matches its database ID and that have bGlobalOutput set. The links
        /// are stored on the panel found under its hardware id.
        /// </summary>
        internal void UpdatePanels(IEnumerable<PanelInfo> pnls, LinksPanelInfo[] links)
        {
            try
            {
                dctPanels.Clear();
                foreach (PanelInfo pi in pnls)
                {
                    // A separate local is captured by the Where lambda so that each iteration
                    // filters on its own panel.
                    PanelInfo pi1 = pi;
                    CorrectPanelInfo(pi1);
                    DoInsertPanel(pi1);
                    foreach (LinksPanelInfo link in links.Where(link => link.IdPanel == pi1.ID && link.bGlobalOutput))
                    {
                        dctPanels[pi1.IdHardware].GlobalLinks.Add(link.ID, link);
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        /// <summary>
        /// A BasePanelInfo that is not a PanelInfo becomes null through the cast, and the private
        /// UpdatePanel then returns without queuing anything.
        /// </summary>
        public override void UpdatePanel(BasePanelInfo info)
        {
            UpdatePanel(info as PanelInfo);
        }
        /// <summary>
        /// Queues one message for its panel and returns true only when the panel accepted it. A
        /// disabled network rejects everything. For an unknown panel the result is always false,
        /// even when the message is kept in the buffer for later.
        /// </summary>
        public override bool AddMessage(BaseAcProtocolMessage msg)
        {
            try
            {
                if (!Enabled)
                {
                    return false;
                }
                MoveFromBuffer(msg.PanelId);
                if (dctPanels.ContainsKey(msg.PanelId))
                {
                    Panel panel = dctPanels[msg.PanelId];
                    // A firmware programming message clears the panel queue, empties the firmware
                    // text, switches the panel to programming status and enables it. Without the
                    // enable, the check below would reject the later steps of the upgrade on a
                    // disabled panel.
                    if (msg is FirmwareProgrammingMessage)
                    {
                        panel.Clear(true);
                        panel.Info.tFirmware = "";
                        panel.Info.wStatus = (byte)ePanelStatus.Panel_firmware_programming;
                        panel.Info.bEnabled = true;
                    }
                    else if (!panel.Info.bEnabled && !(msg is RequestFirmwareMessage || msg is InitPanelMessage))
                    {
                        return false;
                    }
                    panel.Push(msg);
                    return true;
                }
                else //Panel not found in server's list.
                {
                    //First save to buffer to let fetch cycle to accept messages
                    if (msg.PanelId == 255 || msg is RequestFirmwareMessage)
                    {
                        AddMessageToBuffer(msg);
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return false;
            }
        }
        /// <summary>
        /// CreateMessage finds the panel by database ID rather than hardware id, so the entire
        /// buffer is applied first instead of only the entries for one id. A null message, when
        /// there is no panel or no supported command, gives false.
        /// </summary>
        public override bool AddMessage(DownloadInfo dwn)
        {
            MoveFromBuffer();
            BaseAcProtocolMessage msg = CreateMessage(dwn);
            return msg != null && AddMessage(msg);
        }
        /// <summary>
        /// Bulk version of AddMessage. Messages are grouped by panel id, and the returned array is
        /// what remains of the input. Messages dropped by the enabled filter stay in the result.
        /// Every other message of a group is removed from it, whether it was pushed, buffered or
        /// ignored. An exception returns the full input.
        /// </summary>
        public override BaseAcProtocolMessage[] AddMessages(BaseAcProtocolMessage[] msgs)
        {
            BaseAcProtocolMessage[] result = msgs;
            try
            {
                if (!Enabled)
                {
                    return result;
                }
                foreach (var pnlmsgs in msgs.GroupBy(msg => msg.PanelId))
                {
                    MoveFromBuffer(pnlmsgs.Key);
                    var pm = pnlmsgs.ToArray();
                    if (dctPanels.ContainsKey(pnlmsgs.Key))
                    {
                        Panel panel = dctPanels[pnlmsgs.Key];
                        // The same firmware programming handling as in AddMessage. It runs before
                        // the enabled filter so that the filter sees the panel already enabled.
                        if (pm.Any(msg => msg is FirmwareProgrammingMessage))
                        {
                            panel.Clear(true);
                            panel.Info.tFirmware = "";
                            panel.Info.wStatus = (byte)ePanelStatus.Panel_firmware_programming;
                            panel.Info.bEnabled = true;
                        }
                        if (!panel.Info.bEnabled)
                        {
                            // For a disabled panel only firmware requests, init-panel and firmware
                            // programming messages survive. For example, three time updates and
                            // one firmware request leave one message to push.
                            pm = pm.Where(msg => msg is RequestFirmwareMessage || msg is InitPanelMessage || msg is FirmwareProgrammingMessage).ToArray();
                        }
                        if (pm.Length > 0)
                        {
                            panel.MassPush(pm);
                        }
                    }
                    else
                    {
                        //First save to buffer to let fetch cycle to accept messages
                        if (pnlmsgs.Key == 255 || pnlmsgs.All(msg => msg is RequestFirmwareMessage))
                        {
                            AddMessagesToBuffer(pm);
                        }    
                    }
                    // Except removes the messages of pm by equality. The input is never changed,
                    // and each group shrinks the result further.
                    result = result.Except(pm).ToArray();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                result = msgs;
            }
            return result;
        }
        /// <summary>
        /// Converts each download to a message and drops those CreateMessage could not build. It
        /// returns true only when AddMessages leaves nothing behind, so a dropped download does not
        /// make the result false.
        /// </summary>
        public override bool AddMessages(DownloadInfo[] dwns)
        {
            MoveFromBuffer();
            BaseAcProtocolMessage[] msgs = dwns.Select(dwn => CreateMessage(dwn)).Where(msg => msg != null).ToArray();
            return AddMessages(msgs).Length == 0;
        }
        /// <summary>
        /// Builds a firmware request with the two-door or single-door type chosen by isdouble and
        /// passes it to AddMessage. The false arguments mark it as not saving counters and not
        /// following an upgrade.
        /// </summary>
        public override bool AddFirmwareRequest(int pnlid, bool isdouble)
        {
            MoveFromBuffer();
            return AddMessage(new RequestFirmwareMessage(0, Info.ID, pnlid, false, false)
            {
                PanelType = isdouble ? Messages.Protocol.PanelType.TwoDoors : Messages.Protocol.PanelType.SingleDoor
            });
        }
        /// <summary>
        /// Sends the full or not-full area state for up to eight readers. Entry j is true when the
        /// area lists the panel's j-th reader as a non-exit reader. For a panel with two readers
        /// where the area holds reader 0 as an entry reader, the flags are true, false and then six
        /// false values.
        /// </summary>
        public override bool AddFullAreaMessage(int pnlid, byte subgrp, bool full, AccAreaInfo acc)
        {
            MoveFromBuffer();
            var readers = new bool[8];
            IPanel pnl = this[pnlid];
            if (pnl == null)
            {
                return false;
            }
            for (int j = 0; j < pnl.Readers.Length; j++)
            {
                int j1 = j;
                readers[j] = acc.AreaReaders.Any(r => r.IdReader == pnl.Readers[j1].ID && !r.bExit);
            }
            return AddMessage(new FullAreaMessage(0, Info.ID, pnlid, subgrp, readers, full));
        }
        /// <summary>
        /// Maps a manual operation to its message type. An unsupported ManualType returns false
        /// without queuing anything.
        /// </summary>
        public override bool AddManualOperation(ManualOperaionInfo manual, int pnlid)
        {
            MoveFromBuffer();
            BaseAcProtocolMessage msg;
            switch (manual.ManualType)
            {
                case eManual.Input:
                    msg = new InputManualMessage(0, Info.ID, pnlid, manual);
                    break;
                case eManual.Output:
                    msg = new OutputManualMessage(0, Info.ID, pnlid, manual);
                    break;
                case eManual.Reader:
                    msg = new ReaderManualMessage(0, Info.ID, pnlid, manual);
                    break;
                case eManual.Sounder:
                    msg = new SounderManualMessage(0, Info.ID, pnlid, manual);
                    break;
                case eManual.Antipassback:
                    // Forgiving antipassback uses only the first id in arrId, together with the
                    // type and user slot.
                    msg = new ForgiveAntipassbackMessage(0, Info.ID, pnlid, manual.iType, manual.arrId[0], manual.iUserSlot);
                    break;
                default:
                    return false;
            }
            return AddMessage(msg);
        }
        /// <summary>
        /// Queues a user-status request. savetodb is carried on the message and returned with the
        /// answer by RaiseAnswerUsersStatus.
        /// </summary>
        public override bool AddRequestUserStatus(int pnlid, int[] usrs, bool savetodb)
        {
            MoveFromBuffer(pnlid);
            return AddMessage(new RequestUsersStatusMessage(0, Info.ID, pnlid, usrs, savetodb));
        }
        /// <summary>
        /// Returns false for an unknown hardware id. The time offset is the panel's own
        /// lTimespanTicks without the network daylight offset that UpdateTimeDate adds.
        /// </summary>
        public override bool AddUpdateTime(int pnlid, bool automatic)
        {
            MoveFromBuffer(pnlid);
            return
                dctPanels.ContainsKey(pnlid) &&
                AddMessage(new UpdateTimeDateMessage(0, Info.ID, pnlid, new TimeSpan(dctPanels[pnlid].Info.lTimespanTicks), automatic));
        }
        public override bool AddRequestTime(int pnlid)
        {
            MoveFromBuffer(pnlid);
            return AddMessage(new RequestTimeDateMessage(0, Info.ID, pnlid));
        }
        public override bool AddFirmwareUpgrade(int pnlid, string firmware)
        {
            MoveFromBuffer(pnlid);
            return AddMessage(new FirmwareProgrammingMessage(0, Info.ID, pnlid, firmware));
        }
        /// <summary>
        /// Hands global antipassback data to the panel. The next event request for that panel picks
        /// it up through PopGlobalAntipass. An unknown id is ignored.
        /// </summary>
        public override void AddGlobalAntipass(GlobalAntipUserSlotInfo info)
        {
            try
            {
                MoveFromBuffer(info.PanelIdHardware);
                if (dctPanels.ContainsKey(info.PanelIdHardware))
                {
                    dctPanels[info.PanelIdHardware].PushGlobalAntipass(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        /// <summary>
        /// Only queues the insert, so a caller on any thread never touches dctPanels. The panel
        /// appears once MoveFromBuffer runs; getcounters decides whether InitPanel is called then.
        /// </summary>
        internal void InsertPanel(PanelInfo pnl, bool getcounters)
        {
            try
            {
                lock (objPanelBufferLock)
                {
                    RILCommonDebug.DBG("InsertPanel " + Standards.ToString(pnl), false);
                    lstPanelBuffer.Add(new InsertPanelMessage(pnl, getcounters));
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        /// <summary>
        /// Creates and registers a panel unless its hardware id is already present, in which case
        /// the call does nothing. Its status is set and its events are hooked before it is added to
        /// dctPanels, so the pooling sweep never sees a half-prepared panel.
        /// </summary>
        private void DoInsertPanel(PanelInfo pi, bool getcounters = false)
        {
            try
            {
                if (!dctPanels.ContainsKey(pi.IdHardware))
                {
                    Panel pnl = new Panel(pi, () => itInfo);
                    lock(pnl.PanelLock)
                    {
                        // A panel stored with programming status comes back as firmware upgrade
                        // and disabled. The status-changed event still reports the programming
                        // status as the previous value.
                        if (pnl.Info.wStatus == (byte)ePanelStatus.Panel_firmware_programming)
                        {
                            pnl.Info.wStatus = (byte)ePanelStatus.Panel_firmware_upgrade;
                            pnl.Info.bEnabled = false;
                            OnPanelStatusChanged(pnl, new EntityStatusChangedEventArgs((byte)ePanelStatus.Panel_firmware_programming));
                        }
                        pnl.PanelFailed += OnPanelFailed;
                        pnl.PanelFailCanceled += OnPanelFailCanceled;
                        pnl.StatusChanged += OnPanelStatusChanged;
                        pnl.DownloadStatusChanged += OnDownloadStatusChanged;
                        pnl.EnabledChanged += OnPanelEnabledChanged;
                        // A disabled panel always starts as unknown. An enabled one gets its
                        // status from GetPanelStatus when it can pool or when its status is
                        // unknown. Otherwise it changes only when GetPanelStatus reports
                        // down-redundant.
                        if (!pnl.Info.bEnabled)
                        {
                            pnl.Info.wStatus = (byte)ePanelStatus.Panel_unknown;
                        }
                        else
                        {
                            if (pnl.CanPooling || pnl.Info.wStatus == (byte)ePanelStatus.Panel_unknown)
                            {
                                pnl.Info.wStatus = GetPanelStatus(pnl.Info, false);
                            }
                            else if(GetPanelStatus(pnl.Info, false) == (byte)ePanelStatus.Panel_down_redundant)
                            {
                                pnl.Info.wStatus = (byte)ePanelStatus.Panel_down_redundant;
                            }
                            if (getcounters)
                            {
                                InitPanel(pnl);
                            }
                            CheckPanelStatuses();
                        }
                    }
                    // The dictionary lock is taken after the panel lock has been released, so the
                    // two locks are never held together here.
                    lock (objDictonaryLock)
                    {
                        dctPanels.Add(pi.IdHardware, pnl);
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Queues the removal. The panel stays in dctPanels until MoveFromBuffer runs.
        /// </summary>
        internal void DeletePanel(int id)
        {
            try
            {
                lock (objPanelBufferLock)
                {
                    RILCommonDebug.DBG("DeletePanel " + id, false);
                    lstPanelBuffer.Add(new DeletePanelMessage(id));
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        /// <summary>
        /// Detaches every handler that DoInsertPanel attached and sets Removed under the panel
        /// lock, which is the lock the pooling sweep holds while using a panel. It then drops the
        /// panel and recomputes the network status. An unknown id does nothing.
        /// </summary>
        private void DoDeletePanel(int id)
        {
            try
            {
                lock (objDictonaryLock)
                {
                    if (dctPanels.ContainsKey(id))
                    {
                        Panel pnl = dctPanels[id];
                        lock(pnl.PanelLock)
                        {
                            pnl.PanelFailed -= OnPanelFailed;
                            pnl.PanelFailCanceled -= OnPanelFailCanceled;
                            pnl.DownloadStatusChanged -= OnDownloadStatusChanged;
                            pnl.StatusChanged -= OnPanelStatusChanged;
                            pnl.EnabledChanged -= OnPanelEnabledChanged;
                            pnl.Removed = true;
                        }
                        dctPanels.Remove(id);
                        CheckPanelStatuses();
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        /// <summary>
        /// Queues an update. A null info is ignored.
        /// </summary>
        private void UpdatePanel(PanelInfo info)
        {
            try
            {
                if (info == null)
                {
                    return;
                }
                lock (objPanelBufferLock)
                {
                    RILCommonDebug.DBG("UpdatePanel " + Standards.ToString(info), false);
                    lstPanelBuffer.Add(new UpdatePanelMessage(info) { });
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        /// <summary>
        /// Replaces a known panel's info but keeps its iEventNum and iFullUploadNum, so a record
        /// from the server does not reset the event position learned from the hardware. An unknown
        /// id is inserted instead.
        /// </summary>
        private void DoUpdatePanel(PanelInfo info)
        {
            CorrectPanelInfo(info);
            if(dctPanels.ContainsKey(info.IdHardware))
            {
                Panel pnl = dctPanels[info.IdHardware];
                int evtnum, fullnum;
                lock(pnl.PanelLock)
                {
                    evtnum = pnl.Info.iEventNum;
                    fullnum = pnl.Info.iFullUploadNum;
                    pnl.Info = info;
                    pnl.Info.iEventNum = evtnum;
                    pnl.Info.iFullUploadNum = fullnum;
                }
            }
            else
            {
                DoInsertPanel(info);
            }
            CheckPanelStatuses();
        }
        /// <summary>
        /// The command is stored under objModemLock and only the pooling thread acts on it. Connect
        /// and Initialize are carried out before the link loop starts, so they start the thread if
        /// it is not alive. Disconnect is picked up by a thread that is already inside its inner
        /// loop.
        /// </summary>
        internal void SetModemCommand(ModemCommand cmd)
        {
            lock (objModemLock)
            {
                mcmCommand = cmd;
            }
            switch (cmd)
            {
                case ModemCommand.Initialize:
                case ModemCommand.Connect:
                    if (!trdPooling.IsAlive)
                    {
                        StartPooling();
                    }
                    break;
            }
        }
        /// <summary>
        /// Replaces the camera list and keeps the recording flag for any camera whose ID was
        /// recording in the previous list. For example, if camera 4 was recording and the new list
        /// contains ID 4 again, it stays marked as recording. Each panel's HasCamera is true
        /// whenever the list is non-empty, and clearing the list stops both recording flags.
        /// </summary>
        internal void UpdateCameras(CameraViTraxInfo[] cameras)
        {
            try
            {
                MoveFromBuffer();
                var lstRecord = new List<int>();
                if (Cameras != null)
                {
                    lstRecord.AddRange(Cameras.Where(cam => cam.bRecordStatus).Select(cam => cam.ID));
                }
                Cameras = cameras;
                foreach (var cam in Cameras.Where(cam => lstRecord.Any(id => id == cam.ID)))
                {
                    cam.bRecordStatus = true;
                }
                foreach (Panel pnl in dctPanels.Values)
                {
                    pnl.HasCamera = Cameras.Length > 0;
                    if (!pnl.HasCamera)
                    {
                        pnl.CameraARecordingNow = false;
                        pnl.CameraBRecordingNow = false;
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        /// <summary>
        /// Pushes a time update to every enabled, connected panel that is not recording on either
        /// camera. The offset is the panel's lTimespanTicks plus the network daylight offset, or
        /// plus zero when there is none. dLastTimeUpdate is stamped even when no panel qualified.
        /// </summary>
        public override void UpdateTimeDate()
        {
            try
            {
                TimeSpan daylight;
                lock (objDictonaryLock)
                {
                    daylight = Info.NetworkDaylight == null ? new TimeSpan() : Info.NetworkDaylight.GetTimespan();
                    foreach (Panel pnl in dctPanels.Values.Where(pnl => pnl.Info.bEnabled && pnl.Info.wStatus == (byte)ePanelStatus.Panel_connected && !pnl.CameraARecordingNow && !pnl.CameraBRecordingNow))
                    {
                        pnl.Push(new UpdateTimeDateMessage(0, Info.ID, pnl.Info.IdHardware, new TimeSpan(pnl.Info.lTimespanTicks).Add(daylight), true));
                    }
                }
                dLastTimeUpdate = DateTime.Now;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Body of the pooling thread. The outer loop gets a connection: a modem network carries
        /// out one Connect or Initialize command, and any other network retries OpenConnection with
        /// iSkip back-off. The inner loop waits on arePooling before each pass, handles
        /// disconnects, panel detection and the periodic time update, then either sends one
        /// network-level queued message or makes one sweep over all panels. Leaving through return
        /// or break always goes through BeforeThreadStop first.
        /// </summary>
        protected override void Pooling()
        {
            List<Panel> lstPanels = new List<Panel>();
            int failloops = 0;
            UpdateTimeDate();
            while (true)
            {
                try
                {
                    if (!Enabled)
                    {
                        BeforeThreadStop(mcmCommand);
                        break;
                    }
                    // failloops counts passes without a connection. After more than 10 the network
                    // is marked down and detection stops. It is reset to zero whenever the inner
                    // loop finds the link connected.
                    if (!Connected)
                    {
                        failloops++;
                        if (IsModemNetwork)
                        {
                            ModemCommand cmd;
                            // Read and reset in one step under the lock, so a command stored by
                            // SetModemCommand is acted on exactly once.
                            lock (objModemLock)
                            {
                                cmd = mcmCommand;
                                mcmCommand = ModemCommand.Nothing;
                            }
                            // Without a Connect or Initialize command, or if the port cannot be
                            // opened, the thread stops. A modem network therefore runs the thread
                            // only for a requested dial or initialisation.
                            if ((cmd == ModemCommand.Connect || cmd == ModemCommand.Initialize) && OpenConnection())
                            {
                                switch (cmd)
                                {
                                    case ModemCommand.Connect:
                                        RaiseModemCommandEvent(eModemStatus.DialerModemConnecting);
                                        Info.wStatus = (byte)eNetworkStatus.Network_bussy;
                                        if (ConnectModem())
                                        {
                                            RaiseModemCommandEvent(eModemStatus.DialerModemConnected);
                                            Info.wStatus = (byte)eNetworkStatus.Network_connected;
                                        }
                                        else
                                        {
                                            RaiseModemCommandEvent(eModemStatus.DialerModemConnectFailed);
                                            // mcmCommand was reset to Nothing when it was read, so
                                            // BeforeThreadStop raises no second failure event
                                            // unless a new command arrived in the meantime.
                                            BeforeThreadStop(mcmCommand);
                                            return;
                                        }
                                        break;
                                    case ModemCommand.Initialize:
                                        RaiseModemCommandEvent(eModemStatus.InitModemInitializing);
                                        Info.wStatus = (byte)eNetworkStatus.Network_initializing;
                                        RaiseModemCommandEvent(InitalizeModem() ? eModemStatus.InitModemInitialized : eModemStatus.InitModemInitializeFailed);
                                        // Initialisation never keeps the line open. The thread
                                        // reports the result and stops, and a later Connect
                                        // command dials.
                                        BeforeThreadStop(mcmCommand);
                                        return;
                                }
                            }
                            else
                            {
                                BeforeThreadStop(cmd);
                                break;
                            }
                        }
                        else
                        {
                            // After repeated timeouts OpenConnection sets iSkip. Each skipped pass
                            // only waits on arePooling, so SKIP passes go by before the next
                            // connection attempt.
                            if (iSkip > 0)
                            {
                                iSkip--;
                                Thread.Sleep(0);
                                arePooling.WaitOne();
                                continue;
                            }
                            if (!OpenConnection())
                            {
                                RILCommonDebug.DBG("Network " + Info.ID + " connection failed", false);
                                // The network is reported down only after more than 10 failed
                                // passes. A short outage leaves the status that OpenConnection and
                                // SetNetworkDisconnected set.
                                if (failloops > 10)
                                {
                                    Info.wStatus = (byte)eNetworkStatus.NetWork_down;
                                    failloops = 0;
                                    DetectPanels = false;
                                }
                                Thread.Sleep(0);
                                arePooling.WaitOne();
                                continue;
                            }
                        }
                    }
                    // Counts consecutive sweeps in which every panel that answered reported no new
                    // events. It is reset on each new connection because it is declared outside
                    // the inner loop.
                    int usertimeoutscounter = 0;
                    while (true)
                    {
                        Thread.Sleep(0);
                        // Each pass waits on arePooling first, so the pace of the loop is set by
                        // whatever signals that event.
                        arePooling.WaitOne();
                        if (!Enabled)
                        {
                            BeforeThreadStop(mcmCommand);
                            return;
                        }
                        if (!Connected)
                        {
                            RILCommonDebug.DBG("Network " + Info.ID + " !connected", false);
                            if (failloops > 10)
                            {
                                Info.wStatus = (byte)eNetworkStatus.NetWork_down;
                                failloops = 0;
                                DetectPanels = false;
                            }
                            break;
                        }
                        else
                        {
                            // A connected link moves a failover or down status back to connected.
                            // Other statuses set by panel checks are left alone.
                            switch ((eNetworkStatus)Info.wStatus)
                            {
                                case eNetworkStatus.Network_failover_redundant:
                                case eNetworkStatus.NetWork_down:
                                    Info.wStatus = (byte)eNetworkStatus.Network_connected;
                                    break;
                            }
                        }
                        failloops = 0;
                        if (IsModemNetwork)
                        {
                            ModemCommand cmd;
                            lock (objModemLock)
                            {
                                cmd = mcmCommand;
                                mcmCommand = ModemCommand.Nothing;
                            }
                            // A Disconnect command is handled only here, once the link is up. The
                            // modem hangs up and the thread ends.
                            if (cmd == ModemCommand.Disconnect)
                            {
                                RaiseModemCommandEvent(eModemStatus.Disconnecting);
                                Info.wStatus = (byte)eNetworkStatus.Network_diconnected;
                                RaiseModemCommandEvent(DisconnectModem() ? eModemStatus.Disconnected : eModemStatus.DisconnectFailed);
                                BeforeThreadStop(cmd);
                                return;
                            }
                        }
                        // Probes ids 1 to 32 with a single-door and then a two-door firmware
                        // request each, up to 64 sends. Replies arrive in Received and are
                        // reported one by one through RaisePanelDetected. The final
                        // RaisePanelDetected(null) marks the end, but only when detection was not
                        // cancelled part way.
                        if (DetectPanels)
                        {
                            for (int j = 0; j < 32 && DetectPanels; j++)
                            {
                                for (int i = 0; i < 2 && DetectPanels; i++)
                                {
                                    BaseAcProtocolMessage msg = new RequestFirmwareMessage(0, Info.ID, j + 1, false, false);
                                    switch (i)
                                    {
                                        case 0:
                                            msg.PanelType = PanelType.SingleDoor;
                                            break;
                                        case 1:
                                            msg.PanelType = PanelType.TwoDoors;
                                            break;
                                    }
                                    SendMessage(msg);
                                }
                            }
                            if (DetectPanels)
                            {
                                RaisePanelDetected(null);
                                DetectPanels = false;
                            }
                        }
                        // Time updates are pushed once UPDATE_TIME_PERIOD has passed since the
                        // last one. Pushing only queues messages on panels, and the sweep sends
                        // them later.
                        if ((DateTime.Now - dLastTimeUpdate) > UPDATE_TIME_PERIOD)
                        {
                            UpdateTimeDate();
                        }
                        // Network-level messages take priority. While any are queued, no panel
                        // sweep runs, so event polling pauses until the queue is empty.
                        if (MessageCount > 0)
                        {
                            lock (objQueueLock)
                            {
                                MoveFromBufferToQueue();
                                // Buffered messages are moved into lstMessages first, and the head
                                // of the list is taken. A linked message is removed at once and
                                // its parts are sent in order until one fails. It is reported as
                                // finished with success only when no parts remain.
                                BaseAcProtocolMessage msg = lstMessages[0];
                                if (msg is LinkedMessage)
                                {
                                    lstMessages.RemoveAt(0);
                                    var linked = (LinkedMessage)msg;
                                    while((msg = linked.PopLinkedMessage()) != null)
                                    {
                                        if (!SendMessage(msg))
                                        {
                                            break;
                                        }
                                    }
                                    RaiseLinkedMessageFinished(!linked.HasMessages, linked, null);
                                }
                                else
                                {
                                    // A plain message is removed whether or not the send
                                    // succeeded, so it is tried only once by this loop.
                                    if (!SendMessage(msg))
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
                                    lock (objDictonaryLock)
                                    {
                                        // The panel set is copied under the dictionary lock, and
                                        // the sweep then works on the copy. A panel added or
                                        // removed during the sweep takes effect on the next pass.
                                        lstPanels.Clear();
                                        lstPanels.AddRange(dctPanels.Values);
                                    }
                                    MoveFromBuffer();
                                    bool usernochange = true;
                                    foreach (Panel pnl in lstPanels)
                                    {
                                        if (!Enabled)
                                        {
                                            BeforeThreadStop(mcmCommand);
                                            return;
                                        }
                                        lock (pnl.PanelLock)
                                        {
                                            // A panel for which Skip returns true gets no message
                                            // in this sweep. The continue statements below skip
                                            // the 5 ms pause that ends a normal panel visit.
                                            if (!pnl.Skip())
                                            {
                                                BaseAcProtocolMessage msg = pnl.Top();
                                                LinkedMessage linked = null;
                                                GlobalAntipUserSlotInfo[] ant = null;
                                                // When the panel has nothing queued, the sweep polls
                                                // it for events. The request carries its current
                                                // iEventNum and any pending global antipassback
                                                // records popped here.
                                                if (msg == null)//No messages in queue
                                                {
                                                    ant = pnl.PopGlobalAntipass();//Search for global antipassback info
                                                    msg = new RequestEventMessage(0, Info.ID, pnl.Info.IdHardware, pnl.Info.iEventNum, ant);
                                                }
                                                else if (msg is LinkedMessage)//Linked messages
                                                {
                                                    linked = (LinkedMessage)msg;
                                                    msg = linked.PopLinkedMessage();
                                                    if (msg == null)
                                                    {
                                                        RaiseLinkedMessageFinished(true, linked, pnl);
                                                        continue;//No linked messages, pop from panel queue
                                                    }
                                                }
                                                // The panel status decides what may be sent.
                                                // Disabled unknown panels and down, down-redundant
                                                // or firmware-upgrade panels accept only firmware
                                                // requests. Any other message stays at the head of
                                                // the queue and is tried again in a later sweep.
                                                switch ((ePanelStatus)pnl.Info.wStatus)
                                                {
                                                    case ePanelStatus.Panel_unknown:
                                                        {
                                                            if (!pnl.Info.bEnabled && !(msg is RequestFirmwareMessage))
                                                            {
                                                                continue;//Panel down allowed configuration only
                                                            }
                                                            break;
                                                        }
                                                    case ePanelStatus.Panel_not_initialazed:
                                                        {
                                                            // A panel that is not initialised gets only the
                                                            // parts of a linked InitPanelMessage. For any other
                                                            // message that is not an event request, WaitInit is
                                                            // consulted, and when it returns false the panel is
                                                            // marked down.
                                                            if (!(linked is InitPanelMessage))
                                                            {
                                                                if (!(msg is RequestEventMessage) && !pnl.WaitInit())
                                                                {
                                                                    pnl.Info.wStatus = (byte)ePanelStatus.Panel_down;
                                                                }
                                                                continue;
                                                            }
                                                            break;
                                                        }
                                                    case ePanelStatus.Panel_down_redundant:
                                                    case ePanelStatus.Panel_down:
                                                    case ePanelStatus.Panel_firmware_upgrade:
                                                        {
                                                            if (!(msg is RequestFirmwareMessage))
                                                            {
                                                                continue;
                                                            }
                                                            break;
                                                        }
                                                }
                                                // The header type is always taken from the panel,
                                                // overriding whatever type the message was created
                                                // with, because Received compares the reply's type
                                                // byte with it.
                                                msg.PanelType = pnl.Info.bDoublePanel ? PanelType.TwoDoors : PanelType.SingleDoor;
                                                pnl.NoEvents = false;
                                                if (msg is StartBootloaderProgramMessage)
                                                {
                                                    RaiseFirmwareProgrammingStatus(pnl, eDownloadFirmwareStatus.Started);
                                                }
                                                // Stored before sending so that code reacting to the
                                                // reply can see which message the panel was last
                                                // given.
                                                pnl.LastSentMessage = msg;
                                                // A failed plain message counts a timeout. An event
                                                // request hands its antipassback records back to the
                                                // panel, and any other message is deleted from the
                                                // panel queue rather than retried in a later sweep.
                                                // A failed part of a linked message ends the whole
                                                // linked message.
                                                if (!SendMessage(msg))
                                                {
                                                    if (linked == null)
                                                    {
                                                        try
                                                        {
                                                            // Timeouts restarts at 1 if the increment throws
                                                            // OverflowException.
                                                            pnl.Timeouts += 1;
                                                        }
                                                        catch (OverflowException)
                                                        {
                                                            pnl.Timeouts = 1;
                                                        }
                                                        if (msg is RequestEventMessage)//collect global antipassback
                                                        {
                                                            var globalAntipassUsers = msg.Infos.Cast<GlobalAntipUserSlotInfo>().ToArray();
                                                            if (globalAntipassUsers.Length > 0)
                                                            {
                                                                pnl.AddGlobalAntipass(globalAntipassUsers);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            pnl.Delete(msg);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The finish is reported as successful only when the
                                                        // linked message is a FirmwareProgrammingMessage
                                                        // whose MessageNumber is 0. Every other failure ends
                                                        // it as failed.
                                                        RaiseLinkedMessageFinished(linked is FirmwareProgrammingMessage && linked.MessageNumber == 0, linked, pnl);
                                                    }
                                                    // Records popped for this event request are pushed
                                                    // back, so a later request sends them again.
                                                    if (ant != null && ant.Length > 0)
                                                    {
                                                        pnl.PushGlobalAntipass(ant);
                                                    }
                                                }
                                                else
                                                {
                                                    // A successful reply resets the timeout count.
                                                    // usernochange stays true only while every panel
                                                    // that answered set NoEvents, which Received does
                                                    // for event replies that carry no new events.
                                                    pnl.Timeouts = 0;
                                                    usernochange = usernochange && pnl.NoEvents;
                                                    if (linked != null)
                                                    {
                                                        pnl.CalculateMessages();
                                                        OnDownloadStatusChanged(pnl, null);
                                                        // Received stores the panel's acknowledgement on the
                                                        // data block. A negative retry resends the block
                                                        // until MessageFailed reports the retries used up. A
                                                        // positive retry resends it at once. Old-build and
                                                        // not-applicable answers end the whole download as
                                                        // failed.
                                                        if (msg is DownloadDataBlockMessage)
                                                        {
                                                            RILCommonDebug.DBG(((DownloadDataBlockMessage)msg).Acknowlege.ToString(), false);
                                                            switch (((DownloadDataBlockMessage)msg).Acknowlege)
                                                            {
                                                                case eFirmwareAck.NegativeRetry:
                                                                    if (((DownloadDataBlockMessage)msg).MessageFailed())
                                                                    {
                                                                        RaiseLinkedMessageFinished(false, linked, pnl);
                                                                    }
                                                                    else
                                                                    {
                                                                        linked.PushToTopLinkedMessage(msg);
                                                                    }
                                                                    break;
                                                                case eFirmwareAck.PositiveRetry:
                                                                    linked.PushToTopLinkedMessage(msg);
                                                                    break;
                                                                case eFirmwareAck.OldBuild:
                                                                case eFirmwareAck.NotApplicable:
                                                                    RaiseLinkedMessageFinished(false, linked, pnl);
                                                                    break;
                                                            }
                                                        }
                                                        // The linked message is finished successfully once
                                                        // its last part has been acknowledged. This can come
                                                        // after a failure was already reported above for the
                                                        // same message.
                                                        if(!linked.HasMessages)
                                                        {
                                                            RaiseLinkedMessageFinished(true, linked, pnl);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A plain message that succeeded, including an event
                                                        // request, is removed from the panel queue.
                                                        pnl.Delete(msg);
                                                    }
                                                }
                                            }
                                        }
                                        // Short pause between panels, so one sweep over n panels
                                        // takes at least n × 5 ms plus the traffic.
                                        Thread.Sleep(5);
                                    }
                                    // For example, with DISC_AFTER_LOOPS at 5, five quiet sweeps
                                    // in a row reach the hang-up threshold. One sweep with events
                                    // resets the count to 0. The increment stops at int.MaxValue.
                                    if (usernochange)
                                    {
                                        if (usertimeoutscounter < int.MaxValue)
                                        {
                                            usertimeoutscounter++;
                                        }
                                    }
                                    else
                                    {
                                        usertimeoutscounter = 0;
                                    }
                                    // The automatic hang-up applies only to modem networks not
                                    // held open by ManualModem. With wModDisc 0 it happens once
                                    // the time zone is no longer current. With wModDisc 1 it
                                    // happens after DISC_AFTER_LOOPS quiet sweeps. Other wModDisc
                                    // values never trigger it.
                                    if (IsModemNetwork && !ManualModem && 
                                        ((itInfo.wModDisc == 0 && 
                                          !TimezoneChecker.Instance.IsTimezoneNow(itInfo.wTimeZone, dLastModemDisconnect, true)) ||
                                         (itInfo.wModDisc == 1 &&
                                          usertimeoutscounter >= DISC_AFTER_LOOPS)))
                                    {
                                        RaiseModemCommandEvent(eModemStatus.Disconnecting);
                                        Info.wStatus = (byte)eNetworkStatus.Network_diconnected;
                                        RaiseModemCommandEvent(DisconnectModem() ? eModemStatus.Disconnected : eModemStatus.DisconnectFailed);
                                        BeforeThreadStop(mcmCommand);
                                        return;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RILCommonDebug.ErrorLog(ex);
                                }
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
        /// <summary>
        /// Common exit path of the pooling thread. For a modem network the given command is
        /// reported as failed and the pending command is cleared. The link is then disconnected and
        /// the network status is updated by SetNetworkDisconnected. ManualModem is cleared in every
        /// case.
        /// </summary>
        private void BeforeThreadStop(ModemCommand mcm)
        {
            RILCommonDebug.DBG("Thread stop " + Info.ID, false);
            ManualModem = false;
            if (IsModemNetwork)
            {
                lock (objModemLock)
                {
                    switch (mcm)
                    {
                        case ModemCommand.Connect:
                            RaiseModemCommandEvent(eModemStatus.DialerModemConnectFailed);
                            break;
                        case ModemCommand.Disconnect:
                            RaiseModemCommandEvent(eModemStatus.DisconnectFailed);
                            break;
                        case ModemCommand.Initialize:
                            RaiseModemCommandEvent(eModemStatus.InitModemInitializeFailed);
                            break;
                    }
                    mcmCommand = ModemCommand.Nothing;
                }
            }
            if (conConnection != null)
            {
                conConnection.Disconnect();
            }
            SetNetworkDisconnected();
        }

        /// <summary>
        /// Replaces the current connection with a new socket or COM port built from the network
        /// info and connects it. The old connection's read handler is removed first, so replies
        /// never reach two handlers. Returns true only when the connect succeeds and Connected is
        /// true right after it.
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
                    if (conConnection != null)
                    {
                        conConnection.Disconnect();
                        conConnection.SockRead -= OnDataRead;
                    }
                    // Ethernet uses the four address bytes and the port with a 4096-byte buffer.
                    // Modem and serial networks share the COM port path. Any other type gives
                    // false.
                    switch (itInfo.wType)
                    {
                        case eNetworkType.Ethernet:
                            byte[] arr = new[] { Info.wIp1, Info.wIp2, Info.wIp3, Info.wIp4 };
                            conConnection = new Winsock(arr, Info.iPort, 4096);
                            break;
                        case eNetworkType.Modem:
                        case eNetworkType.Serial:
                            // A missing COM port disables the network instead of retrying. That
                            // switches Enabled, which OnEnabledChanged reacts to.
                            if (!ComPort.PortExists(itInfo.iComPort))
                            {
                                RILCommonDebug.DBG("COM" + itInfo.iComPort + " doesn't exist", false);
                                Enabled = false;
                                return false;
                            }
                            conConnection = new ComPort(itInfo.iComPort, itInfo.iSpeed, Parity.None, 8, StopBits.One);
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
                            // A modem network's status is set by Pooling during dialling, so it is
                            // not marked connected as soon as the port opens.
                            if (!IsModemNetwork)
                            {
                                Info.wStatus = (byte)eNetworkStatus.Network_connected;
                            }
                            RaiseTransportState(TransportResponse.Connected);
                            RILCommonDebug.DBG("Network " + Info.ID + " connected", false);
                            return true;
                        }
                    }
                    if (iTimeouts == int.MaxValue)
                    {
                        iTimeouts = 1;
                    }
                    else
                    {
                        iTimeouts++;
                    }
                    RILCommonDebug.DBG("Network " + Info.ID + " timeout " + iTimeouts, false);
                    LogPing();
                    // Every third failure sets iSkip for back-off. Only the sixth failure also
                    // marks the network disconnected and raises a transport timeout. For example,
                    // failures 3 and 9 only set iSkip, while failure 6 does both.
                    if (iTimeouts % 3 == 0)
                    {
                        iSkip = SKIP;
                        if (iTimeouts == 6)
                        {
                            SetNetworkDisconnected();
                            RaiseTransportState(TransportResponse.TimeOut);
                        }
                    }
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
        /// An enabled network that loses its link is reported as failover-redundant, and a disabled
        /// one as unknown. Panels still waiting for initialisation are marked down, since their
        /// initialisation cannot finish without the link.
        /// </summary>
        protected override void SetNetworkDisconnected()
        {
            Info.wStatus = Enabled ? (byte)eNetworkStatus.Network_failover_redundant : (byte)eNetworkStatus.Network_unknown;
            MoveFromBuffer();
            foreach (Panel pnl in dctPanels.Values.Where(pnl => pnl.Info.wStatus == (byte)ePanelStatus.Panel_not_initialazed))
            {
                pnl.Info.wStatus = (byte)ePanelStatus.Panel_down;
            }
        }
        #region Modem
        /// <summary>
        /// Dials out. The escape sequence goes first and its answer is ignored, then a hang-up that
        /// accepts OK or NO CARRIER, then a plain AT that must return OK, and then the dial string
        /// plus the PC modem number, which must return CONNECT or CONN. Each failed step returns
        /// false. The finally block always puts OnDataRead back in place of OnModemDataRead.
        /// </summary>
        private bool ConnectModem()
        {
            try
            {
                conConnection.SockRead -= OnDataRead;
                conConnection.SockRead += OnModemDataRead;
                bufModem.ClearBuffer();
                //Escape
                byte[] arr = encUtf8.GetBytes(MODEM_REQUEST);
                // strModemAnswers is replaced before each send, because OnModemDataRead compares
                // incoming text with whatever set is current.
                strModemAnswers = new[] { MODEM_OK };
                SendModem(arr, MODEM_TIMEOUT);
                //reject hook
                arr = encUtf8.GetBytes(MODEM_ATH);
                strModemAnswers = new[] { MODEM_OK, MODEM_NO_CARRIER };
                if (!SendModem(arr, MODEM_TIMEOUT))
                {
                    return false;
                }
                //Command mode
                arr = encUtf8.GetBytes(MODEM_AT);
                strModemAnswers = new[] { MODEM_OK };
                if (!SendModem(arr, LONG_MODEM_TIMEOUT))
                {
                    return false;
                }
                //Dial
                arr = encUtf8.GetBytes(itInfo.tNetModDialStr + itInfo.tNumPCModem + "\n\r");
                strModemAnswers = new[] { MODEM_CONNECT, MODEM_CONN };
                return SendModem(arr, LONG_MODEM_TIMEOUT);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            finally
            {
                conConnection.SockRead += OnDataRead;
                conConnection.SockRead -= OnModemDataRead;
            }
            return false;
        }
        /// <summary>
        /// Hangs up. The disconnect time is stamped first, so the time-zone checks see it even if
        /// the hang-up fails. The handler swap and the finally block work as in ConnectModem. The
        /// result is whether the hang-up got OK or NO CARRIER.
        /// </summary>
        internal bool DisconnectModem()
        {
            try
            {
                conConnection.SockRead -= OnDataRead;
                conConnection.SockRead += OnModemDataRead;
                dLastModemDisconnect = DateTime.Now;
                bufModem.ClearBuffer();
                // The pause before "+++" gives the line a quiet period before the escape sequence
                // is sent.
                Thread.Sleep(MODEM_WAIT);
                //Escape
                byte[] arr = encUtf8.GetBytes(MODEM_REQUEST);
                strModemAnswers = new[] { MODEM_OK };
                SendModem(arr, MODEM_TIMEOUT);
                //Reject hook
                arr = encUtf8.GetBytes(MODEM_ATH);
                strModemAnswers = new[] { MODEM_OK, MODEM_NO_CARRIER };
                return SendModem(arr, LONG_MODEM_TIMEOUT);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            finally
            {
                conConnection.SockRead += OnDataRead;
                conConnection.SockRead -= OnModemDataRead;
            }
            return false;
        }
        /// <summary>
        /// Sends AT, then the PC or panel init string depending on eModemCommand, then the S0
        /// register command with wModRetr or wNetRetr, and stores the settings with &amp;W.
        /// strModemAnswers stays { OK } for all three commands. An eModemCommand other than Off or
        /// On returns false before anything further is sent.
        /// </summary>
        private bool InitalizeModem()
        {
            try
            {
                conConnection.SockRead -= OnDataRead;
                conConnection.SockRead += OnModemDataRead;
                bufModem.ClearBuffer();
                byte[] arr;
                //Command mode
                arr = encUtf8.GetBytes(MODEM_AT);
                strModemAnswers = new[] { MODEM_OK };
                if (!SendModem(arr, LONG_MODEM_TIMEOUT))
                {
                    return false;
                }
                //Set init string
                switch (itInfo.eModemCommand)
                {
                    case eNetworkModemCommand.Off:
                        arr = encUtf8.GetBytes(itInfo.tInitStrPC + "\n\r");
                        break;
                    case eNetworkModemCommand.On:
                        arr = encUtf8.GetBytes(itInfo.tInitStrPanel + "\n\r");
                        break;
                    default:
                        return false;
                }
                if (!SendModem(arr, LONG_MODEM_TIMEOUT))
                {
                    return false;
                }
                switch (itInfo.eModemCommand)
                {
                    case eNetworkModemCommand.Off:
                        arr = encUtf8.GetBytes(MODEM_ATS0 + itInfo.wModRetr + MODEM_WZ);
                        break;
                    case eNetworkModemCommand.On:
                        arr = encUtf8.GetBytes(MODEM_ATS0 + itInfo.wNetRetr + MODEM_WZ);
                        break;
                    default:
                        return false;
                }
                return SendModem(arr, LONG_MODEM_TIMEOUT);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            finally
            {
                conConnection.SockRead += OnDataRead;
                conConnection.SockRead -= OnModemDataRead;
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Applies every queued insert, update and delete in order, then clears the list and raises
        /// PanelsUpdated. The Count check outside the lock lets the common empty case return
        /// without locking.
        /// </summary>
        private void MoveFromBuffer()
        {
            if (lstPanelBuffer.Count > 0)
            {
                lock (objPanelBufferLock)
                {
                    foreach (PanelMessage obj in lstPanelBuffer)
                    {
                        RILCommonDebug.DBG("MoveFromBuffer " + Standards.ToString(obj), false);
                        if (obj is InsertPanelMessage)
                        {
                            var insert = (InsertPanelMessage)obj;
                            DoInsertPanel(insert.Info, insert.GetCounters);
                        }
                        else if (obj is UpdatePanelMessage)
                        {
                            var update = (UpdatePanelMessage)obj;
                            DoUpdatePanel(update.Info);
                        }
                        else if (obj is DeletePanelMessage)
                        {
                            var delete = (DeletePanelMessage)obj;
                            DoDeletePanel(delete.ID);
                        }
                    }
                    lstPanelBuffer.Clear();
                    RaisePanelsUpdated();
                }
            }
        }
        /// <summary>
        /// Flushes the whole buffer, not only the entries for pnlid, and does so only when some
        /// entry matches that id. The nested lock is taken again by the same thread, which Monitor
        /// allows.
        /// </summary>
        private void MoveFromBuffer(int pnlid)
        {
            lock (objPanelBufferLock)
            {
                if (lstPanelBuffer.Any(pnl => pnl.ID == pnlid))
                {
                    MoveFromBuffer();
                }
            }
        }
        /// <summary>
        /// Parses one reply to msgLastCommand under objMessageLock. The frame found by CheckAnswer
        /// starts at loc. The type byte is at loc+6, the source id at loc+7, the payload length at
        /// loc+9, the command at loc+10, and the payload starts at loc+11. Header mismatches call
        /// SetReceiveFault(true) and return. A matching reply is applied to the panel and reported,
        /// then the buffer is cleared and ContinuePooling(true) is called.
        /// </summary>
        protected override void Received(byte[] data, ByteBuffer buff)
        {
            try
            {
                if (bLogAllMessages)
                {
                    RILCommonDebug.DBG(ByteBuffer.ByteArrToString(data), false);
                }
                lock (objMessageLock)
                {
                    int loc = buff.CheckAnswer(data, true, bytMsgNum);
                    if (loc == -1)
                    {
                        // Data made only of zero bytes is dropped quietly. Anything else that
                        // holds no frame counts as a receive fault.
                        if (!ByteBuffer.IsArrayUniform(data, 0))
                        {
                            SetReceiveFault(true, buff);
                        }
                        return;
                    }
                    if (msgLastCommand == null)
                    {
                        if (bLogHeaderErrors)
                        {
                            RILCommonDebug.DBG("Last command is null", true);
                        }
                        return;
                    }
                    // The reply must come from the panel and the door type the last command was
                    // sent to. Otherwise it is treated as a fault, not as a reply.
                    if (buff[loc + 7] != msgLastCommand.PanelId)
                    {
                        if (bLogHeaderErrors)
                        {
                            RILCommonDebug.DBG("Invalid source ID. Received: " + buff[loc + 7] + " Expected: " + msgLastCommand.PanelId, true);
                        }
                        SetReceiveFault(true, buff);
                        return;
                    }
                    if (buff[loc + 6] != (byte)msgLastCommand.PanelType)
                    {
                        if (bLogHeaderErrors)
                        {
                            RILCommonDebug.DBG("Invalid source sys. Received: " + buff[loc + 6] + " Expected: " + (byte)msgLastCommand.PanelType, true);
                        }
                        SetReceiveFault(true, buff);
                        return;
                    }
                    // Total frame length is the length byte plus 11 header bytes. For example, a
                    // length byte of 9 gives 20, the short firmware-version reply that carries no
                    // firmware string.
                    int bytTotLen = buff[loc + 9] + 11;
                    int bytMsg = loc + 11;

                    if (bLogAllMessages)
                    {
                        RILCommonDebug.DBG("Received after check: " + buff.ToString(loc, bytTotLen), false);
                    }
                    Panel panel = null;
                    if (dctPanels.ContainsKey(msgLastCommand.PanelId))
                    {
                        panel = dctPanels[msgLastCommand.PanelId];
                    }
                    AC215Commands cmd = (AC215Commands)buff[loc + 10];
                    // A reply whose command matches neither expected response is rejected. A NACK
                    // from a known panel queues a firmware request and clears the fault flag
                    // without applying the reply.
                    if (cmd != msgLastCommand.ExpectedResponse && cmd != msgLastCommand.AlternativeExpectedResponse)
                    {
                        if (bLogHeaderErrors)
                        {
                            RILCommonDebug.DBG("Invalid response " + cmd + " to command " + msgLastCommand.Command, true);
                        }
                        if (cmd == AC215Commands.NACK)
                        {
                            RILCommonDebug.DBG("No firmware, bootloader acknowledge received", false);
                            if (panel != null)
                            {
                                AddFirmwareRequest(panel.Info.IdHardware, panel.Info.bDoublePanel);
                            }
                            SetReceiveFault(false, buff);
                        }
                        else
                        {
                            SetReceiveFault(true, buff);
                        }
                        return;
                    }
                    SetReceiveFault(false, buff);
                    switch (cmd)
                    {
                        // On an acknowledged time update the panel clock is taken to be now plus
                        // the panel offset. An acknowledged programming start disables the panel
                        // and puts it in firmware-upgrade status until a firmware check passes.
                        case AC215Commands.ACK:
                            if (panel != null)
                            {
                                switch (msgLastCommand.Command)
                                {
                                    case AC215Commands.UPDATE_TIME_DATE:
                                        panel.Info.dtPanelClock = DateTime.Now + new TimeSpan(panel.Info.lTimespanTicks);
                                        break;
                                    case AC215Commands.FIRMWARE_PROGRAMMING:
                                        panel.Info.bVersionOK = false;
                                        panel.Info.bEnabled = false;
                                        panel.Info.wStatus = (byte)ePanelStatus.Panel_firmware_upgrade;
                                        break;
                                }
                            }
                            RaiseAnswerAck80(panel, msgLastCommand);
                            break;
                        // The payload holds eight 4-byte entries. Each has a big-endian user slot
                        // followed by a big-endian counter whose top bit is a flag. 0xFFFF in the
                        // counter means the entry has no counter. Entries whose slot does not
                        // resolve to a user id are dropped.
                        case AC215Commands.USERS_STATUS:
                            List<UserStatusInfo> users = new List<UserStatusInfo>();
                            byte[] conv = new byte[2];
                            for (int i = 0; i < 8; i++)
                            {
                                UserStatusInfo info = new UserStatusInfo();
                                int locstatus = bytMsg + i * 4;
                                buff.CopyTo(locstatus, conv);
                                if (BitConverter.IsLittleEndian)
                                {
                                    Array.Reverse(conv);
                                }
                                info.PanelId = (panel != null) ? panel.Info.ID : 0;
                                info.IdEmp = DB.Instance.GetUserIdBySlot(BitConverter.ToInt16(conv, 0), info.PanelId);
                                if (!(buff[locstatus + 2] == 0xff && buff[locstatus + 3] == 0xff) && info.IdEmp > 0)
                                {
                                    // For example, counter bytes 0x80 0x05 set bCounter, and
                                    // masking the high byte with 0x7f leaves 0x00 0x05, which
                                    // gives iCounter 5 after the byte swap.
                                    info.bCounter = (buff[locstatus + 2] & 128) > 0;
                                    buff.CopyTo(locstatus + 2, conv);
                                    conv[0] &= 0x7f;
                                    if (BitConverter.IsLittleEndian) { Array.Reverse(conv); }
                                    info.iCounter = BitConverter.ToInt16(conv, 0);
                                }
                                if (info.IdEmp != 0)
                                {
                                    users.Add(info);
                                }
                            }
                            RaiseAnswerUsersStatus(panel, msgLastCommand, users.ToArray(), ((RequestUsersStatusMessage)msgLastCommand).SaveToDB);
                            break;
                        case AC215Commands.TIME_DATE_INFO:
                            if (panel != null)
                            {
                                // The year byte is offset from 2000. Month, day, hour, minute and
                                // second come from payload bytes 1, 3, 4, 5 and 6; byte 2 is not
                                // used.
                                panel.Info.dtPanelClock = new DateTime(2000 + (int)buff[bytMsg], (int)buff[bytMsg + 1], (int)buff[bytMsg + 3], (int)buff[bytMsg + 4], (int)buff[bytMsg + 5], (int)buff[bytMsg + 6]);
                                RaiseAnswerTime(panel, msgLastCommand, panel.Info.dtPanelClock);
                            }
                            break;
                        // Works out the bootloader, the firmware, the event number and the panel
                        // type from the reply. During detection, or for an unknown panel, the
                        // result goes to RaisePanelDetected. Otherwise it may replace the panel
                        // info, and RaiseAnswerFirmVer always reports it.
                        case AC215Commands.FIRMWARE_VERSION:
                            byte[] tmp1;
                            PanelInfo pi;
                            if (DetectPanels || panel == null)
                            {
                                pi = new PanelInfo { IdHardware = msgLastCommand.PanelId, IdNetwork = Info.ID };
                            }
                            else
                            {
                                pi = (PanelInfo)panel.Info.Clone();
                            }
                            // A one-element char array holds '\0', so the Trim calls below strip
                            // NUL padding from the fixed-width text fields.
                            char[] s = new char[1];
                            bool old = false;
                            // The short 20-byte reply has its 8-byte bootloader field at the start
                            // of the payload. The long reply has a 16-byte field at payload offset
                            // 16.
                            if (bytTotLen == 20)
                            {
                                tmp1 = new byte[8];
                                buff.CopyTo(bytMsg, tmp1);
                            }
                            else
                            {
                                tmp1 = new byte[16];
                                buff.CopyTo(bytMsg + 16, tmp1);
                            }
                            if (OLD_BOOTLOADERS.Any(boot => ByteBuffer.CompareArrays(tmp1, boot)))
                            {
                                pi.tBootloader = DEFAULT_BOOTLOADER;
                                pi.bVersionOK = true;
                                old = true;
                            }
                            else if (buff[bytMsg + 17] == 0x30 && buff[bytMsg + 18] == 0x34 && buff[bytMsg + 9] < 0x0f)
                            {
                                pi.tBootloader = DEFAULT_BOOTLOADER;
                                pi.bVersionOK = true;
                                old = true;
                            }
                            else
                            {
                                // For other panels the bootloader is the field's ASCII text. It is
                                // checked against BOOTLOADER_CONTROL unless DisableBootCheck is
                                // set, in which case any text is accepted.
                                pi.tBootloader = Encoding.ASCII.GetString(tmp1).Trim(s);
                                if (!bDisableBootCheck)
                                {
                                    Regex boot = new Regex(BOOTLOADER_CONTROL);
                                    pi.bVersionOK = boot.IsMatch(pi.tBootloader);
                                    if (!pi.bVersionOK)
                                    {
                                        RILCommonDebug.DBG("Invalid bootloader", false);
                                    }
                                }
                                else
                                {
                                    pi.bVersionOK = true;
                                }
                            }
                            bool nofirmware = false;
                            // A 20-byte reply means the panel has no firmware. The version is then
                            // marked bad and the status below becomes firmware upgrade.
                            if (bytTotLen == 20)
                            {
                                pi.tFirmware = "";
                                pi.bVersionOK = false;
                                nofirmware = true;
                                RILCommonDebug.DBG("No firmware", false);
                            }
                            else
                            {
                                // Old panels are read with a 6-byte firmware field first. The full
                                // 16 bytes are used instead if they match VERSION_CONTROL. A
                                // firmware string that matches clears old, so the old-panel branch
                                // further down applies only when the firmware is also invalid.
                                pi.tFirmware = buff.GetString(bytMsg, old ? 6 : 16).Trim(s);
                                Regex fw = new Regex(VERSION_CONTROL);
                                if (old)
                                {
                                    string tmpfw = buff.GetString(bytMsg, 16).Trim(s);
                                    if (fw.IsMatch(tmpfw))
                                    {
                                        pi.tFirmware = tmpfw;
                                    }
                                }
                                if (!fw.IsMatch(pi.tFirmware))
                                {
                                    pi.bVersionOK = false;
                                    nofirmware = true;
                                    RILCommonDebug.DBG("Invalid firmware", false);
                                }
                                else
                                {
                                    old = false;
                                }
                                // Event number is the big-endian 16-bit value at payload offset
                                // 32.
                                conv = new byte[2];
                                buff.CopyTo(bytMsg + 32, conv);
                                if (BitConverter.IsLittleEndian) { Array.Reverse(conv); }
                                pi.iEventNum = BitConverter.ToInt16(conv, 0);
                                // A full upload still recorded on the panel info ends here. A
                                // known panel is set back to connected and the end of the upload
                                // is reported, and the copy then starts with no full upload
                                // pending.
                                if (pi.iFullUploadNum > 0 && panel != null)
                                {
                                    panel.Info.wStatus = (byte)ePanelStatus.Panel_connected;
                                    RaiseFullUploadStatus(panel.Info, true);
                                }
                                pi.iFullUploadNum = 0;
                                // The top three bits of payload byte 35 give the IO board flags.
                                // Together with the hardware code in byte 34 they choose wACType.
                                // Codes not listed leave wACType as it was on the copied or new
                                // info.
                                pi.wIODOBoardExist = (eACIODOBoardExist)(buff[bytMsg + 35] & 0xE0);
                                switch (buff[bytMsg + 34])
                                {
                                    case 1:
                                        pi.wACType = eACType.One_reader;
                                        pi.bAnalog = false;
                                        break;
                                    case 2:
                                        pi.wACType = eACType.One_reader_2_in_2_out;
                                        break;
                                    case 4:
                                        switch (pi.wIODOBoardExist)
                                        {
                                            case eACIODOBoardExist.ioByOne:
                                                pi.wACType = eACType.Two_readers_by_Two_IO_By_One;
                                                break;
                                            case eACIODOBoardExist.ioByCan:
                                                pi.wACType = eACType.Two_readers_by_Two_IO_By_Can;
                                                break;
                                            default:
                                                pi.wACType = eACType.Two_readers_by_Two_IO;
                                                break;
                                        }
                                        break;
                                    case 5:
                                        switch (pi.wIODOBoardExist)
                                        {
                                            case eACIODOBoardExist.ioByOne:
                                                pi.wACType = eACType.Four_reader_by_One_IO_By_One;
                                                break;
                                            case eACIODOBoardExist.ioByCan:
                                                pi.wACType = eACType.Four_reader_by_One_IO_By_Can;
                                                break;
                                            default:
                                                pi.wACType = eACType.Four_readers_by_One_IO;
                                                break;
                                        }
                                        break;
                                    case 6:
                                        switch (pi.wIODOBoardExist)
                                        {
                                            case eACIODOBoardExist.doByOne:
                                                pi.wACType = eACType.Four_reader_by_Two_IO_By_One;
                                                break;
                                            case eACIODOBoardExist.ioByCan:
                                                pi.wACType = eACType.Four_reader_by_Two_IO_By_Can;
                                                break;
                                            default:
                                                pi.wACType = eACType.Four_readers_by_Two_IO;
                                                break;
                                        }
                                        break;
                                    case 8:
                                        pi.wACType = eACType.USB;
                                        break;
                                }
                            }
                            pi.dtLastDate = DateTime.Now;
                            // A panel without valid firmware gets firmware-upgrade status, and
                            // GetPanelStatus decides for the others. Any type byte other than 0x02
                            // marks the panel as double.
                            pi.wStatus = nofirmware ? (byte)ePanelStatus.Panel_firmware_upgrade : GetPanelStatus(pi, false);
                            pi.bDoublePanel = !(buff[6 + loc] == 0x02);
                            if (DetectPanels || panel == null)
                            {
                                RaisePanelDetected(pi);
                            }
                            else
                            {
                                // A known panel still in the old format is disabled, set to
                                // firmware upgrade, passed to DB.Instance.UpdatePanel and given
                                // the new info. This happens even when the request did not ask to
                                // save counters.
                                if (old)
                                {
                                    pi.bEnabled = false;
                                    pi.wStatus = (byte)ePanelStatus.Panel_firmware_upgrade;
                                    DB.Instance.UpdatePanel(pi, false, true);
                                    panel.Info = pi;
                                }
                                else if (((RequestFirmwareMessage)msgLastCommand).SaveCounter)
                                {
                                    pi.bEnabled &= pi.bVersionOK;
                                    pi.wStatus = nofirmware ? (byte)ePanelStatus.Panel_firmware_upgrade : (pi.bEnabled ? panel.Info.wStatus : (byte)ePanelStatus.Panel_unknown);
                                    DB.Instance.UpdatePanel(pi, false, true);
                                    panel.Info = pi;
                                }
                                RaiseAnswerFirmVer(panel, msgLastCommand, pi, ((RequestFirmwareMessage)msgLastCommand).SaveCounter, panel.Info.iEventNum, panel.Info.iFullUploadNum);
                            }
                            break;
                        // The acknowledgement byte is stored on the data block message, where the
                        // pooling sweep reads it once SendMessage returns.
                        case AC215Commands.DATA_BLOCK_RESPONSE:
                            ((DownloadDataBlockMessage)msgLastCommand).Acknowlege = (eFirmwareAck)buff[bytMsg];
                            RaiseAnswerFirmwareAck(panel, msgLastCommand, (eFirmwareAck)buff[bytMsg]);
                            break;
                        // The password is 8 bytes with '?' padding trimmed. If it differs from the
                        // network password the panel is disabled, and the password is reported
                        // either way.
                        case AC215Commands.PASSWORD:
                            if (panel != null)
                            {
                                string password = buff.GetString(bytMsg, 8).Trim('?');
                                if (password != itInfo.tPassword)
                                {
                                    panel.Info.bEnabled = false;
                                    RILCommonDebug.DBG("Invalid password", false);
                                }
                                RaisePanelPassword(panel, msgLastCommand, password);
                            }
                            break;
                        // The payload holds an 18-byte status block followed by two 16-byte event
                        // records. A record of all 0xff or all 0xdd counts as an event position
                        // but carries nothing to report. An all-zero record ends the scan. For
                        // example, a real first record and an all-zero second one give newEvent 1
                        // with only evt[0] set.
                        case AC215Commands.EVENT_LIST:
                            int newEvent = 0;
                            byte[][] evt = new byte[2][];
                            byte[] time = new byte[18];
                            buff.CopyTo(bytMsg, time);
                            for (int pos = 0; pos < 2; pos++)
                            {
                                byte[] request = new byte[2];
                                buff.CopyTo(bytMsg + 18 + 32 + (pos << 1), request);
                                if (BitConverter.IsLittleEndian)
                                {
                                    Array.Reverse(request);
                                }
                                byte[] tmp = new byte[16];
                                buff.CopyTo(bytMsg + 18 + (pos << 4), tmp);
                                if (!ByteBuffer.IsArrayUniform(tmp, 0xff) && !ByteBuffer.IsArrayUniform(tmp, 0xdd))
                                {
                                    if (ByteBuffer.IsArrayUniform(tmp, 0))
                                    {
                                        break;
                                    }
                                    evt[pos] = tmp;
                                }
                                newEvent++;
                            }
                            if (panel != null)
                            {
                                // New events advance iEventNum through ValidEventNum. During a
                                // full upload, reaching the stored target or the position after it
                                // ends the upload.
                                if (newEvent > 0 || panel.SaveStatus)
                                {
                                    int evtold = panel.Info.iEventNum;
                                    if (newEvent > 0)
                                    {
                                        panel.Info.iEventNum = panel.Info.ValidEventNum(panel.Info.iEventNum + newEvent);
                                        if (panel.Info.iFullUploadNum != 0 &&
                                            (panel.Info.iEventNum == panel.Info.iFullUploadNum ||
                                             panel.Info.iEventNum == PanelInfo.ValidEventNum(panel.Info.iFullUploadNum + 1, panel.Info.wACType)))
                                        {
                                            FinishFullUpload(panel);
                                        }
                                        RaiseEventNumChanged(panel, panel.Info.iEventNum, panel.Info.iFullUploadNum);
                                    }
                                    else if (panel.Info.iFullUploadNum == -1)
                                    {
                                        // An iFullUploadNum of -1 asks for a full upload. The
                                        // current event number becomes the target, and polling
                                        // moves one past it.
                                        panel.Info.iFullUploadNum = panel.Info.iEventNum;
                                        panel.Info.iEventNum += 1;
                                        RILCommonDebug.DBG("Full upload started on panel " + panel.Info.tDesc, false);
                                        panel.Info.wStatus = (byte)ePanelStatus.Panel_downloading;
                                        RaiseFullUploadStatus(panel.Info, false);
                                        RaiseEventNumChanged(panel, panel.Info.iEventNum, panel.Info.iFullUploadNum);
                                    }
                                    // Events and the status block are reported together, and the
                                    // status is remembered by StatusSaving. With no events, status
                                    // is still reported when SaveStatus is set and the block
                                    // differs from the last one saved. For example, the same block
                                    // received twice is reported only once.
                                    if (evt[0] != null || evt[1] != null)//There is some event to send to client
                                    {
                                        RaiseAnswerEvents(panel, time, evt, evtold);
                                        panel.StatusSaving(time);
                                    }
                                    else
                                    {
                                        if (panel.SaveStatus && (panel.LastSavedStatus == null || !ByteBuffer.CompareArrays(panel.LastSavedStatus, time)))
                                        {
                                            RaiseAnswerEvents(panel, time, evt, evtold);
                                            panel.StatusSaving(time);
                                        }
                                        panel.NoEvents = true;
                                    }
                                }
                                else if (panel.Info.iFullUploadNum > 0)
                                {
                                    // With no new events and no status to save, a running full
                                    // upload still moves one position on. It finishes when it
                                    // reaches the target.
                                    panel.Info.iEventNum += 1;
                                    if (panel.Info.iEventNum == panel.Info.iFullUploadNum)
                                    {
                                        FinishFullUpload(panel);
                                    }
                                    RaiseEventNumChanged(panel, panel.Info.iEventNum, panel.Info.iFullUploadNum);
                                }
                                else
                                {
                                    panel.NoEvents = true;
                                }
                            }
                            break;
                    }
                    // The buffer is cleared only after a full reply has been handled. A rejected
                    // frame returns early and leaves it for SetReceiveFault.
                    buff.ClearBuffer();
                    ContinuePooling(true);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                ContinuePooling(false);
            }
        }

        /// <summary>
        /// Replaces Received while a modem command is running. Incoming bytes are added to
        /// bufModem, and as soon as the trimmed text contains any expected answer, ignoring case,
        /// the buffer is cleared and ContinuePooling(true) is called.
        /// </summary>
        private void OnModemDataRead(object sender, DataReadEventArgs args)
        {
            bufModem.CopyFrom(args.Data);
            string str = bufModem.GetString().Trim();
            RILCommonDebug.DBG("OnModemDataRead " + str, false);
            if (strModemAnswers.Any(answer => str.IndexOf(answer, StringComparison.CurrentCultureIgnoreCase) != -1))
            {
                bufModem.ClearBuffer();
                ContinuePooling(true);
            }
        }

        /// <summary>
        /// Sends one modem command and waits up to tmout for areAnswer. It returns true only if the
        /// wait ends in time with bPassed set. A lost connection raises the network-failed event
        /// and returns false.
        /// </summary>
        private bool SendModem(byte[] data, int tmout = LONG_MODEM_TIMEOUT)
        {
            try
            {
                areAnswer.Reset();
                // The loop normally runs once. It sends again only when bReceiveFault was set
                // during the wait, and a plain timeout ends it with false.
                int i = 1;
                while (i > 0)
                {
                    if (!conConnection.Connected)
                    {
                        RaiseNetworkFailed();
                        return false;
                    }
                    i--;
                    bReceiveFault = false;
                    conConnection.SendData(data, data.Length);
                    if (areAnswer.WaitOne(tmout, false) && bPassed)
                    {
                        return true;
                    }
                    if (bReceiveFault)
                    {
                        if (bLogHeaderErrors)
                        {
                            RILCommonDebug.DBG("Answer receiving fault", false);
                        }
                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            return false;
        }

        /// <summary>
        /// Messages get 3 attempts. Firmware programming, firmware requests while FastCommand is
        /// true, and anything for panel 255 get 1. For example, a time request to panel 4 is tried
        /// 3 times, and a detection probe once.
        /// </summary>
        protected override int GetRetries(BaseAcProtocolMessage msg)
        {
            return msg.Command != AC215Commands.FIRMWARE_PROGRAMMING && (msg.Command != AC215Commands.REQUEST_FIRMWARE || !FastCommand) && msg.PanelId != 255 ? 3 : 1;
        }

        private void RaisePanelPassword(Panel pnl, BaseAcProtocolMessage msg, string pass)
        {
            if (PanelPassword != null)
            {
                PanelPassword(pnl, new PanelPasswordEventArgs(msg, pass));
            }
        }

        private void RaiseModemCommandEvent(eModemStatus cmd)
        {
            if (ModemCommandEvent != null)
            {
                ModemCommandEvent(this, new ModemCommandEventArgs(cmd));
            }
        }

        /// <summary>
        /// Builds the protocol message for a server download record. The panel is found by database
        /// ID, and its hardware id goes into the header. Returns null for an unknown panel, for
        /// DELETE_PANEL, for unlisted commands and when an exception is logged.
        /// </summary>
        private BaseAcProtocolMessage CreateMessage(DownloadInfo info)
        {
            try
            {
                Panel pnl = dctPanels.Values.FirstOrDefault(pnl1 => pnl1.Info.ID == info.IdPanel);
                if (pnl == null)
                {
                    return null;
                }
                PanelInfo pinf = pnl.Info;
                switch (info.eCommand)
                {
                    case AC215Commands.NETWORK_MODEM_COMMAND:
                        return new UpdateNetworkModemMessage(info.ID, info.IdNetwork, pinf.IdHardware, itInfo.tPassword);
                    case AC215Commands.START_FIRMWARE_PROGRAMMING:
                        return new StartBootloaderProgramMessage(info.ID, info.IdNetwork, pinf.IdHardware);
                    case AC215Commands.UPDATE_READER_CONFIG:
                        return new UpdateDoorConfigurationsMessage(info.ID, info.IdNetwork, pinf.IdHardware, DB.Instance.GetDoorById(info.IdRecord));
                    case AC215Commands.UPDATE_ALARM_FILTER:
                        return new UpdateEventFilterMessage(info.ID, info.IdNetwork, pinf.IdHardware, DB.Instance.GetFilterByIdPanel(pinf.ID));
                    case AC215Commands.UPDATE_ANTIPASSBACK:
                        return new UpdateGlobalAntipassbackMessage(info.ID, info.IdNetwork, pinf.IdHardware, DB.Instance.GetReadersForCommand(info.IdPanel));
                    case AC215Commands.UPDATE_HOLIDAYS:
                        return new UpdateHolidaysMessage(info.ID, info.IdNetwork, pinf.IdHardware, DB.Instance.GetHolidaysEnabled());
                    case AC215Commands.UPDATE_ID_CODES:
                        CardInfo cardinf = DB.Instance.GetCardByPanel(info.IdRecord, info.IdPanel);
                        // A card without a card or user slot is sent as a delete-style code whose
                        // card slot is taken from iTemp1. Otherwise the card is encoded with the
                        // reader format listed for its card type.
                        if (cardinf.IdCardSlot == 0 || cardinf.IdUserSlot == 0)
                        {
                            cardinf.IdCardSlot = info.iTemp1;
                            return new UpdateIdCodesMessage(info.ID, info.IdNetwork, pinf.IdHardware, new Code(cardinf, true, null));
                        }
                        return new UpdateIdCodesMessage(info.ID, info.IdNetwork, pinf.IdHardware, new Code(cardinf, NetworkBase.ReaderFormats[(int)cardinf.eCardType]));
                    case AC215Commands.UPDATE_INPUT_CONFIG:
                        return new UpdateInputsConfigurationsMessage(info.ID, info.IdNetwork, pinf.IdHardware, DB.Instance.GetInputsByPanel(info.IdPanel), pinf);
                    case AC215Commands.UPDATE_INPUT_GROUPS:
                        return new UpdateInputsGroupsMessage(info.ID, info.IdNetwork, pinf.IdHardware, DB.Instance.GetInputForCommand(info.iTemp1, info.IdPanel), info.iTemp1);
                    case AC215Commands.UPDATE_LINK_CONFIG:
                        // With a link record, an output source below 16 is moved up by 16, so
                        // output 3 becomes 19. A GUARD source uses its type as both event and
                        // iTemp1. Without a record, iTemp1 is the source and a negative IdRecord
                        // gives sourceid, so -5 becomes 5.
                        LinksPanelInfo link = info.IdRecord > 0 ? DB.Instance.GetLinksPanelById(info.IdRecord) : null;
                        byte source = 0;
                        byte event1 = 0;
                        byte sourceid = 0;
                        if (link != null)
                        {
                            if (link.eSourceType == eLinkSorce.Output && info.iTemp1 < 16)
                            {
                                info.iTemp1 += 16;
                            }
                            source = link.wSource;
                            if (link.eSourceType == eLinkSorce.GUARD)
                            {
                                event1 = (byte)link.eSourceType;
                                info.iTemp1 = (byte)link.eSourceType;
                                sourceid = link.wSource;
                            }
                        }
                        else
                        {
                            source = (byte)info.iTemp1;
                            if (info.IdRecord < 0)
                            {
                                sourceid = (byte)(-info.IdRecord);
                            }
                        }
                        return new UpdateLinksConfigurationsMessage(info.ID, info.IdNetwork, pinf.IdHardware, DB.Instance.GetLinksPanelCountBySource(info.IdPanel, source, event1), (byte)info.iTemp1, sourceid);
                    case AC215Commands.UPDATE_OUTPUT_GROUPS:
                        return new UpdateOutputsGroupsMessage(info.ID, info.IdNetwork, pinf.IdHardware, DB.Instance.GetOutputForCommand(info.iTemp1, info.IdPanel), info.iTemp1);
                    case AC215Commands.UPDATE_PANEL_CONFIG:
                        DoorInfo[] doors = DB.Instance.GetDoorsByPanel(info.IdPanel);
                        byte il = 0;
                        // Bit i of the interlock mask is set when door i is interlocked, for the
                        // first eight doors. Doors 0 and 2 give 0b101, which is 5.
                        for (int i = 0; i < 8 && i < doors.Length; i++)
                        {
                            if (doors[i].bInterlock)
                            {
                                il |= (byte)(1 << i);
                            }
                        }
                        ReaderInfo[] reders = DB.Instance.GetReadersByPanel(info.IdPanel);
                        DoorAntip[] dac = new DoorAntip[reders.Length];
                        for (int i = 0; i < reders.Length; i++)
                        {
                            dac[i] = new DoorAntip(reders[i].bAntipassEnabled, pinf.bAntipassSoft, pinf.IdTimezoneAntipass);
                        }
                        // Subtracting new DateTime(0) turns the stored timeout into a TimeSpan
                        // counted from tick zero.
                        return new UpdatePanelConfigurationsMessage(info.ID, info.IdNetwork, pinf.IdHardware, il, pinf.wEventFilter > 0, dac, pinf.wUSBAlarmRange, pinf.iTimeZoneLocation, pinf.bDayLight, pinf.bPTZpresetCamera1, pinf.bPTZpresetCamera2, pinf.dtCommunicationTimeout - new DateTime(0));

                    case AC215Commands.UPDATE_READERS:
                        return new FullUpdateReaderMessage(info.ID, info.IdNetwork, pinf.IdHardware, DB.Instance.GetReaderById(info.IdRecord));

                    case AC215Commands.UPDATE_TIMEZONE:
                        TimezoneInfo tzinf = DB.Instance.GetTimezoneById(info.IdRecord);
                        // A timezone returned with ID 0 still gets the requested id, so the
                        // message addresses the right slot.
                        if (tzinf.ID == 0)
                        {
                            tzinf.ID = info.IdRecord;
                        }
                        return new UpdateTimezonesMessage(info.ID, info.IdNetwork, pinf.IdHardware, tzinf, info.iTemp1);
                    case AC215Commands.UPDATE_USER_APRL:
                        EmployeeInfo user = DB.Instance.GetUserByPanel(info.IdRecord, info.IdPanel);
                        // A user without a panel slot is sent as an empty entry for the slot in
                        // iTemp1, which takes the same form as DELETE_USER below.
                        return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, pinf.IdHardware, user.iEmpSlot == 0 ? new UserInfo((ushort)info.iTemp1) : new UserInfo(user, info.IdPanel));
                    case AC215Commands.DELETE_USER:
                        return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, pinf.IdHardware, new UserInfo((ushort)info.iTemp1));
                    case AC215Commands.DELETE_ID_CODE:
                        return new UpdateIdCodesMessage(info.ID, info.IdNetwork, pinf.IdHardware, new Code(new CardInfo(info.iTemp1, info.ID), true, null));
                    case AC215Commands.UPDATE_USER_PROP:
                        List<UserInfo> user2;
                        var employees = DB.Instance.GetEmployeesByDownloadId(info.ID, info.IdPanel);
                        user2 = employees.Select(t => new UserInfo(t, info.IdPanel)).ToList();
                        return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, pinf.IdHardware, user2);
                    case AC215Commands.UPDATE_USERSETS_IN_PANEL:
                        user2 = info.MassIds.Select(t => new UserInfo((ushort)(t))).ToList();
                        return new UpdateUserPropertiesMessage(info.ID, info.IdNetwork, pinf.IdHardware, user2);
                    case AC215Commands.UPDATE_ID_CODES_DOWNLOAD:
                        var crd = DB.Instance.GetCardsByDownloadId(info.ID, info.IdPanel);
                        Code[] codes = crd.Select(crd1 => new Code(crd1, NetworkBase.ReaderFormats[(int)crd1.eCardType])).ToArray();
                        return new UpdateIdCodesMessage(info.ID, info.IdNetwork, pinf.IdHardware, codes);
                    case AC215Commands.UPDATE_ID_CODES_DELETE:
                        codes = info.MassIds.Select(cardid => new Code(new CardInfo(cardid, info.ID), true, null)).ToArray();
                        return new UpdateIdCodesMessage(info.ID, info.IdNetwork, pinf.IdHardware, codes);
                    case AC215Commands.DELETE_PANEL:
                        break;
                    case AC215Commands.REQUEST_PANEL_PASSWORD:
                        return new RequestPanelPasswordMessage(info.ID, info.IdNetwork, pinf.IdHardware);
                    case AC215Commands.REQUEST_FIRMWARE:
                        return new RequestFirmwareMessage(info.ID, info.IdNetwork, pinf.IdHardware, true, false);
                    case AC215Commands.REQUEST_TIME_DATE:
                        return new RequestTimeDateMessage(info.ID, info.IdNetwork, pinf.IdHardware);
                    case AC215Commands.INIT_PANEL:
                        return new InitPanelMessage(info.ID, info.IdNetwork, pinf.IdHardware, true);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            return null;
        }

        /// <summary>
        /// Counts enabled panels that have failed. None gives connected, and any other count gives
        /// failover-detected. Transport-detected is set only when that count equals the size of the
        /// whole dictionary, disabled panels included. For example, 1 of 3 gives failover and 3 of
        /// 3 gives transport.
        /// </summary>
        protected override void CheckPanelStatuses()
        {
            iFailedPanels = dctPanels.Values.Count(pnl => pnl.Failed && pnl.Info.bEnabled);
            if(iFailedPanels == 0)
            {
                Info.wStatus = (byte)eNetworkStatus.Network_connected;
            }
            else
            {
                Info.wStatus = iFailedPanels == dctPanels.Count ? (byte)eNetworkStatus.Network_transport_detected : (byte)eNetworkStatus.Network_failover_detected;
            }
        }

        protected override bool HasPanel(int id)
        {
            return dctPanels.ContainsKey(id);
        }

        /// <summary>
        /// Enabling a non-modem network opens the link and starts the pooling thread if it is idle.
        /// A modem network waits for a dial command. Disabling marks the network disconnected, then
        /// clears both message queues, taking the queue lock before the buffer lock. It then calls
        /// DB.Instance.MoveDownloadsToFailed, resets every panel, hangs up any modem call, stops
        /// pooling and closes the link.
        /// </summary>
        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            base.OnEnabledChanged(sender, args);
            iTimeouts = 0;
            iSkip = 0;
            if (Enabled)
            {
                if (!IsModemNetwork && OpenConnection())
                {
                    if (!trdPooling.IsAlive)
                    {
                        StartPooling();
                    }
                }
            }
            else
            {
                SetNetworkDisconnected();
                ManualModem = false;
                lock (objQueueLock)
                {
                    lock(objBufferLock)
                    {
                        lstBufferMessages.Clear();
                    }
                    lstMessages.Clear();
                }
                try
                {
                    lock (objDictonaryLock)
                    {
                        DB.Instance.MoveDownloadsToFailed(Info.ID);
                        foreach (Panel pnl in Panels)
                        {
                            // Panels are cleared with Clear(false), whereas a firmware programming
                            // start uses Clear(true).
                            pnl.Timeouts = 0;
                            pnl.Clear(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                }
                if (Connected)
                {
                    if (IsModemNetwork)
                    {
                        DisconnectModem();
                    }
                }
                StopPooling(false);
                CloseConnection();
            }
        }

        /// <summary>
        /// Only a change of type, COM port, IP port or speed resets the link. A change between
        /// modem and non-modem moves the main timer subscription. A non-modem network reconnects at
        /// once, while a modem network stays closed until the next dial.
        /// </summary>
        protected override void OnChangingInfo(NetworkInfo oldinfo)
        {
            if (oldinfo.wType != itInfo.wType || oldinfo.iComPort != itInfo.iComPort ||
                oldinfo.iPort != itInfo.iPort || oldinfo.iSpeed != itInfo.iSpeed)
            {
                ManualModem = false;
                if (oldinfo.wType != itInfo.wType)
                {
                    if (oldinfo.IsModemNetwork)
                    {
                        MainEngine.Instance.TimerTick -= OnMainTimerTick;
                    }
                    else if (IsModemNetwork)
                    {
                        MainEngine.Instance.TimerTick += OnMainTimerTick;
                    }
                }
                CloseConnection();
                if (!IsModemNetwork)
                {
                    OpenConnection();
                }
            }
            base.OnChangingInfo(oldinfo);
        }

        /// <summary>
        /// Initialising a panel gets 40000, and a firmware request sent after an upgrade gets
        /// INFO_REQUEST_AFTER_FW_UPGRADE. Every other message uses REQUEST_TIMEOUT.
        /// </summary>
        protected override int GetMessageTimeout(BaseAcProtocolMessage msg)
        {
            switch (msg.Command)
            {
                case AC215Commands.INIT_PANEL:
                    return 40000;
                case AC215Commands.REQUEST_FIRMWARE:
                    return ((RequestFirmwareMessage)msg).AfterFirmwareUpgrade ? INFO_REQUEST_AFTER_FW_UPGRADE : REQUEST_TIMEOUT;
            }
            return REQUEST_TIMEOUT;
        }
        #endregion
    }
}
