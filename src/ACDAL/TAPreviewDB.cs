using System;
using System.Data;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The days of the reports: attendance computed from the clockings against the schedule, breaks and payment rules.</summary>
    public sealed class TAPreviewDB : BaseDB<TAPreviewDB>
    {
        /// <summary>
        /// Computes again the report's days for the employees (none given: the report's own) from their clockings
        /// (TAEventsDB.ComputeTAEvents): per day the first entry and the last exit after it, the minutes late past the
        /// grace time and left early on a work day, the unpaid breaks they overlap taken off, and the worked minutes split
        /// into pay levels (TADetail) by the payment rules. A work day without entry is absent; a day off without entry
        /// is left out; an exceptions report keeps only late, early, absent or unfinished days. Returns the number of days.
        /// </summary>
        public int InsertPreview(TAReportInfo report, EmployeeInfo[] employees)
        {
            TAScheduleInfo schedule = TAReportDB.ScheduleOf(report);
            if (employees == null || employees.Length == 0)
            {
                employees = TAReportDB.Instance.GetEmployeesByReport(report);
            }
            TABreakInfo[] breaks = TABreakDB.Instance.GetBreaksBySchedule(schedule.ID).Where(b => !b.bPaid).ToArray();
            TAPaymentInfo[] payments = TAPaymentDB.Instance.GetPaymentsBySchedule(schedule.ID);
            int count = 0;
            foreach (EmployeeInfo employee in employees)
            {
                Execute("DELETE FROM TADetail WHERE IdPreview IN (SELECT ID FROM TAPreview WHERE IdReport = @p0 AND IdUser = @p1); " +
                        "DELETE FROM TAPreview WHERE IdReport = @p0 AND IdUser = @p1", report.ID, employee.ID);
                TAEventsInfo[] clockings = Query<TAEventsInfo>("SELECT * FROM TAEvents WHERE IdReport = @p0 AND IdUser = @p1 ORDER BY dtEvent, ID",
                                                               report.ID, employee.ID);
                for (DateTime day = report.dtFrom.Date; day <= report.dtTo.Date; day = day.AddDays(1))
                {
                    TAPreviewInfo preview = Day(schedule, breaks, day, clockings);
                    if (preview == null || report.bExcept && preview.iLateMinutes == 0 && preview.iEarlyMinutes == 0 && !preview.bAbsent &&
                        preview.dtOut != default(DateTime))
                    {
                        continue;
                    }
                    preview.IdReport = report.ID;
                    preview.IdUser = employee.ID;
                    InsertEntity(TableName, preview);
                    foreach (TADetailsInfo detail in Split(payments, preview))
                    {
                        InsertEntity("TADetail", detail);
                    }
                    count++;
                }
            }
            return count;
        }

        private static TAPreviewInfo Day(TAScheduleInfo schedule, TABreakInfo[] breaks, DateTime day, TAEventsInfo[] clockings)
        {
            DateTime start = day + schedule.tsStart, end = day + schedule.tsEnd;
            if (schedule.tsEnd <= schedule.tsStart)
            {
                end = end.AddDays(1);
            }
            DateTime from = TAReportDB.DayStart(schedule, day), to = from.AddDays(1);
            TAEventsInfo[] clocked = clockings.Where(c => c.dtEvent >= from && c.dtEvent < to).ToArray();
            bool workDay = (schedule.iWorkDays & (1 << (int)day.DayOfWeek)) != 0;
            TAEventsInfo entry = clocked.FirstOrDefault(c => c.bEntry);
            if (entry == null)
            {
                return workDay ? new TAPreviewInfo { dtDate = day, bAbsent = true } : null;
            }
            var preview = new TAPreviewInfo { dtDate = day, dtIn = entry.dtEvent };
            if (workDay && entry.dtEvent > start.AddMinutes(schedule.iGraceMinutes))
            {
                preview.iLateMinutes = (int)(entry.dtEvent - start).TotalMinutes;
            }
            TAEventsInfo exit = clocked.LastOrDefault(c => !c.bEntry && c.dtEvent > entry.dtEvent);
            if (exit == null)
            {
                return preview;
            }
            preview.dtOut = exit.dtEvent;
            if (workDay && exit.dtEvent < end)
            {
                preview.iEarlyMinutes = (int)(end - exit.dtEvent).TotalMinutes;
            }
            foreach (TABreakInfo b in breaks)
            {
                DateTime bStart = day + b.tsStart, bEnd = day + b.tsEnd;
                if (b.tsStart < schedule.tsStart && schedule.tsEnd <= schedule.tsStart)
                {
                    bStart = bStart.AddDays(1);
                    bEnd = bEnd.AddDays(1);
                }
                if (bEnd <= bStart)
                {
                    bEnd = bEnd.AddDays(1);
                }
                double overlap = ((exit.dtEvent < bEnd ? exit.dtEvent : bEnd) - (entry.dtEvent > bStart ? entry.dtEvent : bStart)).TotalMinutes;
                preview.iBreakMinutes += overlap > 0 ? (int)overlap : 0;
            }
            preview.iWorkedMinutes = Math.Max(0, (int)(exit.dtEvent - entry.dtEvent).TotalMinutes - preview.iBreakMinutes);
            return preview;
        }

        /// <summary>The worked minutes per pay level: each rule from its iFromMinutes to the next rule's (the first from 0).</summary>
        private static TADetailsInfo[] Split(TAPaymentInfo[] payments, TAPreviewInfo preview)
        {
            if (payments.Length == 0)
            {
                payments = new[] { new TAPaymentInfo { eLevel = eTAHourLevel.Regular } };
            }
            return payments.Select((p, i) => new TADetailsInfo
                           {
                               IdPreview = preview.ID,
                               eLevel = p.eLevel,
                               iRatePercent = p.iRatePercent,
                               iMinutes = Math.Min(preview.iWorkedMinutes, i + 1 < payments.Length ? payments[i + 1].iFromMinutes : int.MaxValue) -
                                          (i == 0 ? 0 : p.iFromMinutes),
                           })
                           .Where(d => d.iMinutes > 0).ToArray();
        }

        /// <summary>Table "TAPreview": the report's days with the employee's name (tUser) and the minutes weighted by pay rate (dPaidMinutes).</summary>
        public DataSet GetTAPreviewDS(int idReport)
        {
            return QueryDataSet("TAPreview",
                "SELECT p.*, IFNULL(e.tDesc, '') AS tUser, IFNULL((SELECT SUM(d.iMinutes * d.iRatePercent) / 100.0 FROM TADetail d WHERE d.IdPreview = p.ID), 0) " +
                "AS dPaidMinutes FROM TAPreview p LEFT JOIN Employees e ON e.ID = p.IdUser WHERE p.IdReport = @p0 ORDER BY tUser, p.IdUser, p.dtDate", idReport);
        }

        public TAPreviewInfo[] GetPreviewByUser(int idReport, int idUser)
        {
            return Query<TAPreviewInfo>("SELECT * FROM TAPreview WHERE IdReport = @p0 AND IdUser = @p1 ORDER BY dtDate", idReport, idUser);
        }

        public void UpdatePreview(TAPreviewInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeletePreviewByReport(int idReport)
        {
            Execute("DELETE FROM TADetail WHERE IdPreview IN (SELECT ID FROM TAPreview WHERE IdReport = @p0); DELETE FROM TAPreview WHERE IdReport = @p0", idReport);
        }
    }
}
