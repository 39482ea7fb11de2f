/*
 * Runs a background worker over a list of ReportObject items kept behind objQueueLock. The
 * constructor starts a lowest-priority thread whose UI culture comes from DB.Instance.CurLanguage.
 * That thread waits on areReactor, then takes items off the front of the list one at a time
 * through Pop until the list is empty, checking bExitFromLoop before each item. mreNotInLoop
 * tracks whether the loop is idle: it is set before each wait and reset before each Pop.
 * WaitIfInLoop uses it to stop a drain in progress and then empty the list.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

#endregion

namespace Brarenix.Musketeer.Server
{
    public class AutoReportEngine
    {
        /// <summary>
        /// Wakes the engine loop; Pop and Delete reset it when the list becomes empty, so a signal
        /// left over from earlier items does not wake the loop to an empty list.
        /// </summary>
        private readonly AutoResetEvent areReactor;
        /// <summary>
        /// Signalled while the loop is between drains; it starts signalled so WaitIfInLoop does not
        /// block if called before the thread first runs.
        /// </summary>
        private readonly ManualResetEvent mreNotInLoop;
        private readonly object objQueueLock = new object();
        /// <summary>
        /// Pending reports with the front at index 0; Pop, Top and Delete read and change it under
        /// objQueueLock.
        /// </summary>
        private readonly List<ReportObject> lstReports;

        private readonly Thread trdEngine;
        /// <summary>
        /// Raised by WaitIfInLoop so the inner loop breaks before its next Pop.
        /// </summary>
        private bool bExitFromLoop;

        public AutoReportEngine()
        {
            try
            {
                areReactor = new AutoResetEvent(false);
                mreNotInLoop = new ManualResetEvent(true);
                lstReports = new List<ReportObject>();

                // The int passed to CultureInfo is used as a culture identifier.
                trdEngine = new Thread(EngineLoop) {
                                                       Priority = ThreadPriority.Lowest,
                                                       CurrentUICulture = new CultureInfo((int) DB.Instance.CurLanguage)
                                                   };
                trdEngine.Start();
            }
            catch (Exception e)
            {
                // Construction errors are logged, not thrown; if the failure comes before Start,
                // no engine thread runs.
                RILCommonDebug.ErrorLog(e);
            }
        }

        private void EngineLoop()
        {
            // The outer loop has no exit; each pass marks the engine idle, then blocks for a
            // signal.
            while (true)
            {
                try
                {
                    mreNotInLoop.Set();
                    Thread.Sleep(0);
                    // areReactor auto-resets, so one Set releases exactly one wait.
                    areReactor.WaitOne();
                    // Count is read outside the lock; if the list empties between this check and
                    // Pop, Pop finds it empty and returns null.
                    while (lstReports.Count > 0)
                    {
                        try
                        {
                            // Breaking returns to the outer loop, which sets mreNotInLoop and so
                            // releases WaitIfInLoop.
                            if (bExitFromLoop)
                                break;
                            mreNotInLoop.Reset();
                            Pop();
                            Thread.Sleep(0);
                        }
                        catch (Exception e)
                        {
                            RILCommonDebug.ErrorLog(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    RILCommonDebug.ErrorLog(e);
                }
            }
        }

        protected void Push(ReportObject rep)
        {
            try
            {
                lock (objQueueLock)
                {

                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        /// <summary>
        /// Removes and returns the front item under the lock, or null when the list is empty;
        /// taking the last item resets areReactor.
        /// </summary>
        private ReportObject Pop()
        {
            try
            {
                lock (objQueueLock)
                {
                    if (lstReports.Count == 0)
                        return null;

                    var res = lstReports[0];
                    lstReports.RemoveAt(0);
                    if (lstReports.Count == 0)
                        areReactor.Reset();
                    return res;
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                return null;
            }
        }

        /// <summary>
        /// Returns the front item without removing it, or null when the list is empty.
        /// </summary>
        protected ReportObject Top()
        {
            try
            {
                lock (objQueueLock)
                {
                    return lstReports.Count == 0 ? null : lstReports[0];
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                return null;
            }
        }

        /// <summary>
        /// Removes the item only if the list contains it, matching by List equality, and resets
        /// areReactor if that empties the list.
        /// </summary>
        protected void Delete(ReportObject rep)
        {
            try
            {
                lock (objQueueLock)
                {
                    if (lstReports.Contains(rep))
                    {
                        lstReports.Remove(rep);
                        if (lstReports.Count == 0)
                            areReactor.Reset();
                    }
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        #region event reactor

        public void OnTimerTick(object sender, EventArgs e)
        {
            try
            {
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }
        #endregion

        /// <summary>
        /// Sets the exit flag, yields, blocks until the loop reports idle, then clears the list and
        /// lowers the flag so later drains run normally.
        /// </summary>
        public void WaitIfInLoop()
        {
            bExitFromLoop = true;
            Thread.Sleep(0);
            mreNotInLoop.WaitOne();
            lstReports.Clear();
            bExitFromLoop = false;
        }
    }
}
