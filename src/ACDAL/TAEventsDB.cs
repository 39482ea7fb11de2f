using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The clockings of the reports, taken from the access events.</summary>
    public sealed class TAEventsDB : BaseDB<TAEventsDB>
    {
        /// <summary>
        /// Takes again the clockings of the report for the employees (none given: the report's own): their granted
        /// accesses (the Event rows of EventPanelInfo.GrantedTypes) at the readers of the report's time group during the
        /// report's days (as TAReportDB.DayStart counts them), entry or exit as the reader is.
        /// </summary>
        public void ComputeTAEvents(TAReportInfo report, EmployeeInfo[] employees)
        {
            TAScheduleInfo schedule = TAReportDB.ScheduleOf(report);
            if (employees == null || employees.Length == 0)
            {
                employees = TAReportDB.Instance.GetEmployeesByReport(report);
            }
            DateTime from = TAReportDB.DayStart(schedule, report.dtFrom), to = TAReportDB.DayStart(schedule, report.dtTo).AddDays(1);
            foreach (EmployeeInfo employee in employees)
            {
                Execute("DELETE FROM TAEvents WHERE IdReport = @p0 AND IdUser = @p1; " +
                        "INSERT INTO TAEvents (tDesc, IdReport, IdUser, IdEvent, IdReader, bEntry, dtEvent) " +
                        "SELECT '', @p0, e.IdEmpNum, e.ID, e.IdReader, r.bEntry, e.dtEventReal FROM Event e " +
                        "JOIN TAReaders r ON r.IdReader = e.IdReader AND r.IdTimegroup = @p2 WHERE e.IdEmpNum = @p1 AND e.iEventType IN (" +
                        string.Join(", ", EventPanelInfo.GrantedTypes) + ") AND e.dtEventReal >= @p3 AND e.dtEventReal < @p4 ORDER BY e.dtEventReal, e.ID",
                        report.ID, employee.ID, report.IdTimegroup, from, to);
            }
        }
    }
}
