/*
 * Base class for drivers that exchange framed protocol messages with a device over a
 * BaseConnection. Subclasses supply connecting, pooling, sending and parsing. This class holds the
 * shared state: a 4096-byte receive buffer with fill count iInPtr, a message list, locks, and two
 * auto-reset events. arePooling wakes the pooling thread on each timer tick and when StopPooling
 * runs; areAnswer is set by ContinuePooling together with a pass or fail result. Incoming bytes go
 * from OnDataRead to the subclass's Received. That method can use CheckAnswer to collect bytes and
 * find a complete, checksum-verified frame, and ShiftInBuffer to drop the bytes it has consumed.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

#endregion

namespace Brarenix.Musketeer.Server
{
    public abstract class NetworkBase<MessageType, InfoType> where MessageType : BaseProtocolMessage where InfoType : BaseEntityInfo, IStatusInfo
    {
        #region Constants

        /// <summary>
        /// Period in ms used by StartTimerLoop; each tick sets arePooling.
        /// </summary>
        protected const int TIMER_LOOP = 500;
        protected const int REQUEST_TIMEOUT = 3 * 1000;
        protected const int MAX_TRY_CONNECT = 10;

        protected const int MODEM_WAIT = 2000;
        protected const int MODEM_TIMEOUT = 5000;
        /// <summary>
        /// 5000 × 8 = 40000 ms.
        /// </summary>
        protected const int LONG_MODEM_TIMEOUT = MODEM_TIMEOUT * 8;

        /// <summary>
        /// CheckAnswer subtracts this from the position of the FF 55 01 marker to get the frame
        /// start, so the marker sits at frame offset 2.
        /// </summary>
        protected const int POINTER_START_POSITION = 2;

        private const string UNKNOWN_NETWORK = "Unknown network";
        private const int BUFFER_SIZE = 4096;
        #endregion Constants

        #region Fields

        /// <summary>
        /// Bytes 0 to iInPtr-1 hold received data not yet consumed.
        /// </summary>
        protected readonly byte[] bytIn = new byte[BUFFER_SIZE];
        protected readonly AutoResetEvent arePooling;
        /// <summary>
        /// Set by ContinuePooling after bPassed is written, releasing a wait for the answer to the
        /// last command.
        /// </summary>
        protected readonly AutoResetEvent areAnswer;
        protected readonly object objQueueLock = new object(); 
        protected readonly object objPoolingLock = new object();
        protected readonly object objInLock = new object();
        internal readonly object objEnabledLock = new object();
        protected readonly List<MessageType> lstMessages;
        protected Timer tmrPoolingLoop;
        protected Thread trdPooling;

        protected BaseConnection conConnection;

        protected MessageType msgLastCommand;
        private InfoType itInfo;

        /// <summary>
        /// Number of valid bytes in bytIn, which is also the next write position.
        /// </summary>
        protected int iInPtr;

        /// <summary>
        /// CheckAnswer compares this with frame byte 8 when called with checkver set.
        /// </summary>
        protected byte bytMsgNum;
        protected bool bPassed;

        protected bool bLogHeaderErrors;
        /// <summary>
        /// Set only by ReadIniSettings; LogPing(string) sends pings only when it is true.
        /// </summary>
        private bool bPingNetworkOnError;
        protected bool bLogAllMessages;

        protected bool bReceiveFault;

        protected string strNetworkName;

        #endregion Fields

        #region Ctor

        internal NetworkBase()
        {
            arePooling = new AutoResetEvent(false);
            areAnswer = new AutoResetEvent(false);
            lstMessages = new List<MessageType>();
            strNetworkName = UNKNOWN_NETWORK;
        }

        #endregion Ctor

        #region Events


        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        #endregion

        #region Properties

        public InfoType Info
        {
            get { return itInfo; }
            // Moves the EnabledChanged and StatusChanged handlers from the old entity to the new
            // one. If there was an old entity, it then runs the local handlers for any status or
            // enabled difference and calls OnChangingInfo with the old value. Assigning null
            // stores null, and the subscribe step then throws; that exception is logged.
            set
            {
                try
                {
                    var oldinfo = itInfo;
                    if (itInfo != null)
                    {
                        itInfo.EnabledChanged -= OnEnabledChanged;
                        itInfo.StatusChanged -= OnStatusChanged;
                    }

                    itInfo = value;

                    itInfo.EnabledChanged += OnEnabledChanged;
                    itInfo.StatusChanged += OnStatusChanged;

                    if (oldinfo != null)
                    {
                        // Status is compared before Enabled, so OnStatusChanged runs first; its
                        // args carry the old status.
                        if (oldinfo.wStatus != Info.wStatus)
                            OnStatusChanged(Info, new EntityStatusChangedEventArgs(oldinfo.wStatus));
                        if (oldinfo.bEnabled != Info.bEnabled)
                            OnEnabledChanged(Info, new EventArgs());
                        OnChangingInfo(oldinfo);
                    }
                }
                catch (Exception e)
                {
                    RILCommonDebug.ErrorLog(e);
                }
            }
        }

        public bool Connected
        {
            get
            {
                try
                {
                    // Returns false when there is no connection; an exception from the connection
                    // is logged and also yields false.
                    return conConnection != null && conConnection.Connected; 
                }
                catch (Exception e)
                {
                    RILCommonDebug.ErrorLog(e);
                }
                return false;
            }
        }

        public bool Enabled {
            get { return Info.bEnabled; }
            // InfoType is constrained to the class BaseEntityInfo, so writing through this local
            // changes the entity itself.
            protected set { InfoType info = Info;
                info.bEnabled = value;
            }
        }
        #endregion Properties
        
        #region Methods

        public abstract void StartPooling();

        public abstract bool AddMessage(MessageType msg);

        public abstract void LogPing();
        protected abstract void Pooling();

        protected abstract bool OpenConnection();

        protected abstract void CloseConnection();

        /// <summary>
        /// Stores the result before setting areAnswer; CheckAnswer calls it with false for a frame
        /// that fails its checksum or number check.
        /// </summary>
        protected void ContinuePooling(bool passed)
        {
            try
            {
                bPassed = passed;
                areAnswer.Set();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        protected void StartTimerLoop()
        {
            try
            {
                // A due time of 0 fires the first tick at once, then every TIMER_LOOP ms; if
                // tmrPoolingLoop has not been created, the exception is logged.
                tmrPoolingLoop.Change(0, TIMER_LOOP);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        protected void StopTimerLoop()
        {
            try
            {
                RILCommonDebug.DBG("StopTimerLoop " + Info.tDesc); 
                // -1 for both arguments (Timeout.Infinite) stops the timer without disposing it.
                tmrPoolingLoop.Change(-1, -1);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        protected virtual void OnChangingInfo(InfoType oldinfo)
        {
        }

        protected virtual void OnEnabledChanged(object sender, EventArgs args)
        {
            RILCommonDebug.DBG("OnEnabledChanged " + Info.ID + " " + Enabled);
        }

        protected virtual void OnStatusChanged(object sender, EntityStatusChangedEventArgs args)
        {
            RILCommonDebug.DBG("OnStatusChanged " + Info.ID + " " + (eNetworkStatus)Info.wStatus);
        }

        /// <summary>
        /// Timer callback; ticks that arrive while arePooling is already set collapse into one
        /// wake-up.
        /// </summary>
        protected void OnTick(object state)
        {
            try
            {
                arePooling.Set();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        protected void OnDataRead(object sender, DataReadEventArgs args)
        {
            Received(args.Data);
        }

        protected abstract void Received(byte[] data);

        protected abstract bool SendMessage(MessageType msg);

        protected abstract void Send(byte[] bytOut);

        /// <summary>
        /// Drops the first pos bytes by moving the remaining iInPtr-pos bytes to the front. For
        /// example, iInPtr 20 and pos 12 copy bytes 12 to 19 into 0 to 7 and leave iInPtr at 8. A
        /// pos past iInPtr copies nothing and clamps iInPtr to 0; a negative pos changes nothing.
        /// </summary>
        protected void ShiftInBuffer(int pos)
        {
            if (pos >= 0)
            {
                for (var i = 0; i < iInPtr - pos; i++)
                    bytIn[i] = bytIn[i + pos];

                iInPtr -= pos;

                if (iInPtr < 0)
                    iInPtr = 0;
            }
        }

        /// <summary>
        /// Pings ip four times synchronously and logs each round-trip time, or the failure status,
        /// separated by commas; the call blocks for each ping in turn.
        /// </summary>
        protected void LogPing(string ip)
        {
            try
            {
                if (bPingNetworkOnError)
                {
                    var ping = new Ping();
                    PingReply reply;
                    var strRoundTrip = "";
                    for (var i = 0; i < 4; i++)
                    {
                        if (i != 0)
                            strRoundTrip += ", ";
                        reply = ping.Send(ip);
                        strRoundTrip += (reply.Status == IPStatus.Success) ? reply.RoundtripTime.ToString() : reply.Status.ToString();
                    }
            
                    RILCommonDebug.DBG("Ping " + ip + ": " + strRoundTrip);
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Appends data to bytIn and returns the start index of a complete, verified frame, or -1
        /// if no frame is ready or a frame was rejected. On success nothing is removed, so the
        /// caller shifts the buffer past the frame. As read here, a frame has the marker at offset
        /// 2, the message number at 8, a length byte at 9 and a total size of that byte plus 11.
        /// </summary>
        protected int CheckAnswer(byte[] data, bool checkver)
        {
            // An append that would reach the buffer's capacity discards everything already
            // buffered, along with data.
            if (iInPtr + data.Length >= bytIn.Length)
            {
                if (bLogHeaderErrors)
                    RILCommonDebug.DBG("Buffer overflow");
                iInPtr = 0;
                return -1;
            }

            Array.Copy(data, 0, bytIn, iInPtr, data.Length);
            iInPtr += data.Length;

            var strAll = "";
            if (bLogHeaderErrors)
                for (var i = 0; i < iInPtr; i++)
                    strAll += bytIn[i].ToString("X") + " ";

            // Given FindSubArray's bounds, a marker is found only when at least two more bytes
            // follow it in the buffer.
            var iStart = FindSubArray(bytIn, new byte[] { 0xFF, 0x55, 0x01 }, 0, iInPtr - 1);
            if (iStart == -1)
            {
                if (bLogHeaderErrors && data.Length > 1)
                    RILCommonDebug.DBG("Can't find start of message: " + strAll);
                return -1;
            }
            iStart -= POINTER_START_POSITION;

            // Waits for more bytes until the length byte at start+9 has arrived.
            if (iStart + 9 >= iInPtr)
            {
                if (bLogHeaderErrors)
                    RILCommonDebug.DBG("Can't find length of message: " + strAll);
                return -1;
            }

            // For example, a length byte of 0x05 gives a 16-byte frame from start to start+15,
            // whose last byte is the checksum over bytes start+4 to start+14.
            var iMessageLength = bytIn[iStart + 9] + 11;
            if (iStart + iMessageLength > iInPtr)
            {
                if (bLogHeaderErrors)
                    RILCommonDebug.DBG("Can't find end of message: " + strAll);
                return -1;
            }

            // A bad checksum reports a failed answer and drops everything up to the end of that
            // frame.
            if (!VerifyChecksum(bytIn, iStart + 4, iStart + iMessageLength - 2))
            {
                if (bLogHeaderErrors)
                    RILCommonDebug.DBG("Verification of the message failed: " + strAll);
                ContinuePooling(false);
                ShiftInBuffer(iStart + iMessageLength);
                return -1;

            }

            // A message number of 0 is accepted alongside bytMsgNum.
            if (checkver && bytIn[iStart + 8] != bytMsgNum && bytIn[iStart + 8] != 0)
            {
                if (bLogHeaderErrors)
                    RILCommonDebug.DBG("Invalid number of message: " + strAll);
                ContinuePooling(false);
                ShiftInBuffer(iStart + iMessageLength);
                return -1;
            }

            return iStart;
        }

        /// <summary>
        /// Returns the first p where sub matches arr starting at p, scanning only while p &lt;
        /// length - sub.Count; length is an end bound, not a count from start.
        /// </summary>
        protected static int FindSubArray(IList<byte> arr, IList<byte> sub, int start, int length)
        {
            //arr - buffer,
            //sub - subarray- start marker of the message
            for (var p = start; p < length - sub.Count; p++)
            {
                var i = 0;
                for (; i < sub.Count; i++)
                {
                    if (arr[p + i] != sub[i])
                        break;
                }

                if (i == sub.Count)
                    return p;
            }            

            return -1;
        }

        /// <summary>
        /// Also returns true for an empty sequence.
        /// </summary>
        protected static bool IsArrayUniform(IEnumerable<byte> arr, byte pattern)
        {
            return arr.All(b => b == pattern);
        }

        /// <summary>
        /// Sums bytes startByte to endByte inclusive and keeps the low 8 bits; for example, 0xF0 +
        /// 0x20 = 0x110 gives 0x10.
        /// </summary>
        static private byte ComputeChecksum(IList<byte> pdu, int startByte, int endByte)
        {
            uint checksum = 0;

            for (var i = startByte; i <= endByte; ++i)
            {
                checksum += pdu[i];
            }

            return (byte)(checksum % 256);
        }

        /// <summary>
        /// The expected checksum is the byte right after endByte; any exception, such as an index
        /// out of range, yields false.
        /// </summary>
        protected virtual bool VerifyChecksum(IList<byte> pdu, int startByte, int endByte)
        {
            try
            {
                return pdu[endByte + 1] == NetworkBase<MessageType, InfoType>.ComputeChecksum(pdu, startByte, endByte);
            }
            catch
            {
                return false;
            }
        }

        protected static bool CompareArrays(ICollection<byte> arr1, IList<byte> arr2)
        {
            // Equal only with the same count and the same byte at each position, in arr1's
            // enumeration order.
            return arr1.Count == arr2.Count && !arr1.Where((t, i) => t != arr2[i]).Any();
        }

        protected string ByteArrToString(byte[] arr, int start, int count)
        {
            // Hex dump with two-digit uppercase values, each followed by a space; for example,
            // 0x0A and 0xFF give "0A FF ".
            return arr.Skip(start).Take(count).Aggregate("", (current, b) => current + (b.ToString("X2") + " "));
        }

        protected string ByteArrToString(byte[] arr)
        {
            return arr.Aggregate("", (current, b) => current + (b.ToString("X2") + " "));
        }

        /// <summary>
        /// Sends the current Info and the previous status byte; does nothing when there are no
        /// subscribers.
        /// </summary>
        protected void RaiseStatusChanged(byte prev)
        {
            if (StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs(Info, prev));
        }

        /// <summary>
        /// Detaches the handlers the Info setter attached; Info must not be null.
        /// </summary>
        internal virtual void StopNetwork()
        {
            Info.EnabledChanged -= OnEnabledChanged;
            Info.StatusChanged -= OnStatusChanged;
        }

        /// <summary>
        /// Stops the timer, disconnects and detaches the read handler. If the pooling thread is
        /// alive, it clears Enabled and sets arePooling, and with sync true it waits for that
        /// thread to end. If trdPooling was never created, the exception is logged.
        /// </summary>
        public void StopPooling(bool sync)
        {
            try
            {
                StopTimerLoop();

                if (conConnection != null)
                {
                     conConnection.Disconnect();
                    conConnection.SockRead -= OnDataRead;
                }

                if (trdPooling.IsAlive)
                {
                    RILCommonDebug.DBG("StopPolling " + Info.ID);
                    try
                    {
                        Enabled = false;
                        arePooling.Set();
                    }
                    catch (Exception e)
                    {
                        RILCommonDebug.ErrorLog(e);
                    }
                    if (sync && trdPooling.IsAlive)
                        trdPooling.Join();
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        public virtual void ReadIniSettings()
        {
            // Each flag is on only when its key reads exactly "1"; any other value turns it off.
            bLogHeaderErrors = IniFile.GetValue("LogHeaderErrors", "0") == "1";
            bPingNetworkOnError = IniFile.GetValue("PingNetworkOnError", "0") == "1";
            bLogAllMessages = IniFile.GetValue("LogAllMessages", "0") == "1";
        }

        public void ChangeLanguage(LanguageChangedEventArgs args)
        {
            // The culture changes only after the pooling thread has been created.
            if (trdPooling != null)
            {
                trdPooling.CurrentCulture = args.CurrentCulture;
                trdPooling.CurrentUICulture = args.CurrentUICulture;
            }
        }
        #endregion Methods
    }
}
