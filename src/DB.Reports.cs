/*
 * Exposes door antipassback settings, report queries, report definitions and scheduled automatic
 * reports to callers of the DB class. Each method forwards its arguments to the ReaderDB, ReportDB
 * or ReportAutoDB object returned by BaseDB<T>.Instance and passes back that result. Every method
 * calls SetThreadPriorityAndCulture before doing anything else, then does the data access inside a
 * try block. The catch logs the exception through RILCommonDebug.ErrorLog instead of letting it
 * reach the caller. Most methods that change data run inside lock on objUpdateLock, so those
 * writes wait for each other and for any other code that takes the same lock; reads take no lock.
 * On failure, writes end quietly or return 0 or Guid.Empty, while reads compare two
 * RILCommonDebug.GetCallerFunction values to choose between calling themselves again and returning
 * null, false or 0.
 */
using System;
using Brarenix.Musketeer.Server.ACDAL;
using System.Windows.Forms;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using ACCSInterface = Brarenix.Musketeer.Shared.ACCSInterface;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class DB :
        MarshalByRefObject, ACCSInterface.IAccessGrp, ACCSInterface.ICards, ACCSInterface.IDepartment,
        ACCSInterface.IDoors, ACCSInterface.IEmployees, ACCSInterface.IEvent, ACCSInterface.IHoliday,
        ACCSInterface.IMessage, ACCSInterface.INetworks, ACCSInterface.IPanels, ACCSInterface.IReaders,
        ACCSInterface.ITimeZone, ACCSInterface.IOperator, ACCSInterface.IAccReaderTZ,
        ACCSInterface.IProtocol, ACCSInterface.IReports, ACCSInterface.IAreaReader, ACCSInterface.IAccessArea,
        ACCSInterface.IStatusMap, ACCSInterface.ISiteCode, ACCSInterface.IInput, ACCSInterface.IOutput,
        ACCSInterface.IInputGroup, ACCSInterface.IOutputGroup, ACCSInterface.IInputPanel,
        ACCSInterface.IOutputPanel, ACCSInterface.ILinksPanel, ACCSInterface.ILinkAlarmPC, ACCSInterface.IAntipReader,
        ACCSInterface.IGlobalAp, ACCSInterface.ISlot, ACCSInterface.IDownload, ACCSInterface.IEmployeeUserField,
        ACCSInterface.IBackup, ACCSInterface.IRun, ACCSInterface.IColor, ACCSInterface.IUserField, ACCSInterface.IUserFieldList, ACCSInterface.ICompanyDetails,
        ACCSInterface.IPanelFilter, ACCSInterface.IAlarm, ACCSInterface.IViTraxServer, ACCSInterface.ICameraViTrax,
        ACCSInterface.ICameraOptions, ACCSInterface.ICameraSnapshots, ACCSInterface.IReaderAccess, ACCSInterface.IDoorWarning,
        ACCSInterface.INetworksDaylight, ACCSInterface.IEventFilter, ACCSInterface.IHlxPanel, ACCSInterface.IHlxAutomationSettings,
        ACCSInterface.IHlxMessage, ACCSInterface.IHlxZone, ACCSInterface.IHlxEnrollment, ACCSInterface.IHlxDelays, ACCSInterface.IHlxAutoArming,
        ACCSInterface.IHlxSirens, ACCSInterface.IHlxGeneralSecurity, ACCSInterface.IHlxExtendedOption, ACCSInterface.IHlxCommunication,
        ACCSInterface.IHlxGprs, ACCSInterface.IHlxPrivateReporting, ACCSInterface.IHlxCentralStation, ACCSInterface.IHlxMiscellaneous, ACCSInterface.IHlxProtocol,
        ACCSInterface.IHlxSecurity, ACCSInterface.IHlxEvent, ACCSInterface.IHLXACLink, ACCSInterface.IHLXACLinkVideoPopup,
        ACCSInterface.IHLXDoorRemoteActivation, ACCSInterface.IHLXReaderRemoteActivation, ACCSInterface.IUserGroupCarParking,
        ACCSInterface.IExtraAction, ACCSInterface.ITASchedule, ACCSInterface.ITAPayment, ACCSInterface.ITABreak, ACCSInterface.ITATimegroup,
        ACCSInterface.ITAReaders, ACCSInterface.ITAReport, ACCSInterface.ITAPreview, ACCSInterface.ITAEvents, ACCSInterface.ITADetails,
        ACCSInterface.IReaderRuleData, ACCSInterface.IReaderFormat, ACCSInterface.IReaderFormatRules, ACCSInterface.IUserCardAndCardGroup, 
        ACCSInterface.ICardAutomations, ACCSInterface.ICardClubDesign, ACCSInterface.IUserStatus, ACCSInterface.IHikVisionServer, ACCSInterface.IHikVisionCamera,
        ACCSInterface.IInterlink, ACCSInterface.ICardDesignField, ACCSInterface.ITimeKeeper, ACCSInterface.ISite, ACCSInterface.ILprServer,
        ACCSInterface.IVehicle, ACCSInterface.IVehicleManufactor, ACCSInterface.IVehicleType, ACCSInterface.IVehicleAccessGroup,
        ACCSInterface.IVehicleAccessGrpCameraTZ, ACCSInterface.IInputLprPanel, ACCSInterface.IGeneralCComm,
        ACCSInterface.ILPROutput, ACCSInterface.IReportAuto, ACCSInterface.IACComm
    {
        #region IReaderDB Members
        // Sets the antipassback flag of one reader on one panel through ReaderDB. An exception is
        // logged and dropped, so the caller gets no signal that the update failed.
        public void UpdateDoorAntipassEnabled(int wReader, int IdPanel,
            bool bAntipassEnabled)
        {
            // This call sits before the try block, so an exception thrown by it is not caught here
            // and does reach the caller.
            SetThreadPriorityAndCulture();

            try
            {
                // The lock covers only the database call. By the time the catch block logs, the
                // exception has already left the lock statement, which releases objUpdateLock.
                lock (this.objUpdateLock)
                    BaseDB<ReaderDB>.Instance.UpdateDoorAntipassEnabled(wReader,
                        IdPanel, bAntipassEnabled);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Bulk form that hands a whole bool array for one panel to ReaderDB in a single call under
        // the same lock. How array positions map to readers is left to
        // ReaderDB.UpdateDoorsAntipassEnabled.
        public void UpdateDoorsAntipassEnabled(int IdPanel,
            bool[] bAntipassEnabled)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (this.objUpdateLock)
                    BaseDB<ReaderDB>.Instance.UpdateDoorsAntipassEnabled((int)IdPanel, bAntipassEnabled);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // A read that takes no lock. When the catch path chooses not to retry it returns false, so
        // a caller cannot tell a failed lookup from a reader without antipassback.
        public bool HasAntipass(long ID)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return BaseDB<ReaderDB>.Instance.HasAntipass(ID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // GetCallerFunction() is compared with GetCallerFunction(2). When they differ, the
                // method calls itself with the same ID, and that nested call runs through this
                // same try/catch. When they are equal, false is returned. Every read method below
                // repeats this test with its own arguments and fallback.
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2)
                    ? HasAntipass(ID) : false);
            }
        }

        // Works like HasAntipass but passes back a byte from ReaderDB, with 0 as the failure
        // fallback.
        public byte HasAlarmsOrAntipass(long ID)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return BaseDB<ReaderDB>.Instance.
                    HasAlarmsOrAntipass(ID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // The conditional is computed as int, with the recursive byte widened by the (int)
                // cast, then narrowed back to byte. Both branches start as byte-sized values (a
                // byte result or 0), so the narrowing keeps them unchanged.
                return (byte)(RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2)
                    ? (int)HasAlarmsOrAntipass(ID) : 0);
            }
        }

        // Handlers receive this DB instance as sender and an EntityEventArgs built from the
        // changed entity and its ID.
        public event EventHandler<ACCSInterface.EntityEventArgs> ReadersUpdated;

        // info must not be null when handlers are attached, because info.ID is read to build the
        // event arguments. With no handlers attached, info is never touched.
        private void RaiseReadersUpdated(BaseEntityInfo info)
        {
            // Invoking a delegate with no subscribers would throw NullReferenceException, so the
            // event is raised only when at least one handler is attached.
            if (ReadersUpdated != null)
            {
                ReadersUpdated(this,
                    new ACCSInterface.EntityEventArgs(info, info.ID));
            }
        }

        #endregion

        #region IReportDB Members

        // Asks ReportAutoDB for the next automatic report. A caller also gets null here after a
        // failure that the catch path does not retry.
        public ReportObject GetNextReportAuto()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportAutoDB>.Instance.GetNextReportAuto();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetNextReportAuto() : null);
            }
        }
        // Passes the report's Guid to ReportAutoDB to move its schedule forward. Unlike the report
        // writes below, this call does not take objUpdateLock.
        public void UpdateReportAutoToNextTime(Guid idReport)
        {
            SetThreadPriorityAndCulture();
            try
            {
                BaseDB<ReportAutoDB>.Instance.UpdateReportAutoToNextTime(idReport);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        // Archived reports for one type code come back as a single array.
        public ReportObject[] GetArchReports(int type)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetArchReports(type);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetArchReports(type) : null);
            }
        }

        // Overload that sends several type codes in one call and returns ReportDB's jagged array.
        // The types array goes to ReportDB without being checked here.
        public ReportObject[][] GetArchReports(int[] types)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetArchReports(types);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetArchReports(types) : null);
            }
        }

        // Removes a report by its int ID under objUpdateLock. A failed delete is only logged, so
        // to the caller it looks the same as a delete that succeeded.
        public void DeleteReport(int report)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    BaseDB<ReportDB>.Instance.DeleteReport(report);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Writes a full ReportInfo under objUpdateLock, so it cannot overlap a concurrent insert
        // or delete made through this class.
        public void UpdateReport(ReportInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    BaseDB<ReportDB>.Instance.UpdateReport(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Takes a ReportObject, the type used for archived and automatic reports, rather than a
        // ReportInfo, and writes it under the same lock.
        public void UpdateReportDescription(ReportObject info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    BaseDB<ReportDB>.Instance.UpdateReportDescription(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Looks up one report by its int ID, with null as the fallback when the catch path does
        // not retry.
        public ReportInfo GetReportById(int IdReport)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetReportById(IdReport);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetReportById(IdReport) : null);
            }
        }
        // Reader and access IDs arrive as strings and are passed to ReportDB unchanged along with
        // the date range. ReportDB decides how they are parsed and whether the range bounds are
        // inclusive.
        public ReportInfo[] GetReaderReport(string strReaderID, string strAccessID, DateTime dateFrom, DateTime dateTo)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetReaderReport(strReaderID, strAccessID, dateFrom, dateTo);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetReaderReport(strReaderID, strAccessID, dateFrom, dateTo) : null);
            }
        }
        // Returns ReportDB's int result. A failure returns 0 without a retry, so callers can treat
        // 0 as the failure marker.
        public int InsertReport(ReportInfo read)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Returning from inside the lock statement still releases objUpdateLock, because
                // lock expands to try/finally with Monitor.Exit.
                lock (objUpdateLock)
                    return BaseDB<ReportDB>.Instance.InsertReport(read);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }
        // Users arrive as one string rather than an array. This method neither splits nor checks
        // it before handing it to ReportDB.
        public ReportInfo[] GetUserAccessRightsReport(string strListUsers, string strReaderID)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetUserAccessRightsReport(strListUsers, strReaderID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetUserAccessRightsReport(strListUsers, strReaderID) : null);
            }
        }
        // visitorDetailsReportType is an int whose meaning is not interpreted here; it is passed
        // to ReportDB as is.
        public ReportInfo[] GetVisitorsDetailsReport(string strListVisitors, int visitorDetailsReportType)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetVisitorsDetailsReport(strListVisitors, visitorDetailsReportType);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetVisitorsDetailsReport(strListVisitors, visitorDetailsReportType) : null);
            }
        }
        // A per-user details query with only a user list string and no date range.
        public ReportInfo[] GetUserDetailsReport(string strListUsers)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetUserDetailsReport(strListUsers);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetUserDetailsReport(strListUsers) : null);
            }
        }
        // iSelectedVisitorCombo is passed through unchanged together with the user list and date
        // range.
        public ReportInfo[] GetVisitorReport(string strListUsers, int iSelectedVisitorCombo, DateTime dateFrom, DateTime dateTo)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetVisitorReport(strListUsers, iSelectedVisitorCombo, dateFrom, dateTo);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetVisitorReport(strListUsers, iSelectedVisitorCombo, dateFrom, dateTo) : null);
            }
        }
        // Takes only an int selector and returns ReportDB's visitor list, or null when the catch
        // path does not retry.
        public ReportInfo[] GetVisitors(int visitorSelection)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetVisitors(visitorSelection);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetVisitors(visitorSelection) : null);
            }
        }
        // The user list and date range go to ReportDB, which chooses the rows. Nothing here
        // filters the result.
        public ReportInfo[] GetNotRespondingUsersReport(string strListUsers, DateTime dateFrom, DateTime dateTo)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetNotRespondingUsersReport(strListUsers, dateFrom, dateTo);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetNotRespondingUsersReport(strListUsers, dateFrom, dateTo) : null);
            }
        }
        // A panel links query driven only by the list string it receives.
        public ReportInfo[] GetACPanelLinksReport(string strListUsers)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetACPanelLinksReport(strListUsers);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetACPanelLinksReport(strListUsers) : null);
            }
        }
        // Stores a report definition together with its ReportAutoInfo schedule in one ReportDB
        // call under objUpdateLock. It returns the Guid from ReportDB, or Guid.Empty on failure
        // without a retry.
        public Guid InsertDefineReportObj(string description, string path, string comp, string reportType, string obj, int type, int reportNumber, ReportAutoInfo ReportAuto)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    return BaseDB<ReportDB>.Instance.InsertDefineReportObj(description, path, comp, reportType, obj, type, reportNumber, ReportAuto);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return Guid.Empty;
            }
        }
        // Area access is filtered by one area group string and a date range, both passed to
        // ReportDB unchanged.
        public ReportInfo[] GetAreaAccessReport(string strSelectedAreaGroup, DateTime dateFrom, DateTime dateTo)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetAreaAccessReport(strSelectedAreaGroup, dateFrom, dateTo);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetAreaAccessReport(strSelectedAreaGroup, dateFrom, dateTo) : null);
            }
        }
        // Returns AccAreaInfo entries instead of ReportInfo and takes no filter, which makes it
        // the unfiltered source list among these queries.
        public AccAreaInfo[] GetAreaAccessList()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetAreaAccessList();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetAreaAccessList() : null);
            }
        }
        // Panels and events both arrive as list strings and are forwarded unchanged with the date
        // range.
        public ReportInfo[] GetPanelsReport(string strListPanels, string strListEvents, DateTime dateFrom, DateTime dateTo)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetPanelsReport(strListPanels, strListEvents, dateFrom, dateTo);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetPanelsReport(strListPanels, strListEvents, dateFrom, dateTo) : null);
            }
        }
        // Operators and events are list strings and are passed to ReportDB along with the date
        // range.
        public ReportInfo[] GetAlarmAndAntipassbackHandlerReport(string strListOperators, string strListEvents, DateTime dateFrom, DateTime dateTo)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetAlarmAndAntipassbackHandlerReport(strListOperators, strListEvents, dateFrom, dateTo);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetAlarmAndAntipassbackHandlerReport(strListOperators, strListEvents, dateFrom, dateTo) : null);
            }
        }
        // Has the same shape as the alarm handler query: operator and event list strings plus a
        // date range, passed to ReportDB unchanged.
        public ReportInfo[] GetOperatorsReport(string strListOperators, string strListEvents, DateTime dateFrom, DateTime dateTo)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetOperatorsReport(strListOperators, strListEvents, dateFrom, dateTo);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetOperatorsReport(strListOperators, strListEvents, dateFrom, dateTo) : null);
            }
        }

        // The only report query here filtered by date range alone, with no list of users, panels
        // or events.
        public ReportInfo[] GetSystemReport(DateTime dateFrom, DateTime dateTo)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ReportDB>.Instance.GetSystemReport(dateFrom, dateTo);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2) ? GetSystemReport(dateFrom, dateTo) : null);
            }
        }
        #endregion
    }
}
