/*
 * Declares the IACComm contracts for time attendance: schedules, payments and breaks per schedule,
 * timegroups and their readers, reports, previews, computed events, details, and exchange with a
 * TimeKeeper database. Several reads return DataSet objects instead of entity arrays. No call
 * order is enforced by the declarations themselves.
 */
using System.Data;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    public interface ITASchedule : IACComm
    {
        TAScheduleInfo[] GetSchedule();
        TAScheduleInfo GetScheduleById(int IdSchedule);
        /// <summary>
        /// The delete methods in this file name their int parameter info, but it is the id passed
        /// to the call.
        /// </summary>
        void DeleteSchedule(int info);
        int InsertSchedule(TAScheduleInfo info);
        void UpdateSchedule(TAScheduleInfo info);
    }

    public interface ITAPayment : IACComm
    {
        TAPaymentInfo[] GetPayments();
        TAPaymentInfo GetPaymentById(int IdPayment);
        /// <summary>
        /// Payments are looked up by schedule and an eTAHourLevel enum, while breaks are looked up
        /// by schedule and a plain byte level.
        /// </summary>
        TAPaymentInfo GetPaymentBySchedule(int IdSchedule, eTAHourLevel eLevel);
        TAPaymentInfo[] GetPaymentsBySchedule(int IdSchedule);
        void DeletePayment(int info);
        int InsertPayment(TAPaymentInfo info);
        void UpdatePayment(TAPaymentInfo info);
    }

    public interface ITABreak : IACComm
    {
        TABreakInfo[] GetBreaks();
        TABreakInfo GetBreakById(int IdBreak);
        TABreakInfo GetBreakBySchedule(int IdSchedule, byte eLevel);
        TABreakInfo[] GetBreaksBySchedule(int IdSchedule);
        void DeleteBreak(int info);
        int InsertBreak(TABreakInfo info);
        void UpdateBreak(TABreakInfo info);
    }

    public interface ITATimegroup : IACComm
    {
        /// <summary>
        /// Returns an ADO.NET DataSet for one department id, not typed entities.
        /// </summary>
        DataSet GetTAUsersDSByDep(int IdDep);
        TATimegroupInfo[] GetTimegroups();
        TATimegroupInfo GetTimegroupById(int IdBreak);
        void DeleteTimegroup(int info);
        int InsertTimegroup(TATimegroupInfo info);
        void UpdateTimegroup(TATimegroupInfo info);
    }

    public interface ITAReaders : IACComm
    {
        TAReadersInfo[] GetTAReadersByTimegroup(int IdTimegroup);
        /// <summary>
        /// Readers are deleted for a whole timegroup id. No per-reader delete is declared.
        /// </summary>
        void DeleteTAReaders(int IdTimegroup);
        int InsertTAReaders(TAReadersInfo TAReaders);
    }

    public interface ITAReport : IACComm
    {
        int InsertTAReport(TAReportInfo info);
        void UpdateTAReport(TAReportInfo info);
        TAReportInfo[] GetTAReports();
        TAReportInfo[] GetTAReports(bool bExcept);
        TAReportInfo GetTAReportById(int IdReport);
        EmployeeInfo[] GetEmployeesTAReport();
        EmployeeInfo[] GetEmployeesByReport(TAReportInfo ReportInfo);
        DepartmentInfo[] GetDepartmentsTAReport();
        void DeleteTAReport(int IdReport);
    }

    public interface ITAPreview : IACComm
    {
        DataSet GetTAPreviewDS(int IdReport);
        /// <summary>
        /// A preview is built from a report and an explicit employee array, and an int is returned.
        /// </summary>
        int InsertPreview(TAReportInfo reportInfo, EmployeeInfo[] empInfos);
        void UpdatePreview(TAPreviewInfo Preview);
        TAPreviewInfo[] GetPreviewByUser(int IdReport, int IdUser);
        void DeletePreviewByReport(int IdReport);
    }

    public interface ITAEvents : IACComm
    {
        /// <summary>
        /// The computation returns nothing, so callers see its results only through the other TA
        /// reads.
        /// </summary>
        void ComputeTAEvents(TAReportInfo _reportInfo, EmployeeInfo[] empInfos);
    }

    public interface ITADetails : IACComm
    {
        /// <summary>
        /// Preview ids here are long, although the other ids in this file are int.
        /// </summary>
        TADetailsInfo[] GetDetailByPreview(long IdPreview);
        void UpdateDetailGrid(TADetailsInfo Detail);
    }

    /// <summary>
    /// Queries named ByTK return employees and cards as arrays, and the TK-prefixed members write
    /// single records. Access groups and departments use the BaseEntityInfo base type, and panels
    /// use BasePanelInfo.
    /// </summary>
    public interface ITimeKeeper : IACComm
    {
        bool ImportToTimeKeeper();
        void RestartSyncronization();
        bool IsTimeKeeperDBExists();
        bool IsTimeKeeperDBValid();
        EmployeeInfo[] EmployeesAddEditByTK();
        EmployeeInfo[] EmployeesDeleteByTK();
        CardInfo[] CardsAddEditByTK();
        CardInfo[] CardsDeleteByTK();
        CardInfo[] CardsDetachFromUserByTK();
        int TKInsertAccGrp(BaseEntityInfo info);
        void TKUpdateAccGrp(BaseEntityInfo info);
        void TKDeleteAccGrp(int id);
        int TKInsertDepartment(BaseEntityInfo info);
        void TKUpdateDepartment(BaseEntityInfo info);
        void TKDeleteDepartment(int id);
        void TKInsertATCard(CardInfo info);
        void TKUpdateATCard(CardInfo info);
        void TKDeleteATCard(int id);
        void TKInsertATUser(EmployeeInfo info);
        void TKUpdateATUser(EmployeeInfo info);
        void TKDeleteATUser(int id);
        void TKInsertPanel(BasePanelInfo info);
        void TKUpdatePanel(BasePanelInfo info);
        void TKDeletePanel(int id);
        void TKInsertReader(ReaderInfo info);
        void TKUpdateReader(ReaderInfo info);
        void TKDeleteReader(int id);
        void TKInsertEvent(EventPanelInfo info, EmployeeInfo emp, CardInfo card);
    }

}
