/*
 * Acts as the server's gateway for employee, employee user field, event filter, event and
 * alarm-link calls, forwarding each call to a singleton data-access object such as
 * EmployeesDB.Instance, EmployeeUserFieldDB.Instance, EventFilterDB.Instance, EventDB.Instance or
 * AlarmDB.Instance. Every method first calls SetThreadPriorityAndCulture and then delegates inside
 * a try/catch that logs exceptions through RCommon.ErrorLog and returns a fallback value instead
 * of rethrowing. Writes take the shared objUpdateLock so they run one at a time, and employee
 * writes then announce the change through RaiseEntityChanged after the lock is released. Most
 * event reads and the event deletion call SaveEvents first, and new events either go straight to
 * EventDB or are queued in EventBuffer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RCommon = Brarenix.Musketeer.Shared.RILShared.RILCommonDebug;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;

using Brarenix.Musketeer.Shared.ACCSInterface;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// DB uses as a gate between ACCS and the database.
    /// All the code of inserting, updating, deleting or fetching data from/to database passes through DB library.
    /// </summary>
    internal sealed partial class DB : MarshalByRefObject, IAccessGrp, ICards, IDepartment, IDoors, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, 
        ITimeZone, IOperator, IAccReaderTZ, IProtocol, IReports, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC,
        IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, 
        ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming,
        IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup,
        IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup,
        ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations,
        ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType,
        IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, IInputLprPanel, IGeneralCComm, ILPROutput, IReportAuto, IACComm
    {
        #region Employees section
        // Asks EmployeesDB whether the company value com is free; after a logged exception it may
        // retry once, otherwise it reports false, so a failure reads the same as "not free".
        public bool IsFreeEmpCompany(int com)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.IsFreeEmpCompany(com);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
                // Retry guard used by the read methods: the method calls itself again only when
                // GetCallerFunction(1) and GetCallerFunction(2) differ, and this comparison is the
                // only thing that ends the recursion if the underlying call keeps throwing.
                if (RCommon.GetCallerFunction(1) != RCommon.GetCallerFunction(2))
                {
                    return IsFreeEmpCompany(com);
                }
            }
            // Reached only after a logged exception with no retry; callers cannot tell this false
            // from a genuine answer.
            return false;
        }

        // Returns the export DataSet straight from EmployeesDB, with the same log-and-retry
        // handling; null means the call failed.
        public DataSet GetEmployeesDSForExport()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.GetEmployeesDSForExport();
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
                if (RCommon.GetCallerFunction(1) != RCommon.GetCallerFunction(2))
                {
                    return GetEmployeesDSForExport();
                }
            }
            return null;
        }

        // Forwards the integer date unchanged for validation; false is returned both for an
        // invalid date and for a failed lookup.
        public bool IsValidDate(int date)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.IsValidDate(date);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
                if (RCommon.GetCallerFunction(1) != RCommon.GetCallerFunction(2))
                {
                    return IsValidDate(date);
                }
            }
            return false;
        }

        // Unlike the read methods there is no retry here: an exception is logged once and the
        // method reports false.
        public bool ExportPhotos()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.ExportPhotos();
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
            return false;
        }

        // Passes path through untouched; because the exception is swallowed after logging, the
        // caller gets no signal that the export failed.
        public void ExportVisitors(string path)
        {
            SetThreadPriorityAndCulture();
            try
            {
                EmployeesDB.Instance.ExportVisitors(path);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
        }

        // Forwards from and to unchanged, so any ordering or range check on the two values is left
        // to EmployeesDB.
        public bool PinCodeRangeExist(long from, long to)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeesDB.Instance.PinCodeRangeExist(from, to);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
                if (RCommon.GetCallerFunction(1) != RCommon.GetCallerFunction(2))
                {
                    return PinCodeRangeExist(from, to);
                }
            }
            return false;
        }
        
        // The employee is read before deletion so that the change notification can still carry its
        // data; this read happens outside objUpdateLock.
        public void DeleteEmployee(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                EmployeeInfo info = EmployeesDB.Instance.GetEmployeeByNumber(id, false);
                // Only the delete itself is locked; if it throws, the catch skips
                // RaiseEntityChanged, so listeners hear only about deletions that completed.
                lock (objUpdateLock)
                    EmployeesDB.Instance.DeleteEmployee(id);
                // Raised after the lock is released, so handlers run without holding
                // objUpdateLock.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.EMPLOYEE, EntityAction.DELETE, false, false));
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
        }

        // Returns the value from EmployeesDB.InsertEmployee, or 0 after a logged failure; the
        // notification carries the same info object that was passed in.
        public int InsertEmployee(EmployeeInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                int ret;
                lock (objUpdateLock)
                    ret = EmployeesDB.Instance.InsertEmployee(info);
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.EMPLOYEE, EntityAction.NEW, false, false));
                return ret;
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
            return 0;
        }

        // All employees are inserted in one locked call with the access group accgrp, and a single
        // change notification then carries the whole input array; null is returned on failure.
        public int[] MassInsertEmployees(EmployeeInfo[] employees, int accgrp)
        {
            SetThreadPriorityAndCulture();
            try
            {
                int[] ret;
                lock (objUpdateLock)
                    ret = EmployeesDB.Instance.MassInsertEmployees(employees, accgrp);
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(employees, EntityType.EMPLOYEE, EntityAction.NEW, false, false));
                return ret;
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
            return null;
        }

        // All five lists go to EmployeesDB in one locked call, and no entity-changed notification
        // is raised here, unlike insert, update and delete; returning from inside the lock
        // statement still releases the lock.
        public bool ImportEmloyees(List<EmployeeInfo> lstEmployees, List<DepartmentInfo> lstDepartments, List<AccGrpInfo> lstAccessGroups,
                        List<CardInfo> lstCardInfo, List<UserCardAndCardGroupInfo> lstCardCard)
        {

            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    return EmployeesDB.Instance.ImportEmloyees(lstEmployees, lstDepartments, lstAccessGroups, lstCardInfo, lstCardCard);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
            return false;
        }

        // Updates under the lock, then raises an UPD notification with the caller's info; an
        // exception skips the notification.
        public void UpdateEmployee(EmployeeInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    EmployeesDB.Instance.UpdateEmployee(info);
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.EMPLOYEE, EntityAction.UPD, false, false));
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
        }
        #endregion

        #region EmployeeUserField section
        // Fetches the user-field rows for user IdUser with the shared retry guard; null means the
        // lookup failed.
        public EmployeeUserFieldInfo[] GetEmployeeUserFieldByUserId(int IdUser)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EmployeeUserFieldDB.Instance.GetEmployeeUserFieldByUserId(IdUser);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);

                if (RCommon.GetCallerFunction(1) != RCommon.GetCallerFunction(2))
                {
                    return GetEmployeeUserFieldByUserId(IdUser);
                }
            }

            return null;
        }

        // Inserts the whole array in one locked call and returns the array produced by
        // EmployeeUserFieldDB; no change notification is raised for user fields.
        public EmployeeUserFieldInfo[] InsertEmployeeUserFields(EmployeeUserFieldInfo[] field)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    return EmployeeUserFieldDB.Instance.InsertEmployeeUserFields(field);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
            return null;
        }

        // Single-field variant; 0 is returned after a logged failure.
        public int InsertEmployeeUserField(EmployeeUserFieldInfo field)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    return EmployeeUserFieldDB.Instance.InsertEmployeeUserField(field);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
            return 0;
        }

        // Locked update with no notification; errors are logged and swallowed.
        public void UpdateEmployeeUserField(EmployeeUserFieldInfo field)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    EmployeeUserFieldDB.Instance.UpdateEmployeeUserField(field);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
        }

        // Removes rows by field id under the lock; errors are logged and swallowed.
        public void DeleteEmployeeUserFieldByFieldId(int FieldId)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    EmployeeUserFieldDB.Instance.DeleteEmployeeUserFieldByFieldId(FieldId);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
        }
        #endregion

        #region Event Filters section
        // Reads the filters stored for the given pcname, using the same retry guard; null on
        // failure.
        public EventFilterInfo[] GetEventFilters(string pcname)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return EventFilterDB.Instance.GetEventFilters(pcname);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);

                if (RCommon.GetCallerFunction(1) != RCommon.GetCallerFunction(2))
                {
                    return GetEventFilters(pcname);
                }
            }

            return null;
        }

        // Deletes the filter identified by both the panel id and pcname, under the update lock.
        public void DeleteEventFilter(int pnlid, string pcname)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    EventFilterDB.Instance.DeleteEventFilter(pnlid, pcname);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
        }

        // Inserts under the update lock; no notification and no return value, so a failure is
        // visible only in the log.
        public void InsertEventFilter(EventFilterInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    EventFilterDB.Instance.InsertEventFilter(info);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
        }
        #endregion

        #region Events
        // SaveEvents runs before the deletion and outside objUpdateLock; hasdate and dt are
        // forwarded unchanged to EventDB.DeleteEvent.
        public void DeleteEvent(bool hasdate, DateTime dt)
        {
            SetThreadPriorityAndCulture();
            try
            {
                SaveEvents();
                lock (objUpdateLock)
                    EventDB.Instance.DeleteEvent(hasdate, dt);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
        }

        // Calls SaveEvents before the single-event lookup by id; on failure it logs, may retry,
        // then returns null.
        public EventPanelInfo GetEvent(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                SaveEvents();
                return EventDB.Instance.GetEvent(id);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);

                if (RCommon.GetCallerFunction(1) != RCommon.GetCallerFunction(2))
                {
                    return GetEvent(id);
                }
            }

            return null;
        }

        // The range queries in this region share one shape: SaveEvents first, then an EventDB
        // query for from..to, the retry guard, and null on failure.
        public EventPanelInfo[] GetEventsAccess(DateTime from, DateTime to)
        {
            SetThreadPriorityAndCulture();
            try
            {
                SaveEvents();
                return EventDB.Instance.GetEventsAccess(from, to);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);

                if (RCommon.GetCallerFunction(1) != RCommon.GetCallerFunction(2))
                {
                    return GetEventsAccess(from, to);
                }
            }

            return null;
        }

        // Same pattern as GetEventsAccess, but for the archive query.
        public EventPanelInfo[] GetEventsArchive(DateTime from, DateTime to)
        {
            SetThreadPriorityAndCulture();
            try
            {
                SaveEvents();
                return EventDB.Instance.GetEventsArchive(from, to);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);

                if (RCommon.GetCallerFunction(1) != RCommon.GetCallerFunction(2))
                {
                    return GetEventsArchive(from, to);
                }
            }

            return null;
        }

        // Same pattern for camera events in the from..to range.
        public EventPanelInfo[] GetEventsCameras(DateTime from, DateTime to)
        {
            SetThreadPriorityAndCulture();
            try
            {
                SaveEvents();
                return EventDB.Instance.GetEventsCameras(from, to);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);

                if (RCommon.GetCallerFunction(1) != RCommon.GetCallerFunction(2))
                {
                    return GetEventsCameras(from, to);
                }
            }

            return null;
        }

        // Same pattern for alarm events in the from..to range.
        public EventPanelInfo[] GetEventsAlarms(DateTime from, DateTime to)
        {
            SetThreadPriorityAndCulture();
            try
            {
                SaveEvents();
                return EventDB.Instance.GetEventsAlarms(from, to);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);

                if (RCommon.GetCallerFunction(1) != RCommon.GetCallerFunction(2))
                {
                    return GetEventsAlarms(from, to);
                }
            }

            return null;
        }

        // Queries by employee number rather than by date range, still calling SaveEvents first.
        public EventPanelInfo[] GetEventsAccessByUserID(int IdEmpNum)
        {
            SetThreadPriorityAndCulture();
            try
            {
                SaveEvents();
                return EventDB.Instance.GetEventsAccessByUserID(IdEmpNum);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);

                if (RCommon.GetCallerFunction(1) != RCommon.GetCallerFunction(2))
                {
                    return GetEventsAccessByUserID(IdEmpNum);
                }
            }

            return null;
        }

        // Unfiltered range query, still calling SaveEvents first.
        public EventPanelInfo[] GetEventsAll(DateTime from, DateTime to)
        {
            SetThreadPriorityAndCulture();
            try
            {
                SaveEvents();
                return EventDB.Instance.GetEventsAll(from, to);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);

                if (RCommon.GetCallerFunction(1) != RCommon.GetCallerFunction(2))
                {
                    return GetEventsAll(from, to);
                }
            }

            return null;
        }

        // Neither SaveEvents nor the lock is used here; EventDB fills evnt_pnl by reference, so
        // after an exception the caller keeps whatever changes were made to it before the throw.
        public void EventLocation(byte evnts, BaseEntityInfo pnl, ref EventPanelInfo evnt_pnl)
        {
            SetThreadPriorityAndCulture();
            try
            {
                EventDB.Instance.EventLocation(evnts, pnl, ref evnt_pnl);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
        }

        // Calls SaveEvents and then reads the latest event date for panel pnlid;
        // EventPanelInfo.UNKNOWN_DATE is the fallback after a failure.
        public DateTime GetDateOfLastEvent(int pnlid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                SaveEvents();
                return EventDB.Instance.GetDateOfLastEvent(pnlid);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
                if (RCommon.GetCallerFunction(1) != RCommon.GetCallerFunction(2))
                {
                    return GetDateOfLastEvent(pnlid);
                }
            }
            return EventPanelInfo.UNKNOWN_DATE;
        }

        // Resolves the alarm link through AlarmDB rather than EventDB; tpc defaults to null and is
        // forwarded as is.
        public AlarmInfo GetAlarmsLinkHandler(EventPanelInfo info, string tpc = null)
        {
            SetThreadPriorityAndCulture();
            try
            {
                SaveEvents();
                return AlarmDB.Instance.GetAlarmsLinkHandler(info, tpc);
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
                if (RCommon.GetCallerFunction(1) != RCommon.GetCallerFunction(2))
                {
                    return GetAlarmsLinkHandler(info, tpc);
                }
            }
            return null;
        }

        // The whole routing decision and the write run under objUpdateLock, so concurrent inserts
        // are serialized against the other writes.
        public EventPanelInfo InsertEvent(EventPanelInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // Writes go straight to EventDB for camera output events, when bUseEventBuffer
                    // is false, or when iEventType is below 17; for example, type 5 goes direct
                    // even with buffering on, while a non-camera type 20 with buffering on goes to
                    // EventBuffer.
                    if (info.IsCameraOutputEvent() || bUseEventBuffer == false || info.iEventType < 17)
                    {
                        // info is replaced by the object EventDB returns, and that object and its
                        // ID are what the EventInserted handlers receive.
                        info = EventDB.Instance.InsertEvent(info);
                        // EventInserted fires only on this direct path; buffered events raise
                        // nothing here.
                        if (EventInserted != null)
                        {
                            EventInserted(this, new EntityEventArgs(new BaseEntityInfo[] { info }, info.ID));
                        }
                    }
                    else
                    {
                        // FillFullName is called on the buffered event before it is pushed onto
                        // the singleton EventBuffer.
                        info.FillFullName();
                        EventBuffer.Instance.PushEvent(info);
                    }
                    // The caller gets the EventDB result on the direct path, or the same object it
                    // passed in on the buffered path.
                    return info;
                }
            }
            catch (Exception e)
            {
                RCommon.ErrorLog(e);
            }
            // null signals a failed insert after logging; there is no retry for event writes.
            return null;
        }
        #endregion
    }
}
