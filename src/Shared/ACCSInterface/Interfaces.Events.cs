/*
 * Declares the remoting contracts for panel events, system messages, reports and report
 * definitions, alarm and anti-passback updates, per-PC event filters and automatic reports. Range
 * queries take a from and a to DateTime; whether the bounds are inclusive is left to the
 * implementing class. Report definitions are keyed by Guid, and stored reports by int
 * (InsertReport, DeleteReport, GetReportById).
 */
using System;
using System.Data;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    public interface IEvent : IACComm
    {
        /// <summary>
        /// Shares its (bool, DateTime) shape with IMessage.DeleteMessage; a DateTime must be passed
        /// whatever the bool is, and the contract leaves its use to the implementing class.
        /// </summary>
        void DeleteEvent(bool hasdate, DateTime dt);
        EventPanelInfo GetEvent(int id);
        EventPanelInfo[] GetEventsAccess(DateTime from, DateTime to);
        EventPanelInfo[] GetEventsArchive(DateTime from, DateTime to);
        EventPanelInfo[] GetEventsCameras(DateTime from, DateTime to);
        EventPanelInfo[] GetEventsAlarms(DateTime from, DateTime to);
        EventPanelInfo[] GetEventsAccessByUserID(int IdEmpNum);
        EventPanelInfo[] GetEventsAll(DateTime from, DateTime to);
        /// <summary>
        /// The ref parameter lets the implementation hand back a changed or replaced
        /// EventPanelInfo; over remoting a ref argument is returned to the caller when the call
        /// completes.
        /// </summary>
        void EventLocation(byte evnts, BaseEntityInfo pnl, ref EventPanelInfo evnt_pnl);
        DateTime GetDateOfLastEvent(int pnlid);
        EventPanelInfo InsertEvent(EventPanelInfo info);
    }

    public interface IMessage : IACComm
    {
        void DeleteMessage(bool hasdate, DateTime dt);
        MessageInfo[] GetSystemEventsByDate(DateTime from, DateTime to);
        void InsertMessageDownload(bool success, string act, string acteng, string desc, int pnlid);
        void InsertMessage(MessageInfo info);
        /// <summary>
        /// Text fields come in pairs, each with an eng twin; this overload adds operator name and
        /// id, location and a details pair after the panel id, which is where the shorter overload
        /// below ends.
        /// </summary>
        void InsertMessageForm(string action, string actioneng, string entitiy, string entitiyeng, string desc, string desceng, int pnl, string op, int idop, string location, string details, string detailseng);
        void InsertMessageForm(string action, string actioneng, string entitiy, string entitiyeng, string desc, string desceng, int pnl);
    }

    public interface IReports : IACComm
    {
        /// <summary>
        /// Lists of users, events, readers, areas and operators arrive as single strings throughout
        /// IReports, so callers must build them in the format the implementing query parses; only
        /// GetUsersForDepartment, GetUsersByAccessGroupOrDepartment and GetArchReports take int
        /// arrays.
        /// </summary>
        ReportInfo[] GetAccessReport(string strListUsers, string strSelectedEvents, DateTime dateFrom, DateTime dateTo);
        ReportInfo[] GetAttendance(string empList, string readersList, int reportType, string strListDays, bool autoArrival, bool autoExit, DateTime startWorking, DateTime endWorking, bool overNightOption, DateTime dateFrom, DateTime dateTo);
        ReportInfo[] GetUsersForDepartment(int[] args);
        ReportInfo[] GetUsersByAccessGroupOrDepartment(int[] args, bool AssGrp);
        ReportInfo[] GetReadersReportInfo();
        ReportInfo[] GetPanelsReportInfo();
        ReportInfo[] GetEmployeesReportInfo();
        ReportInfo[] GetFingerprintReport(string strReaderID, string accessDenied, string wrongCardKey, string failedReadingFingerprint, string failedVerifyFingerprint, DateTime dateFrom, DateTime dateTo);
        ReportInfo[] GetReportAreaAccess();
        ReportInfo[] GetReportRollCallAreasByHours(string listAreas, int hours);
        ReportInfo[] GetReportRollCallAreas(string listAreas);
        ReportInfo[] GetReportRollCallReadersByHours(string listReaders, int hours);
        ReportInfo[] GetReportRollCallReaders(string listReaders);
        ReportInfo[] GetLastKnownPosition();
        DataSet GetReportsDS();
        ReportInfo[] GetWhoHasBeenInToday();
        void DeleteDefineReportObj(Guid reportId);
        Guid UpdateDefineReportObj(Guid reportId, string description, string path, string comp, string reportType, string obj, int type, ReportAutoInfo ReportAuto);
        ReportObject[] GetArchReports(int type);
        /// <summary>
        /// Batch form of GetArchReports(int): an int array goes in and an array of ReportObject
        /// arrays comes out, in one remote call.
        /// </summary>
        ReportObject[][] GetArchReports(int[] types);
        void DeleteReport(int report);
        void UpdateReport(ReportInfo info);
        void UpdateReportDescription(ReportObject info);
        ReportInfo GetReportById(int IdReport);
        ReportInfo[] GetReaderReport(string strReaderID, string strAccessID, DateTime dateFrom, DateTime dateTo);
        int InsertReport(ReportInfo read);
        ReportInfo[] GetUserAccessRightsReport(string strListUsers, string strReaderID);
        ReportInfo[] GetVisitorsDetailsReport(string strListVisitors, int visitorDetailsReportType);
        ReportInfo[] GetUserDetailsReport(string strListUsers);
        ReportInfo[] GetVisitorReport(string strListUsers, int iSelectedVisitorCombo, DateTime dateFrom, DateTime dateTo);
        ReportInfo[] GetVisitors(int visitorSelection);
        ReportInfo[] GetNotRespondingUsersReport(string strListUsers, DateTime dateFrom, DateTime dateTo);
        ReportInfo[] GetACPanelLinksReport(string strListUsers);
        /// <summary>
        /// Unlike UpdateDefineReportObj, the insert also takes a reportNumber; both return the Guid
        /// that DeleteDefineReportObj takes.
        /// </summary>
        Guid InsertDefineReportObj(string description, string path, string comp, string reportType, string obj, int type, int reportNumber, ReportAutoInfo ReportAuto);
        ReportInfo[] GetAreaAccessReport(string strSelectedAreaGroup, DateTime dateFrom, DateTime dateTo);
        AccAreaInfo[] GetAreaAccessList();
        ReportInfo[] GetPanelsReport(string strListPanels, string strListEvents, DateTime dateFrom, DateTime dateTo);
        ReportInfo[] GetAlarmAndAntipassbackHandlerReport(string strListOperators, string strListEvents, DateTime dateFrom, DateTime dateTo);
        ReportInfo[] GetOperatorsReport(string strListOperators, string strListEvents, DateTime dateFrom, DateTime dateTo);
        ReportInfo[] GetSystemReport(DateTime dateFrom, DateTime dateTo);
    }

    public interface IAlarm : IACComm
    {
        AlarmInfo GetAlarmsLinkHandler(EventPanelInfo info, string tpc);
        void UpdateEventAlarm(EventPanelInfo info);
        void UpdateEventAntipass(EventPanelInfo info);
    }

    public interface IEventFilter : IACComm
    {
        /// <summary>
        /// Filters are keyed by PC name; with no update method here, a change goes through
        /// DeleteEventFilter, which needs the panel id and the PC name, and then InsertEventFilter.
        /// </summary>
        EventFilterInfo[] GetEventFilters(string pcname);
        void DeleteEventFilter(int pnlid, string pcname);
        void InsertEventFilter(EventFilterInfo info);
    }

    public interface IReportAuto : IACComm
    {
        /// <summary>
        /// Returns a ReportObject, while UpdateReportAutoToNextTime takes a Guid, the key type of
        /// the define-report methods in IReports.
        /// </summary>
        ReportObject GetNextReportAuto();
        void UpdateReportAutoToNextTime(Guid idReport);
    }

}
