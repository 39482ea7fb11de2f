using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    /// <summary>Pay level of worked time: the payment rule of a schedule it falls under.</summary>
    public enum eTAHourLevel : byte
    {
        Regular = 0,
        Overtime1 = 1,
        Overtime2 = 2,
        Overtime3 = 3,
    }

    /// <summary>A work schedule (shift): start and end as times of day, an end at or before the start ends the next day.</summary>
    [Serializable]
    public class TAScheduleInfo : BaseEntityInfo
    {
        public TimeSpan tsStart;
        public TimeSpan tsEnd;
        /// <summary>Work days, one bit per DayOfWeek (Sunday = bit 0); Monday to Friday by default.</summary>
        public int iWorkDays = 0x3E;
        /// <summary>Minutes after the shift start that an arrival still counts as on time.</summary>
        public int iGraceMinutes;
    }

    /// <summary>A break of a schedule (times of day); an unpaid break is taken off the worked time it overlaps.</summary>
    [Serializable]
    public class TABreakInfo : BaseEntityInfo
    {
        public int IdSchedule;
        /// <summary>Order of the break in its schedule.</summary>
        public byte wLevel;
        public TimeSpan tsStart;
        public TimeSpan tsEnd;
        public bool bPaid;
    }

    /// <summary>A payment rule of a schedule: worked minutes of a day from iFromMinutes on are paid at iRatePercent.</summary>
    [Serializable]
    public class TAPaymentInfo : BaseEntityInfo
    {
        public int IdSchedule;
        public eTAHourLevel eLevel;
        public int iFromMinutes;
        public int iRatePercent = 100;
    }

    /// <summary>A time group: the schedule that applies to a department (0 = any) and, through TAReaders, its clocking readers.</summary>
    [Serializable]
    public class TATimegroupInfo : BaseEntityInfo
    {
        public int IdSchedule;
        public int IdDepartment;
    }

    /// <summary>A reader whose granted accesses count as clockings of a time group: entry (in) or exit (out).</summary>
    [Serializable]
    public class TAReadersInfo : BaseEntityInfo
    {
        public int IdTimegroup;
        public int IdReader;
        public bool bEntry = true;
    }

    /// <summary>
    /// An attendance report: the time group whose schedule and readers apply, the employees (tUsers, a comma list of
    /// employee IDs, or else all of IdDepartment, 0 = all) and the days; bExcept makes it an exceptions report (only
    /// late, early, absent or unfinished days).
    /// </summary>
    [Serializable]
    public class TAReportInfo : BaseEntityInfo
    {
        public int IdTimegroup;
        public int IdDepartment;
        public string tUsers = "";
        public DateTime dtFrom;
        public DateTime dtTo;
        public bool bExcept;
    }

    /// <summary>A clocking of a report: a granted access of an employee at a reader of the report's time group.</summary>
    [Serializable]
    public class TAEventsInfo : BaseEntityInfo
    {
        public int IdReport;
        public int IdUser;
        public int IdEvent;
        public int IdReader;
        public bool bEntry;
        public DateTime dtEvent;
    }

    /// <summary>One day of one employee in a report.</summary>
    [Serializable]
    public class TAPreviewInfo : BaseEntityInfo
    {
        public int IdReport;
        public int IdUser;
        public DateTime dtDate;
        public DateTime dtIn;
        public DateTime dtOut;
        public int iWorkedMinutes;
        public int iBreakMinutes;
        public int iLateMinutes;
        public int iEarlyMinutes;
        public bool bAbsent;
    }

    /// <summary>The worked minutes of a preview day at one pay level.</summary>
    [Serializable]
    public class TADetailsInfo : BaseEntityInfo
    {
        public int IdPreview;
        public eTAHourLevel eLevel;
        public int iMinutes;
        public int iRatePercent = 100;
    }
}
