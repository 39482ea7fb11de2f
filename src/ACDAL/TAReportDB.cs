using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Attendance report definitions, and the employees and departments they are made for.</summary>
    public sealed class TAReportDB : BaseDB<TAReportDB>
    {
        /// <summary>The visitors' department, which MainEngine treats as visitors; no attendance for them.</summary>
        internal const int VisitorsDepartment = DepartmentInfo.VisitorsId;

        public TAReportInfo[] GetTAReports()
        {
            return GetEntitys<TAReportInfo>();
        }

        /// <summary>The exceptions reports (true) or the attendance reports (false).</summary>
        public TAReportInfo[] GetTAReports(bool bExcept)
        {
            return Query<TAReportInfo>("SELECT * FROM TAReport WHERE bExcept = @p0 ORDER BY ID", bExcept);
        }

        public TAReportInfo GetTAReportById(int id)
        {
            return GetEntityById<TAReportInfo>(id);
        }

        /// <summary>The employees an attendance report can be made for: all but the visitors.</summary>
        public EmployeeInfo[] GetEmployeesTAReport()
        {
            // IFNULL keeps employees with no department, which a plain <> on NULL would drop.
            return Query<EmployeeInfo>("SELECT * FROM Employees WHERE IFNULL(IdDepartment, 0) <> @p0 ORDER BY tDesc, ID", VisitorsDepartment);
        }

        /// <summary>The employees of the report: those of its list, or else those of its department (0 = all but the visitors).</summary>
        public EmployeeInfo[] GetEmployeesByReport(TAReportInfo report)
        {
            int[] ids = UserIds(report.tUsers);
            if (ids.Length > 0)
            {
                // The IN list holds only integers parsed by UserIds, and is never empty here.
                return Query<EmployeeInfo>("SELECT * FROM Employees WHERE ID IN (" + string.Join(", ", ids) + ") ORDER BY tDesc, ID");
            }
            // @p0 is the report's department and @p1 the visitors' department. A department of 0
            // takes every department but the visitors.
            return Query<EmployeeInfo>("SELECT * FROM Employees WHERE IFNULL(IdDepartment, 0) <> @p1 AND (@p0 = 0 OR IdDepartment = @p0) ORDER BY tDesc, ID",
                                       report.IdDepartment, VisitorsDepartment);
        }

        /// <summary>The departments a report can be made for: all but the visitors.</summary>
        public DepartmentInfo[] GetDepartmentsTAReport()
        {
            return Query<DepartmentInfo>("SELECT * FROM Department WHERE ID <> @p0 ORDER BY tDesc, ID", VisitorsDepartment);
        }

        public int InsertTAReport(TAReportInfo info)
        {
            return InsertEntity(TableName, info);
        }

        public void UpdateTAReport(TAReportInfo info)
        {
            UpdateEntity(TableName, info);
        }

        /// <summary>Deletes the report with its clockings, preview days and their details.</summary>
        public void DeleteTAReport(int id)
        {
            // The details go first, because they are found through the preview days of the report.
            // The statements run in one Execute.
            Execute("DELETE FROM TADetail WHERE IdPreview IN (SELECT ID FROM TAPreview WHERE IdReport = @p0); DELETE FROM TAPreview WHERE IdReport = @p0; " +
                    "DELETE FROM TAEvents WHERE IdReport = @p0; DELETE FROM TAReport WHERE ID = @p0", id);
        }

        internal static int[] UserIds(string list)
        {
            // Entries may be split by commas, semicolons or spaces. Non-numbers and IDs of 0 or
            // less are dropped and duplicates are kept once. "12, 7;12 x" gives [12, 7], and null
            // gives an empty array.
            return (list ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                               .Select(s => { int id; return int.TryParse(s, out id) ? id : 0; }).Where(id => id > 0).Distinct().ToArray();
        }

        /// <summary>The schedule of the report's time group.</summary>
        internal static TAScheduleInfo ScheduleOf(TAReportInfo report)
        {
            TATimegroupInfo group = TATimegroupDB.Instance.GetTimegroupById(report.IdTimegroup);
            // The schedule is looked up before the check; a missing time group shows up through
            // its ID of 0.
            TAScheduleInfo schedule = TAScheduleDB.Instance.GetScheduleById(group.IdSchedule);
            if (group.ID == 0 || schedule.ID == 0)
            {
                throw new ArgumentException("The report " + report.ID + " has no time group with a schedule");
            }
            return schedule;
        }

        /// <summary>The clockings that count for a day start 6 hours before the shift and end 24 hours later.</summary>
        internal static DateTime DayStart(TAScheduleInfo schedule, DateTime day)
        {
            // A shift at 08:00 gives a day starting at 02:00. A shift at 03:00 gives 21:00 of the
            // previous date.
            return day.Date + schedule.tsStart - TimeSpan.FromHours(6);
        }
    }
}
