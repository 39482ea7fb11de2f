/*
 * Provides the shared machinery for a polled network link whose loop, connection handling and
 * sending are supplied by subclasses. A timer ticks every 500 ms, and each tick signals arePooling
 * to release the polling thread once. Outgoing messages are collected in a buffer under
 * objBufferLock, and MoveFromBufferToQueue later merges them into the priority-ordered queue. Data
 * read from the connection goes to Received together with the shared input buffer, which calls
 * back VerifyChecksum and ContinuePooling; ContinuePooling records the result and signals
 * areAnswer. StopPooling halts the timer, detaches the connection and wakes the thread after
 * clearing Enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    public abstract class NetworkBase<MessageType, InfoType, TByteBuffer> :
        NetworkBase,
        INetworkBase
            where MessageType : BaseProtocolMessage
            where InfoType : BaseEntityInfo, IStatusInfo
            where TByteBuffer : ByteBuffer, new()
    {
        #region Private Constants

        /// <summary>
        /// Period in milliseconds of the polling timer, used by StartTimerLoop and by PauseNetwork.
        /// </summary>
        protected const int TIMER_LOOP = 500;
        protected const int REQUEST_TIMEOUT = 3000;
        protected const int MAX_TRY_CONNECT = 10;

        protected const int MODEM_WAIT = 2000;
        protected const int MODEM_TIMEOUT = 5000;
        protected const int LONG_MODEM_TIMEOUT = 40000;

        /// <summary>
        /// One hour.
        /// </summary>
        protected static readonly TimeSpan UPDATE_TIME_PERIOD = new TimeSpan(1, 0, 0);

        private const string UNKNOWN_NETWORK = "Unknown network";

        /// <summary>
        /// Delay in milliseconds before the timer ticks again after PauseNetwork.
        /// </summary>
        private const int PAUSE_LENGTH = 15000;

        #endregion

        #region Protected Members

        protected readonly object objQueueLock;
        protected readonly object objBufferLock;
        protected readonly object objPoolingLock;
        protected readonly object objMessageLock;
        internal readonly object objEnabledLock;

        /// <summary>
        /// Each set releases one waiter and then resets by itself, so several ticks arriving before
        /// the waiter runs collapse into a single wake-up.
        /// </summary>
        protected readonly System.Threading.AutoResetEvent arePooling;
        protected readonly System.Threading.AutoResetEvent areAnswer;

        protected readonly List<MessageType> lstMessages;
        protected readonly List<MessageType> lstBufferMessages;

        protected System.Threading.Timer tmrPoolingLoop;
        protected System.Threading.Thread trdPooling;

        protected Shared.RILShared.BaseConnection conConnection;

        protected MessageType msgLastCommand;

        protected readonly TByteBuffer bufIn;

        protected InfoType itInfo;

        protected DateTime dLastTimeUpdate;

        protected string strNetworkName = UNKNOWN_NETWORK;

        protected byte bytMsgNum = 0;

        protected bool bPassed;

        protected bool bLogHeaderErrors;
        private bool bPingNetworkOnError;
        protected bool bLogAllMessages;
        protected bool bReceiveFault;

        /// <summary>
        /// Set by PauseNetwork so that the first tick after the pause is logged once.
        /// </summary>
        private bool bEchoNextTick = false;

        #endregion

        #region Public Events

        public event EventHandler<StatusChangedEventArgs> StatusChanged;

        #endregion

        #region Constructor

        internal NetworkBase()
        {
            objQueueLock = new object();
            objBufferLock = new object();
            objPoolingLock = new object();
            objMessageLock = new object();
            objEnabledLock = new object();

            bufIn = new TByteBuffer();
            // Hands the input buffer callbacks bound to this instance, so checksum checks and
            // reply results flow back into this network object.
            bufIn.VerifyChecksum = new VerifyChecksumDelegate(VerifyChecksum);
            bufIn.ContinuePooling = new ContinuePoolingDelegate(ContinuePooling);

            arePooling = new System.Threading.AutoResetEvent(false);
            areAnswer = new System.Threading.AutoResetEvent(false);
            lstMessages = new List<MessageType>();
            lstBufferMessages = new List<MessageType>();
        }
        #endregion

        #region Properties

        public InfoType Info
        {
            get
            {
                return itInfo;
            }
            set
            {
                try
                {
                    var itOldInfo = itInfo;

                    // Handlers are detached from the old info object so that its later changes no
                    // longer reach this network.
                    if (itInfo != null)
                    {
                        itInfo.EnabledChanged -= OnEnabledChanged;
                        itInfo.StatusChanged -= OnStatusChanged;
                    }

                    itInfo = value;

                    itInfo.EnabledChanged += OnEnabledChanged;
                    itInfo.StatusChanged += OnStatusChanged;

                    // On the first assignment there is no old object and no change events are
                    // raised. Otherwise any status or enabled difference between the old and new
                    // object is reported as if the value had changed, and OnChangingInfo runs
                    // after those events.
                    if (itOldInfo != null)
                    {
                        if (itOldInfo.wStatus != Info.wStatus)
                        {
                            OnStatusChanged(Info, new EntityStatusChangedEventArgs(itOldInfo.wStatus));
                        }

                        if (itOldInfo.bEnabled != Info.bEnabled)
                        {
                            OnEnabledChanged(Info, new EventArgs());
                        }

                        OnChangingInfo(itOldInfo);
                    }
                }
                catch (Exception e)
                {
                    Shared.RILShared.RILCommonDebug.ErrorLog(e);
                }
            }
        }


        public bool Connected
        {
            get
            {
                try
                {
                    // Reports false when there is no connection object, and also when reading its
                    // state throws.
                    return (conConnection != null) && (conConnection.Connected);
                }
                catch (Exception e)
                {
                    Shared.RILShared.RILCommonDebug.ErrorLog(e);
                }

                return false;
            }
        }


        public bool Enabled
        {
            get
            {
                return Info.bEnabled;
            }
            protected set
            {
                Info.bEnabled = value;
            }
        }

        public int MessageCount
        {
            get
            {
                // Counts both the queued messages and those still waiting in the buffer for
                // MoveFromBufferToQueue.
                return lstMessages.Count + lstBufferMessages.Count;
            }
        }

        #endregion

        #region Messages

        public abstract bool AddMessage(MessageType msg);
        public abstract MessageType[] AddMessages(MessageType[] msg);

        /// <summary>A new (unstarted) polling thread running Pooling.</summary>
        protected void CreatePoolingThread()
        {
            // As a background thread it does not keep the process alive. Its name is the network
            // name current at creation, so strNetworkName should be set before this call.
            trdPooling = new System.Threading.Thread(Pooling) { Name = strNetworkName, IsBackground = true };
        }

        protected void ContinuePooling(bool passed)
        {
            try
            {
                // The result is stored before the event is set, so the waiter released by
                // areAnswer reads the current value of bPassed.
                bPassed = passed;
                areAnswer.Set();
            }
            catch (Exception e)
            {
                Shared.RILShared.RILCommonDebug.ErrorLog(e);
            }
        }

        #endregion

        #region Public Methods

        public abstract void StartPooling();

        public virtual void StopNetwork()
        {
            Info.EnabledChanged -= OnEnabledChanged;
            Info.StatusChanged -= OnStatusChanged;
        }

        public virtual void StopPooling(bool sync)
        {
            try
            {
                // The timer is stopped first so that no new tick signals arePooling while the
                // thread is being shut down.
                StopTimerLoop();

                if (conConnection != null)
                {
                    conConnection.Disconnect();
                    // Removing the handler means data arriving after the disconnect no longer
                    // reaches Received.
                    conConnection.SockRead -= OnDataRead;
                }

                if (trdPooling.IsAlive)
                {
                    Shared.RILShared.RILCommonDebug.DBG(String.Concat("StopPolling ", Info.ID), false);

                    try
                    {
                        // Enabled is cleared before arePooling is set, so the polling thread woken
                        // here sees the network disabled rather than waiting for a tick from the
                        // stopped timer.
                        Enabled = false;
                        arePooling.Set();
                    }
                    catch (Exception e)
                    {
                        Shared.RILShared.RILCommonDebug.ErrorLog(e);
                    }

                    // Only a synchronous stop blocks the caller until the polling thread has
                    // finished.
                    if (sync && trdPooling.IsAlive)
                    {
                        trdPooling.Join();
                    }
                }
            }
            catch (Exception e)
            {
                Shared.RILShared.RILCommonDebug.ErrorLog(e);
            }
        }

        public virtual void ReadIniSettings()
        {
            // Each flag is on only when the value is exactly "1"; a missing key defaults to "0".
            bLogHeaderErrors = (IniFile.GetValue("LogHeaderErrors", "0") == "1");
            bPingNetworkOnError = (IniFile.GetValue("PingNetworkOnError", "0") == "1");
            bLogAllMessages = (IniFile.GetValue("LogAllMessages", "0") == "1");

            // This is a static setting on ByteBuffer, so the last network to read its settings
            // decides it for every buffer.
            ByteBuffer.LogHeaderErrors = bLogHeaderErrors;
        }

        public void ChangeLanguage(Brarenix.Musketeer.Shared.ACCSInterface.LanguageChangedEventArgs args)
        {
            // The cultures are applied only to a thread that already exists; a thread created
            // later keeps its own default culture.
            if (trdPooling != null)
            {
                trdPooling.CurrentCulture = args.CurrentCulture;
                trdPooling.CurrentUICulture = args.CurrentUICulture;
            }
        }

        #endregion

        #region Abstract Methods

        public abstract void LogPing();

        public abstract void UpdateTimeDate();

        protected abstract void Pooling();

        #endregion

        #region Protected Methods

        protected abstract bool OpenConnection();

        protected abstract void CloseConnection();

        protected void StartTimerLoop()
        {
            try
            {
                // A due time of 0 fires the first tick at once, then every TIMER_LOOP
                // milliseconds.
                tmrPoolingLoop.Change(0, TIMER_LOOP);
            }
            catch (Exception e)
            {
                Shared.RILShared.RILCommonDebug.ErrorLog(e);
            }
        }

        protected void StopTimerLoop()
        {
            try
            {
                Shared.RILShared.RILCommonDebug.DBG("StopTimerLoop " + Info.tDesc, false);

                // A value of -1 for both the due time and the period disables the timer until
                // Change is called again.
                tmrPoolingLoop.Change(-1, -1);
            }
            catch (Exception e)
            {
                Shared.RILShared.RILCommonDebug.ErrorLog(e);
            }
        }

        protected abstract void Received(byte[] data, TByteBuffer buff);

        protected virtual void SetReceiveFault(bool value, TByteBuffer buff)
        {
            bReceiveFault = value;
        }
        protected abstract bool SendMessage(MessageType msg);

        protected abstract void Send(byte[] bytOut);

        #endregion

        #region Protected Events

        protected virtual void OnChangingInfo(InfoType oldinfo)
        {
        }

        protected virtual void OnEnabledChanged(object sender, EventArgs args)
        {
            Shared.RILShared.RILCommonDebug.DBG("OnEnabledChanged " + Info.ID + " " + Enabled, false);
        }


        protected virtual void OnStatusChanged(object sender, EntityStatusChangedEventArgs args)
        {
            Shared.RILShared.RILCommonDebug.DBG("OnStatusChanged " + Info.ID + " " + (eNetworkStatus)Info.wStatus, false);
            // Subscribers of StatusChanged receive the current Info together with the status held
            // before the change.
            RaiseStatusChanged(args.PrevStatus);
        }


        protected void OnTick(object state)
        {
            try
            {
                if (bEchoNextTick)
                {
                    bEchoNextTick = false;
                    Shared.RILShared.RILCommonDebug.DBG("OnTick", false);
                }
                // Every tick, including the first one after a pause, releases the polling thread
                // once.
                arePooling.Set();
            }
            catch (Exception e)
            {
                Shared.RILShared.RILCommonDebug.ErrorLog(e);
            }
        }

        protected void OnDataRead(object sender, DataReadEventArgs args)
        {
            Received(args.Data, bufIn);
        }
        #endregion

        #region Private Static Methods

        /// <summary>
        /// Sums the bytes from startByte to endByte inclusive and keeps the low eight bits; for
        /// example, 0x80 plus 0x90 is 0x110, which gives 0x10.
        /// </summary>
        static byte ComputeChecksum(IList<byte> pdu, int startByte, int endByte)
        {
            uint sum = 0;
            for (int i = startByte; i <= endByte; i++)
            {
                sum += pdu[i];
            }
            return (byte)(sum & 0xff);
        }

        #endregion

        #region Protected Methods

        protected void LogPing(string ip)
        {
            try
            {
                // Pinging runs only when PingNetworkOnError is enabled in the settings.
                if (bPingNetworkOnError)
                {
                    var pinger = new System.Net.NetworkInformation.Ping();

                    var log = new System.Text.StringBuilder();
                    // Sends four pings and logs each round trip in milliseconds or the failure
                    // status, for example "Ping ip: 3, 2, TimedOut, 4".
                    for (int i = 0; i < 4; ++i)
                    {
                        if (i != 0)
                            log.Append(", ");
                        
                        var reply = pinger.Send(ip);
                        log.Append(reply.Status == System.Net.NetworkInformation.IPStatus.Success ? reply.RoundtripTime.ToString(System.Globalization.CultureInfo.InvariantCulture) : reply.Status.ToString());
                    }

                    Shared.RILShared.RILCommonDebug.DBG("Ping " + ip + ": " + log, false);
                }
            }
            catch(Exception ex)
            {
                Shared.RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region Virtual Methods

        protected virtual bool VerifyChecksum(byte[] pdu, int startByte, int endByte)
        {
            try
            {
                // The checksum byte is the one just after endByte. An index outside the array
                // throws, and the catch turns that into a failed check instead of an error.
                return pdu[endByte + 1] == ComputeChecksum(pdu, startByte, endByte);
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Private Methods

        protected void RaiseStatusChanged(byte prev)
        {
            // The event is raised on the caller's thread, synchronously, to every subscriber.
            if (StatusChanged != null)
            {
                StatusChanged(this, new StatusChangedEventArgs(Info, prev));
            }
        }

        protected void AddMessageToBuffer(MessageType msg)
        {
            lock (objBufferLock)
            {
                lstBufferMessages.Add(msg);
            }
        }

        protected void AddMessagesToBuffer(MessageType[] msg)
        {
            lock (objBufferLock)
            {
                lstBufferMessages.AddRange(msg);
            }
        }

        protected void MoveFromBufferToQueue()
        {
            lock (objBufferLock)
            {
                if (lstBufferMessages.Count > 0)
                {
                    // OrderBy is stable, so buffered messages of equal priority keep the order in
                    // which they were added.
                    var msgs = lstBufferMessages.OrderBy(msg => msg.Priority);
                    int ix = 0;
                    foreach (MessageType msg in msgs)
                    {
                        // Each message goes after every queued message with the same or a lower
                        // priority number. Because the buffered messages come in ascending order,
                        // ix never has to move back. For example, with queue priorities [1,3] and
                        // buffer [2,1], the message with priority 1 goes in at index 1, giving
                        // [1,1,3]; the search for the message with priority 2 then continues from
                        // index 1 and inserts it at index 2, giving [1,1,2,3].
                        while (ix < lstMessages.Count &&
                                lstMessages[ix].Priority <= msg.Priority)
                        {
                            ix++;
                        }
                        if (ix < lstMessages.Count)
                        {
                            lstMessages.Insert(ix, msg);
                        }
                        else
                        {
                            lstMessages.Add(msg);
                        }
                    }
                    // The buffer is emptied only after all its messages have been placed, and this
                    // happens inside the same lock, so a message added concurrently cannot be lost
                    // between the copy and the clear.
                    lstBufferMessages.Clear();
                }
            }
        }
        #endregion


        /// <summary>
        /// Behaves like StopPooling(true): it always waits for the polling thread to finish.
        /// </summary>
        public virtual void StopPooling()
        {
            try
            {
                StopTimerLoop();

                if (conConnection != null)
                {
                    conConnection.Disconnect();
                    conConnection.SockRead -= new EventHandler<DataReadEventArgs>(OnDataRead);
                }

                if (trdPooling.IsAlive)
                {
                    Shared.RILShared.RILCommonDebug.DBG(String.Concat("StopPolling ", Info.ID), false);
                    try
                    {
                        Enabled = false;
                        arePooling.Set();
                    }
                    catch (Exception e1)
                    {
                        Shared.RILShared.RILCommonDebug.ErrorLog(e1);
                    }
                    if (trdPooling.IsAlive)
                    {
                        trdPooling.Join();
                    }
                }
            }
            catch (Exception e)
            {
                Shared.RILShared.RILCommonDebug.ErrorLog(e);
            }
        }


        public void PauseNetwork()
        {
            Shared.RILShared.RILCommonDebug.DBG("PauseNetwork " + Info.tDesc, false);
            // The timer is stopped before the pending signal is cleared, so no tick can set
            // arePooling again between the two steps.
            tmrPoolingLoop.Change(-1, -1);

            bEchoNextTick = true;
            // Dropping a signal that is already pending stops the polling thread from running one
            // more cycle straight after the pause begins.
            arePooling.Reset();

            // Polling resumes after PAUSE_LENGTH milliseconds and then continues at the normal
            // TIMER_LOOP period.
            tmrPoolingLoop.Change(PAUSE_LENGTH, TIMER_LOOP);
        }
    }
}
