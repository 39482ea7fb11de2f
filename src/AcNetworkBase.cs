/*
 * Runs an access-control network of panels: it drives a polling thread and timer, sends protocol
 * messages to panels with retries and an answer wait, checks answer CRCs, and tracks panel and
 * network status. Derived classes supply panel storage, queuing and retry counts through the
 * abstract members. Panels report failures, status changes, enable changes and download counts
 * back through the On… handlers, which update statuses and re-raise them as public events.
 * Download totals from all panels decide whether the polling timer runs at its fast period.
 * objDownloadsLock is taken before objTimerLock when both are held.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Brarenix.Musketeer.Server
{
    abstract class AcNetworkBase<TMessage, TNetworkInfo, TPanel, TPanelInfo, TByteBuffer> : NetworkBase<TMessage, TNetworkInfo, TByteBuffer>, IAcNetwork
        where TMessage : BaseAcProtocolMessage
        where TNetworkInfo : BaseNetworkInfo
        where TPanel : PanelBase<TPanelInfo, TNetworkInfo, TMessage>
        where TPanelInfo : BasePanelInfo
        where TByteBuffer : ByteBuffer, new()
    {
        /// <summary>
        /// Timer period passed to tmrPoolingLoop.Change while fast download mode is on; TIMER_LOOP
        /// is used otherwise.
        /// </summary>
        private const int FAST_TIMER_LOOP = 250;
        /// <summary>
        /// Threshold on queued downloads plus upgrade messages. At or above it fast mode turns on,
        /// and below it fast mode turns off again (see OnDownloadStatusChanged).
        /// </summary>
        private const int DOWNLOADS_TO_FAST = 20;

        protected const int SKIP = 30;

        protected const int SLEEP_BEFORE_NEXT_COMMAND = 5;

        protected const int INFO_REQUEST_AFTER_FW_UPGRADE = 60000;

        /// <summary>
        /// Hard cap on passes through the SendMessage loop, counting passes where the connection
        /// could not be opened and passes where a bad answer gave its retry back.
        /// </summary>
        private const int MAX_TOTAL_RETRIES = 10;

        protected const int DELETE_PANEL_TIMEOUT = 40000;

        protected bool bDisableBootCheck;
        protected bool bEnableFastDownload;
        /// <summary>
        /// Current timer mode. It is only written inside SetFastDownload, under objTimerLock, and
        /// only read while deciding whether to switch.
        /// </summary>
        private bool bFastDownload;
        protected bool bLowerPriorityProblenNetworks;

        /// <summary>
        /// Number of panels currently reported as failed. It goes up in OnPanelFailed and down in
        /// OnPanelFailCanceled, and is compared with the panel count to choose MildFault or Fault.
        /// </summary>
        protected int iFailedPanels;

        /// <summary>
        /// Cleared after each send in SendMessage. If it is set while the answer is awaited, the
        /// send loop returns false at once instead of retrying.
        /// </summary>
        protected bool bAbortSending;

        #region Delegates
        public event EventHandler<AnswerAck80EventArgs> AnswerAck80;
        public event EventHandler<AnswerEventsEventArgs> AnswerEvents;
        public event EventHandler<AnswerFirmVerEventArgs> AnswerFirmVer;
        public event EventHandler<AnswerFirmwareEventArgs> AnswerFirmwareAck;
        public event EventHandler<AnswerTimeEventArgs> AnswerTime;
        public event EventHandler<AnswerUsersStatusEventArgs> AnswerUsersStatus;
        public event EventHandler<DownloadStatusEventArgs> DownloadStatusChanged;
        public event EventHandler<EventNumChangedEventArgs> EventNumChanged;
        public event EventHandler<FirmwareProgrammingEventArgs> FirmwareProgrammingStatus;
        public event EventHandler<LinkedMessageFinishedEventArgs> LinkedMessageFinished;
        public event EventHandler<ManualOperationStateEventArgs> ManualOperationState;
        public event EventHandler<EventArgs> NetworkFailed;
        public event EventHandler<PanelDetectedEventArgs> PanelDetected;
        public event EventHandler<PanelFailedEventArgs> PanelFailed;
        public event EventHandler<EntityEventArgs> PanelFailCanceled;
        public event EventHandler<StatusChangedEventArgs> PanelStatusChanged;
        public event EventHandler<TimeOutNowEventArgs> TimeOutNow;
        public event EventHandler<TransportStateEventArgs> TransportState;
        public event EventHandler<FullUploadEventArgs> FullUploadStatus;
        public event EventHandler<EventArgs> PanelsUpdated;
        #endregion

        #region Properties
        public long DownloadsNum { get; private set; }
        public int UpgradePanels { get; private set; }
        public long UpgradeMessages { get; private set; }
        public long TotalUpgradeMessages { get; private set; }
        /// <summary>
        /// The base implementation returns null for any id, as does Panels below. SendMessage and
        /// the panel handlers index and enumerate through these members.
        /// </summary>
        public virtual IPanel this[int id] { get { return default(IPanel); } }
        public virtual IEnumerable<IPanel> Panels { get { return default(IEnumerable<IPanel>); } }

        protected virtual bool FastCommand { get { return true; } }
        /// <summary>
        /// Hides the base Info so callers see it as BaseNetworkInfo. The setter only assigns a
        /// value that is a TNetworkInfo; any other type is silently ignored and the old info stays.
        /// </summary>
        public new BaseNetworkInfo Info
        {
            get { return (BaseNetworkInfo)base.Info; }
            set
            {
                if (value is TNetworkInfo)
                {
                    base.Info = (TNetworkInfo)value;
                }
            }
        }

        /// <summary>
        /// Position of the length byte used by VerifyChecksum, counted from the frame start: with
        /// the default 9 the length is read at startByte + 5.
        /// </summary>
        protected virtual int SizeOffset
        {
            get { return 9; }
        }
        #endregion

        #region Public methods
        public BaseNetworkInfo GetInfo() { return Info; }

        /// <summary>
        /// Starts polling only when the network is enabled and the polling thread is not alive. A
        /// thread that is still Unstarted is reused. In any other state a new thread is created,
        /// because a thread object cannot be started twice. The network status is then set to 4,
        /// the thread is started and the timer loop begins.
        /// </summary>
        public override void StartPooling()
        {
            try
            {
                if (Enabled && !trdPooling.IsAlive)
                {
                    RILCommonDebug.DBG("StartPolling " + Info.ID, false);
                    switch (trdPooling.ThreadState)
                    {
                        case ThreadState.Running:
                        case ThreadState.Background:
                        case ThreadState.WaitSleepJoin:
                            StopPooling(true);
                            CreatePoolingThread();
                            break;
                        case ThreadState.Unstarted:
                            break;
                        default:
                            CreatePoolingThread();
                            break;
                    }
                    Info.wStatus = 4;
                    trdPooling.Start();
                    StartTimerLoop();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Pings only on TCP networks where FastCommand is false. With the default FastCommand of
        /// true this override logs nothing.
        /// </summary>
        public override void LogPing()
        {
            if (Info.IsTCP && !FastCommand)
            {
                LogPing(Info.IPAddress());
            }
        }

        /// <summary>
        /// Base shutdown runs first, then the polling thread is stopped, then the link is closed.
        /// </summary>
        public override void StopNetwork()
        {
            base.StopNetwork();
            StopPooling(true);
            CloseConnection();
        }

        public abstract void AddGlobalAntipass(GlobalAntipUserSlotInfo info);

        public abstract bool AddMessage(DownloadInfo dwn);

        public abstract bool AddMessages(DownloadInfo[] dwn);

        public abstract bool AddFirmwareRequest(int pnlid, bool isdouble);

        public abstract bool AddUpdateTime(int pnlid, bool automatic);

        public abstract bool AddRequestTime(int pnlid);

        public abstract bool AddManualOperation(ManualOperaionInfo manual, int pnlid);

        public abstract bool AddRequestUserStatus(int pnlid, int[] usrs, bool savetodb);

        public abstract bool AddFullAreaMessage(int pnlid, byte subgrp, bool full, AccAreaInfo acc);

        public abstract bool AddFirmwareUpgrade(int pnlid, string firmware);

        public abstract void UpdatePanel(BasePanelInfo info);
        #endregion

        protected abstract bool HasPanel(int id);

        protected abstract void CheckPanelStatuses();

        protected abstract void SetNetworkDisconnected();

        protected abstract int GetRetries(TMessage msg);

        protected readonly object objDictonaryLock = new object();

        #region Protected methods

        /// <summary>
        /// Restarts the polling timer with a due time of 0, so a tick follows at once, at either
        /// the fast or the normal period. The timer change and the flag are updated under the same
        /// lock so they cannot disagree.
        /// </summary>
        protected void SetFastDownload(bool fast)
        {
            lock (objTimerLock)
            {
                tmrPoolingLoop.Change(0, fast ? FAST_TIMER_LOOP : TIMER_LOOP);
                bFastDownload = fast;
            }
        }

        /// <summary>
        /// Priority is only changed while the thread is Running, sleeping or Background. It is
        /// logged only when the value actually changes.
        /// </summary>
        protected void SetThreadPriority(ThreadPriority threadPriority)
        {
            if (trdPooling != null)
            {
                switch (trdPooling.ThreadState)
                {
                    case ThreadState.Running:
                    case ThreadState.WaitSleepJoin:
                    case ThreadState.Background:
                        ThreadPriority prev = trdPooling.Priority;
                        trdPooling.Priority = threadPriority;
                        if (prev != trdPooling.Priority)
                        {
                            RILCommonDebug.DBG("Thread priority " + trdPooling.Priority, false);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Only acts when connected. Polling continuation is switched off and the network is marked
        /// disconnected before the transport disconnects. Exceptions are logged and not rethrown.
        /// </summary>
        protected override void CloseConnection()
        {
            try
            {
                if (Connected)
                {
                    ContinuePooling(false);
                    SetNetworkDisconnected();
                    RILCommonDebug.DBG("Disconnect", false);
                    conConnection.Disconnect();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Does nothing on a disabled network. Otherwise it marks the panel Initializing and stores
        /// an INIT_PANEL download record for it, keyed by network id, panel id and hardware id, so
        /// the panel is set up through the normal download path.
        /// </summary>
        protected void InitPanel(TPanel pnl)
        {
            try
            {
                if (Enabled)
                {
                    TPanelInfo pi = pnl.Info;
                    pi.wStatus = (byte)ePanelStatus.Initializing;

                    DB.Instance.InsertDownload(new DownloadInfo(Info.ID, pnl.Info.ID, AC215Commands.INIT_PANEL, pnl.Info.IdHardware, 0, 0));
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// A stopped or disabled network forces Disabled. Otherwise, outside a firmware finish,
        /// Boot and Final are kept and any other status becomes IncrementalUpload when
        /// iFullUploadNum &gt; 0, else Enabled. After firmware, a panel whose bFWUpdating is false
        /// gets FinishUpdating. For example, a panel with iFullUploadNum 3 and bFWUpdating true
        /// ends as IncrementalUpload.
        /// </summary>
        protected virtual byte GetPanelStatus(TPanelInfo pnl, bool afterfirmware)
        {
            byte retval;
            switch ((eNetworkStatus)Info.wStatus)
            {
                case eNetworkStatus.Stopped:
                case eNetworkStatus.Disabled:
                    retval = (byte)ePanelStatus.Disabled;
                    break;
                default:
                    if (!afterfirmware)
                    {
                        switch ((ePanelStatus)pnl.wStatus)
                        {
                            case ePanelStatus.Boot:
                            case ePanelStatus.Final:
                                retval = pnl.wStatus;
                                break;
                            default:
                                retval = (byte)(pnl.iFullUploadNum > 0 ? ePanelStatus.IncrementalUpload : ePanelStatus.Enabled);
                                break;
                        }
                    }
                    else
                    {
                        retval = (byte)(!pnl.bFWUpdating ? ePanelStatus.FinishUpdating : pnl.iFullUploadNum > 0 ? ePanelStatus.IncrementalUpload : ePanelStatus.Enabled);
                    }
                    break;
            }
            return retval;
        }

        /// <summary>
        /// Boot and Final are left alone. A disabled panel becomes Final when it has no firmware
        /// string and Disabled when it has one. An enabled panel on a disabled network becomes
        /// NetworkDisabled. A change is only raised when HasPanel reports no panel for the hardware
        /// id.
        /// </summary>
        protected void CorrectPanelInfo(TPanelInfo pi)
        {
            byte prev = pi.wStatus;
            switch ((ePanelStatus)pi.wStatus)
            {
                case ePanelStatus.Boot:
                case ePanelStatus.Final:
                    break;
                default:
                    if (!pi.bEnabled)
                    {
                        pi.wStatus = (byte)(string.IsNullOrEmpty(pi.tFirmware) ? ePanelStatus.Final : ePanelStatus.Disabled);
                    }
                    else if (!Enabled)
                    {
                        pi.wStatus = (byte)ePanelStatus.NetworkDisabled;
                    }
                    break;
            }
            if (prev != pi.wStatus && !HasPanel(pi.IdHardware))
            {
                RaisePanelStatusChanged(pi, prev);
            }
        }

        /// <summary>
        /// Sends one message and waits for its answer. It returns true on an answer, or at once
        /// after sending to panel id 255, which is not waited for. It returns false when not
        /// connected, when aborted, or when retries run out.
        /// </summary>
        protected override bool SendMessage(TMessage msg)
        {
            try
            {
                if (!Connected)
                {
                    RILCommonDebug.DBG("Ignoring command: " + msg.Command, false);
                    LogPing();
                    return false;
                }
                // Remembered under objMessageLock because VerifyChecksum reads msgLastCommand to
                // decide whether the answer carries a CRC.
                int retries = GetRetries(msg);
                lock (objMessageLock) { msgLastCommand = msg; }

                // The sequence number wraps 255 to 0, so successive messages go …254, 255, 0, 1…,
                // and it is built into the frame by GetMessage.
                if (bytMsgNum == 255)
                {
                    bytMsgNum = 0;
                }
                else
                {
                    bytMsgNum++;
                }
                byte[] bytOut = msg.GetMessage(bytMsgNum);

                if (msg.Command != AC215Commands.GetEvents)
                {
                    RILCommonDebug.DBG(Info.ID + "-" + msg.PanelId + " " + msg.Command + " " + msg, false);
                }

                int timeout = GetMessageTimeout(msg);
                int totalretries = 0;
                try
                {
                    // Cleared before the first send so that a signal left from an earlier message
                    // is not taken as this message's answer.
                    areAnswer.Reset();

                    while (retries > 0)
                    {
                        // A pass where the connection cannot be opened does not use up a retry,
                        // but it still counts toward MAX_TOTAL_RETRIES, so a dead link gives up
                        // after 10 passes.
                        if (!Connected && !OpenConnection())
                        {
                            RILCommonDebug.DBG("Connection fault", false);
                        }
                        else
                        {
                            retries--;
                            // Leftover received bytes are dropped so that the answer to this send
                            // is not parsed together with older data.
                            bufIn.ClearBuffer();
                            Send(bytOut);
                            bAbortSending = false;
                            bReceiveFault = false;
                            if (msg.PanelId == 255 || areAnswer.WaitOne(timeout, false))
                            {
                                return true;
                            }
                            if (bReceiveFault)
                            {
                                if (bLogHeaderErrors)
                                {
                                    RILCommonDebug.DBG("Answer receiving fault", false);
                                }
                                // A corrupted answer gives its retry back, so only real timeouts
                                // use up retries. totalretries still rises and bounds this at 10
                                // passes.
                                retries++;
                            }
                            if (bAbortSending)
                            {
                                return false;
                            }
                        }
                        totalretries++;
                        RILCommonDebug.DBG(msg.Command + " totalretries=" + totalretries, false);
                        if (totalretries >= MAX_TOTAL_RETRIES)
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                }
                // On failure with FastCommand false and a known panel, TimeOutNow is raised with
                // the last command. The ping log and the OnSendingFault hook run in every failure
                // case.
                if (!FastCommand)
                {
                    if (HasPanel(msg.PanelId))
                        RaiseTimeOutNow(this[msg.PanelId] as TPanel, msgLastCommand);
                }
                LogPing();
                OnSendingFault(msg, totalretries);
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
        /// Hook for derived classes, called after the send loop gives up. It receives the number of
        /// passes made.
        /// </summary>
        protected virtual void OnSendingFault(TMessage msg, int totalretries) { }

        protected override void Send(byte[] bytOut)
        {
            Send(bytOut, conConnection);
        }

        /// <summary>
        /// If the given connection is down, nothing is sent and NetworkFailed is raised instead.
        /// Frames are hex-logged only when bLogAllMessages is set.
        /// </summary>
        protected void Send(byte[] bytOut, ICanSendData con)
        {
            try
            {
                if (!con.Connected)
                {
                    RaiseNetworkFailed();
                }
                else
                {
                    if (bLogAllMessages)
                    {
                        RILCommonDebug.DBG("Sent: " + ByteBuffer.ByteArrToString(bytOut), false);
                    }
                    con.SendData(bytOut, bytOut.Length);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Wait per attempt in SendMessage. The default is REQUEST_TIMEOUT for every message.
        /// </summary>
        protected virtual int GetMessageTimeout(TMessage msg)
        {
            return REQUEST_TIMEOUT;
        }
        #endregion

        /// <summary>
        /// An answer is refused when no command has been sent. For CRC commands the length byte at
        /// startByte + SizeOffset - 4 gives the span: with length 10, 16 bytes from startByte are
        /// checked against the two bytes after endByte, high byte first. Non-CRC commands use the
        /// base checksum.
        /// </summary>
        protected override bool VerifyChecksum(byte[] pdu, int startByte, int endByte)
        {
            if (msgLastCommand == null)
            {
                return false;
            }
            if (msgLastCommand.IsCRC)
            {
                int msgLen = pdu[startByte + SizeOffset - 4];
                ushort calcCRC = BaseProtocolMessage.GetCRC(pdu, startByte, msgLen + 6);
                ushort rxCRC = (ushort)((pdu[endByte + 1] << 8) + pdu[endByte + 2]);
                return calcCRC == rxCRC;
            }
            return base.VerifyChecksum(pdu, startByte, endByte);
        }

        #region Raising events
        /// <summary>
        /// Clears the full-upload counter, marks the panel Enabled and raises FullUploadStatus with
        /// finished set to true.
        /// </summary>
        protected void FinishFullUpload(TPanel pnl)
        {
            RILCommonDebug.DBG("Full upload finished on panel " + pnl.Info.tDesc);
            pnl.Info.iFullUploadNum = 0;
            pnl.Info.wStatus = (byte)ePanelStatus.Enabled;
            RaiseFullUploadStatus(pnl.Info, true);
        }

        protected void RaiseAnswerFirmVer(TPanel pnl, TMessage msg, TPanelInfo info, bool savecounter, int pnlevntnum, int fullupnum)
        {
            if (AnswerFirmVer != null)
            {
                AnswerFirmVer(pnl, new AnswerFirmVerEventArgs(msg, info.Clone() as TPanelInfo, savecounter, pnlevntnum, fullupnum));
            }
        }

        protected void RaiseFullUploadStatus(TPanelInfo info, bool finished)
        {
            if (FullUploadStatus != null)
            {
                FullUploadStatus(this, new FullUploadEventArgs(info.Clone() as TPanelInfo, finished));
            }
        }

        protected void RaiseTransportState(TransportResponse resp)
        {
            if (TransportState != null)
            {
                TransportState(Info, new TransportStateEventArgs(resp));
            }
        }

        /// <summary>
        /// For the five manual-operation commands an acknowledgement also raises
        /// ManualOperationState with received true. RaiseTimeOutNow raises the same event with
        /// false for these commands.
        /// </summary>
        protected void RaiseAnswerAck80(TPanel pnl, TMessage msg)
        {
            switch (msg.Command)
            {
                case AC215Commands.RemoveUserFormBoth:
                case AC215Commands.SetValueAreaMemory:
                case AC215Commands.WriteParamsBlockRAM:
                case AC215Commands.UpdateRelayTimeRAM:
                case AC215Commands.AddUserPasswordRAM:
                    RaiseManualOperationState(pnl, true, msg);
                    break;
            }
            if (AnswerAck80 != null)
            {
                AnswerAck80(pnl, new AnswerAck80EventArgs(msg));
            }
        }

        protected void RaiseAnswerUsersStatus(TPanel pnl, TMessage msg, UserStatusInfo[] stat, bool savetodb)
        {
            if (AnswerUsersStatus != null)
            {
                AnswerUsersStatus(pnl, new AnswerUsersStatusEventArgs(msg, stat, savetodb));
            }
        }

        protected void RaiseAnswerTime(TPanel pnl, TMessage msg, DateTime date)
        {
            if (AnswerTime != null)
            {
                AnswerTime(pnl, new AnswerTimeEventArgs(msg, date));
            }
        }

        protected void RaiseAnswerFirmwareAck(TPanel pnl, TMessage msg, eFirmwareAck ack)
        {
            if (AnswerFirmwareAck != null)
            {
                AnswerFirmwareAck(pnl, new AnswerFirmwareEventArgs(msg, ack));
            }
        }

        protected void RaiseAnswerEvents(TPanel pnl, byte[] status, byte[][] evs, int pnlevntnum)
        {
            if (AnswerEvents != null)
            {
                AnswerEvents(pnl, new AnswerEventsEventArgs(status, evs, pnlevntnum));
            }
        }

        protected void RaiseNetworkFailed()
        {
            if (NetworkFailed != null)
            {
                NetworkFailed(this, new EventArgs());
            }
        }

        protected void RaiseEventNumChanged(TPanel pnl, int evntnum, int fullupload)
        {
            if (EventNumChanged != null)
            {
                EventNumChanged(pnl, new EventNumChangedEventArgs(evntnum, fullupload));
            }
        }

        private void RaiseManualOperationState(TPanel pnl, bool received, TMessage msg)
        {
            if (ManualOperationState != null)
            {
                ManualOperationState(pnl, new ManualOperationStateEventArgs(received, msg));
            }
        }

        protected void RaisePanelDetected(TPanelInfo info)
        {
            if (PanelDetected != null)
            {
                PanelDetected(this, new PanelDetectedEventArgs(info));
            }
        }

        protected void RaisePanelsUpdated()
        {
            if (PanelsUpdated != null)
            {
                PanelsUpdated(this, new EventArgs());
            }
        }

        private void RaisePanelStatusChanged(BaseEntityInfo info, byte prev)
        {
            if (PanelStatusChanged != null)
            {
                PanelStatusChanged(this, new StatusChangedEventArgs(info, prev));
            }
        }

        /// <summary>
        /// The message is removed from the panel before the status is updated. A failed init gives
        /// InitFaulted. A successful firmware message sets the post-firmware status, then
        /// InitPanel, which on an enabled network overwrites it with Initializing.
        /// LinkedMessageFinished is raised even when pnl is null.
        /// </summary>
        protected void RaiseLinkedMessageFinished(bool success, TMessage msg, TPanel pnl)
        {
            if (pnl != null)
            {
                pnl.Delete(msg);
                if (msg is IInitPanelMessage)
                {
                    pnl.Info.wStatus = success ? GetPanelStatus(pnl.Info, false) : (byte)ePanelStatus.InitFaulted;
                }
                else if (msg is IFirmwareProgrammingMessage)
                {
                    if (success)
                    {
                        pnl.Info.wStatus = GetPanelStatus(pnl.Info, true);
                        pnl.SetSkipAfterFirmwareUpdate();
                        InitPanel(pnl);
                        RaiseFirmwareProgrammingStatus(pnl, eDownloadFirmwareStatus.Finished);
                    }
                    else
                    {
                        pnl.Info.wStatus = (byte)ePanelStatus.FirmwareUpdateFaulted;
                        RaiseFirmwareProgrammingStatus(pnl, eDownloadFirmwareStatus.Failed);
                    }
                }
            }
            if (LinkedMessageFinished != null)
            {
                LinkedMessageFinished(this, new LinkedMessageFinishedEventArgs(msg, success));
            }
        }

        private void RaiseDownloadStatusChanged(object sender, DownloadStatusEventArgs args)
        {
            if (DownloadStatusChanged != null)
            {
                DownloadStatusChanged(sender, args);
            }
        }

        protected void RaiseFirmwareProgrammingStatus(object sender, eDownloadFirmwareStatus status)
        {
            if (FirmwareProgrammingStatus != null)
            {
                FirmwareProgrammingStatus(sender, new FirmwareProgrammingEventArgs(status));
            }
        }

        private void RaiseTimeOutNow(TPanel pnl, TMessage msg)
        {
            switch (msg.Command)
            {
                case AC215Commands.RemoveUserFormBoth:
                case AC215Commands.SetValueAreaMemory:
                case AC215Commands.WriteParamsBlockRAM:
                case AC215Commands.UpdateRelayTimeRAM:
                case AC215Commands.AddUserPasswordRAM:
                    RaiseManualOperationState(pnl, false, msg);
                    break;
            }
            if (TimeOutNow != null)
            {
                TimeOutNow(pnl, new TimeOutNowEventArgs(msg));
            }
        }

        private void RaisePanelFailed(TPanel pnl, PanelFailedEventArgs args)
        {
            if (PanelFailed != null)
            {
                PanelFailed(pnl, args);
            }
        }

        private void RaisePanelFailCanceled(TPanel pnl, EntityEventArgs args)
        {
            if (PanelFailCanceled != null)
            {
                PanelFailCanceled(pnl, args);
            }
        }
        #endregion

        #region Protected events
        /// <summary>
        /// Marks the panel Failed and counts it. Unless the network is Disconnected, the network
        /// becomes Fault when every panel has failed and MildFault otherwise: with 3 panels, 1
        /// failure gives MildFault and 3 give Fault.
        /// </summary>
        protected void OnPanelFailed(object sender, PanelFailedEventArgs args)
        {
            RILCommonDebug.DBG("OnPanelFailed " + Info.ID + "-" + (sender as TPanel).Info.IdHardware);
            RaisePanelFailed(sender as TPanel, args);
            (sender as TPanel).Info.wStatus = (byte)ePanelStatus.Failed;
            iFailedPanels++;
            if (Info.wStatus != (byte)eNetworkStatus.Disconnected)
            {
                Info.wStatus = (byte)(iFailedPanels != Panels.Count() ? eNetworkStatus.MildFault : eNetworkStatus.Fault);
            }
        }

        /// <summary>
        /// The panel goes back to its computed status, or Disabled if it is not enabled. The
        /// network then becomes Running when no failures remain, else MildFault. There is no
        /// Disconnected check here, so any network status is replaced.
        /// </summary>
        protected void OnPanelFailCanceled(object sender, EventArgs args)
        {
            TPanel pnl = (sender as TPanel);
            RILCommonDebug.DBG("OnPanelFailCanceled " + Info.ID + "-" + pnl.Info.IdHardware);
            RaisePanelFailCanceled(pnl, new EntityEventArgs(pnl.Info, pnl.Info.ID));
            (sender as TPanel).Info.wStatus = pnl.Info.bEnabled ? GetPanelStatus(pnl.Info, false) : (byte)ePanelStatus.Disabled;
            iFailedPanels--;
            Info.wStatus = (byte)(iFailedPanels != 0 ? eNetworkStatus.MildFault : eNetworkStatus.Running);
        }

        /// <summary>
        /// A panel entering Boot or Final is turned off before the change is forwarded with its
        /// previous status.
        /// </summary>
        protected void OnPanelStatusChanged(object sender, EntityStatusChangedEventArgs args)
        {
            TPanel pnl = sender as TPanel;
            TPanelInfo pi = pnl.Info;
            RILCommonDebug.DBG("OnPanelStatusChanged " + Info.ID + "-" + pi.IdHardware + " " + (ePanelStatus)pi.wStatus);
            switch ((ePanelStatus)pi.wStatus)
            {
                case ePanelStatus.Boot:
                case ePanelStatus.Final:
                    pi.bEnabled = false;
                    break;
            }
            RaisePanelStatusChanged(pi, args.PrevStatus);
        }

        /// <summary>
        /// Disabling a panel resets its timeouts, sets Disabled unless it is in Boot or Final, and
        /// calls Clear(true), logging any exception. Enabling it re-runs InitPanel, except during a
        /// firmware update.
        /// </summary>
        protected void OnPanelEnabledChanged(object sender, EventArgs args)
        {
            TPanel pnl = sender as TPanel;
            RILCommonDebug.DBG("OnPanelEnabledChanged " + Info.ID + "-" + pnl.Info.IdHardware + " " + pnl.Info.bEnabled);
            if (!pnl.Info.bEnabled)
            {
                pnl.Timeouts = 0;
                if (pnl.Info.wStatus != (byte)ePanelStatus.Boot && pnl.Info.wStatus != (byte)ePanelStatus.Final)
                {
                    pnl.Info.wStatus = (byte)ePanelStatus.Disabled;
                }
                try
                {
                    pnl.Clear(true);
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                }
            }
            else if (pnl.Info.wStatus != (byte)ePanelStatus.FirmwareUpdating)
            {
                InitPanel(pnl);
            }
        }

        /// <summary>
        /// Recomputes all totals from scratch under objDownloadsLock. Only panels with upgrade work
        /// add to the upgrade figures. With fast download allowed, 15 downloads plus 6 upgrade
        /// messages (21) switch fast mode on, and it stays on until the sum falls below 20.
        /// </summary>
        protected void OnDownloadStatusChanged(object sender, DownloadStatusEventArgs args)
        {
            lock (objDownloadsLock)
            {
                DownloadsNum = 0;
                UpgradeMessages = 0;
                UpgradePanels = 0;
                TotalUpgradeMessages = 0;
                foreach (var item in Panels)
                {
                    TPanel pnl = item as TPanel;
                    DownloadsNum += pnl.DownloadsNum;
                    if (pnl.TotalUpgradeMessages > 0)
                    {
                        UpgradeMessages += pnl.UpgradeMessages;
                        UpgradePanels++;
                        TotalUpgradeMessages += pnl.TotalUpgradeMessages;
                    }
                }
                if (bEnableFastDownload)
                {
                    if (bFastDownload)
                    {
                        if ((DownloadsNum + UpgradeMessages) < DOWNLOADS_TO_FAST)
                        {
                            SetFastDownload(false);
                        }
                    }
                    else
                    {
                        if ((DownloadsNum + UpgradeMessages) >= DOWNLOADS_TO_FAST)
                        {
                            SetFastDownload(true);
                        }
                    }
                }
                RaiseDownloadStatusChanged(this, new DownloadStatusEventArgs(DownloadsNum, UpgradePanels, UpgradeMessages, TotalUpgradeMessages));
            }
        }

        private readonly object objDownloadsLock = new object();
        #endregion

        private readonly object objTimerLock = new object();

        /// <summary>
        /// A change of port or IP address reconnects. The daylight setting is unchanged when both
        /// are null or both give the same timespan. Any other daylight difference resets
        /// dLastTimeUpdate to the default DateTime.
        /// </summary>
        protected override void OnChangingInfo(TNetworkInfo oldinfo)
        {
            if (!(oldinfo.iPort == Info.iPort
                && oldinfo.IPAddress() == Info.IPAddress()))
            {
                CloseConnection();
                OpenConnection();
            }
            if (!(oldinfo.NetworkDaylight == null
                && Info.NetworkDaylight == null
                || oldinfo.NetworkDaylight != null
                && Info.NetworkDaylight != null
                && oldinfo.NetworkDaylight.GetTimespan() == Info.NetworkDaylight.GetTimespan()))
            {
                dLastTimeUpdate = new DateTime();
            }
        }

        protected AcNetworkBase() { }
    }
}
