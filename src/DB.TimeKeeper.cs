/*
 * Exposes time-and-attendance reports, schedules, timegroups and TimeKeeper synchronisation on the
 * remotable DB object by forwarding each call to a singleton data-access class reached through
 * BaseDB<T>.Instance. Nearly every method first calls SetThreadPriorityAndCulture, then does the
 * data call. Schedule and timegroup writes are serialised on objUpdateLock, and TimeKeeper
 * operations on objTKUpdateLock. Most methods log exceptions through RILCommonDebug.ErrorLog and
 * return a default (0, null or false); several reads retry by calling themselves when a
 * caller-frame check allows it. A restart-synchronisation event is kept in the
 * restartSynchronization field with lock-free add and remove.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    sealed internal partial class DB : MarshalByRefObject
        , IAccessGrp
        , ICards
        , IDepartment
        , IDoors
        , IEmployees
        , IEvent
        , IHoliday
        , IMessage
        , INetworks
        , IPanels
        , IReaders
        , ITimeZone
        , IOperator
        , IAccReaderTZ
        , IProtocol
        , IReports
        , IAreaReader
        , IAccessArea
        , IStatusMap
        , ISiteCode
        , IInput
        , IOutput
        , IInputGroup
        , IOutputGroup
        , IInputPanel
        , IOutputPanel
        , ILinksPanel
        , ILinkAlarmPC
        , IAntipReader
        , IGlobalAp
        , ISlot
        , IDownload
        , IEmployeeUserField
        , IBackup
        , IRun
        , IColor
        , IUserField
        , IUserFieldList
        , ICompanyDetails
        , IPanelFilter
        , IAlarm
        , IViTraxServer
        , ICameraViTrax
        , ICameraOptions
        , ICameraSnapshots
        , IReaderAccess
        , IDoorWarning
        , INetworksDaylight
        , IEventFilter
        , IHlxPanel
        , IHlxAutomationSettings
        , IHlxMessage
        , IHlxZone
        , IHlxEnrollment
        , IHlxDelays
        , IHlxAutoArming
        , IHlxSirens
        , IHlxGeneralSecurity
        , IHlxExtendedOption
        , IHlxCommunication
        , IHlxGprs
        , IHlxPrivateReporting
        , IHlxCentralStation
        , IHlxMiscellaneous
        , IHlxProtocol
        , IHlxSecurity
        , IHlxEvent
        , IHLXACLink
        , IHLXACLinkVideoPopup
        , IHLXDoorRemoteActivation
        , IHLXReaderRemoteActivation
        , IUserGroupCarParking
        , IExtraAction
        , ITASchedule
        , ITAPayment
        , ITABreak
        , ITATimegroup
        , ITAReaders
        , ITAReport
        , ITAPreview
        , ITAEvents
        , ITADetails
        , IReaderRuleData
        , IReaderFormat
        , IReaderFormatRules
        , IUserCardAndCardGroup
        , ICardAutomations
        , ICardClubDesign
        , IUserStatus
        , IHikVisionServer
        , IHikVisionCamera
        , IInterlink
        , ICardDesignField
        , ITimeKeeper
        , ISite
        , ILprServer
        , IVehicle
        , IVehicleManufactor
        , IVehicleType
        , IVehicleAccessGroup
        , IVehicleAccessGrpCameraTZ
        , IInputLprPanel
        , IGeneralCComm
        , ILPROutput
        , IReportAuto
        , IACComm
    {
        #region ITAReport
        // Returns the value from TAReportDB.InsertTAReport, or 0 when the data layer throws, so
        // callers read 0 as nothing inserted. No lock is taken here, unlike the schedule and
        // timegroup writes below.
        public int InsertTAReport(TAReportInfo info)
        {
            // Runs before the try, so an exception thrown by this setup call is not caught or
            // logged here and reaches the caller.
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TAReportDB>.Instance.InsertTAReport(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return 0;
            }
        }

        // Swallows any data-layer exception after logging it, so the caller gets no sign that the
        // update did not happen.
        public void UpdateTAReport(TAReportInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                BaseDB<TAReportDB>.Instance.UpdateTAReport(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }
        #endregion ITAReports

        #region ITASchedule
        // Reads run without objUpdateLock, so they can run at the same time as a locked schedule
        // write.
        public TAScheduleInfo[] GetSchedule()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TAScheduleDB>.Instance.GetSchedule();
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                // After logging, it retries by calling itself only when the two caller frames
                // reported by RILCommonDebug.GetCallerFunction differ. When they match, it returns
                // null. That comparison is the only thing bounding the recursion.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetSchedule();
                return null;
            }
        }

        // Same retry-then-null handling as GetSchedule. The id is passed through unchanged, and
        // null means either a failed read or whatever the data layer returns for an unknown id.
        public TAScheduleInfo GetScheduleById(int IdSchedule)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TAScheduleDB>.Instance.GetScheduleById(IdSchedule);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetScheduleById(IdSchedule);
                return null;
            }
        }

        // The parameter is the schedule id despite its name. Failures are logged and swallowed.
        public void DeleteSchedule(int info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The lock statement releases objUpdateLock in its own finally block, so the lock
                // is already free when the catch runs and logs.
                lock (objUpdateLock)
                    BaseDB<TAScheduleDB>.Instance.DeleteSchedule(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // Returns the data layer's result, or 0 if it throws. The return sits inside the lock, so
        // the value is produced while objUpdateLock is held and the lock is released on the way
        // out.
        public int InsertSchedule(TAScheduleInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    return BaseDB<TAScheduleDB>.Instance.InsertSchedule(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return 0;
            }
        }

        // Serialised with the other schedule and timegroup writes on the same objUpdateLock, so an
        // update cannot interleave with an insert or delete guarded by it.
        public void UpdateSchedule(TAScheduleInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    BaseDB<TAScheduleDB>.Instance.UpdateSchedule(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }
        #endregion ITASchedule

        #region ITATimegroup
        // Returns an untyped System.Data.DataSet from the data layer for the given department id,
        // or null once the retry guard stops further attempts.
        public System.Data.DataSet GetTAUsersDSByDep(int IdDep)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TATimegroupDB>.Instance.GetTAUsersDSByDep(IdDep);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetTAUsersDSByDep(IdDep);
                return null;
            }
        }

        // Same log, retry and null pattern as the schedule reads, with no lock held.
        public TATimegroupInfo[] GetTimegroups()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TATimegroupDB>.Instance.GetTimegroups();
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetTimegroups();
                return null;
            }
        }


        // IdBreak is forwarded as the timegroup id to TATimegroupDB.GetTimegroupById.
        public TATimegroupInfo GetTimegroupById(int IdBreak)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TATimegroupDB>.Instance.GetTimegroupById(IdBreak);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetTimegroupById(IdBreak);
                return null;
            }
        }
        // The parameter is the timegroup id. It is deleted under objUpdateLock, and exceptions are
        // only logged.
        public void DeleteTimegroup(int info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    BaseDB<TATimegroupDB>.Instance.DeleteTimegroup(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // Returns the data layer's result, or 0 on failure, in the same way as InsertSchedule.
        public int InsertTimegroup(TATimegroupInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    return BaseDB<TATimegroupDB>.Instance.InsertTimegroup(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return 0;
            }
        }

        // A failure is logged and dropped, so callers cannot tell a failed update from a
        // successful one.
        public void UpdateTimegroup(TATimegroupInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    BaseDB<TATimegroupDB>.Instance.UpdateTimegroup(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }
        #endregion ITATimegroup


        #region ITimeKeeper



        // Holds objTKUpdateLock for the whole import. If the import throws, the lock is already
        // released when the catch runs. The retry then calls this method again, which takes the
        // lock afresh. If the caller-frame guard blocks the retry, it returns false.
        public bool ImportToTimeKeeper()
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    return BaseDB<TimeKeeperDB>.Instance.ImportToTimeKeeper();
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return ImportToTimeKeeper();
                return false;
            }
        }

        // Raises the event with this instance as sender and a new EventArgs. It does nothing when
        // no handler is attached.
        public void RestartSyncronization()
        {
            if (restartSynchronization != null)
                restartSynchronization(this, new EventArgs());
        }
        // The add and remove accessors replace the default event implementation with
        // compare-and-swap loops over restartSynchronization, so concurrent subscriptions need no
        // lock.
        public event EventHandler DoRestartSyncronization
        {
            add
            {
                // Takes a snapshot of the current delegate. Each pass builds the combined delegate
                // from that snapshot and installs it only if the field still holds the snapshot.
                EventHandler OriginalHandler = restartSynchronization;
                EventHandler wantedHandler;
                do
                {
                    wantedHandler = OriginalHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(wantedHandler, value);
                    // CompareExchange returns the value the field held at the moment of the swap.
                    // If another thread changed it in between, the return differs from
                    // wantedHandler, and the loop retries with that newer delegate. For example,
                    // when two threads add A and B together, the losing thread retries and the
                    // field ends up holding both.
                    OriginalHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref restartSynchronization, newHandler, wantedHandler);
                } while (OriginalHandler != wantedHandler);
            }
            remove
            {
                // Mirrors the add loop using Delegate.Remove. Removing a handler that is not
                // subscribed leaves the list unchanged, and removing the last one sets the field
                // to null.
                EventHandler OriginalHandler = restartSynchronization;
                EventHandler wantedHandler;
                do
                {
                    wantedHandler = OriginalHandler;
                    // Delegate.Remove drops only the last matching occurrence, so a handler added
                    // twice needs two removals.
                    EventHandler newHandler = (EventHandler)Delegate.Remove(wantedHandler, value);
                    OriginalHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref restartSynchronization, newHandler, wantedHandler);
                } while (OriginalHandler != wantedHandler);
            }
        }

        // Returns false both when the data layer reports no TimeKeeper database and when the check
        // throws and the retry guard stops.
        public bool IsTimeKeeperDBExists()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TimeKeeperDB>.Instance.IsTimeKeeperDBExists();
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return IsTimeKeeperDBExists();
                return false;
            }
        }

        // Same result handling as IsTimeKeeperDBExists, so false does not tell an invalid database
        // apart from a failed check.
        public bool IsTimeKeeperDBValid()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TimeKeeperDB>.Instance.IsTimeKeeperDBValid();
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return IsTimeKeeperDBValid();
                return false;
            }
        }

        // Has no try/catch, so data-layer exceptions reach the caller. Here the setup call runs
        // inside objTKUpdateLock, after the lock is taken.
        public EmployeeInfo[] EmployeesAddEditByTK()
        {
            lock (objTKUpdateLock)
            {
                SetThreadPriorityAndCulture();
                return BaseDB<TimeKeeperDB>.Instance.EmployeesAddEditByTK();
            }
        }

        // Runs under objTKUpdateLock like the other TimeKeeper reads here, and passes exceptions
        // through unlogged.
        public EmployeeInfo[] EmployeesDeleteByTK()
        {
            lock (objTKUpdateLock)
            {
                SetThreadPriorityAndCulture();
                return BaseDB<TimeKeeperDB>.Instance.EmployeesDeleteByTK();
            }
        }


        // Takes no lock and has no exception handling. It forwards straight to
        // TimeKeeperDB.CardsAddEditByTK, and any error reaches the caller.
        public CardInfo[] CardsAddEditByTK()
        {
            SetThreadPriorityAndCulture();
            return BaseDB<TimeKeeperDB>.Instance.CardsAddEditByTK();
        }

        // Runs under objTKUpdateLock, and exceptions propagate to the caller.
        public CardInfo[] CardsDeleteByTK()
        {
            lock (objTKUpdateLock)
            {
                SetThreadPriorityAndCulture();
                return BaseDB<TimeKeeperDB>.Instance.CardsDeleteByTK();
            }
        }
        // Runs under objTKUpdateLock, and exceptions propagate to the caller unlogged.
        public CardInfo[] CardsDetachFromUserByTK()
        {
            lock (objTKUpdateLock)
            {
                SetThreadPriorityAndCulture();
                return BaseDB<TimeKeeperDB>.Instance.CardsDetachFromUserByTK();
            }
        }
        // Forwards to TimeKeeperDB.InsertAccGrp under objTKUpdateLock and returns its result, or 0
        // when it throws.
        public int TKInsertAccGrp(BaseEntityInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    return BaseDB<TimeKeeperDB>.Instance.InsertAccGrp(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return 0;
            }
        }

        // Updates run under objTKUpdateLock, and a failure is only logged.
        public void TKUpdateAccGrp(BaseEntityInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    BaseDB<TimeKeeperDB>.Instance.UpdateAccGrp(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }
        // The id is forwarded to TimeKeeperDB.DeleteAccGrp. Exceptions are logged and swallowed.
        public void TKDeleteAccGrp(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    BaseDB<TimeKeeperDB>.Instance.DeleteAccGrp(id);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // Returns TimeKeeperDB.InsertDepartment's result, or 0 if it throws, under the same
        // objTKUpdateLock as the other TimeKeeper calls.
        public int TKInsertDepartment(BaseEntityInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    return BaseDB<TimeKeeperDB>.Instance.InsertDepartment(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return 0;
            }
        }

        // A failure is logged and not reported to the caller.
        public void TKUpdateDepartment(BaseEntityInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    BaseDB<TimeKeeperDB>.Instance.UpdateDepartment(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // The id is forwarded to TimeKeeperDB.DeleteDepartment under objTKUpdateLock, with
        // failures logged only.
        public void TKDeleteDepartment(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    BaseDB<TimeKeeperDB>.Instance.DeleteDepartment(id);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // Unlike the access-group and department inserts, this returns nothing, so the caller gets
        // no id and no failure signal.
        public void TKInsertATCard(CardInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    BaseDB<TimeKeeperDB>.Instance.InsertATCard(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // Runs under objTKUpdateLock, and exceptions are logged and dropped.
        public void TKUpdateATCard(CardInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    BaseDB<TimeKeeperDB>.Instance.UpdateATCard(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // Forwards the id to TimeKeeperDB.DeleteATCard and logs any failure.
        public void TKDeleteATCard(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    BaseDB<TimeKeeperDB>.Instance.DeleteATCard(id);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // Returns nothing. Errors from TimeKeeperDB.InsertATUser are logged and swallowed.
        public void TKInsertATUser(EmployeeInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    BaseDB<TimeKeeperDB>.Instance.InsertATUser(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // Runs under objTKUpdateLock, with failures logged only.
        public void TKUpdateATUser(EmployeeInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    BaseDB<TimeKeeperDB>.Instance.UpdateATUser(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // Forwards the id to TimeKeeperDB.DeleteATUser under objTKUpdateLock.
        public void TKDeleteATUser(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    BaseDB<TimeKeeperDB>.Instance.DeleteATUser(id);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // Takes a BasePanelInfo and forwards it to TimeKeeperDB.InsertPanel. No result is
        // returned.
        public void TKInsertPanel(BasePanelInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    BaseDB<TimeKeeperDB>.Instance.InsertPanel(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // Same locking and log-only error handling as the other TimeKeeper updates.
        public void TKUpdatePanel(BasePanelInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    BaseDB<TimeKeeperDB>.Instance.UpdatePanel(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // Forwards the id to TimeKeeperDB.DeletePanel, with exceptions logged and dropped.
        public void TKDeletePanel(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                    BaseDB<TimeKeeperDB>.Instance.DeletePanel(id);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }
        #endregion ITimeKeeper

    }
}
