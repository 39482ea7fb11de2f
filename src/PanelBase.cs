/*
 * Holds the server-side state of one access-control panel. It keeps a queue of outgoing protocol
 * messages ordered by priority, a separate list of global antipass slots, and counters for
 * timeouts, skipped polls and initialization waits. Push and MassPush insert into the queue, while
 * Pop, Top and Delete read or remove from it. Each queue change recomputes the counts through
 * CalculateMessages and raises DownloadStatusChanged. The Timeouts setter drives the Failed flag
 * and loads a skip countdown that Skip() uses up one call at a time. Derived classes supply Info,
 * SaveStatus and the Update* methods that fill Doors, Inputs, Outputs and Readers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    public abstract class PanelBase<TPanelInfo, TNetworkInfo, TMessage>
        : IPanel
        where TPanelInfo : BasePanelInfo where TNetworkInfo : BaseNetworkInfo where TMessage : BaseProtocolMessage
    {
        /// <summary>
        /// The countdown loaded into iSkip each time Timeouts is set to a nonzero multiple of
        /// three, so the next 30 Skip() calls return true.
        /// </summary>
        private const int SKIP = 30;
        /// <summary>
        /// Loaded by SetSkipAfterFirmwareUpdate, giving a longer pause than the timeout case.
        /// </summary>
        private const int SKIP_AFTER_FIRMWARE_UPDATE = 200;

        /// <summary>
        /// Cap for WaitInit: it returns true at most 60 times until status next changes to
        /// PANEL_INITIALIZING.
        /// </summary>
        private const int MAX_WAIT_INITIALIZATION = 60;

        /// <summary>
        /// PopGlobalAntipass drops entries older than three minutes unless their Blocked value is
        /// 1.
        /// </summary>
        private static readonly TimeSpan ANTIPASS_LIVING_PERIOD = new TimeSpan(0, 3, 0);

        protected TPanelInfo pliInfo;

        /// <summary>
        /// Kept in ascending Priority order and guarded by objQueueLock; messages of equal priority
        /// stay in arrival order.
        /// </summary>
        protected readonly List<TMessage> lstMessages;

        private int iTimeouts;

        /// <summary>
        /// Invoked on every NetInfo read; the result is not stored.
        /// </summary>
        private readonly GetNetInfo<TNetworkInfo> GetNetInfo;

        /// <summary>
        /// Remaining polls to skip; decremented by Skip() until it reaches zero.
        /// </summary>
        protected int iSkip;
        private int iWaitInit;
        /// <summary>
        /// Last status forwarded by OnStatusChanged, so repeated notifications with an unchanged
        /// wStatus raise nothing.
        /// </summary>
        private ePanelStatus pstLastStatus;

        /// <summary>
        /// Two separate locks, so work on the message queue and on the antipass list do not wait
        /// for each other.
        /// </summary>
        protected readonly object objQueueLock;
        private readonly object objGlobalAntipassLock;

        public event EventHandler<PanelFailedEventArgs> PanelFailed;

        public event EventHandler PanelFailCanceled;

        public event EventHandler EnabledChanged;

        public event EventHandler<EntityStatusChangedEventArgs> StatusChanged;

        public event EventHandler<DownloadStatusEventArgs> DownloadStatusChanged;

        public abstract TPanelInfo Info { get; set; }

        /// <summary>
        /// msgs holds the MessageId of each queued message, sorted ascending. first carries the new
        /// Failed value: true on entering failure, false on recovery.
        /// </summary>
        private void RaisePanelFailed(int[] msgs, bool first)
        {
            // The delegate is copied to a local so an unsubscribe between the null check and the
            // call cannot null it out.
            EventHandler<PanelFailedEventArgs> eh = this.PanelFailed;
            if (eh != null)
            {
                eh(this, new PanelFailedEventArgs(msgs, first));
            }
        }

        private void RaisePanelFailCanceled()
        {
            EventHandler eh = this.PanelFailCanceled;
            if (eh != null)
            {
                eh(this, new EventArgs());
            }
        }

        private void RaiseEnabledChanged(object sender, EventArgs args)
        {
            EventHandler eh = this.EnabledChanged;
            if (eh != null)
            {
                eh(sender, args);
            }
        }

        private void RaiseStatusChanged(object sender, EntityStatusChangedEventArgs args)
        {
            EventHandler<EntityStatusChangedEventArgs> eh = this.StatusChanged;
            if (eh != null)
            {
                eh(sender, args);
            }
        }

        private void RaiseDownloadStatusChanged(object sender, DownloadStatusEventArgs args)
        {
            EventHandler<DownloadStatusEventArgs> eh = this.DownloadStatusChanged;
            if (eh != null)
            {
                eh(sender, args);
            }
        }

        public abstract bool SaveStatus { get; }

        public TNetworkInfo NetInfo
        {
            // Calls the delegate supplied to the constructor on every read.
            get { return this.GetNetInfo(); }
        }

        public BasePanelInfo BaseInfo
        {
            get { return this.Info; }
        }

        public BaseNetworkInfo BaseNetInfo
        {
            get { return this.NetInfo; }
        }

        public ReaderInfo[] Readers { get; protected set; }

        public InOutInfo[] Inputs { get; protected set; }

        public InOutInfo[] Outputs { get; protected set; }

        public DoorInfo[] Doors { get; protected set; }

        /// <summary>
        /// Глобальные связи
        /// </summary>
        public Dictionary<int, LinksPanelInfo> GlobalLinks { get; private set; }

        /// <summary>
        /// Оставшееся количество сообщений
        /// </summary>
        public long DownloadsNum {
            get;
            protected set;
        }

        public int Timeouts
        {
            get
            {
                return iTimeouts;
            }
            set
            {
                // Trace: going from 4 to 0 clears Failed. Setting 6 or more sets Failed, and
                // SetFailed only raises the event on an actual change.
                if (iTimeouts > 0 && value == 0)
                {
                    SetFailed(false);
                }
                else if (value >= 6)
                {
                    SetFailed(true);
                }

                // Setting 3, 6, 9 and so on loads 30 skips. Setting 6 therefore both fails the
                // panel and starts skipping.
                if (value % 3 == 0 && value != 0)
                {
                    iSkip = SKIP;
                }

                // The early return comes after the failure and skip logic, so assigning the same
                // value again, such as 3 twice, reloads the skip countdown.
                if (iTimeouts == value) return;
                iTimeouts = value;
                RILCommonDebug.DBG("iTimeouts = " + value + ". Last sent message: " + LastSentMessage.GetType().Name);
            }
        }

        public bool Failed { get; private set; }

        /// <summary>
        /// Raises PanelFailed only when the flag actually changes.
        /// </summary>
        void SetFailed(bool value)
        {
            if (Failed == value) return;
            Failed = value;
            RaisePanelFailed(lstMessages.OrderBy(i => (int) i.MessageId).Select(i => (int) i.MessageId).ToArray(), value);
        }

        public bool CanPooling
        {
            get
            {
                // Polling is refused while the panel is disconnected, initializing or downloading;
                // every other status value allows it.
                switch ((ePanelStatus) Info.wStatus)
                {
                    case ePanelStatus.PANEL_DISCONNECTED:
                    case ePanelStatus.PANEL_INITIALIZING:
                    case ePanelStatus.PANEL_DOWNLOADING:
                    case ePanelStatus.PANEL_FULL_DOWNLOADING:
                        return false;
                    default:
                        return true;
                }

            }
        }

        internal object PanelLock { get; private set; }

        /// <summary>
        /// Info is assigned before pstLastStatus reads it, and all lists and locks exist before the
        /// Update* overrides run.
        /// </summary>
        internal PanelBase(TPanelInfo pi, GetNetInfo<TNetworkInfo> getNetInfo)
        {
            objQueueLock = new object();
            objGlobalAntipassLock = new object();
            PanelLock = new object();
            Info = pi;
            pstLastStatus = (ePanelStatus)Info.wStatus;
            this.GetNetInfo = getNetInfo;
            lstMessages = new List<TMessage>();
            lstGlobalAntipasUsers = new List<GlobalAntipUserSlotInfo>();

            GlobalLinks = new Dictionary<int, LinksPanelInfo>();

            UpdateDoors();
            UpdateInputs();
            UpdateOutputs();
            UpdateReaders();
            LastEvent = EventPanelInfo.UNKNOWN_DATE;
            iTimeouts = 0;

            Failed = false;

            iSkip = 0;
        }

        /// <summary>
        /// Не собираем статистику, если этого не просим
        /// </summary>
        public bool NoEvents { get; set; }

        public abstract void UpdateDoors();

        public abstract void UpdateInputs();

        public abstract void UpdateReaders();

        public abstract void UpdateOutputs();

        /// <summary>
        /// Количество сообщений в очереди которые нужно установить в память панели
        /// </summary>
        public long UpgradeMessages { get; protected set; }

        /// <summary>
        /// Общее количество сообщений, которые нужно установить в память панели
        /// Отличается от <see cref="UpgradeMessages"/> тем что не включает в себя сообщения, отправленные в устройство
        /// </summary>
        internal long TotalUpgradeMessages { get; set; }
        /// <summary>
        /// The base version zeroes both upgrade counters and reports the whole queue length as
        /// DownloadsNum; overrides can compute the upgrade counts.
        /// </summary>
        internal virtual void CalculateMessages()
        {
            UpgradeMessages = 0;
            TotalUpgradeMessages = 0;
            DownloadsNum = lstMessages.Count;
        }

        public DateTime LastEvent { get; set; }

        protected void OnStatusChanged(object sender, EntityStatusChangedEventArgs args)
        {
            // Only real status transitions are forwarded. Entering PANEL_INITIALIZING also
            // restarts the WaitInit budget and resets LastEvent to UNKNOWN_DATE.
            if (pstLastStatus != (ePanelStatus)Info.wStatus)
            {
                if (Info.wStatus == (ushort) ePanelStatus.PANEL_INITIALIZING)
                {
                    iWaitInit = 0;
                    LastEvent = EventPanelInfo.UNKNOWN_DATE;
                }
                pstLastStatus = (ePanelStatus)Info.wStatus;
                RaiseStatusChanged(this, args);
            }
        }

        protected void OnEnabledChanged(object sender, EventArgs args)
        {
            RaiseEnabledChanged(this, args);
            // Disabling zeroes the counters and reports it once, only if DownloadsNum was nonzero;
            // the queued messages themselves remain.
            if (Info.bEnabled == false)
            {
                if (DownloadsNum != 0)
                {
                    DownloadsNum = 0;
                    TotalUpgradeMessages = 0;
                    UpgradeMessages = 0;
                    RaiseDownloadStatusChanged(this, new DownloadStatusEventArgs(DownloadsNum, 1, UpgradeMessages, TotalUpgradeMessages));
                }
            }
            else
            {
                // On enabling, counts are rebuilt and reported only when messages are waiting.
                if (lstMessages.Count > 0)
                {
                    CalculateMessages();
                    RaiseDownloadStatusChanged(this, new DownloadStatusEventArgs(DownloadsNum, 1, UpgradeMessages, TotalUpgradeMessages));
                }
            }
        }

        /// <summary>
        /// Панель работает в своем потоке. Нужно чтобы Add и Remove (сочетания Push+Delete и Add+Pop) не ломали ничего. 
        /// А при удалении другого потока его еще используют - не сработает. Сам поток при этом добавлять/удалять не должен.
        /// Возможно обойтись без построчной блокировки, но если тормозит, то поменять.
        /// </summary>
        internal virtual void Push(TMessage msg)
        {
            lock (objQueueLock)
            {
                // Any addition marks status for immediate saving until StatusSaving clears the
                // flag.
                bSaveStatusImmediately = true;
                for (int i = 0; i < lstMessages.Count; i++)
                {
                    // Strict less-than places the new message after every equal priority. Example:
                    // pushing priority 2 into [1,2,2,5] inserts it at index 3, before the 5.
                    if (msg.Priority < lstMessages[i].Priority)
                    {
                        lstMessages.Insert(i, msg);
                        CalculateMessages();
                        RaiseDownloadStatusChanged(this, new DownloadStatusEventArgs(DownloadsNum, 1, UpgradeMessages, TotalUpgradeMessages));

                        return;
                    }
                }
                lstMessages.Add(msg);
                CalculateMessages();
                RaiseDownloadStatusChanged(this, new DownloadStatusEventArgs(DownloadsNum, 1, UpgradeMessages, TotalUpgradeMessages));
            }
        }

        internal virtual void MassPush(TMessage[] msgs)
        {
            lock (objQueueLock)
            {
                bSaveStatusImmediately = true;
                // Sorts the batch with OrderBy, which keeps input order among equal priorities.
                // The loop below then merges it into the sorted queue and raises a single status
                // event for the whole batch.
                msgs = msgs.OrderBy(msg => msg.Priority).ToArray();
                int j = 0;
                for (int i = 0; i < lstMessages.Count && j < msgs.Length; i++)
                {
                    // Example: queue [1,3] and batch [2,2,4]. At index 1 both 2s are inserted
                    // before the 3, giving [1,2,2,3]. The 4 is not below 3, so it is left for the
                    // append loop, which yields [1,2,2,3,4].
                    while (i < lstMessages.Count && j < msgs.Length && msgs[j].Priority < lstMessages[i].Priority)
                    {
                        lstMessages.Insert(i, msgs[j]);
                        i++;
                        j++;
                    }
                }
                // Whatever the merge did not place has a priority at least as high as the queue's
                // last entry, so it goes at the end.
                while (j < msgs.Length)
                {
                    lstMessages.Add(msgs[j++]);
                }
                CalculateMessages();
                RaiseDownloadStatusChanged(this, new DownloadStatusEventArgs(DownloadsNum, 1, UpgradeMessages, TotalUpgradeMessages));
            }
        }

        public TMessage Pop()
        {
            lock (objQueueLock)
            {
                // An empty queue yields default(TMessage) and raises no event.
                if (lstMessages.Count == 0)
                    return default(TMessage);
                TMessage returnMsg = lstMessages[0];
                lstMessages.RemoveAt(0);
                CalculateMessages();
                // Handlers run while objQueueLock is still held.
                RaiseDownloadStatusChanged(this, new DownloadStatusEventArgs(DownloadsNum, 1, UpgradeMessages, TotalUpgradeMessages));
                return returnMsg;
            }
        }

        internal TMessage LastSentMessage { get; set; }

        /// <summary>
        /// Returns the next message without removing it, or default(TMessage) when the queue is
        /// empty.
        /// </summary>
        internal TMessage Top()
        {
            lock (objQueueLock)
            {
                return lstMessages.Count == 0 ? default(TMessage) : lstMessages[0];
            }
        }

        internal void Delete(TMessage msg)
        {
            lock (objQueueLock)
            {
                // Matching follows TMessage's equality. Nothing is raised if the message is not
                // queued.
                if (lstMessages.Contains(msg))
                {
                    lstMessages.Remove(msg);
                    CalculateMessages();
                    RaiseDownloadStatusChanged(this, new DownloadStatusEventArgs(DownloadsNum, 1, UpgradeMessages, TotalUpgradeMessages));
                }
            }
        }

        internal void Clear(bool delfromdb)
        {
            try
            {
                // The database rows are deleted before memory is cleared; an exception at any step
                // is logged and skips the remaining steps.
                if (delfromdb)
                {
                    DB.Instance.DeleteDownloadByPanel((int) Info.ID);
                }
                UpgradeMessages = 0;
                TotalUpgradeMessages = 0;
                lock (objQueueLock)
                {
                    lstMessages.Clear();
                }

                lock (objGlobalAntipassLock)
                {
                    lstGlobalAntipasUsers.Clear();
                }

                // Reports only if there was something to clear.
                if (DownloadsNum != 0)
                {
                    DownloadsNum = 0;
                    RaiseDownloadStatusChanged(this, new DownloadStatusEventArgs(DownloadsNum, 1, UpgradeMessages, TotalUpgradeMessages));
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #region GlobalAntipass

        private List<GlobalAntipUserSlotInfo> lstGlobalAntipasUsers;

        /// <summary>
        /// Appends at the end, whereas AddGlobalAntipass inserts at the front so those entries are
        /// popped first.
        /// </summary>
        internal void PushGlobalAntipass(GlobalAntipUserSlotInfo info)
        {
            lock (objGlobalAntipassLock)
            {
                lstGlobalAntipasUsers.Add(info);
            }
        }

        internal void PushGlobalAntipass(IEnumerable<GlobalAntipUserSlotInfo> infos)
        {
            lock (objGlobalAntipassLock)
            {
                lstGlobalAntipasUsers.AddRange(infos);
            }
        }

        internal void AddGlobalAntipass(IEnumerable<GlobalAntipUserSlotInfo> infos)
        {
            lock (objGlobalAntipassLock)
            {
                lstGlobalAntipasUsers.InsertRange(0, infos);
                RILCommonDebug.DBG("AddGlobalAntipass " + String.Join(", ", infos.Select(i => i.ToString()).ToArray()));
            }
        }

        internal GlobalAntipUserSlotInfo[] PopGlobalAntipass()
        {
            GlobalAntipUserSlotInfo[] rgbReturn;
            lock (objGlobalAntipassLock)
            {
                if (lstGlobalAntipasUsers.Count > 0)
                {
                    // Expired entries are removed at pop time, not when they are added.
                    var lstClearedAntipassList = lstGlobalAntipasUsers.Where(antipas => DateTime.Now - antipas.Created < PanelBase<TPanelInfo, TNetworkInfo, TMessage>.ANTIPASS_LIVING_PERIOD || antipas.Blocked == 1).ToList();
                    // At most 8 entries are returned per call. Example: 11 live entries return the
                    // first 8 and keep 3 for the next call.
                    if (lstClearedAntipassList.Count > 8)
                    {
                        rgbReturn = lstClearedAntipassList.GetRange(0, 8).ToArray();
                        lstClearedAntipassList.RemoveRange(0, 8);
                    }
                    else
                    {
                        rgbReturn = lstClearedAntipassList.ToArray();
                        lstClearedAntipassList.Clear();
                    }
                    // The filtered remainder replaces the stored list, so the expired entries are
                    // discarded for good.
                    lstGlobalAntipasUsers = lstClearedAntipassList;
                    RILCommonDebug.DBG("PopGlobalAntipass " + String.Join(", ", rgbReturn.Select(i => i.ToString()).ToArray()));
                }
                else
                {
                    // An empty list yields an empty array, never null.
                    rgbReturn = new GlobalAntipUserSlotInfo[0];
                }
            }
            return rgbReturn;
        }

        #endregion

        internal bool Skip()
        {
            // Each call made while the countdown is positive returns true and uses up one skip.
            if (iSkip == 0)
            {
                return false;
            }
            RILCommonDebug.DBG(Info.tDesc + " skip " + iSkip);
            iSkip--;
            return true;
        }
        internal virtual void SetSkipAfterFirmwareUpdate()
        {
            iSkip = SKIP_AFTER_FIRMWARE_UPDATE;
        }

        /// <summary>
        /// Counts initialization polls: returns true up to MAX_WAIT_INITIALIZATION times, then
        /// false until OnStatusChanged resets the counter.
        /// </summary>
        internal bool WaitInit()
        {
            if (iWaitInit >= MAX_WAIT_INITIALIZATION)
            {
                return false;
            }
            ++iWaitInit;
            return true;
        }

        internal byte[] LastSavedStatus { get; private set; }

        /// <summary>
        /// Records the saved bytes, clears the immediate-save flag set by Push and MassPush, and
        /// stamps the save time.
        /// </summary>
        internal void StatusSaving(byte[] status)
        {
            LastSavedStatus = status;
            bSaveStatusImmediately = false;
            dLastSavingStatus = DateTime.Now;
        }

        /// <summary>
        /// Starts at construction time, so the first timed save is measured from when the panel
        /// object was created.
        /// </summary>
        protected DateTime dLastSavingStatus = DateTime.Now;
        protected bool bSaveStatusImmediately = false;
    }
}
