/*
 * Polls the TimeKeeper database in the background and applies changes made there to employees and
 * cards. After Start, a timer ticking every 3 seconds signals an AutoResetEvent, and a background
 * thread waits on that event. On each signal the thread checks that the TimeKeeper database exists
 * and is valid, then updates RunningStatus. When both checks hold, it runs the five add, edit,
 * delete and detach steps and logs what they return. Start and Stop only resume or halt the timer
 * and set the status, while the thread loops for as long as the process runs. Status changes raise
 * StatusChanged with the previous and new values, and objSyncLock serialises the status writes in
 * Start and Stop with a sync pass.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    public sealed class TimeKeeperSync
    {
        /// <summary>
        /// Timer period in milliseconds, passed to Timer.Change by Start.
        /// </summary>
        private const int SYNC_TIMER_LOOP = 3 * 1000; // 3 seconds

        private readonly object objSyncLock = new object();
        /// <summary>
        /// Each Set lets one waiting RunSync pass through. Several ticks that arrive before the
        /// thread wakes collapse into a single pass.
        /// </summary>
        private readonly AutoResetEvent areSync;
        private readonly Timer tmrSyncLoop;
        private readonly Thread trdSync;

        /// <summary>
        /// CTOR
        /// </summary>
        public TimeKeeperSync()
        {
            try
            {
                areSync = new AutoResetEvent(false);
                // This Timer constructor leaves the timer stopped, so it fires only after Start
                // calls Change.
                tmrSyncLoop = new Timer(OnTimerTick);
                // As a background thread it does not keep the process alive once the foreground
                // threads end.
                trdSync = new Thread(RunSync) { Name = "TimeKeeper", IsBackground = true };

                trdSync.Start();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public event EventHandler<TKStatusChangedEventArgs> StatusChanged;
        private eTKStatus eRunningStatus;
        public eTKStatus RunningStatus
        {
            get { return eRunningStatus; }
            private set
            {
                // Assigning the status it already has raises no event.
                eTKStatus previous = eRunningStatus;
                eRunningStatus = value;
                if (value != previous && StatusChanged != null)
                    StatusChanged(this, new TKStatusChangedEventArgs(previous, value));
            }
        }

        /// <summary>
        /// Determines whther the TK sync is running.
        /// </summary>
        public bool IsRunning
        {
            get { return RunningStatus != 0; }
        }

        public bool IsReadyToSync
        {
            // Queries the database on every read, so true needs both a running sync and a
            // TimeKeeper DB that exists and is valid at that moment.
            get { return IsRunning && DB.Instance.IsTimeKeeperDBExists() && DB.Instance.IsTimeKeeperDBValid(); }
        }

        /// <summary>
        /// Start process that sync with TimeKeeper DB
        /// </summary>
        public void Start()
        {
            // Start a timer which pop-up every SYNC_TIMER_LOOP
            // Start a thread which wakenup for every new signal from timer

            try
            {
                // A due time of 0 makes the first tick come at once, then one every 3 seconds.
                tmrSyncLoop.Change(0, SYNC_TIMER_LOOP);
                lock (objSyncLock)
                    RunningStatus = eTKStatus.Connected;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Stop process that sync with TimeKeeper DB
        /// </summary>
        public void Stop()
        {
            try
            {
                tmrSyncLoop.Change(Timeout.Infinite, Timeout.Infinite);
                // Clearing the event discards a tick that was signalled but not yet taken by the
                // waiting thread.
                areSync.Reset();
                lock (objSyncLock)
                    RunningStatus = eTKStatus.Disconnected;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnTimerTick(object state)
        {
            try
            {
                areSync.Set();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void RunSync()
        {
            // blcConn and blcLic hold the previous pass's results. Starting them true means a
            // failure on the very first pass still sets the matching disconnected status.
            bool blcConn = true;
            bool blcLic = true;
            while (true)
            {
                try
                {
                    areSync.WaitOne();

                    lock (objSyncLock)
                    {
                        try
                        {

                            bool blnConn = DB.Instance.IsTimeKeeperDBExists();
                            bool blnLic = DB.Instance.IsTimeKeeperDBValid();

                            // A failure sets a disconnected status only when the check passed last
                            // time or the status is Connected, so a lasting failure does not
                            // rewrite the status on every pass. If both checks fail together, the
                            // license status is set last and wins.
                            if ((blcConn || RunningStatus == eTKStatus.Connected) && !blnConn)
                                RunningStatus = eTKStatus.DisconnectedInvalidServer;
                            if ((blcLic || RunningStatus == eTKStatus.Connected) && !blnLic)
                                RunningStatus = eTKStatus.DisconnectedInvalidLicense;

                            blcConn = blnConn;
                            blcLic = blnLic;

                            // continue leaves the lock and returns to WaitOne, skipping the sync
                            // until both checks pass on a later tick.
                            if (!blnConn || !blnLic) continue;

                            // Recovery from any disconnected status happens here, once both checks
                            // pass again.
                            RunningStatus = eTKStatus.Connected;

                            #region Handle changes made from TK DB to AxTrax DB

                            // Each of the five DB calls returns an array whose tDesc values are
                            // logged when it is not empty.
                            var emps = DB.Instance.EmployeesAddEditByTK();
                            if (emps.Length > 0)
                                RILCommonDebug.DBG("Employees added/edited by TK: " + string.Join(", ", emps.Select(i => i.tDesc).ToArray()), false);

                            emps = DB.Instance.EmployeesDeleteByTK();
                            if (emps.Length > 0)
                                RILCommonDebug.DBG("Employees deleted by TK: " + string.Join(", ", emps.Select(i => i.tDesc).ToArray()), false);

                            var crds = DB.Instance.CardsAddEditByTK();
                            if (crds.Length > 0)
                                RILCommonDebug.DBG("Cards added/edited by TK: " + string.Join(", ", crds.Select(i => i.tDesc).ToArray()), false);

                            crds = DB.Instance.CardsDeleteByTK();
                            if (crds.Length > 0)
                                RILCommonDebug.DBG("Cards deleted by TK: " + string.Join(", ", crds.Select(i => i.tDesc).ToArray()), false);

                            crds = DB.Instance.CardsDetachFromUserByTK();
                            if (crds.Length > 0)
                                RILCommonDebug.DBG("Cards detached by TK: " + string.Join(", ", crds.Select(i => i.tDesc).ToArray()), false);

                            #endregion
                        }
                        catch (System.Data.SqlClient.SqlException exSql)
                        {
                            // The TK DB is locked or config server deleted
                            RILCommonDebug.ErrorLog(exSql);
                            // An SQL error halts the timer and clears the pending signal, so
                            // syncing stays off until Start is called again.
                            tmrSyncLoop.Change(Timeout.Infinite, Timeout.Infinite);
                            areSync.Reset();
                            RunningStatus = eTKStatus.DisconnectedSqlFailure;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other error is logged and the loop goes back to waiting, so the thread
                    // never ends.
                    RILCommonDebug.ErrorLog(ex);
                }
            }
        }
    }
}
