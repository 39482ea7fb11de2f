/*
 * Tests time and attendance and the TimeKeeper link through DB.Instance, each test on a new
 * database that TestDatabase starts as the server does and deletes afterwards. Week builds one
 * shared scenario. The attendance tests call ComputeTAEvents, then InsertPreview, then read
 * previews and details, always in that order. The TimeKeeper tests call ImportToTimeKeeper to make
 * the TimeKeeper database next to the server's, write to it with raw SQL through TimeKeeperSide,
 * and run TimeKeeperSync through WithSync so that its worker thread ends before the folder is
 * deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>Time and attendance and the TimeKeeper link through DB.Instance, on a database started as the server starts it.</summary>
    [Collection("database")]
    public sealed class TimeAttendanceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder; with start
        /// true, DB.DataFolder points at it and InitDB runs, so every DB.Instance call below works
        /// on this database.
        /// </summary>
        private readonly TestDatabase db = new TestDatabase(true);

        public void Dispose()
        {
            db.Dispose();
        }

        private static TimeSpan H(double hours)
        {
            return TimeSpan.FromHours(hours);
        }

        private static int Employee(string first, int company, int department)
        {
            // The id returned here is the server's row id; the TimeKeeper tests look employees up
            // by the company number (first argument) instead.
            int id = DB.Instance.InsertEmployee(new EmployeeInfo { tFirstName = first, EmpNumCompany = company, IdDepartment = department });
            Assert.True(id > 0, "employee stored");
            return id;
        }

        private static void Clock(int user, int reader, string when, int type = (int)eEventCategory.Access_Granted)
        {
            // Only the event type, reader and time decide whether an event counts; the Week
            // scenario adds events that must be ignored, such as a denied access or an unknown
            // reader.
            Assert.NotNull(DB.Instance.InsertEvent(new EventPanelInfo { IdEmpNum = user, IdReader = reader, iEventType = type, dtEventReal = DateTime.Parse(when) }));
        }

        /// <summary>
        /// Ann of Sales on an 08:00-17:00 Monday-Friday schedule with 5 minutes' grace, an unpaid break 12:00-12:30 and a
        /// paid one, paid 100% up to 8 hours and 125% beyond; entry reader 10, exit reader 11; a visitor beside her. Week of
        /// Monday 2024-01-01: Mon 08:10-18:00, Tue nothing, Wed 07:55-17:00, Thu 08:03 in only, Fri 08:00-16:00, plus a
        /// denied access and one at another reader.
        /// </summary>
        private static TAReportInfo Week(bool except, out int ann)
        {
            // The Guest in department 10000 is the visitor the report must leave out; only Sales
            // is linked to the timegroup, so only Ann is reported.
            int sales = DB.Instance.InsertDepartment(new DepartmentInfo { tDesc = "Sales" });
            ann = Employee("Ann", 101, sales);
            Employee("Guest", 102, 10000);
            int schedule = DB.Instance.InsertSchedule(new TAScheduleInfo { tsStart = H(8), tsEnd = H(17), iGraceMinutes = 5 });
            // The unpaid level 1 break takes 30 minutes off each worked day, and the paid level 2
            // break takes nothing off; Monday 08:10-18:00 is 590 minutes, or 560 once the break is
            // removed.
            DB.Instance.InsertBreak(new TABreakInfo { IdSchedule = schedule, wLevel = 1, tsStart = H(12), tsEnd = H(12.5) });
            DB.Instance.InsertBreak(new TABreakInfo { IdSchedule = schedule, wLevel = 2, tsStart = H(15), tsEnd = H(15.25), bPaid = true });
            DB.Instance.InsertPayment(new TAPaymentInfo { IdSchedule = schedule, eLevel = eTAHourLevel.Regular });
            // Minutes past 480 in a day are paid at 125%, so Monday's 560 minutes split into 480
            // Regular and 80 Overtime1, worth 480 + 80 × 1.25 = 580 paid minutes.
            DB.Instance.InsertPayment(new TAPaymentInfo { IdSchedule = schedule, eLevel = eTAHourLevel.Overtime1, iFromMinutes = 480, iRatePercent = 125 });
            int group = DB.Instance.InsertTimegroup(new TATimegroupInfo { IdSchedule = schedule, IdDepartment = sales });
            DB.Instance.InsertTAReaders(new TAReadersInfo { IdTimegroup = group, IdReader = 10 });
            // Reader 10 clocks in and reader 11 clocks out; reader 12 is in no timegroup, so
            // Wednesday's 07:00 event there must not move her arrival from 07:55.
            DB.Instance.InsertTAReaders(new TAReadersInfo { IdTimegroup = group, IdReader = 11, bEntry = false });
            // Denied at 07:00, so Monday still starts at 08:10 and is 10 minutes late, more than
            // the 5-minute grace.
            Clock(ann, 10, "2024-01-01 07:00", (int)eEventCategory.Access_Denied);
            Clock(ann, 10, "2024-01-01 08:10");
            Clock(ann, 11, "2024-01-01 18:00");
            Clock(ann, 12, "2024-01-03 07:00");
            Clock(ann, 10, "2024-01-03 07:55");
            Clock(ann, 11, "2024-01-03 17:00");
            // Three minutes late falls within the grace, so Thursday shows 0 late minutes, 0
            // worked and no out time.
            Clock(ann, 10, "2024-01-04 08:03");
            // A PIN-granted access counts as a clock-in like Access_Granted; Friday 08:00-16:00 is
            // 480 - 30 = 450 worked, leaving 60 minutes early.
            Clock(ann, 10, "2024-01-05 08:00", (int)eEventCategory.Access_Granted_for_RT_PIN);
            Clock(ann, 11, "2024-01-05 16:00");
            // dtTo is the Saturday, so the week covers Monday to Friday, which gives five preview
            // days; bExcept asks for the exceptions report.
            var report = new TAReportInfo { IdTimegroup = group, IdDepartment = sales, dtFrom = new DateTime(2024, 1, 1), dtTo = new DateTime(2024, 1, 6), bExcept = except };
            Assert.True(DB.Instance.InsertTAReport(report) > 0);
            return report;
        }

        #region time and attendance

        [Fact]
        public void AttendanceIsComputedFromAccessEventsAgainstScheduleBreaksAndPaymentRules()
        {
            int ann;
            TAReportInfo report = Week(false, out ann);

            DB.Instance.ComputeTAEvents(report, null);
            // One preview row per weekday, including Tuesday, which is kept as absent.
            Assert.Equal(5, DB.Instance.InsertPreview(report, null));

            TAPreviewInfo[] days = DB.Instance.GetPreviewByUser(report.ID, ann);
            // Each string is day, worked, late, early, absent: Wednesday is 07:55-17:00 = 545 - 30
            // = 515 minutes, and arriving early adds no late minutes.
            Assert.Equal(new[] { "1 560 10 0 False", "2 0 0 0 True", "3 515 0 0 False", "4 0 0 0 False", "5 450 0 60 False" },
                         days.Select(d => d.dtDate.Day + " " + d.iWorkedMinutes + " " + d.iLateMinutes + " " + d.iEarlyMinutes + " " + d.bAbsent));
            Assert.Equal(30, days[0].iBreakMinutes);
            Assert.Equal(default(DateTime), days[3].dtOut);
            Assert.Equal(new[] { "Regular 480 100", "Overtime1 80 125" },
                         DB.Instance.GetDetailByPreview(days[0].ID).Select(d => d.eLevel + " " + d.iMinutes + " " + d.iRatePercent));

            System.Data.DataTable table = DB.Instance.GetTAPreviewDS(report.ID).Tables["TAPreview"];
            Assert.Equal(5, table.Rows.Count);
            Assert.Equal("Ann", table.Rows[0]["tUser"]);
            // 580 is the paid sum worked out at the Overtime1 payment in Week.
            Assert.Equal(580.0, Convert.ToDouble(table.Rows[0]["dPaidMinutes"]));
        }

        [Fact]
        public void ReportIsMadeForItsListOrDepartmentButNotForVisitors()
        {
            int sales = DB.Instance.InsertDepartment(new DepartmentInfo { tDesc = "Sales" });
            int stock = DB.Instance.InsertDepartment(new DepartmentInfo { tDesc = "Stock" });
            Employee("Ann", 1, sales);
            // The Guest is placed in department 10000 on purpose, so the department-based lists
            // must leave it out.
            int guest = Employee("Guest", 2, 10000);
            int cid = Employee("Cid", 3, stock);
            var byDepartment = new TAReportInfo { IdDepartment = sales };
            // The list report names the visitor directly, and listing overrides the visitor rule:
            // both Cid and Guest come back from GetEmployeesByReport.
            var byList = new TAReportInfo { tUsers = cid + ", " + guest, bExcept = true };
            DB.Instance.InsertTAReport(byDepartment);
            DB.Instance.InsertTAReport(byList);

            Assert.Equal(new[] { "Ann", "Cid" }, DB.Instance.GetEmployeesTAReport().Select(e => e.tDesc));
            Assert.Equal(new[] { "Ann" }, DB.Instance.GetEmployeesByReport(byDepartment).Select(e => e.tDesc));
            Assert.Equal(new[] { "Cid", "Guest" }, DB.Instance.GetEmployeesByReport(byList).Select(e => e.tDesc));
            Assert.Equal(new[] { "Sales", "Stock" }, DB.Instance.GetDepartmentsTAReport().Select(d => d.tDesc));
            // With the true argument only byList comes back, the report saved with bExcept set.
            Assert.Equal(new[] { byList.ID }, DB.Instance.GetTAReports(true).Select(r => r.ID));

            DB.Instance.DeleteTAReport(byDepartment.ID);
            Assert.Equal(new[] { byList.ID }, DB.Instance.GetTAReports().Select(r => r.ID));
            // Reading a deleted report gives an empty one with ID 0, not null.
            Assert.Equal(0, DB.Instance.GetTAReportById(byDepartment.ID).ID);
        }

        [Fact]
        public void ScheduleKeepsItsBreaksAndOnePaymentRulePerLevel()
        {
            int schedule = DB.Instance.InsertSchedule(new TAScheduleInfo { tDesc = "Day", tsStart = H(8), tsEnd = H(17) });
            int other = DB.Instance.InsertSchedule(new TAScheduleInfo { tDesc = "Night", tsStart = H(22), tsEnd = H(6) });
            DB.Instance.InsertBreak(new TABreakInfo { IdSchedule = schedule, wLevel = 2, tsStart = H(15), tsEnd = H(15.25) });
            // Inserted after the level 2 break but read first: breaks come back in wLevel order,
            // and payments come back Regular before Overtime1 whatever order they were inserted
            // in.
            int lunch = DB.Instance.InsertBreak(new TABreakInfo { IdSchedule = schedule, wLevel = 1, tsStart = H(12), tsEnd = H(12.5) });
            DB.Instance.InsertBreak(new TABreakInfo { IdSchedule = other, wLevel = 1, tsStart = H(2), tsEnd = H(2.5) });
            DB.Instance.InsertPayment(new TAPaymentInfo { IdSchedule = schedule, eLevel = eTAHourLevel.Overtime1, iFromMinutes = 480, iRatePercent = 125 });
            DB.Instance.InsertPayment(new TAPaymentInfo { IdSchedule = schedule, eLevel = eTAHourLevel.Regular });

            Assert.Equal(H(12), DB.Instance.GetBreakBySchedule(schedule, 1).tsStart);
            Assert.Equal(lunch, DB.Instance.GetBreaksBySchedule(schedule)[0].ID);
            Assert.Equal(125, DB.Instance.GetPaymentBySchedule(schedule, eTAHourLevel.Overtime1).iRatePercent);
            Assert.Equal(new[] { "Regular", "Overtime1" }, DB.Instance.GetPaymentsBySchedule(schedule).Select(p => p.eLevel.ToString()));
            // A second Regular rule for the same schedule is refused with 0; one payment rule per
            // level.
            Assert.Equal(0, DB.Instance.InsertPayment(new TAPaymentInfo { IdSchedule = schedule, eLevel = eTAHourLevel.Regular }));

            // Deleting a schedule also deletes its breaks and payments, so only the Night
            // schedule's break is left.
            DB.Instance.DeleteSchedule(schedule);
            Assert.Equal(new[] { "Night" }, DB.Instance.GetSchedule().Select(s => s.tDesc));
            Assert.Single(DB.Instance.GetBreaks());
            Assert.Empty(DB.Instance.GetPayments());
        }

        [Fact]
        public void TimegroupHasEachReaderOnceAndListsItsDepartmentsUsers()
        {
            int sales = DB.Instance.InsertDepartment(new DepartmentInfo { tDesc = "Sales" });
            Employee("Ann", 1, sales);
            Employee("Bob", 2, 0);
            Employee("Cid", 3, sales);
            int group = DB.Instance.InsertTimegroup(new TATimegroupInfo { IdSchedule = 1, IdDepartment = sales });
            DB.Instance.InsertTAReaders(new TAReadersInfo { IdTimegroup = group, IdReader = 10 });
            // The same reader inserted again replaces the first row instead of adding one, so
            // Single finds it with bEntry now false.
            DB.Instance.InsertTAReaders(new TAReadersInfo { IdTimegroup = group, IdReader = 10, bEntry = false });

            Assert.False(DB.Instance.GetTAReadersByTimegroup(group).Single().bEntry);
            var users = DB.Instance.GetTAUsersDSByDep(sales).Tables["TAUsers"].Rows.Cast<System.Data.DataRow>().ToArray();
            Assert.Equal(new[] { "Ann", "Cid" }, users.Select(r => (string)r["tDesc"]));
            Assert.All(users, r => Assert.Equal(group, Convert.ToInt32(r["IdTimegroup"])));
            // Department 0 gives every employee, the three inserted here, with or without a
            // department.
            Assert.Equal(3, DB.Instance.GetTAUsersDSByDep(0).Tables[0].Rows.Count);

            DB.Instance.DeleteTimegroup(group);
            Assert.Empty(DB.Instance.GetTAReadersByTimegroup(group));
        }

        [Fact]
        public void ExceptionsReportKeepsLateEarlyAbsentAndUnfinishedDaysOnceOnEachComputation()
        {
            int ann;
            TAReportInfo report = Week(true, out ann);
            EmployeeInfo[] employees = DB.Instance.GetEmployeesByReport(report);

            // Computing twice must not double anything: the second pass gives the same 4 days and
            // the same events.
            for (int i = 0; i < 2; i++)
            {
                DB.Instance.ComputeTAEvents(report, employees);
                Assert.Equal(4, DB.Instance.InsertPreview(report, employees));
            }
            // Seven events are kept: the granted ones at readers 10 and 11 (Monday 2, Wednesday 2,
            // Thursday 1, Friday 2), not the denied one or the one at reader 12.
            Assert.Equal(7, TAEventsDB.Instance.GetEntityCount());
            // Wednesday, day 3, is left out: in on time, out on time, not absent, so it is no
            // exception.
            Assert.Equal(new[] { 1, 2, 4, 5 }, DB.Instance.GetPreviewByUser(report.ID, ann).Select(d => d.dtDate.Day));

            DB.Instance.DeletePreviewByReport(report.ID);
            Assert.Empty(DB.Instance.GetPreviewByUser(report.ID, ann));
            // Deleting a report's previews also deletes their payment details.
            Assert.Equal(0, TADetailDB.Instance.GetEntityCount());
        }

        [Fact]
        public void CorrectedDetailGivesItsDayTheSumOfItsDetails()
        {
            int ann;
            TAReportInfo report = Week(false, out ann);
            DB.Instance.ComputeTAEvents(report, null);
            DB.Instance.InsertPreview(report, null);
            TAPreviewInfo monday = DB.Instance.GetPreviewByUser(report.ID, ann)[0];

            // Index 1 is the Overtime1 detail, since details come back Regular first.
            TADetailsInfo overtime = DB.Instance.GetDetailByPreview(monday.ID)[1];
            overtime.iMinutes = 20;
            DB.Instance.UpdateDetailGrid(overtime);

            // The day is rebuilt from its details: 480 Regular + 20 corrected Overtime1 = 500.
            Assert.Equal(500, DB.Instance.GetPreviewByUser(report.ID, ann)[0].iWorkedMinutes);
        }

        [Fact]
        public void ReportWithoutScheduleIsNotComputed()
        {
            // Schedule 9 was never inserted, so the timegroup has no schedule to compute against.
            int group = DB.Instance.InsertTimegroup(new TATimegroupInfo { IdSchedule = 9 });
            var report = new TAReportInfo { IdTimegroup = group, dtFrom = DateTime.Today, dtTo = DateTime.Today };
            DB.Instance.InsertTAReport(report);
            Employee("Ann", 1, 0);

            using (var log = new LogWatch())
            {
                DB.Instance.ComputeTAEvents(report, null);
                Assert.Equal(0, DB.Instance.InsertPreview(report, null));
                // Two errors with this text are expected across the compute call and the preview
                // call; neither throws.
                Assert.Equal(2, log.Errors.Count(e => e.Contains("has no time group with a schedule")));
            }
            Assert.Empty(DB.Instance.GetPreviewByUser(report.ID, 1));
        }

        #endregion

        #region TimeKeeper

        /// <summary>TimeKeeper's side: plain SQL on the TimeKeeper database, as the TimeKeeper program writes it.</summary>
        internal sealed class TimeKeeperSide : BaseDB
        {
            /// <summary>
            /// Points BaseDB at the TimeKeeper database, so Execute and Scalar run there instead of
            /// on the server's database.
            /// </summary>
            protected override string ConnectionString
            {
                get { return TimeKeeperDB.TimeKeeperConnectionString; }
            }

            public void Run(string sql)
            {
                Execute(sql);
            }

            public string Text(string sql)
            {
                return Convert.ToString(Scalar(sql));
            }

            public int Count(string sql)
            {
                return ScalarInt(sql);
            }
        }

        private string TimeKeeperFile
        {
            // The file ImportToTimeKeeper creates, in the same folder as the test's server
            // database.
            get { return Path.Combine(db.Folder, "AxTraxNGTimeKeeper.sqlite"); }
        }

        /// <summary>Runs the work with a TimeKeeperSync whose thread ends with it.</summary>
        private static void WithSync(Action<TimeKeeperSync> work)
        {
            var sync = new TimeKeeperSync();
            // The sync's worker thread is a private field, read here so the test can end it after
            // Stop.
            var thread = (Thread)typeof(TimeKeeperSync).GetField("trdSync", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sync);
            try
            {
                work(sync);
            }
            finally
            {
                // Stop comes first; Abort and a Join of at most 5 seconds then keep the thread
                // from running on into the next test's database.
                sync.Stop();
                thread.Abort();
                thread.Join(5000);
            }
        }

        private static void Until(Func<bool> condition, string what)
        {
            // Polls every 20 ms for up to 20 seconds and fails with the awaited step named.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "waited for " + what);
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void UserChangedInTimeKeeperIsTakenBackByOneSyncPassAndReportedOnce()
        {
            Employee("Ann", 5, 0);
            Assert.True(DB.Instance.ImportToTimeKeeper());
            var tk = new TimeKeeperSide();
            // The TimeKeeper row (1, 5) marks user 5 as added or edited; TKUser IDs match the
            // server's company numbers, not its row ids.
            tk.Run("UPDATE TKUser SET tDesc = 'Anna', tFirstName = 'Anna' WHERE ID = 5; INSERT INTO TimeKeeper (eChange, IdEntity) VALUES (1, 5)");

            using (var log = new LogWatch())
            {
                Func<string[]> reports = () => log.Messages.Where(m => m.Contains("Employees added/edited by TK: ")).ToArray();
                WithSync(sync =>
                {
                    sync.Start();
                    // Each pass logs one line listing the users it took back, so counting lines
                    // counts passes.
                    Until(() => reports().Length == 1, "the first pass");
                    Assert.True(sync.IsReadyToSync);
                    tk.Run("INSERT INTO TKUser (ID, tDesc) VALUES (7, 'Carl'); INSERT INTO TimeKeeper (eChange, IdEntity) VALUES (1, 7)");
                    // Start is called again only after IsReadyToSync reports the first pass done;
                    // the second pass must report only Carl, because Anna's row was already taken.
                    sync.Start();
                    Until(() => reports().Length == 2, "the second pass");
                });
                Assert.EndsWith("TK: Anna", reports()[0]);
                Assert.EndsWith("TK: Carl", reports()[1]);
            }
            Assert.Equal("Anna", DB.Instance.GetEmployeeByCompanyNum(5).tFirstName);
            Assert.Equal("Carl", DB.Instance.GetEmployeeByCompanyNum(7).tDesc);
            // Every queued change was marked taken, so none is left for a later pass.
            Assert.Equal("0", tk.Text("SELECT COUNT(*) FROM TimeKeeper WHERE bTaken = 0"));
        }

        [Fact]
        public void TimeKeeperDatabaseIsValidOnlyWhenItIsOneAndTheSyncConnectsOnlyThen()
        {
            // Before an import there is no TimeKeeper database, and each call below gives an empty
            // result or 0 instead of failing.
            Assert.False(DB.Instance.IsTimeKeeperDBExists() || DB.Instance.IsTimeKeeperDBValid());
            Assert.Empty(DB.Instance.EmployeesAddEditByTK());
            Assert.Empty(DB.Instance.CardsDetachFromUserByTK());
            Assert.Equal(0, DB.Instance.TKInsertAccGrp(new AccGrpInfo { ID = 4 }));
            DB.Instance.TKInsertATUser(new EmployeeInfo { ID = 1 });
            Assert.False(File.Exists(TimeKeeperFile), "nothing makes the TimeKeeper database but the import");

            // A file that is not a SQLite database still counts as existing, yet it is invalid,
            // and the import refuses to overwrite it.
            File.WriteAllText(TimeKeeperFile, "not a database");
            Assert.True(DB.Instance.IsTimeKeeperDBExists());
            Assert.False(DB.Instance.IsTimeKeeperDBValid());
            Assert.False(DB.Instance.ImportToTimeKeeper());
            WithSync(sync =>
            {
                sync.Start();
                // The sync reports a foreign file as DisconnectedInvalidLicense and does not
                // become ready.
                Until(() => sync.RunningStatus == eTKStatus.DisconnectedInvalidLicense, "the foreign file refused");
                Assert.False(sync.IsReadyToSync);

                File.Delete(TimeKeeperFile);
                // After the file is replaced by a real import, the same running sync reaches
                // Connected without another Start.
                Assert.True(DB.Instance.ImportToTimeKeeper());
                Until(() => sync.RunningStatus == eTKStatus.Connected, "the TimeKeeper database taken");
                Assert.True(sync.IsReadyToSync);
            });
        }

        [Fact]
        public void ImportMakesTheTimeKeeperDatabaseWithTheServersPeopleAndHardware()
        {
            int sales = DB.Instance.InsertDepartment(new DepartmentInfo { tDesc = "Sales" });
            int ann = Employee("Ann", 5, sales);
            // Bob has company number 0 and is not copied, so TKUser holds only Ann, keyed by her
            // company number 5.
            Employee("Bob", 0, sales);
            DB.Instance.InsertCard(new CardInfo { tDesc = "c7", iCardCode = 1001, IdEmpNum = ann });
            DB.Instance.InsertAccGrp(new AccGrpInfo { tDesc = "All" });
            Assert.NotNull(DB.Instance.InsertPanel(new PanelInfo { tDesc = "P1", IdHardware = 1 }, null, new[] { false, false }, null));
            var tk = new TimeKeeperSide();

            Assert.True(DB.Instance.ImportToTimeKeeper());
            // A second import also succeeds and duplicates nothing, as the single TKUser row
            // shows.
            Assert.True(DB.Instance.ImportToTimeKeeper());

            Assert.True(DB.Instance.IsTimeKeeperDBValid());
            Assert.Equal("5 Ann " + sales, tk.Text("SELECT GROUP_CONCAT(ID || ' ' || tFirstName || ' ' || IdDepartment) FROM TKUser"));
            Assert.Equal("1001 5", tk.Text("SELECT iCardCode || ' ' || IdEmpNum FROM TKCard WHERE tDesc = 'c7'"));
            Assert.Equal("All", tk.Text("SELECT GROUP_CONCAT(tDesc) FROM TKAccGrp"));
            // The Visitors department is present in the TimeKeeper database although only Sales
            // was inserted here.
            Assert.Equal("Sales,Visitors", tk.Text("SELECT GROUP_CONCAT(tDesc) FROM (SELECT tDesc FROM TKDepartment ORDER BY tDesc)"));
            // The one panel comes with two readers, counted in TKReader.
            Assert.Equal("P1 2", tk.Text("SELECT (SELECT GROUP_CONCAT(tDesc) FROM TKPanel) || ' ' || (SELECT COUNT(*) FROM TKReader)"));
        }

        [Fact]
        public void ServerChangesAreCopiedToTimeKeeper()
        {
            Assert.True(DB.Instance.ImportToTimeKeeper());
            int ann = Employee("Ann", 5, 0);
            int card = DB.Instance.InsertCard(new CardInfo { tDesc = "c7", iCardCode = 1001, IdEmpNum = ann });
            var tk = new TimeKeeperSide();

            DB.Instance.TKInsertATUser(DB.Instance.GetEmployeeByCompanyNum(5));
            DB.Instance.TKInsertATCard(new CardInfo { ID = card });
            // The access group keeps the ID it was given, returned as 4.
            Assert.Equal(4, DB.Instance.TKInsertAccGrp(new AccGrpInfo { ID = 4, tDesc = "Staff" }));
            DB.Instance.TKInsertReader(new ReaderInfo { ID = 2, tDesc = "Gate" });
            DB.Instance.TKInsertEvent(new EventPanelInfo { ID = 9, IdReader = 2, iEventType = 17, dtEventReal = new DateTime(2024, 1, 1, 8, 0, 0) },
                                      new EmployeeInfo { ID = ann }, new CardInfo { iCardCode = 1001 });

            Assert.Equal("Ann", tk.Text("SELECT tDesc FROM TKUser WHERE ID = 5"));
            Assert.Equal("5", tk.Text("SELECT IdEmpNum FROM TKCard WHERE ID = " + card));
            // The copied event carries the employee's company number and the card code, and joins
            // to the reader copied above.
            Assert.Equal("5 1001 Gate", tk.Text("SELECT e.EmpNumCompany || ' ' || e.iCardCode || ' ' || r.tDesc FROM TKEvent e JOIN TKReader r ON r.ID = e.IdReader"));

            // Deletion on the TimeKeeper side goes by company number, 5 here, not by the server's
            // row id.
            DB.Instance.TKDeleteATUser(5);
            DB.Instance.TKDeleteAccGrp(4);
            Assert.Equal("0", tk.Text("SELECT (SELECT COUNT(*) FROM TKUser) + (SELECT COUNT(*) FROM TKAccGrp)"));
        }

        [Fact]
        public void WhatTimeKeeperChangedIsAppliedToTheServerAndTakenOnce()
        {
            int ann = Employee("Ann", 5, 0);
            int bob = Employee("Bob", 6, 0);
            int c1 = DB.Instance.InsertCard(new CardInfo { tDesc = "c1", iCardCode = 1001, IdEmpNum = ann });
            int c3 = DB.Instance.InsertCard(new CardInfo { tDesc = "c3", iCardCode = 1003, IdEmpNum = bob });
            DB.Instance.InsertEmployeeUserField(new EmployeeUserFieldInfo { IdUser = bob, IdField = 1, tValue = "night shift" });
            Assert.True(DB.Instance.ImportToTimeKeeper());
            var tk = new TimeKeeperSide();
            tk.Run("UPDATE TKUser SET tDesc = 'Anna' WHERE ID = 5; INSERT INTO TKUser (ID, tDesc) VALUES (7, 'Carl'); " +
                   "INSERT INTO TKCard (ID, tDesc, iCardCode, IdEmpNum) VALUES (9, 'c9', 1009, 7); " +
                   "INSERT INTO TimeKeeper (eChange, IdEntity) VALUES (1, 5), (1, 7), (1, 5), (3, 9), (5, " + c1 + "), (2, 6), (4, " + c3 + ")");

            for (int round = 0; round < 2; round++)
            {
                bool first = round == 0;
                // The second round returns nothing for every kind: each change is taken once, and
                // the duplicated user 5 shows up only once.
                Assert.Equal(first ? new[] { "Anna", "Carl" } : new string[0], DB.Instance.EmployeesAddEditByTK().Select(e => e.tDesc));
                Assert.Equal(first ? new[] { "Bob" } : new string[0], DB.Instance.EmployeesDeleteByTK().Select(e => e.tDesc));
                Assert.Equal(first ? new[] { "c9" } : new string[0], DB.Instance.CardsAddEditByTK().Select(c => c.tDesc));
                Assert.Equal(first ? new[] { "c3" } : new string[0], DB.Instance.CardsDeleteByTK().Select(c => c.tDesc));
                Assert.Equal(first ? new[] { "c1" } : new string[0], DB.Instance.CardsDetachFromUserByTK().Select(c => c.tDesc));
            }

            Assert.Equal("Anna", DB.Instance.GetEmployeeByCompanyNum(5).tDesc);
            Assert.Equal(0, DB.Instance.GetEmployeeByCompanyNum(6).ID);
            // Deleting Bob also removes his user fields.
            Assert.Empty(DB.Instance.GetEmployeeUserFieldByUserId(bob));
            int carl = DB.Instance.GetEmployeeByCompanyNum(7).ID;
            // c1 is kept but detached (IdEmpNum 0), c3 is gone, and c9 belongs to Carl through his
            // new server row id rather than the TimeKeeper ID 7.
            Assert.Equal(new[] { "c1 0", "c9 " + carl }, CardsDB.Instance.GetEntitys<CardInfo>().Select(c => c.tDesc + " " + c.IdEmpNum));
            Assert.Equal("0", tk.Text("SELECT COUNT(*) FROM TimeKeeper WHERE bTaken = 0"));
        }

        #endregion
    }
}
