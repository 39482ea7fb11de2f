using System;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>Plain SQL on a database of the tests' choice.</summary>
    internal sealed class TaVideoSql : BaseDB
    {
        private readonly string connectionString;

        public TaVideoSql(string connectionString)
        {
            this.connectionString = connectionString;
        }

        protected override string ConnectionString
        {
            get { return connectionString ?? MyConnectionString; }
        }

        public static TaVideoSql Main
        {
            get { return new TaVideoSql(null); }
        }

        public int Run(string sql, params object[] args)
        {
            return Execute(sql, args);
        }

        public int Int(string sql, params object[] args)
        {
            return ScalarInt(sql, args);
        }

        public object Value(string sql, params object[] args)
        {
            return Scalar(sql, args);
        }

        /// <summary>
        /// The tables of other areas that the TA and TimeKeeper queries read, with the columns they read, unless the
        /// schema has them already.
        /// </summary>
        public static void OtherAreasTables()
        {
            Main.Run("CREATE TABLE IF NOT EXISTS Employees (ID INTEGER PRIMARY KEY, tDesc TEXT, tFirstName TEXT, tLastName TEXT, EmpNumCompany INTEGER, IdDepartment INTEGER); " +
                     "CREATE TABLE IF NOT EXISTS Department (ID INTEGER PRIMARY KEY, tDesc TEXT); " +
                     "CREATE TABLE IF NOT EXISTS Cards (ID INTEGER PRIMARY KEY, tDesc TEXT, iCardCode INTEGER, iSiteCode INTEGER, eCardType INTEGER, IdEmpNum INTEGER); " +
                     "CREATE TABLE IF NOT EXISTS AccGrp (ID INTEGER PRIMARY KEY, tDesc TEXT); " +
                     "CREATE TABLE IF NOT EXISTS Panels (ID INTEGER PRIMARY KEY, tDesc TEXT); " +
                     "CREATE TABLE IF NOT EXISTS Reader (ID INTEGER PRIMARY KEY, tDesc TEXT); " +
                     "CREATE TABLE IF NOT EXISTS Event (ID INTEGER PRIMARY KEY, IdEmpNum INTEGER, IdReader INTEGER, dtEventReal TEXT, iEventType INTEGER)");
        }
    }

    [Collection("database")]
    public class ACDALTimeAttendanceTests
    {
        private static TimeSpan H(double hours)
        {
            return TimeSpan.FromHours(hours);
        }

        private static int eventId;

        private static void Clock(int user, int reader, string when, int type = (int)eEventCategory.Access_Granted)
        {
            TaVideoSql.Main.Run("INSERT INTO Event (ID, IdEmpNum, IdReader, dtEventReal, iEventType) VALUES (@p0, @p1, @p2, @p3, @p4)",
                             ++eventId, user, reader, DateTime.Parse(when), type);
        }

        /// <summary>
        /// Ann (department 3) on an 08:00-17:00 Monday-Friday schedule with 5 minutes' grace, an unpaid break 12:00-12:30 and
        /// a paid one, paid 100% up to 8 hours and 125% beyond; entry reader 10, exit reader 11. Week of Monday 2024-01-01:
        /// Mon 08:10-18:00, Tue nothing, Wed 07:55-17:00, Thu 08:03 in only, Fri 08:00-16:00, plus a denied access and one at
        /// another reader.
        /// </summary>
        private static TAReportInfo Week(bool except)
        {
            TaVideoSql.OtherAreasTables();
            TaVideoSql.Main.Run("INSERT INTO Employees (ID, tDesc, EmpNumCompany, IdDepartment) VALUES (1, 'Ann', 101, 3), (2, 'Guest', 102, 10000)");
            int schedule = TAScheduleDB.Instance.InsertSchedule(new TAScheduleInfo { tsStart = H(8), tsEnd = H(17), iGraceMinutes = 5 });
            TABreakDB.Instance.InsertBreak(new TABreakInfo { IdSchedule = schedule, wLevel = 1, tsStart = H(12), tsEnd = H(12.5) });
            TABreakDB.Instance.InsertBreak(new TABreakInfo { IdSchedule = schedule, wLevel = 2, tsStart = H(15), tsEnd = H(15.25), bPaid = true });
            TAPaymentDB.Instance.InsertPayment(new TAPaymentInfo { IdSchedule = schedule, eLevel = eTAHourLevel.Regular });
            TAPaymentDB.Instance.InsertPayment(new TAPaymentInfo { IdSchedule = schedule, eLevel = eTAHourLevel.Overtime1, iFromMinutes = 480, iRatePercent = 125 });
            int group = TATimegroupDB.Instance.InsertTimegroup(new TATimegroupInfo { IdSchedule = schedule, IdDepartment = 3 });
            TAReadersDB.Instance.InsertTAReaders(new TAReadersInfo { IdTimegroup = group, IdReader = 10 });
            TAReadersDB.Instance.InsertTAReaders(new TAReadersInfo { IdTimegroup = group, IdReader = 11, bEntry = false });
            Clock(1, 10, "2024-01-01 07:00", 99);
            Clock(1, 10, "2024-01-01 08:10");
            Clock(1, 11, "2024-01-01 18:00");
            Clock(1, 12, "2024-01-03 07:00");
            Clock(1, 10, "2024-01-03 07:55");
            Clock(1, 11, "2024-01-03 17:00");
            Clock(1, 10, "2024-01-04 08:03");
            Clock(1, 10, "2024-01-05 08:00");
            Clock(1, 11, "2024-01-05 16:00");
            var report = new TAReportInfo { IdTimegroup = group, IdDepartment = 3, dtFrom = new DateTime(2024, 1, 1), dtTo = new DateTime(2024, 1, 6), bExcept = except };
            TAReportDB.Instance.InsertTAReport(report);
            return report;
        }

        [Fact]
        public void ScheduleKeepsItsBreaksAndOnePaymentRulePerLevel()
        {
            using (new TestDatabase())
            {
                int schedule = TAScheduleDB.Instance.InsertSchedule(new TAScheduleInfo { tDesc = "Day", tsStart = H(8), tsEnd = H(17) });
                int other = TAScheduleDB.Instance.InsertSchedule(new TAScheduleInfo { tDesc = "Night", tsStart = H(22), tsEnd = H(6) });
                TABreakDB.Instance.InsertBreak(new TABreakInfo { IdSchedule = schedule, wLevel = 2, tsStart = H(15), tsEnd = H(15.25) });
                int lunch = TABreakDB.Instance.InsertBreak(new TABreakInfo { IdSchedule = schedule, wLevel = 1, tsStart = H(12), tsEnd = H(12.5) });
                TABreakDB.Instance.InsertBreak(new TABreakInfo { IdSchedule = other, wLevel = 1, tsStart = H(2), tsEnd = H(2.5) });
                TAPaymentDB.Instance.InsertPayment(new TAPaymentInfo { IdSchedule = schedule, eLevel = eTAHourLevel.Overtime1, iFromMinutes = 480, iRatePercent = 125 });
                TAPaymentDB.Instance.InsertPayment(new TAPaymentInfo { IdSchedule = schedule, eLevel = eTAHourLevel.Regular });

                Assert.Equal(H(12), TABreakDB.Instance.GetBreakBySchedule(schedule, 1).tsStart);
                Assert.Equal(new[] { lunch }, TABreakDB.Instance.GetBreaksBySchedule(schedule).Take(1).Select(b => b.ID));
                Assert.Equal(125, TAPaymentDB.Instance.GetPaymentBySchedule(schedule, eTAHourLevel.Overtime1).iRatePercent);
                Assert.Equal(new[] { "Regular", "Overtime1" }, TAPaymentDB.Instance.GetPaymentsBySchedule(schedule).Select(p => p.eLevel.ToString()));
                Assert.Throws<ArgumentException>(() => TAPaymentDB.Instance.InsertPayment(new TAPaymentInfo { IdSchedule = schedule, eLevel = eTAHourLevel.Regular }));

                TAScheduleDB.Instance.DeleteSchedule(schedule);
                Assert.Equal(new[] { "Night" }, TAScheduleDB.Instance.GetSchedule().Select(s => s.tDesc));
                Assert.Single(TABreakDB.Instance.GetBreaks());
                Assert.Empty(TAPaymentDB.Instance.GetPayments());
            }
        }

        [Fact]
        public void TimegroupHasEachReaderOnceAndListsItsDepartmentsUsers()
        {
            using (new TestDatabase())
            {
                TaVideoSql.OtherAreasTables();
                TaVideoSql.Main.Run("INSERT INTO Employees (ID, tDesc, IdDepartment) VALUES (1, 'Ann', 3), (2, 'Bob', 4), (3, 'Cid', 3)");
                int group = TATimegroupDB.Instance.InsertTimegroup(new TATimegroupInfo { IdSchedule = 1, IdDepartment = 3 });
                TAReadersDB.Instance.InsertTAReaders(new TAReadersInfo { IdTimegroup = group, IdReader = 10 });
                TAReadersDB.Instance.InsertTAReaders(new TAReadersInfo { IdTimegroup = group, IdReader = 10, bEntry = false });

                Assert.False(TAReadersDB.Instance.GetTAReadersByTimegroup(group).Single().bEntry);
                var users = TATimegroupDB.Instance.GetTAUsersDSByDep(3).Tables["TAUsers"].Rows.Cast<System.Data.DataRow>();
                Assert.Equal(new[] { "Ann", "Cid" }, users.Select(r => (string)r["tDesc"]));
                Assert.All(users, r => Assert.Equal(group, Convert.ToInt32(r["IdTimegroup"])));
                Assert.Equal(3, TATimegroupDB.Instance.GetTAUsersDSByDep(0).Tables[0].Rows.Count);

                TATimegroupDB.Instance.DeleteTimegroup(group);
                Assert.Empty(TAReadersDB.Instance.GetTAReadersByTimegroup(group));
            }
        }

        [Fact]
        public void ReportsAreMadeForTheirListOrDepartmentButNotForVisitors()
        {
            using (new TestDatabase())
            {
                TaVideoSql.OtherAreasTables();
                TaVideoSql.Main.Run("INSERT INTO Employees (ID, tDesc, IdDepartment) VALUES (1, 'Ann', 3), (2, 'Guest', 10000), (3, 'Cid', 4); " +
                                 "INSERT OR REPLACE INTO Department (ID, tDesc) VALUES (3, 'Sales'), (4, 'Stock'), (10000, 'Visitors')");
                var byDepartment = new TAReportInfo { IdDepartment = 3 };
                var byList = new TAReportInfo { tUsers = "3, 2", bExcept = true };
                TAReportDB.Instance.InsertTAReport(byDepartment);
                TAReportDB.Instance.InsertTAReport(byList);

                Assert.Equal(new[] { "Ann", "Cid" }, TAReportDB.Instance.GetEmployeesTAReport().Select(e => e.tDesc));
                Assert.Equal(new[] { "Ann" }, TAReportDB.Instance.GetEmployeesByReport(byDepartment).Select(e => e.tDesc));
                Assert.Equal(new[] { "Cid", "Guest" }, TAReportDB.Instance.GetEmployeesByReport(byList).Select(e => e.tDesc));
                Assert.Equal(new[] { "Sales", "Stock" }, TAReportDB.Instance.GetDepartmentsTAReport().Select(d => d.tDesc));
                Assert.Equal(new[] { byList.ID }, TAReportDB.Instance.GetTAReports(true).Select(r => r.ID));

                foreach (int report in new[] { byDepartment.ID, byList.ID })
                {
                    TaVideoSql.Main.Run("INSERT INTO TAPreview (IdReport) VALUES (@p0); INSERT INTO TADetail (IdPreview) VALUES (last_insert_rowid()); " +
                                     "INSERT INTO TAEvents (IdReport) VALUES (@p0)", report);
                }
                TAReportDB.Instance.DeleteTAReport(byDepartment.ID);
                Assert.Equal(new[] { byList.ID }, TAReportDB.Instance.GetTAReports().Select(r => r.ID));
                Assert.Equal(3, TaVideoSql.Main.Int("SELECT (SELECT COUNT(*) FROM TAPreview) + (SELECT COUNT(*) FROM TADetail) + (SELECT COUNT(*) FROM TAEvents)"));
            }
        }

        [Fact]
        public void AttendanceIsComputedFromGrantedClockingsAgainstScheduleBreaksAndPayments()
        {
            using (new TestDatabase())
            {
                TAReportInfo report = Week(false);

                TAEventsDB.Instance.ComputeTAEvents(report, null);
                Assert.Equal(7, TAEventsDB.Instance.GetEntityCount());
                Assert.Equal(5, TAPreviewDB.Instance.InsertPreview(report, null));

                TAPreviewInfo[] days = TAPreviewDB.Instance.GetPreviewByUser(report.ID, 1);
                Assert.Equal(new[] { "1 560 10 0 False", "2 0 0 0 True", "3 515 0 0 False", "4 0 0 0 False", "5 450 0 60 False" },
                             days.Select(d => d.dtDate.Day + " " + d.iWorkedMinutes + " " + d.iLateMinutes + " " + d.iEarlyMinutes + " " + d.bAbsent));
                Assert.Equal(30, days[0].iBreakMinutes);
                Assert.Equal(default(DateTime), days[3].dtOut);
                Assert.Equal(new[] { "Regular 480 100", "Overtime1 80 125" },
                             TADetailDB.Instance.GetDetailByPreview(days[0].ID).Select(d => d.eLevel + " " + d.iMinutes + " " + d.iRatePercent));

                System.Data.DataTable table = TAPreviewDB.Instance.GetTAPreviewDS(report.ID).Tables["TAPreview"];
                Assert.Equal(5, table.Rows.Count);
                Assert.Equal("Ann", table.Rows[0]["tUser"]);
                Assert.Equal(580.0, Convert.ToDouble(table.Rows[0]["dPaidMinutes"]));
            }
        }

        [Fact]
        public void ExceptionsReportKeepsLateEarlyAbsentAndUnfinishedDaysOnceOnEachComputation()
        {
            using (new TestDatabase())
            {
                TAReportInfo report = Week(true);
                EmployeeInfo[] employees = TAReportDB.Instance.GetEmployeesByReport(report);

                for (int i = 0; i < 2; i++)
                {
                    TAEventsDB.Instance.ComputeTAEvents(report, employees);
                    Assert.Equal(4, TAPreviewDB.Instance.InsertPreview(report, employees));
                }
                Assert.Equal(7, TAEventsDB.Instance.GetEntityCount());
                Assert.Equal(new[] { 1, 2, 4, 5 }, TAPreviewDB.Instance.GetPreviewByUser(report.ID, 1).Select(d => d.dtDate.Day));

                TAPreviewDB.Instance.DeletePreviewByReport(report.ID);
                Assert.Equal(0, TAPreviewDB.Instance.GetEntityCount() + TADetailDB.Instance.GetEntityCount());
            }
        }

        [Fact]
        public void CorrectedDetailGivesItsDayTheSumOfItsDetails()
        {
            using (new TestDatabase())
            {
                TAReportInfo report = Week(false);
                TAEventsDB.Instance.ComputeTAEvents(report, null);
                TAPreviewDB.Instance.InsertPreview(report, null);
                TAPreviewInfo monday = TAPreviewDB.Instance.GetPreviewByUser(report.ID, 1)[0];

                TADetailsInfo overtime = TADetailDB.Instance.GetDetailByPreview(monday.ID)[1];
                overtime.iMinutes = 20;
                TADetailDB.Instance.UpdateDetailGrid(overtime);

                Assert.Equal(500, TAPreviewDB.Instance.GetPreviewByUser(report.ID, 1)[0].iWorkedMinutes);
            }
        }

        [Fact]
        public void ReportWithoutScheduleIsNotComputed()
        {
            using (new TestDatabase())
            {
                TaVideoSql.OtherAreasTables();
                int group = TATimegroupDB.Instance.InsertTimegroup(new TATimegroupInfo { IdSchedule = 9 });
                var report = new TAReportInfo { IdTimegroup = group, dtFrom = DateTime.Today, dtTo = DateTime.Today };

                Assert.Throws<ArgumentException>(() => TAEventsDB.Instance.ComputeTAEvents(report, null));
                Assert.Throws<ArgumentException>(() => TAPreviewDB.Instance.InsertPreview(report, null));
            }
        }

        private static string TimeKeeperFile(TestDatabase db)
        {
            return Path.Combine(db.Folder, "AxTraxNGTimeKeeper.sqlite");
        }

        private static TaVideoSql UseTimeKeeper(TestDatabase db)
        {
            TimeKeeperDB.TimeKeeperConnectionString = "Data Source=" + TimeKeeperFile(db) + ";Version=3;";
            return new TaVideoSql(TimeKeeperDB.TimeKeeperConnectionString);
        }

        [Fact]
        public void AbsentOrForeignTimeKeeperDatabaseIsNeitherValidNorCreated()
        {
            using (var db = new TestDatabase())
            {
                TimeKeeperDB.TimeKeeperConnectionString = null;
                Assert.False(TimeKeeperDB.Instance.IsTimeKeeperDBExists());
                Assert.False(TimeKeeperDB.Instance.ImportToTimeKeeper());

                UseTimeKeeper(db);
                TimeKeeperDB tk = TimeKeeperDB.Instance;
                Assert.False(tk.IsTimeKeeperDBExists() || tk.IsTimeKeeperDBValid());
                Assert.Empty(tk.EmployeesAddEditByTK());
                Assert.Empty(tk.CardsDetachFromUserByTK());
                Assert.Equal(0, tk.InsertAccGrp(new BaseEntityInfo(4)));
                tk.InsertATUser(new EmployeeInfo { ID = 1 });
                Assert.False(File.Exists(TimeKeeperFile(db)));

                File.WriteAllText(TimeKeeperFile(db), "not a database");
                Assert.True(tk.IsTimeKeeperDBExists());
                Assert.False(tk.IsTimeKeeperDBValid() || tk.ImportToTimeKeeper());
            }
        }

        [Fact]
        public void ImportMakesTheTimeKeeperDatabaseWithTheServersPeopleAndHardware()
        {
            using (var db = new TestDatabase())
            {
                TaVideoSql.OtherAreasTables();
                TaVideoSql.Main.Run("INSERT INTO Employees (ID, tDesc, tFirstName, EmpNumCompany, IdDepartment) VALUES (1, 'Ann', 'Ann', 5, 3), (2, 'Bob', 'Bob', 0, 3); " +
                                 "INSERT INTO Cards (ID, tDesc, iCardCode, IdEmpNum) VALUES (7, 'c7', 1001, 1); INSERT INTO AccGrp (ID, tDesc) VALUES (1, 'All'); " +
                                 "DELETE FROM Department; INSERT INTO Department (ID, tDesc) VALUES (3, 'Sales'); INSERT INTO Panels (ID, tDesc) VALUES (1, 'P1'); " +
                                 "INSERT INTO Reader (ID, tDesc) VALUES (1, 'R1'), (2, 'R2')");
                TaVideoSql tk = UseTimeKeeper(db);

                Assert.True(TimeKeeperDB.Instance.ImportToTimeKeeper());
                TaVideoSql.Main.Run("DELETE FROM Reader WHERE ID = 2");
                Assert.True(TimeKeeperDB.Instance.ImportToTimeKeeper());

                Assert.True(TimeKeeperDB.Instance.IsTimeKeeperDBValid());
                Assert.Equal("5 Ann 3", tk.Value("SELECT ID || ' ' || tFirstName || ' ' || IdDepartment FROM TKUser"));
                Assert.Equal(1, tk.Int("SELECT COUNT(*) FROM TKUser"));
                Assert.Equal(5, tk.Int("SELECT IdEmpNum FROM TKCard WHERE ID = 7 AND iCardCode = 1001"));
                Assert.Equal(4, tk.Int("SELECT (SELECT COUNT(*) FROM TKAccGrp) + (SELECT COUNT(*) FROM TKDepartment) + (SELECT COUNT(*) FROM TKPanel) + " +
                                       "(SELECT COUNT(*) FROM TKReader)"));
            }
        }

        [Fact]
        public void ServerChangesAreCopiedToTimeKeeper()
        {
            using (var db = new TestDatabase())
            {
                TaVideoSql.OtherAreasTables();
                TaVideoSql tk = UseTimeKeeper(db);
                TimeKeeperDB.Instance.ImportToTimeKeeper();
                TaVideoSql.Main.Run("INSERT INTO Employees (ID, tDesc, EmpNumCompany) VALUES (1, 'Ann', 5); INSERT INTO Cards (ID, tDesc, iCardCode, IdEmpNum) VALUES (7, 'c7', 1001, 1)");

                TimeKeeperDB.Instance.InsertATUser(new EmployeeInfo { ID = 1 });
                TimeKeeperDB.Instance.InsertATCard(new CardInfo { ID = 7 });
                Assert.Equal(4, TimeKeeperDB.Instance.InsertAccGrp(new BaseEntityInfo(4) { tDesc = "Staff" }));
                TimeKeeperDB.Instance.InsertReader(new ReaderInfo { ID = 2, tDesc = "Gate" });
                TimeKeeperDB.Instance.InsertEvent(new EventPanelInfo { ID = 9, IdReader = 2, iEventType = 1, dtEventReal = new DateTime(2024, 1, 1, 8, 0, 0) },
                                                  new EmployeeInfo { ID = 1 }, new CardInfo { iCardCode = 1001 });

                Assert.Equal("Ann", tk.Value("SELECT tDesc FROM TKUser WHERE ID = 5"));
                Assert.Equal(5, tk.Int("SELECT IdEmpNum FROM TKCard WHERE ID = 7"));
                Assert.Equal("5 1001 Gate", tk.Value("SELECT e.EmpNumCompany || ' ' || e.iCardCode || ' ' || r.tDesc FROM TKEvent e JOIN TKReader r ON r.ID = e.IdReader"));

                TimeKeeperDB.Instance.DeleteATUser(5);
                TimeKeeperDB.Instance.DeleteAccGrp(4);
                Assert.Equal(0, tk.Int("SELECT (SELECT COUNT(*) FROM TKUser) + (SELECT COUNT(*) FROM TKAccGrp)"));
            }
        }

        [Fact]
        public void TimeKeeperChangesAreAppliedToTheServerAndTakenOnce()
        {
            using (var db = new TestDatabase())
            {
                TaVideoSql.OtherAreasTables();
                TaVideoSql.Main.Run("INSERT INTO Employees (ID, tDesc, EmpNumCompany) VALUES (1, 'Ann', 5), (2, 'Bob', 6); " +
                                 "INSERT INTO Cards (ID, tDesc, iCardCode, IdEmpNum) VALUES (1, 'c1', 1001, 1), (3, 'c3', 1003, 2)");
                TaVideoSql tk = UseTimeKeeper(db);
                TimeKeeperDB.Instance.ImportToTimeKeeper();
                tk.Run("UPDATE TKUser SET tDesc = 'Anna' WHERE ID = 5; INSERT INTO TKUser (ID, tDesc) VALUES (7, 'Carl'); " +
                       "INSERT INTO TKCard (ID, tDesc, iCardCode, IdEmpNum) VALUES (2, 'c2', 1002, 7); " +
                       "INSERT INTO TimeKeeper (eChange, IdEntity) VALUES (1, 5), (1, 7), (1, 5), (3, 2), (5, 1), (2, 6), (4, 3)");
                TimeKeeperDB k = TimeKeeperDB.Instance;

                for (int round = 0; round < 2; round++)
                {
                    bool first = round == 0;
                    Assert.Equal(first ? new[] { "Anna", "Carl" } : new string[0], k.EmployeesAddEditByTK().Select(e => e.tDesc));
                    Assert.Equal(first ? new[] { "Bob" } : new string[0], k.EmployeesDeleteByTK().Select(e => e.tDesc));
                    Assert.Equal(first ? new[] { "c2" } : new string[0], k.CardsAddEditByTK().Select(c => c.tDesc));
                    Assert.Equal(first ? new[] { "c3" } : new string[0], k.CardsDeleteByTK().Select(c => c.tDesc));
                    Assert.Equal(first ? new[] { "c1" } : new string[0], k.CardsDetachFromUserByTK().Select(c => c.tDesc));
                }

                Assert.Equal("1 Anna 5, 3 Carl 7", TaVideoSql.Main.Value("SELECT GROUP_CONCAT(ID || ' ' || tDesc || ' ' || EmpNumCompany, ', ') FROM (SELECT * FROM Employees ORDER BY ID)"));
                Assert.Equal("1 0, 2 3", TaVideoSql.Main.Value("SELECT GROUP_CONCAT(ID || ' ' || IdEmpNum, ', ') FROM (SELECT * FROM Cards ORDER BY ID)"));
                Assert.Equal(0, tk.Int("SELECT COUNT(*) FROM TimeKeeper WHERE bTaken = 0"));
            }
        }
    }
}
