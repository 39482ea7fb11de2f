/*
 * Exposes access-control data as a remotable server object: reader time-zone assignments, users
 * listed by access group or department, area-to-reader links with their entry and exit queries,
 * and the backup list. Every public method first calls SetThreadPriorityAndCulture, then forwards
 * its arguments to a singleton store obtained as BaseDB<T>.Instance and returns that store's
 * result. Reads run without a lock and, after logging a failure, may call themselves once more
 * before falling back to null, 0 or false. Inserts, updates and deletes run inside the shared
 * objUpdateLock, so writes from different callers are serialized, and their failures are only
 * logged. The backup and watchdog events keep their handler lists in the backupUpdated and
 * watchdogMessage fields, changed lock-free.
 */
namespace Brarenix.Musketeer.Server
{
    using System;
    using System.Collections.Generic;

    using System.Threading;

    using Brarenix.Musketeer.Shared;
    using Brarenix.Musketeer.Server.ACDAL;
    using Brarenix.Musketeer.Shared.ACCSInterface;
    using Brarenix.Musketeer.Shared.ACEntities;
    using Brarenix.Musketeer.Shared.RILShared;
    using System.Runtime.CompilerServices;



    internal sealed partial class DB : MarshalByRefObject, IAccReaderTZ, IReports, IAreaReader, IBackup
    {
        #region AccReaderTZ
        /// <summary>
        /// The result comes straight from AccReaderTZDB. On an exception the error is logged, and
        /// then the values RILCommonDebug.GetCallerFunction returns for 1 and 2 are compared. If
        /// they differ, the method calls itself with the same id and tz, and that call's result, or
        /// its own fallback, is passed back unchanged. If they match, the caller gets null, so
        /// callers must handle null as well as an empty array.
        /// </summary>
        public AccReaderTZInfo[] GetReadresTZByAccTZ(int id, int tz)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccReaderTZDB>.Instance.GetReadresTZByAccTZ(id, tz); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReadresTZByAccTZ(id, tz);
                return null;
            }
        }
        /// <summary>
        /// Same read-and-retry shape as the lookup above, with the reader number rdr added to the
        /// id and tz filters. A failure that is not retried yields null.
        /// </summary>
        public AccReaderTZInfo[] GetReadresTZByAllParam(int id, int tz, int rdr)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccReaderTZDB>.Instance.GetReadresTZByAllParam(id, tz, rdr); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReadresTZByAllParam(id, tz, rdr);
                return null;
            }
        }
        /// <summary>
        /// Reads from ReportDB rather than the reader time-zone store. Both args and AssGrp are
        /// passed through untouched, so how the ids in args are read depends on the store. The
        /// fallback after a logged failure is null.
        /// </summary>
        public ReportInfo[] GetUsersByAccessGroupOrDepartment(int[] args, bool AssGrp)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<ReportDB>.Instance.GetUsersByAccessGroupOrDepartment(args, AssGrp); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetUsersByAccessGroupOrDepartment(args, AssGrp);
                return null;
            }
        }
        /// <summary>
        /// The fallback is 0 rather than null. A caller therefore cannot tell a failed lookup from
        /// a true count of zero.
        /// </summary>
        public int GetReadresTZNumByAccessGroupReader(int id, int rdr)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccReaderTZDB>.Instance.GetReadresTZNumByAccessGroupReader(id, rdr); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReadresTZNumByAccessGroupReader(id, rdr);
                return 0;
            }
        }
        public AccReaderTZInfo[] GetReadresTZByID(int id)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccReaderTZDB>.Instance.GetReadresTZByID(id); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReadresTZByID(id);
                return null;
            }
        }
        /// <summary>
        /// Every write in this file locks objUpdateLock around the store call, which keeps it from
        /// interleaving with other writes made through this object. Reads do not take the lock. A
        /// failed delete is logged and swallowed with no retry, so the caller gets no sign that it
        /// failed.
        /// </summary>
        public void DeleteAccReaderTZ(AccReaderTZInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<AccReaderTZDB>.Instance.DeleteAccReaderTZ(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        /// <summary>
        /// Overload that deletes by id instead of by record. It uses the same lock and the same
        /// swallow-on-error handling.
        /// </summary>
        public void DeleteAccReaderTZ(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<AccReaderTZDB>.Instance.DeleteAccReaderTZ(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        /// <summary>
        /// Returns whatever integer InsertAccReaderTZ in the store produces. When the insert
        /// throws, the value is 0, with no retry.
        /// </summary>
        public int InsertAccReaderTZ(AccReaderTZInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    return BaseDB<AccReaderTZDB>.Instance.InsertAccReaderTZ(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }
        /// <summary>
        /// Hands the whole array to the store in one call while the lock is held. The store's
        /// returned array goes back to the caller, and null comes back if anything throws.
        /// </summary>
        public AccReaderTZInfo[] InsertMassAccReaderTZ(AccReaderTZInfo[] infos)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    return BaseDB<AccReaderTZDB>.Instance.InsertMassAccReaderTZ(infos);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return null;
            }
        }
        /// <summary>
        /// The update runs under objUpdateLock. Errors are logged only, so the caller cannot see
        /// whether the row changed.
        /// </summary>
        public void UpdateAccReaderTZ(AccReaderTZInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<AccReaderTZDB>.Instance.UpdateAccReaderTZ(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region AccessAreaReader
        /// <summary>
        /// Reads every area-reader link from AccAreaReaderDB with no lock and no filter. It has the
        /// same logged retry and null fallback as the other reads.
        /// </summary>
        public AccAreaReaderInfo[] GetAreaReader()
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccAreaReaderDB>.Instance.GetAreaReader(); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAreaReader();
                return null;
            }
        }
        /// <summary>
        /// Filters by both the access-area argument and id, as the store interprets them. Failure
        /// handling follows the shared retry pattern.
        /// </summary>
        public AccAreaReaderInfo[] GetAreaReaderByAreaReader(int accarea, int id)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccAreaReaderDB>.Instance.GetAreaReaderByAreaReader(accarea, id); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAreaReaderByAreaReader(accarea, id);
                return null;
            }
        }
        public AccAreaReaderInfo[] GetAreaReaderByID(int id)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccAreaReaderDB>.Instance.GetAreaReaderByID(id); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAreaReaderByID(id);
                return null;
            }
        }
        public AccAreaReaderInfo[] GetAreaReaderByIdAccessArea(int area)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccAreaReaderDB>.Instance.GetAreaReaderByIdAccessArea(area); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAreaReaderByIdAccessArea(area);
                return null;
            }
        }
        /// <summary>
        /// Passes the area id to the store's recursive query; whatever walking or depth rules apply
        /// live there, not here.
        /// </summary>
        public AccAreaReaderInfo[] GetAreaReaderReqursiveByAreaID(int area)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccAreaReaderDB>.Instance.GetAreaReaderReqursiveByAreaID(area); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAreaReaderReqursiveByAreaID(area);
                return null;
            }
        }
        /// <summary>
        /// Entry and exit lookups take a level and an area and differ only in which store method
        /// they call.
        /// </summary>
        public AccAreaReaderInfo[] GetAvailableEnterByLevel(int lvl, int area)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccAreaReaderDB>.Instance.GetAvailableEnterByLevel(lvl, area); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAvailableEnterByLevel(lvl, area);
                return null;
            }
        }
        public AccAreaReaderInfo[] GetAvailableExitByLevel(int lvl, int area)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccAreaReaderDB>.Instance.GetAvailableExitByLevel(lvl, area); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAvailableExitByLevel(lvl, area);
                return null;
            }
        }
        /// <summary>
        /// Returns a jagged array, one inner array per group the store builds. The outer array is
        /// null on a failure that is not retried.
        /// </summary>
        public AccAreaReaderInfo[][] GetAvailableEnterAndExitByLevel(int lvl, int area)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccAreaReaderDB>.Instance.GetAvailableEnterAndExitByLevel(lvl, area); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAvailableEnterAndExitByLevel(lvl, area);
                return null;
            }
        }
        /// <summary>
        /// Same shape as the method above but calls GetEnterAndExitByLevel in the store. Failure
        /// handling is identical.
        /// </summary>
        public AccAreaReaderInfo[][] GetEnterAndExitByLevel(int lvl, int area)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccAreaReaderDB>.Instance.GetEnterAndExitByLevel(lvl, area); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetEnterAndExitByLevel(lvl, area);
                return null;
            }
        }
        public AccAreaReaderInfo[] GetSelectedEnterByAreaId(int area)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccAreaReaderDB>.Instance.GetSelectedEnterByAreaId(area); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetSelectedEnterByAreaId(area);
                return null;
            }
        }
        public AccAreaReaderInfo[] GetSelectedExitByAreaId(int area)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccAreaReaderDB>.Instance.GetSelectedExitByAreaId(area); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetSelectedExitByAreaId(area);
                return null;
            }
        }
        /// <summary>
        /// On failure, the result is true only if the retried call itself returns true. Every other
        /// path, including a retry that throws and falls back, yields false.
        /// </summary>
        public bool IsMoveToAvaiable(AccAreaReaderInfo info)
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<AccAreaReaderDB>.Instance.IsMoveToAvaiable(info); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    if (IsMoveToAvaiable(info)) return true;
                return false;
            }
        }
        /// <summary>
        /// Removes links for one area under the write lock. Errors are logged and not rethrown.
        /// </summary>
        public void DeleteAreaReaderByAreaID(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<AccAreaReaderDB>.Instance.DeleteAreaReaderByAreaID(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        /// <summary>
        /// Passes the array and the area id to the store in one locked call. Whether existing links
        /// for the area are replaced is up to the store.
        /// </summary>
        public void InsertAreaReaders(AccAreaReaderInfo[] infos, int area)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<AccAreaReaderDB>.Instance.InsertAreaReaders(infos, area);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #endregion

        #region BackUp&Restore

        /// <summary>
        /// Custom accessors change the handler list without a lock. Each loop reads the current
        /// delegate, builds a new combined one, and publishes it only if no other thread swapped
        /// the field in the meantime. For example, if two subscribers read the same current, one
        /// CompareExchange wins, and the other sees a different value returned and repeats with the
        /// fresh list.
        /// </summary>
        public event EventHandler<EntityEventArgs> BackupUpdated
        {
            add
            {
                EventHandler<EntityEventArgs> current, updated;
                // Delegate.Combine with a null current returns just value, so the first subscriber
                // needs no special case.
                do
                {
                    current = backupUpdated;
                    updated = (EventHandler<EntityEventArgs>)Delegate.Combine(current, value);
                }
                while (Interlocked.CompareExchange(ref backupUpdated, updated, current) != current);
            }
            // Delegate.Remove returns current unchanged when value is not in the list. Removing an
            // unknown handler is then a single successful exchange with no effect.
            remove
            {
                EventHandler<EntityEventArgs> current, updated;
                do
                {
                    current = backupUpdated;
                    updated = (EventHandler<EntityEventArgs>)Delegate.Remove(current, value);
                }
                while (Interlocked.CompareExchange(ref backupUpdated, updated, current) != current);
            }
        }
        /// <summary>
        /// Handlers run synchronously on the raising thread, in subscription order. An exception
        /// from one handler propagates to whoever raised the event, and later handlers do not run.
        /// </summary>
        void RaiseBackupUpdated(object sender, EntityEventArgs e)
        {
            if (backupUpdated != null)
            {
                backupUpdated(sender, e);
            }
        }
        /// <summary>
        /// Same lock-free compare-and-swap subscription as BackupUpdated, storing handlers in the
        /// watchdogMessage field.
        /// </summary>
        public event EventHandler<WatchdogMessageEventArgs> WatchdogMessage
        {
            add
            {
                EventHandler<WatchdogMessageEventArgs> current, updated;
                do
                {
                    current = watchdogMessage;
                    updated = (EventHandler<WatchdogMessageEventArgs>)Delegate.Combine(current, value);
                }
                while (Interlocked.CompareExchange(ref watchdogMessage, updated, current) != current);
            }
            remove
            {
                EventHandler<WatchdogMessageEventArgs> current, updated;
                do
                {
                    current = watchdogMessage;
                    updated = (EventHandler<WatchdogMessageEventArgs>)Delegate.Remove(current, value);
                }
                while (Interlocked.CompareExchange(ref watchdogMessage, updated, current) != current);
            }
        }
        /// <summary>
        /// With no subscribers the message is dropped. Otherwise every handler is invoked on the
        /// calling thread.
        /// </summary>
        private void RaiseWatchdogMessage(object sender, WatchdogMessageEventArgs e)
        {
            if (watchdogMessage != null)
            {
                watchdogMessage(sender, e);
            }
        }
        /// <summary>
        /// Lists backups through BackupDB using the same logged retry and null fallback as the
        /// other reads. It does not take objUpdateLock, so it may run while a write is in progress.
        /// </summary>
        public BackupInfo[] GetBackups()
        {
            SetThreadPriorityAndCulture();
            try { return BaseDB<BackupDB>.Instance.GetBackups(); }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetBackups();
                return null;
            }
        }

        #endregion
    }

}
