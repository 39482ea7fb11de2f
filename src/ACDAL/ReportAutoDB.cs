using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>When the defined reports run by themselves (table ReportAuto, one row per report of table ReportObject).</summary>
    public sealed class ReportAutoDB : BaseDB<ReportAutoDB>
    {
        /// <summary>The schedule of the report, or null.</summary>
        internal ReportAutoInfo GetReportAuto(Guid idReport)
        {
            return ReportDB.Instance.Rows<ReportAutoInfo>("SELECT * FROM ReportAuto WHERE IdReport = @p0", idReport.ToString()).FirstOrDefault();
        }

        /// <summary>Replaces the schedule of the report (none when null); a schedule without its next time starts at dtStart.</summary>
        internal void SetReportAuto(Guid idReport, ReportAutoInfo info)
        {
            Execute("DELETE FROM ReportAuto WHERE IdReport = @p0", idReport.ToString());
            if (info == null) return;
            info.IdReport = idReport;
            if (info.dtNextTime == default(DateTime)) info.dtNextTime = info.dtStart;
            info.ID = ScalarInt("SELECT IFNULL(MAX(ID), 0) + 1 FROM ReportAuto");
            Execute("INSERT INTO ReportAuto (ID, tDesc, IdReport, bEnabled, ePeriod, iInterval, dtStart, dtNextTime, tEmail, tExportPath) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)", info.ID, info.tDesc, idReport.ToString(), info.bEnabled,
                    info.ePeriod, info.iInterval, info.dtStart, info.dtNextTime, info.tEmail, info.tExportPath);
        }

        /// <summary>The enabled report whose time came first, with its schedule; null when none is due.</summary>
        public ReportObject GetNextReportAuto()
        {
            object id = Scalar("SELECT a.IdReport FROM ReportAuto a JOIN ReportObject r ON r.IdReport = a.IdReport WHERE a.bEnabled = 1 " +
                               "AND a.dtNextTime <= @p0 ORDER BY a.dtNextTime, a.ID LIMIT 1", DateTime.Now);
            return id == null ? null : ReportDB.Instance.GetDefineReportObj(Guid.Parse((string)id));
        }

        /// <summary>
        /// The report ran: its next time becomes the first time of its schedule (dtStart, then every iInterval
        /// periods) after now; a report run once is disabled.
        /// </summary>
        public void UpdateReportAutoToNextTime(Guid idReport)
        {
            ReportAutoInfo a = GetReportAuto(idReport);
            if (a == null) throw new ArgumentException("No schedule for report " + idReport);
            DateTime now = DateTime.Now, next = a.dtStart;
            int step = Math.Max(1, a.iInterval);
            for (int k = 1; a.ePeriod != eReportAutoPeriod.Once && (next <= now || next <= a.dtNextTime); k++)
            {
                next = Occurrence(a, k * step);
            }
            Execute("UPDATE ReportAuto SET dtNextTime = @p0, bEnabled = @p1 WHERE ID = @p2", next,
                    a.bEnabled && a.ePeriod != eReportAutoPeriod.Once, a.ID);
        }

        private static DateTime Occurrence(ReportAutoInfo a, int n)
        {
            switch (a.ePeriod)
            {
                case eReportAutoPeriod.Hourly: return a.dtStart.AddHours(n);
                case eReportAutoPeriod.Daily: return a.dtStart.AddDays(n);
                case eReportAutoPeriod.Weekly: return a.dtStart.AddDays(7 * n);
                case eReportAutoPeriod.Monthly: return a.dtStart.AddMonths(n);
                default: return a.dtStart;
            }
        }
    }
}
