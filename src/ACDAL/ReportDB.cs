using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// The reports, computed by SQL from the events (table Event), the system messages (table Messages) and the
    /// configuration of the other tables (Employees, Cards, Department, AccGrp, Reader, Panels, AccArea, AccAreaReader,
    /// AccReaderTZ, Timezones, LinksPanel); the saved report rows (table Report) and the reports the operators
    /// defined (table ReportObject, with their schedules in ReportAuto). A list argument ("1,2,3") names IDs or event
    /// types; an empty list does not filter.
    /// </summary>
    public sealed class ReportDB : BaseDB<ReportDB>
    {
        /// <summary>Department of the visitors.</summary>
        public const int VisitorsDepartment = DepartmentInfo.VisitorsId;

        private static readonly string Access = EventDB.InList(EventPanelInfo.AccessTypes);
        private static readonly string Granted = EventDB.InList(EventPanelInfo.GrantedTypes);
        private static readonly string Denied = EventDB.InList(EventPanelInfo.DeniedTypes);

        /// <summary>A report row of each event.</summary>
        private const string EventRow = "SELECT e.ID, e.tDesc, e.dtEventReal AS dtDate, e.IdEmpNum, e.tFullName, e.IdReader, e.tDesc AS tReader, " +
                                        "e.IdPanel, e.iEventType, e.iEventSubType, e.iCardCode, e.iSiteCode, e.IdOperator, e.tOperator, " +
                                        "e.dtHandled AS dtLast, e.tHandleDesc AS tDetails FROM Event e WHERE ";

        private const string EventPeriod = " AND e.dtEventReal >= @p0 AND e.dtEventReal <= @p1";

        /// <summary>The last granted access of each user.</summary>
        private static readonly string LastGranted =
            "SELECT e.* FROM Event e WHERE e.IdEmpNum > 0 AND e.iEventType IN (" + Granted + ") AND e.ID = (SELECT x.ID FROM Event x " +
            "WHERE x.IdEmpNum = e.IdEmpNum AND x.iEventType IN (" + Granted + ") ORDER BY x.dtEventReal DESC, x.ID DESC LIMIT 1)";

        private const string FullName = "TRIM(IFNULL(u.tLastName, '') || ' ' || IFNULL(u.tFirstName, ''))";

        /// <summary>A report row of each user, with department, access group and validity.</summary>
        private const string UserRow = "SELECT u.ID AS IdEmpNum, " + FullName + " AS tFullName, d.tDesc AS tDepartment, g.tDesc AS tAccessGroup, " +
                                       "u.dtStartDate, u.dtStopDate, (SELECT GROUP_CONCAT(c.iSiteCode || ',' || c.iCardCode, '; ') FROM Cards c " +
                                       "WHERE c.IdEmpNum = u.ID) AS tDetails FROM Employees u LEFT JOIN Department d ON d.ID = u.IdDepartment " +
                                       "LEFT JOIN AccGrp g ON g.ID = u.IdAccGrp WHERE ";

        /// <summary>The numbers of a list such as "1, 2;3"; null for an empty list (no filter).</summary>
        internal static int[] ParseList(string list)
        {
            if (string.IsNullOrWhiteSpace(list)) return null;
            return list.Split(new[] { ',', ';', ' ', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(s =>
            {
                int v;
                if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) throw new ArgumentException("Not a number in the list: " + s);
                return v;
            }).ToArray();
        }

        /// <summary>" AND column IN (list)", or nothing for an empty list.</summary>
        private static string In(string column, string list)
        {
            return In(column, ParseList(list));
        }

        private static string In(string column, int[] values)
        {
            return values == null ? "" : " AND " + column + " IN (" + EventDB.InList(values) + ")";
        }

        /// <summary>The rows of a query into entities, Guid columns (text) included.</summary>
        internal T[] Rows<T>(string sql, params object[] args) where T : new()
        {
            var list = new List<T>();
            foreach (DataRow row in QueryDataSet("Rows", sql, args).Tables[0].Rows)
            {
                var o = new T();
                foreach (DataColumn col in row.Table.Columns)
                {
                    FieldInfo f = typeof(T).GetField(col.ColumnName, BindingFlags.Public | BindingFlags.Instance);
                    if (f == null || row.IsNull(col)) continue;
                    if (f.FieldType == typeof(Guid)) f.SetValue(o, Guid.Parse(Convert.ToString(row[col], CultureInfo.InvariantCulture)));
                    else if (Columns(typeof(T)).Contains(f)) f.SetValue(o, FromDb(row[col], f.FieldType));
                }
                list.Add(o);
            }
            return list.ToArray();
        }

        #region Reports of the events

        public ReportInfo[] GetAccessReport(string strListUsers, string strSelectedEvents, DateTime dateFrom, DateTime dateTo)
        {
            string types = ParseList(strSelectedEvents) == null ? " AND e.iEventType IN (" + Access + ")" : In("e.iEventType", strSelectedEvents);
            return Query<ReportInfo>(EventRow + "1" + EventPeriod + types + In("e.IdEmpNum", strListUsers) + " ORDER BY e.dtEventReal, e.ID", dateFrom, dateTo);
        }

        public ReportInfo[] GetReaderReport(string strReaderID, string strAccessID, DateTime dateFrom, DateTime dateTo)
        {
            string types = ParseList(strAccessID) == null ? " AND e.iEventType IN (" + Access + ")" : In("e.iEventType", strAccessID);
            return Query<ReportInfo>(EventRow + "1" + EventPeriod + types + In("e.IdReader", strReaderID) + " ORDER BY e.dtEventReal, e.ID", dateFrom, dateTo);
        }

        public ReportInfo[] GetPanelsReport(string strListPanels, string strListEvents, DateTime dateFrom, DateTime dateTo)
        {
            return Query<ReportInfo>(EventRow + "1" + EventPeriod + In("e.IdPanel", strListPanels) + In("e.iEventType", strListEvents) +
                                     " ORDER BY e.dtEventReal, e.ID", dateFrom, dateTo);
        }

        /// <summary>Access events of the visitors (users of the visitors' department): iSelectedVisitorCombo 1 the granted ones, 2 the denied ones, else all.</summary>
        public ReportInfo[] GetVisitorReport(string strListUsers, int iSelectedVisitorCombo, DateTime dateFrom, DateTime dateTo)
        {
            string types = iSelectedVisitorCombo == 1 ? Granted : iSelectedVisitorCombo == 2 ? Denied : Access;
            return Query<ReportInfo>(EventRow + "e.iEventType IN (" + types + ")" + EventPeriod + In("e.IdEmpNum", strListUsers) +
                                     " AND e.IdEmpNum IN (SELECT ID FROM Employees WHERE IdDepartment = " + VisitorsDepartment + ")" +
                                     " ORDER BY e.dtEventReal, e.ID", dateFrom, dateTo);
        }

        /// <summary>
        /// Denials on the readers: each flag ("1", "true") adds a kind, all denials, wrong card or key, fingerprint not
        /// read, fingerprint not verified.
        /// </summary>
        public ReportInfo[] GetFingerprintReport(string strReaderID, string accessDenied, string wrongCardKey, string failedReadingFingerprint,
                                                 string failedVerifyFingerprint, DateTime dateFrom, DateTime dateTo)
        {
            var kinds = new List<string>();
            if (Flag(accessDenied)) kinds.Add("1");
            if (Flag(wrongCardKey)) kinds.Add("e.iEventSubType = " + (int)eEventDetailsAccessDenied.Wrong_Card_Key);
            if (Flag(failedReadingFingerprint)) kinds.Add("e.iEventSubType = " + (int)eEventDetailsAccessDenied.Fingerprint_Read_Failed);
            if (Flag(failedVerifyFingerprint)) kinds.Add("e.iEventSubType = " + (int)eEventDetailsAccessDenied.Fingerprint_Verify_Failed);
            if (kinds.Count == 0) return new ReportInfo[0];
            return Query<ReportInfo>(EventRow + "e.iEventType IN (" + Denied + ") AND (" + string.Join(" OR ", kinds) + ")" + EventPeriod +
                                     In("e.IdReader", strReaderID) + " ORDER BY e.dtEventReal, e.ID", dateFrom, dateTo);
        }

        private static bool Flag(string s)
        {
            return s != null && (s.Trim() == "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Alarms and anti-passback denials the listed operators acknowledged (dtLast: when; tDetails: their remark).</summary>
        public ReportInfo[] GetAlarmAndAntipassbackHandlerReport(string strListOperators, string strListEvents, DateTime dateFrom, DateTime dateTo)
        {
            return Query<ReportInfo>(EventRow + "e.bHandled = 1 AND (e.iEventType IN (" + EventDB.InList(EventPanelInfo.AlarmTypes) +
                                     ") OR e.iEventType IN (" + Denied + ") AND e.iEventSubType = " + (int)eEventDetailsAccessDenied.Noacc_Antipas + ")" +
                                     EventPeriod + In("e.IdOperator", strListOperators) + In("e.iEventType", strListEvents) +
                                     " ORDER BY e.dtEventReal, e.ID", dateFrom, dateTo);
        }

        /// <summary>Users whose last granted access was on one of the readers (roll call).</summary>
        public ReportInfo[] GetReportRollCallReaders(string listReaders)
        {
            return RollCallReaders(listReaders, DateTime.MinValue);
        }

        /// <summary>Users whose last granted access, in the last hours, was on one of the readers.</summary>
        public ReportInfo[] GetReportRollCallReadersByHours(string listReaders, int hours)
        {
            return RollCallReaders(listReaders, DateTime.Now.AddHours(-hours));
        }

        private ReportInfo[] RollCallReaders(string listReaders, DateTime since)
        {
            return Query<ReportInfo>("SELECT l.IdEmpNum, l.tFullName, l.dtEventReal AS dtDate, l.IdReader, l.tDesc AS tReader, l.IdPanel, " +
                                     "l.iEventType, l.iEventSubType FROM (" + LastGranted + ") l WHERE l.dtEventReal >= @p0" +
                                     In("l.IdReader", listReaders) + " ORDER BY l.tFullName, l.IdEmpNum", since);
        }

        /// <summary>Users whose last granted access was on an entry reader of one of the areas (roll call).</summary>
        public ReportInfo[] GetReportRollCallAreas(string listAreas)
        {
            return RollCallAreas(listAreas, DateTime.MinValue);
        }

        public ReportInfo[] GetReportRollCallAreasByHours(string listAreas, int hours)
        {
            return RollCallAreas(listAreas, DateTime.Now.AddHours(-hours));
        }

        private ReportInfo[] RollCallAreas(string listAreas, DateTime since)
        {
            return Query<ReportInfo>("SELECT l.IdEmpNum, l.tFullName, l.dtEventReal AS dtDate, l.IdReader, l.tDesc AS tReader, l.IdPanel, " +
                                     "a.ID AS IdArea, a.tDesc AS tArea FROM (" + LastGranted + ") l JOIN AccAreaReader ar ON ar.IdReader = l.IdReader " +
                                     "AND ar.bExit = 0 JOIN AccArea a ON a.ID = ar.IdAccessArea WHERE l.dtEventReal >= @p0" + In("a.ID", listAreas) +
                                     " ORDER BY a.tDesc, l.tFullName, l.IdEmpNum", since);
        }

        /// <summary>The last granted access of every user: where each was seen last.</summary>
        public ReportInfo[] GetLastKnownPosition()
        {
            return RollCallReaders(null, DateTime.MinValue);
        }

        /// <summary>The users granted access today: first and last time, how many accesses.</summary>
        public ReportInfo[] GetWhoHasBeenInToday()
        {
            return Query<ReportInfo>("SELECT IdEmpNum, MAX(tFullName) AS tFullName, MIN(dtEventReal) AS dtFirst, MAX(dtEventReal) AS dtLast, " +
                                     "MIN(dtEventReal) AS dtDate, COUNT(*) AS iCount FROM Event WHERE IdEmpNum > 0 AND iEventType IN (" + Granted + ") " +
                                     "AND dtEventReal >= @p0 AND dtEventReal < @p1 GROUP BY IdEmpNum ORDER BY tFullName, IdEmpNum",
                                     DateTime.Today, DateTime.Today.AddDays(1));
        }

        /// <summary>
        /// Attendance from the granted accesses of the users on the readers, on the week days listed (0 Sunday): per
        /// user and working day the arrival (dtFirst), the exit (dtLast) and the time between (tsTotal). A day with one
        /// access only counts it as arrival before the middle of the working hours, else as exit; the missing end
        /// becomes the working hours' start or end when autoArrival or autoExit says so. With overNightOption a
        /// working day runs over midnight. reportType 1 sums each user's days into one row (iCount days).
        /// </summary>
        public ReportInfo[] GetAttendance(string empList, string readersList, int reportType, string strListDays, bool autoArrival, bool autoExit,
                                          DateTime startWorking, DateTime endWorking, bool overNightOption, DateTime dateFrom, DateTime dateTo)
        {
            TimeSpan start = startWorking.TimeOfDay, end = endWorking.TimeOfDay;
            if (end <= start) end += TimeSpan.FromDays(1);
            // over night a working day starts half way between the day before's end and its own start
            TimeSpan prevEnd = end - TimeSpan.FromDays(1);
            int boundary = overNightOption ? (int)(prevEnd + TimeSpan.FromTicks((start - prevEnd).Ticks / 2)).TotalMinutes : 0;
            string shift = (boundary > 0 ? "-" : "+") + Math.Abs(boundary) + " minutes";
            int[] days = ParseList(strListDays);
            string dayFilter = days == null ? "" : " AND CAST(strftime('%w', dtEventReal, @p2) AS INTEGER) IN (" + EventDB.InList(days) + ")";
            ReportInfo[] rows = Query<ReportInfo>(
                "SELECT IdEmpNum, MAX(tFullName) AS tFullName, date(dtEventReal, @p2) AS dtDate, MIN(dtEventReal) AS dtFirst, " +
                "MAX(dtEventReal) AS dtLast, COUNT(*) AS iCount FROM Event WHERE IdEmpNum > 0 AND iEventType IN (" + Granted + ") " +
                "AND dtEventReal >= @p0 AND dtEventReal <= @p1" + In("IdEmpNum", empList) + In("IdReader", readersList) + dayFilter +
                " GROUP BY IdEmpNum, date(dtEventReal, @p2) ORDER BY tFullName, IdEmpNum, dtDate", dateFrom, dateTo, shift);
            foreach (var r in rows)
            {
                if (r.iCount == 1)
                {
                    DateTime dayStart = r.dtDate + start, dayEnd = r.dtDate + end;
                    if (r.dtFirst < dayStart + TimeSpan.FromTicks((dayEnd - dayStart).Ticks / 2))
                        r.dtLast = autoExit ? dayEnd : default(DateTime);
                    else
                        r.dtFirst = autoArrival ? dayStart : default(DateTime);
                }
                r.tsTotal = r.dtFirst == default(DateTime) || r.dtLast == default(DateTime) || r.dtLast < r.dtFirst ? TimeSpan.Zero : r.dtLast - r.dtFirst;
            }
            if (reportType != 1) return rows;
            return rows.GroupBy(r => r.IdEmpNum).Select(g => new ReportInfo
            {
                IdEmpNum = g.Key, tFullName = g.First().tFullName, iCount = g.Count(), dtDate = g.Min(r => r.dtDate),
                dtFirst = g.Min(r => r.dtDate), dtLast = g.Max(r => r.dtDate), tsTotal = TimeSpan.FromTicks(g.Sum(r => r.tsTotal.Ticks)),
            }).ToArray();
        }

        /// <summary>Access events on the readers of the areas (bExit: the reader leaves the area).</summary>
        public ReportInfo[] GetAreaAccessReport(string strSelectedAreaGroup, DateTime dateFrom, DateTime dateTo)
        {
            return Query<ReportInfo>("SELECT e.ID, e.tDesc, e.dtEventReal AS dtDate, e.IdEmpNum, e.tFullName, e.IdReader, e.tDesc AS tReader, " +
                                     "e.IdPanel, e.iEventType, e.iEventSubType, a.ID AS IdArea, a.tDesc AS tArea, ar.bExit FROM Event e " +
                                     "JOIN AccAreaReader ar ON ar.IdReader = e.IdReader JOIN AccArea a ON a.ID = ar.IdAccessArea WHERE e.iEventType IN (" +
                                     Access + ")" + EventPeriod + In("a.ID", strSelectedAreaGroup) + " ORDER BY e.dtEventReal, e.ID", dateFrom, dateTo);
        }

        /// <summary>Users of the list with no granted access in the period (dtLast: their last access before).</summary>
        public ReportInfo[] GetNotRespondingUsersReport(string strListUsers, DateTime dateFrom, DateTime dateTo)
        {
            return Query<ReportInfo>("SELECT u.ID AS IdEmpNum, " + FullName + " AS tFullName, (SELECT MAX(x.dtEventReal) FROM Event x WHERE " +
                                     "x.IdEmpNum = u.ID AND x.iEventType IN (" + Granted + ")) AS dtLast FROM Employees u WHERE NOT EXISTS (SELECT 1 " +
                                     "FROM Event e WHERE e.IdEmpNum = u.ID AND e.iEventType IN (" + Granted + ")" + EventPeriod + ")" +
                                     In("u.ID", strListUsers) + " ORDER BY tFullName, u.ID", dateFrom, dateTo);
        }

        #endregion

        #region Reports of the system messages

        private const string MessageRow = "SELECT ID, tDesc, dtDate, IdOperator, tOperator, tAction, tDetails, IdPanel FROM Messages " +
                                          "WHERE dtDate >= @p0 AND dtDate <= @p1";

        /// <summary>What the listed operators did (strListEvents: the message types).</summary>
        public ReportInfo[] GetOperatorsReport(string strListOperators, string strListEvents, DateTime dateFrom, DateTime dateTo)
        {
            return Query<ReportInfo>(MessageRow + In("IdOperator", strListOperators) + In("eMessageType", strListEvents) + " ORDER BY dtDate, ID",
                                     dateFrom, dateTo);
        }

        public ReportInfo[] GetSystemReport(DateTime dateFrom, DateTime dateTo)
        {
            return Query<ReportInfo>(MessageRow + " ORDER BY dtDate, ID", dateFrom, dateTo);
        }

        #endregion

        #region Reports of the configuration

        public ReportInfo[] GetEmployeesReportInfo()
        {
            return Query<ReportInfo>(UserRow + "1 ORDER BY tFullName, u.ID");
        }

        public ReportInfo[] GetUsersForDepartment(int[] args)
        {
            return Query<ReportInfo>(UserRow + "1" + In("u.IdDepartment", args ?? new int[0]) + " ORDER BY tFullName, u.ID");
        }

        /// <summary>Users of the access groups (AssGrp) or of the departments.</summary>
        public ReportInfo[] GetUsersByAccessGroupOrDepartment(int[] args, bool AssGrp)
        {
            return Query<ReportInfo>(UserRow + "1" + In(AssGrp ? "u.IdAccGrp" : "u.IdDepartment", args ?? new int[0]) + " ORDER BY tFullName, u.ID");
        }

        /// <summary>Details of the users: department, access group, validity, cards (tDetails).</summary>
        public ReportInfo[] GetUserDetailsReport(string strListUsers)
        {
            return Query<ReportInfo>(UserRow + "1" + In("u.ID", strListUsers) + " ORDER BY tFullName, u.ID");
        }

        /// <summary>Visitors: selection 1 those valid now, 2 those expired, else all.</summary>
        public ReportInfo[] GetVisitors(int visitorSelection)
        {
            return Query<ReportInfo>(UserRow + Visitors(visitorSelection) + " ORDER BY tFullName, u.ID", DateTime.Now);
        }

        public ReportInfo[] GetVisitorsDetailsReport(string strListVisitors, int visitorDetailsReportType)
        {
            return Query<ReportInfo>(UserRow + Visitors(visitorDetailsReportType) + In("u.ID", strListVisitors) + " ORDER BY tFullName, u.ID", DateTime.Now);
        }

        private static string Visitors(int selection)
        {
            string valid = "(u.bValidDate = 0 OR u.dtStartDate <= @p0 AND u.dtStopDate >= @p0)";
            return "u.IdDepartment = " + VisitorsDepartment + (selection == 1 ? " AND " + valid : selection == 2 ? " AND NOT " + valid : " AND @p0 = @p0");
        }

        /// <summary>Readers each user may pass through the access group, with the time zone.</summary>
        public ReportInfo[] GetUserAccessRightsReport(string strListUsers, string strReaderID)
        {
            return Query<ReportInfo>("SELECT u.ID AS IdEmpNum, " + FullName + " AS tFullName, g.tDesc AS tAccessGroup, r.ID AS IdReader, " +
                                     "r.tDesc AS tReader, r.IdPanel, z.ID AS IdTimezone, z.tDesc AS tTimezone FROM Employees u JOIN AccReaderTZ t " +
                                     "ON t.IdAccGrp = u.IdAccGrp JOIN Reader r ON r.ID = t.IdReader LEFT JOIN Timezones z ON z.ID = t.IdTimezone " +
                                     "LEFT JOIN AccGrp g ON g.ID = u.IdAccGrp WHERE 1" + In("u.ID", strListUsers) + In("r.ID", strReaderID) +
                                     " ORDER BY tFullName, u.ID, r.tDesc");
        }

        public ReportInfo[] GetReadersReportInfo()
        {
            return Query<ReportInfo>("SELECT r.ID AS IdReader, r.tDesc AS tReader, r.tDesc, p.ID AS IdPanel, p.tDesc AS tPanel FROM Reader r " +
                                     "LEFT JOIN Panels p ON p.ID = r.IdPanel ORDER BY p.tDesc, r.tDesc");
        }

        public ReportInfo[] GetPanelsReportInfo()
        {
            return Query<ReportInfo>("SELECT ID AS IdPanel, tDesc AS tPanel, tDesc FROM Panels ORDER BY tDesc");
        }

        /// <summary>The readers of each area (bExit: the reader leaves the area).</summary>
        public ReportInfo[] GetReportAreaAccess()
        {
            return Query<ReportInfo>("SELECT a.ID AS IdArea, a.tDesc AS tArea, r.ID AS IdReader, r.tDesc AS tReader, r.IdPanel, ar.bExit " +
                                     "FROM AccAreaReader ar JOIN AccArea a ON a.ID = ar.IdAccessArea JOIN Reader r ON r.ID = ar.IdReader " +
                                     "ORDER BY a.tDesc, ar.bExit, r.tDesc");
        }

        public AccAreaInfo[] GetAreaAccessList()
        {
            return Query<AccAreaInfo>("SELECT * FROM AccArea ORDER BY ID");
        }

        /// <summary>The links of the panels (strListUsers: the panels).</summary>
        public ReportInfo[] GetACPanelLinksReport(string strListUsers)
        {
            return Query<ReportInfo>("SELECT l.ID, l.tDesc, l.tDesc AS tDetails, p.ID AS IdPanel, p.tDesc AS tPanel FROM LinksPanel l " +
                                     "JOIN Panels p ON p.ID = l.IdPanel WHERE 1" + In("p.ID", strListUsers) + " ORDER BY p.tDesc, l.ID");
        }

        #endregion

        #region Saved report rows (table Report)

        public int InsertReport(ReportInfo read)
        {
            if (read == null) throw new ArgumentNullException("read");
            if (read.ID > 0 && ScalarInt("SELECT COUNT(*) FROM Report WHERE ID = @p0", read.ID) > 0) read.ID = 0;
            return InsertEntity("Report", read);
        }

        public void UpdateReport(ReportInfo info)
        {
            if (UpdateEntity("Report", info) == 0) throw new ArgumentException("No report " + info.ID);
        }

        public void DeleteReport(int report)
        {
            DeleteEntity("Report", report);
        }

        public ReportInfo GetReportById(int IdReport)
        {
            return GetEntityById<ReportInfo>(IdReport);
        }

        #endregion

        #region Defined reports (tables ReportObject and ReportAuto)

        private const string ReportColumns = "tDesc, IdReport, tPath, tComp, tReportType, tObj, iType, iReportNumber";

        /// <summary>Saves a report the operator defined, and its schedule if it has one. Returns the report's new Guid.</summary>
        public Guid InsertDefineReportObj(string description, string path, string comp, string reportType, string obj, int type, int reportNumber,
                                          ReportAutoInfo ReportAuto)
        {
            Guid id = Guid.NewGuid();
            Execute("INSERT INTO ReportObject (ID, " + ReportColumns + ") VALUES ((SELECT IFNULL(MAX(ID), 0) + 1 FROM ReportObject), " +
                    "@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", description, id.ToString(), path, comp, reportType, obj, type, reportNumber);
            ReportAutoDB.Instance.SetReportAuto(id, ReportAuto);
            return id;
        }

        /// <summary>Changes a defined report and replaces its schedule; Guid.Empty when there is no such report.</summary>
        public Guid UpdateDefineReportObj(Guid reportId, string description, string path, string comp, string reportType, string obj, int type,
                                          ReportAutoInfo ReportAuto)
        {
            if (Execute("UPDATE ReportObject SET tDesc = @p0, tPath = @p1, tComp = @p2, tReportType = @p3, tObj = @p4, iType = @p5 " +
                        "WHERE IdReport = @p6", description, path, comp, reportType, obj, type, reportId.ToString()) == 0)
            {
                return Guid.Empty;
            }
            ReportAutoDB.Instance.SetReportAuto(reportId, ReportAuto);
            return reportId;
        }

        public void DeleteDefineReportObj(Guid reportId)
        {
            ReportAutoDB.Instance.SetReportAuto(reportId, null);
            Execute("DELETE FROM ReportObject WHERE IdReport = @p0", reportId.ToString());
        }

        public void UpdateReportDescription(ReportObject info)
        {
            if (Execute("UPDATE ReportObject SET tDesc = @p0 WHERE IdReport = @p1", info.tDesc, info.IdReport.ToString()) == 0)
            {
                throw new ArgumentException("No report " + info.IdReport);
            }
        }

        /// <summary>The defined reports of a type, with their schedules.</summary>
        public ReportObject[] GetArchReports(int type)
        {
            return WithAuto(Rows<ReportObject>("SELECT * FROM ReportObject WHERE iType = @p0 ORDER BY iReportNumber, ID", type));
        }

        public ReportObject[][] GetArchReports(int[] types)
        {
            return (types ?? new int[0]).Select(GetArchReports).ToArray();
        }

        /// <summary>The defined report, or null.</summary>
        internal ReportObject GetDefineReportObj(Guid reportId)
        {
            return WithAuto(Rows<ReportObject>("SELECT * FROM ReportObject WHERE IdReport = @p0", reportId.ToString())).FirstOrDefault();
        }

        private static ReportObject[] WithAuto(ReportObject[] reports)
        {
            foreach (var r in reports) r.ReportAuto = ReportAutoDB.Instance.GetReportAuto(r.IdReport);
            return reports;
        }

        /// <summary>The defined reports as a data set (table "Reports").</summary>
        public DataSet GetReportsDS()
        {
            return QueryDataSet("Reports", "SELECT r.ID, " + string.Join(", ", ReportColumns.Split(',').Select(c => "r." + c.Trim())) +
                                           ", a.bEnabled, a.ePeriod, a.iInterval, a.dtNextTime FROM ReportObject r LEFT JOIN ReportAuto a " +
                                           "ON a.IdReport = r.IdReport ORDER BY r.iType, r.iReportNumber, r.ID");
        }

        #endregion
    }
}
