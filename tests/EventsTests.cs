/*
 * Runs the event, alarm, system-message, logon and report queries of the shared DB singleton
 * against a new TestDatabase for each test. The constructor attaches four DB notifications that
 * append a short tag to `raised`, so tests can assert which notifications fired and in what order.
 * Dispose detaches them before disposing the database, because DB.Instance is static and would
 * otherwise keep handlers from earlier test instances. The helpers Ev, User and Readers insert
 * rows through the same DB API, and Ids and Users turn results into ordered arrays for exact
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>Events, system messages, alarms and reports through DB.Instance, over rows of the real schema.</summary>
    [Collection("database")]
    public sealed class EventsTests : IDisposable
    {
        /// <summary>
        /// Every test instance shares this one static object, so any handler left attached would
        /// also record into a later test's log.
        /// </summary>
        private static readonly DB Db = DB.Instance;
        private static readonly DateTime Day = new DateTime(2024, 3, 4); // a Monday
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own TestDatabase,
        /// which Dispose releases.
        /// </summary>
        private readonly TestDatabase db = new TestDatabase(true);
        /// <summary>
        /// Tags in the order the notifications fired; tests compare the whole list or only its last
        /// entry.
        /// </summary>
        private readonly List<string> raised = new List<string>();
        /// <summary>
        /// Handlers are kept in fields because a lambda can only be detached with the same delegate
        /// instance that was attached.
        /// </summary>
        private readonly EventHandler<EntityEventArgs> inserted, alarm, antipass;
        private readonly EventHandler<SystemEventArgs> message;

        public EventsTests()
        {
            // Joins the IDs of every entity in entArr, so one notification carrying two events
            // would log as "event 3,4".
            Db.EventInserted += inserted = (s, e) => raised.Add("event " + string.Join(",", e.entArr.Select(x => x.ID)));
            // Casts e.ent to AlarmInfo, so an alarm notification that carries another entity type
            // would throw here.
            Db.AlarmUpdated += alarm = (s, e) => raised.Add("alarm " + ((AlarmInfo)e.ent).EventInfo.ID);
            Db.AntipassUpdated += antipass = (s, e) => raised.Add("antipass " + e.ent.ID);
            Db.MessageInserted += message = (s, e) => raised.Add("message " + e.Message.tAction);
        }

        public void Dispose()
        {
            // Handlers are detached before the database is disposed, so nothing is recorded while
            // the database is being released.
            Db.EventInserted -= inserted;
            Db.AlarmUpdated -= alarm;
            Db.AntipassUpdated -= antipass;
            Db.MessageInserted -= message;
            db.Dispose();
        }

        /// <summary>
        /// `type` is an object so that both eEventCategory and EventType values can be passed;
        /// Convert.ToInt32 stores the enum's numeric value. The real and upload times are equal.
        /// tFullName is empty for user 0, otherwise "User n". The returned event supplies the ID
        /// the tests compare against.
        /// </summary>
        private static EventPanelInfo Ev(object type, DateTime at, int user = 0, int panel = 1, int reader = 0, int sub = 0)
        {
            return Db.InsertEvent(new EventPanelInfo
            {
                iEventType = Convert.ToInt32(type), iEventSubType = sub, dtEventReal = at, dtEventUpload = at, IdEmpNum = user,
                tFullName = user == 0 ? "" : "User " + user, IdPanel = panel, IdReader = reader, tDesc = "Panel " + panel + " - Reader " + reader,
            });
        }

        private static int[] Ids(IEnumerable<BaseEntityInfo> rows)
        {
            // Keeps the query's order, so assertions check the order of rows as well as which rows
            // came back.
            return rows.Select(e => e.ID).ToArray();
        }

        private static int[] Users(ReportInfo[] rows)
        {
            // Same as Ids but projects IdEmpNum, so a user with two matching events appears twice.
            return rows.Select(r => r.IdEmpNum).ToArray();
        }

        /// <summary>An employee of the schema's Employees table, named "last first".</summary>
        private static int User(string first, string last, int dep = 0, int grp = 0, bool valid = false, DateTime start = default(DateTime), DateTime stop = default(DateTime))
        {
            // Returns the new employee's ID. bValidDate is false and both dates are default unless
            // given.
            return Db.InsertEmployee(new EmployeeInfo
            {
                tFirstName = first, tLastName = last, IdDepartment = dep, IdAccGrp = grp, bValidDate = valid, dtStartDate = start, dtStopDate = stop
            });
        }

        /// <summary>A network with one panel of two doors and two readers: the readers' IDs.</summary>
        private static int[] Readers()
        {
            // The panel's description "Main" reappears in report rows such as "Main:Reader 1";
            // callers index the returned IDs as rdr[0] and rdr[1] in reader order.
            BaseNetworkInfo net = Db.InsertNetwork(new NetworkInfo { tDesc = "net" });
            BasePanelInfo pnl = Db.InsertPanel(new PanelInfo { IdNetwork = net.ID, IdHardware = 1, tDesc = "Main" }, new bool[2], new bool[2], null);
            return Db.GetReadersByPanel(pnl.ID).Select(r => r.ID).ToArray();
        }

        #region one test per job

        [Fact]
        public void AnEventInsertedIsReadBackByPeriodAndByUser()
        {
            // The 250 ms offset checks that the read-back time keeps its milliseconds.
            EventPanelInfo e = Ev(eEventCategory.Access_Granted, Day.AddHours(8).AddMilliseconds(250), 5, 2, 7);

            // A single insert fires exactly one EventInserted, carrying the new ID.
            Assert.Equal(new[] { "event " + e.ID }, raised);
            EventPanelInfo read = Db.GetEventsAll(Day, Day.AddDays(1)).Single();
            // The stored type is compared with 17, the value that Access_Granted is read back as.
            Assert.Equal(new object[] { e.ID, Day.AddHours(8).AddMilliseconds(250), 17, 5, 2, 7, "User 5" },
                         new object[] { read.ID, read.dtEventReal, read.iEventType, read.IdEmpNum, read.IdPanel, read.IdReader, read.tFullName });
            Assert.Empty(Db.GetEventsAll(Day.AddDays(1), Day.AddDays(2)));
            // The by-user query matches on IdEmpNum: user 5 finds the event and user 6 finds
            // nothing.
            Assert.Equal(new[] { e.ID }, Ids(Db.GetEventsAccessByUserID(5)));
            Assert.Empty(Db.GetEventsAccessByUserID(6));
        }

        [Fact]
        public void AnOperatorAcknowledgesAnAlarm()
        {
            EventPanelInfo e = Ev(eEventCategory.AlarmEntry, Day);
            // The event lies exactly at Day, so a window whose bounds are both Day still includes
            // it.
            Assert.Equal(new[] { e.ID }, Ids(Db.GetEventsAlarms(Day, Day)));

            // Only the ID and the handling fields are sent; the update marks the stored alarm
            // handled.
            Db.UpdateEventAlarm(new EventPanelInfo { ID = e.ID, IdOperator = 4, tOperator = "Anna", tHandleDesc = "checked" });

            Assert.Equal("alarm " + e.ID, raised.Last());
            // Once handled, the alarm leaves the unhandled list and is returned only by the
            // archive query.
            Assert.Empty(Db.GetEventsAlarms(Day, Day));
            EventPanelInfo read = Db.GetEventsArchive(Day, Day).Single();
            Assert.Equal(new object[] { true, 4, "Anna", "checked" }, new object[] { read.bHandled, read.IdOperator, read.tOperator, read.tHandleDesc });
            // dtHandled is set by the server to the current time, so it is checked only to within
            // a minute of now.
            Assert.True(DateTime.Now - read.dtHandled < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void ASystemMessageIsReadBackByDate()
        {
            // The message is stamped with the current time, which is why the read window runs from
            // today to one minute ahead.
            Db.InsertMessageForm("Edit", "Edit", "User", "User", "John", "John", 3, "Anna", 4, "PC1", "name", "name");

            Assert.Equal(new[] { "message Edit" }, raised);
            MessageInfo m = Db.GetSystemEventsByDate(DateTime.Today, DateTime.Now.AddMinutes(1)).Single();
            Assert.Equal(new object[] { MessageInfo.eMessageTypes.FormMessage, "User", "Anna", 4, "PC1", "name", 3 },
                         new object[] { m.eMessageType, m.tEntity, m.tOperator, m.IdOperator, m.tLocation, m.tDetailsEng, m.IdPanel });
            // The fixed Day window lies in the past, so it must not contain the message just
            // written.
            Assert.Empty(Db.GetSystemEventsByDate(Day, Day.AddDays(1)));
        }

        [Fact]
        public void TheAccessReportAndTheRollCallOverTheStoredEvents()
        {
            int[] rdr = Readers();
            int ann = User("Ann", "Adams"), bob = User("Bob", "Brown");
            int hall = Db.InsertAccessArea(new AccAreaInfo { tDesc = "Hall", AreaReaders = new[] { new AccAreaReaderInfo { IdReader = rdr[0] }, new AccAreaReaderInfo { IdReader = rdr[1], bExit = true } } });
            DateTime now = DateTime.Now;
            // Five events: entry and exit grants and an exit denial for the two users, then a
            // Local_Open. The access report is expected to leave out the Local_Open and list the
            // rest in time order.
            Ev(eEventCategory.Access_Granted, now.AddHours(-3), ann, reader: rdr[0]);
            Ev(eEventCategory.Access_Granted, now.AddHours(-2), bob, reader: rdr[0]);
            Ev(eEventCategory.Access_Denied, now.AddHours(-1), bob, reader: rdr[1]);
            Ev(eEventCategory.Access_Granted, now.AddMinutes(-30), ann, reader: rdr[1]);
            Ev(eEventCategory.Local_Open, now.AddMinutes(-10), ann, reader: rdr[0]);

            Assert.Equal(new[] { ann, bob, bob, ann }, Users(Db.GetAccessReport("", "", now.AddDays(-1), now)));
            // With bob's ID and the "20" type list, only one of bob's two rows remains.
            Assert.Equal(new[] { bob }, Users(Db.GetAccessReport(bob.ToString(), "20", now.AddDays(-1), now)));
            // Bob's last grant was at the entry reader, and his later denial at the exit reader
            // does not move him, so he alone is in the hall. Ann left through the exit reader, and
            // her later Local_Open does not count.
            ReportInfo inHall = Db.GetReportRollCallAreas(hall.ToString()).Single();
            Assert.Equal(new object[] { bob, "Hall", rdr[0] }, new object[] { inHall.IdEmpNum, inHall.tArea, inHall.IdReader });
            Assert.Equal(new[] { ann }, Users(Db.GetReportRollCallReaders(rdr[1].ToString())));
            // Within the last hour only ann's grant from 30 minutes ago qualifies; bob's last
            // grant was two hours ago.
            Assert.Equal(new[] { ann }, Users(Db.GetReportRollCallReadersByHours("", 1)));
            // Bob is still in the hall, but his entry is older than one hour, so the hours-limited
            // area roll call is empty.
            Assert.Empty(Db.GetReportRollCallAreasByHours(hall.ToString(), 1));
        }

        [Fact]
        public void ADefinedReportIsSavedListedAndDeleted()
        {
            // Three definitions: two with first number 1 and one with 2; only the second has an
            // automatic schedule.
            Guid a = Db.InsertDefineReportObj("Access", "c:\\r", "PC1", "Access", "<obj/>", 1, 2, null);
            Guid b = Db.InsertDefineReportObj("Late", "", "PC1", "Attendance", "<obj/>", 1, 1, new ReportAutoInfo { ePeriod = eReportAutoPeriod.Daily, dtStart = Day });
            Db.InsertDefineReportObj("Panels", "", "PC2", "Panels", "", 2, 1, null);

            ReportObject[] ones = Db.GetArchReports(1);
            // The expected order is b then a, which is not insertion order.
            Assert.Equal(new[] { b, a }, ones.Select(r => r.IdReport));
            // A schedule's dtStart, already in the past, is read back unchanged as dtNextTime; a
            // definition saved with null has no ReportAuto.
            Assert.Equal(new object[] { eReportAutoPeriod.Daily, Day, null }, new object[] { ones[0].ReportAuto.ePeriod, ones[0].ReportAuto.dtNextTime, ones[1].ReportAuto });
            // The array overload returns one array per requested key, in request order: two rows
            // for 1, one for 2 and an empty array for 3.
            Assert.Equal(new[] { 2, 1, 0 }, Db.GetArchReports(new[] { 1, 2, 3 }).Select(r => r.Length));

            Db.DeleteDefineReportObj(b);
            Assert.Equal(new[] { a }, Db.GetArchReports(1).Select(r => r.IdReport));
            System.Data.DataTable t = Db.GetReportsDS().Tables["Reports"];
            // After the delete the dataset's "Reports" table holds the two remaining rows, with
            // IdReport stored as the GUID's string.
            Assert.Equal(new object[] { 2, a.ToString() }, new object[] { t.Rows.Count, t.Rows[0]["IdReport"] });
        }

        [Fact]
        public void TheNextAutomaticReportIsTheEnabledOneDueFirst()
        {
            // No definitions exist yet, so there is no next automatic report.
            Assert.Null(Db.GetNextReportAuto());
            DateTime start = DateTime.Now.AddDays(-2).AddMinutes(-1);
            // Sub-second ticks are dropped so that the stored next time compares equal to values
            // computed from `start`.
            start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerSecond));
            Guid daily = Db.InsertDefineReportObj("Daily", "", "PC1", "Access", "", 1, 1, new ReportAutoInfo { ePeriod = eReportAutoPeriod.Daily, dtStart = start });
            Guid once = Db.InsertDefineReportObj("Once", "", "PC1", "Access", "", 1, 2, new ReportAutoInfo { ePeriod = eReportAutoPeriod.Once, dtStart = start.AddHours(1) });
            // "Later" is not due yet and "Off" is disabled, even though "Off" would otherwise be
            // the earliest.
            Db.InsertDefineReportObj("Later", "", "PC1", "Access", "", 1, 3, new ReportAutoInfo { ePeriod = eReportAutoPeriod.Daily, dtStart = DateTime.Now.AddHours(1) });
            Db.InsertDefineReportObj("Off", "", "PC1", "Access", "", 1, 4, new ReportAutoInfo { ePeriod = eReportAutoPeriod.Daily, dtStart = start.AddDays(-1), bEnabled = false });

            ReportObject next = Db.GetNextReportAuto();
            // Of the due, enabled definitions, "Daily" starts one hour before "Once", so it is
            // returned first.
            Assert.Equal(new object[] { daily, "Daily" }, new object[] { next.IdReport, next.tDesc });
            Db.UpdateReportAutoToNextTime(daily);
            // The next time advances in whole days until it passes now: start is now minus 2 days
            // 1 minute; plus 1 day and plus 2 days are still past, so plus 3 days (now + 23h59m)
            // is expected.
            Assert.Equal(start.AddDays(3), Db.GetArchReports(1).Single(r => r.IdReport == daily).ReportAuto.dtNextTime);

            // With "Daily" moved ahead, "Once" is now the earliest due definition.
            Assert.Equal(once, Db.GetNextReportAuto().IdReport);
            Db.UpdateReportAutoToNextTime(once);
            // After its run "Once" is not rescheduled, and the remaining definitions are either
            // not due or disabled, so nothing is returned.
            Assert.Null(Db.GetNextReportAuto());
        }

        #endregion

        #region events and alarms

        [Fact]
        public void EventsAreSelectedByPeriodAndKind()
        {
            // One event of each kind, plus an extra grant the next day that falls outside the
            // window.
            var access = Ev(eEventCategory.Access_Denied, Day.AddHours(9), 1);
            var alarm = Ev(eEventCategory.AlarmEntry, Day.AddHours(10));
            var handled = Ev(eEventCategory.Relay_In_Alarm, Day.AddHours(11));
            // The whole inserted event is sent back as handled, which moves it from the alarm list
            // to the archive.
            Db.UpdateEventAlarm(handled);
            // Panel 0 and an EventType value; the camera query is expected to return only this
            // event.
            var camera = Ev(EventType.evMotionDetected, Day.AddHours(12), 0, 0);
            var door = Ev(eEventCategory.Local_Open, Day.AddHours(13));
            Ev(eEventCategory.Access_Granted, Day.AddDays(1), 1);
            DateTime from = Day, to = Day.AddHours(23);

            // The granted event lies on the next day, outside the window, so only the denial
            // remains.
            Assert.Equal(new[] { access.ID }, Ids(Db.GetEventsAccess(from, to)));
            Assert.Equal(new[] { alarm.ID }, Ids(Db.GetEventsAlarms(from, to)));
            Assert.Equal(new[] { handled.ID }, Ids(Db.GetEventsArchive(from, to)));
            Assert.Equal(new[] { camera.ID }, Ids(Db.GetEventsCameras(from, to)));
            // The full list contains every kind in time order, including the door event that no
            // other query returns.
            Assert.Equal(new[] { access.ID, alarm.ID, handled.ID, camera.ID, door.ID }, Ids(Db.GetEventsAll(from, to)));
        }

        [Fact]
        public void BufferedPanelEventsAndEventNumbersAreWrittenBeforeTheyAreRead()
        {
            RunInfo run = Db.GetRun();
            // The buffer setting is saved through UpdateRun and then applied by InitDB before any
            // insert.
            run.bUseEventBuffer = true;
            Db.UpdateRun(run, "pc");
            Db.InitDB();
            BasePanelInfo pnl = Db.InsertPanel(new PanelInfo { IdNetwork = 1, IdHardware = 1 }, null, null, null);

            EventPanelInfo e = Db.InsertEvent(new EventPanelInfo { iEventType = 17, IdPanel = pnl.ID, dtEventReal = Day, iCardCode = 77, iSiteCode = 5 });
            Db.UpdateEventNum(pnl.ID, 41, 0);
            // With buffering on, neither the event nor the event number has reached storage yet,
            // as read directly through EventDB and PanelsDB.
            Assert.Equal(new[] { 0, 0 }, new[] { EventDB.Instance.GetEntityCount(), PanelsDB.Instance.GetPanelsById(pnl.ID).iEventNum });

            // Reading through Db makes the buffered event visible; with no user, its name is built
            // from the site and card codes as "5, 77".
            Assert.Equal("5, 77", Db.GetEventsAll(Day, Day).Single().tFullName);
            // The insert notification fired only once for the buffered event.
            Assert.Equal(new[] { "event " + e.ID }, raised);
            // After that read, the panel's event number 41 has also been stored.
            Assert.Equal(41, Db.GetPanelsById(pnl.ID).iEventNum);
        }

        [Fact]
        public void TheDateOfAPanelsLastEventCountsItsOwnEventsOnly()
        {
            // A panel with no events yields EventPanelInfo.UNKNOWN_DATE.
            Assert.Equal(EventPanelInfo.UNKNOWN_DATE, Db.GetDateOfLastEvent(1));
            Ev(eEventCategory.Access_Granted, Day.AddHours(1));
            Ev(eEventCategory.Input_Fault, Day.AddHours(2));
            Ev(EventType.evRecordingStarted, Day.AddHours(5));
            Ev(eEventCategory.Access_Granted, Day.AddHours(9), panel: 2);

            // 2h is expected: the EventType event at 5h and panel 2's event at 9h do not count for
            // panel 1.
            Assert.Equal(Day.AddHours(2), Db.GetDateOfLastEvent(1));
        }

        [Fact]
        public void DuplicateEventsAreClearedAndOldEventsDeleted()
        {
            var first = Ev(eEventCategory.Access_Granted, Day, 1, 1, 1);
            // Exact copies of `first` (same type, time, user, panel and reader); changing only the
            // user or the panel keeps an event distinct.
            Ev(eEventCategory.Access_Granted, Day, 1, 1, 1);
            var otherUser = Ev(eEventCategory.Access_Granted, Day, 2, 1, 1);
            var otherPanel = Ev(eEventCategory.Access_Granted, Day, 1, 2, 1);
            Ev(eEventCategory.Access_Granted, Day, 1, 1, 1);
            var later = Ev(eEventCategory.Access_Granted, Day.AddDays(2));

            Db.ClearDuplicateEvents();
            // The copies are removed and the first of them, with the lowest ID, survives.
            Assert.Equal(new[] { first.ID, otherUser.ID, otherPanel.ID, later.ID }, Ids(Db.GetEventsAll(DateTime.MinValue, DateTime.MaxValue)));
            // With true, only events before the given date are deleted, so the event two days
            // later stays.
            Db.DeleteEvent(true, Day.AddDays(1));
            Assert.Equal(new[] { later.ID }, Ids(Db.GetEventsAll(DateTime.MinValue, DateTime.MaxValue)));
            // With false, the date is ignored and every event is deleted.
            Db.DeleteEvent(false, DateTime.MinValue);
            Assert.Empty(Db.GetEventsAll(DateTime.MinValue, DateTime.MaxValue));
        }

        [Fact]
        public void OnlyAlarmsAreAcknowledgedAsAlarmsAndOnlyAntipassbackDenialsAsSuch()
        {
            var access = Ev(eEventCategory.Access_Granted, Day);
            var antipass = Ev(eEventCategory.Access_Denied, Day, 1, sub: (int)eEventDetailsAccessDenied.Noacc_Antipas);
            var timezone = Ev(eEventCategory.Access_Denied, Day, 1, sub: (int)eEventDetailsAccessDenied.Noacc_Timezone);
            // Clears the insert notifications so that only notifications from the updates below
            // are compared.
            raised.Clear();

            // A granted event is not an alarm, and ID 99 does not exist; neither call marks
            // anything handled or raises a notification.
            Db.UpdateEventAlarm(access);
            Db.UpdateEventAlarm(new EventPanelInfo { ID = 99 });
            // A denial with a timezone reason is not an antipassback denial, so it is left
            // unhandled.
            Db.UpdateEventAntipass(timezone);
            // Only the ID and operator are sent; the antipassback denial becomes handled and
            // raises one notification.
            Db.UpdateEventAntipass(new EventPanelInfo { ID = antipass.ID, IdOperator = 2 });

            Assert.Equal(new[] { "antipass " + antipass.ID }, raised);
            Assert.Equal(new[] { false, true, false }, new[] { access, antipass, timezone }.Select(e => Db.GetEvent(e.ID).bHandled));
        }

        [Fact]
        public void AnAlarmKeepsTheLinkThatRaisedIt()
        {
            var alarm = Ev(eEventCategory.AlarmEntry, Day);
            // The alarm is passed with link 6 marked as an alarm link; the returned AlarmInfo
            // carries the PC name and link.
            AlarmInfo info = Db.GetAlarmsLinkHandler(new EventPanelInfo { ID = alarm.ID, LinksInfo = new LinksPanelInfo { ID = 6, bAlarm = true } }, "PC1");

            // The link ID is also stored on the event itself, as read back through GetEvent.
            Assert.Equal(new object[] { alarm.ID, "PC1", 6, 6 }, new object[] { info.EventInfo.ID, info.tPCName, info.EventInfo.LinksInfo.ID, Db.GetEvent(alarm.ID).IdLink });
            // A non-alarm event gets no AlarmInfo, only null.
            Assert.Null(Db.GetAlarmsLinkHandler(Ev(eEventCategory.Access_Granted, Day), ""));
        }

        [Fact]
        public void AnEventIsPlacedOnTheReaderItsSourceNames()
        {
            int[] rdr = Readers();
            BasePanelInfo pnl = Db.GetPanels().Single();
            var e = new EventPanelInfo();

            // `e` is passed by ref and filled in; the test expects source 0x01 to place it on the
            // panel's second reader.
            Db.EventLocation(0x01, pnl, ref e);

            // tDesc joins the panel and reader descriptions as "panel - reader".
            Assert.Equal(new object[] { pnl.ID, rdr[1], "Main - Reader 2" }, new object[] { e.IdPanel, e.IdReader, e.tDesc });
        }

        [Fact]
        public void EventFiltersOfAPc()
        {
            Db.InsertEventFilter(new EventFilterInfo { tPCName = "PC1", IdPanel = 1, iEventType = 20 });
            // Repeats the first filter exactly; PC1 is expected to keep a single row for panel 1.
            Db.InsertEventFilter(new EventFilterInfo { tPCName = "PC1", IdPanel = 1, iEventType = 20 });
            Db.InsertEventFilter(new EventFilterInfo { tPCName = "PC1", IdPanel = 2, iEventType = 20 });
            Db.InsertEventFilter(new EventFilterInfo { tPCName = "PC2", IdPanel = 1, iEventType = 21 });

            Assert.Equal(new[] { 1, 2 }, Db.GetEventFilters("PC1").Select(f => f.IdPanel));
            // Deletes by panel and PC, so PC1's panel-1 filter goes while PC2's filter for the
            // same panel stays.
            Db.DeleteEventFilter(1, "PC1");
            Assert.Equal(new[] { 2 }, Db.GetEventFilters("PC1").Select(f => f.IdPanel));
            Assert.Single(Db.GetEventFilters("PC2"));
        }

        #endregion

        #region system messages and logons

        [Fact]
        public void DownloadMessagesOfSuccessAreKeptOnlyWhenTheRunAsksForThem()
        {
            // By default the success message is neither stored nor announced; only the failure is.
            Db.InsertMessageDownload(true, "Download", "Download", "Panel 1", 1);
            Db.InsertMessageDownload(false, "Failed", "Failed", "Panel 1", 1);
            RunInfo run = Db.GetRun();
            run.bShowdownloadSucceed = true;
            Db.UpdateRun(run, "pc");
            // InitDB applies the run setting just saved, after which success messages are kept.
            Db.InitDB();
            Db.InsertMessageDownload(true, "Done", "Done", "Panel 1", 1);

            MessageInfo[] read = Db.GetSystemEventsByDate(DateTime.Today, DateTime.Now.AddMinutes(1));
            Assert.Equal(new[] { "Failed", "Done" }, read.Select(m => m.tAction));
            Assert.Equal(new[] { "message Failed", "message Done" }, raised);
            // Download messages are stored as the server's, with the given success flag.
            Assert.Equal(new object[] { MessageInfo.eMessageTypes.DownloadMessage, false, "Server" }, new object[] { read[0].eMessageType, read[0].bSuccess, read[0].tOperator });
        }

        [Fact]
        public void MessagesAreDeletedBeforeADateOrAll()
        {
            // Dated Day, which lies before today, so the date-limited delete removes it while the
            // form message stamped now remains.
            Db.InsertMessage(new MessageInfo("Wrong code", "Wrong code", "Card", "Card", "1, 2", "1, 2", 0, "Server", 0, "AxTraxNG") { dtDate = Day });
            Db.InsertMessageForm("Add", "Add", "Door", "Door", "Front", "Front", 1);

            Db.DeleteMessage(true, DateTime.Today);
            Assert.Equal(new[] { "Add" }, Db.GetSystemEventsByDate(DateTime.MinValue, DateTime.MaxValue).Select(m => m.tAction));
            // With false the date is ignored and every message is deleted.
            Db.DeleteMessage(false, DateTime.MinValue);
            Assert.Empty(Db.GetSystemEventsByDate(DateTime.MinValue, DateTime.MaxValue));
        }

        [Fact]
        public void TheServersLogonIsKeptAlive()
        {
            var logon = new LogonServerInfo { LogonTime = Day, LastInLiveTime = Day };
            // The returned ID is written back so the update can address the same row.
            logon.ID = Db.InsertLogonServer(logon);
            logon.LastInLiveTime = Day.AddMinutes(5);
            Db.UpdateLogonServer(logon);

            Assert.Equal(Day.AddMinutes(5), LogonServerDB.Instance.GetEntityById<LogonServerInfo>(logon.ID).LastInLiveTime);
            // A null logon is not stored and yields 0.
            Assert.Equal(0, Db.InsertLogonServer(null));
        }

        #endregion

        #region reports

        [Fact]
        public void ReaderPanelsAndVisitorReportsOverTheEvents()
        {
            int[] rdr = Readers();
            // The third user is placed in the visitors department.
            int ann = User("Ann", "Adams"), bob = User("Bob", "Brown"), vic = User("Vic", "Visitor", DepartmentInfo.VisitorsId);
            Ev(eEventCategory.Access_Granted, Day.AddHours(8), ann, reader: rdr[0]);
            Ev(eEventCategory.Access_Denied, Day.AddHours(9), bob, reader: rdr[1]);
            Ev(eEventCategory.Input_Fault, Day.AddHours(10), panel: 2);
            Ev(eEventCategory.Access_Granted, Day.AddHours(11), vic, reader: rdr[0]);
            Ev(eEventCategory.Access_Denied_Card, Day.AddHours(12), vic, reader: rdr[0]);

            // Semicolon-separated reader IDs; a null type filter keeps all types. The panel-2
            // input fault has no reader among these, so it is absent.
            Assert.Equal(new[] { ann, bob, vic, vic }, Users(Db.GetReaderReport(rdr[0] + ";" + rdr[1], null, Day, Day.AddDays(1))));
            // The type list "20,22" leaves only bob's denial.
            Assert.Equal(new[] { bob }, Users(Db.GetReaderReport(rdr[0] + ";" + rdr[1], "20,22", Day, Day.AddDays(1))));
            Assert.Equal(new[] { (int)eEventCategory.Input_Fault }, Db.GetPanelsReport("2", "", Day, Day.AddDays(1)).Select(r => r.iEventType));
            Assert.Single(Db.GetPanelsReport("1,2", "20", Day, Day.AddDays(1)));
            // With empty IDs and 0, both of the visitor's events are returned, in time order.
            Assert.Equal(new[] { 17, 21 }, Db.GetVisitorReport("", 0, Day, Day.AddDays(1)).Select(r => r.iEventType));
            Assert.Equal(new[] { 21 }, Db.GetVisitorReport(vic + "," + ann, 2, Day, Day.AddDays(1)).Select(r => r.iEventType));
            // A non-numeric ID in the list produces null, not an exception.
            Assert.Null(Db.GetAccessReport("1,x", "", Day, Day));
        }

        [Fact]
        public void WhoHasBeenInTodayAndTheLastKnownPosition()
        {
            DateTime today = DateTime.Today;
            // Yesterday's grant for user 1 falls outside today; user 3 only has a denial.
            Ev(eEventCategory.Access_Granted, today.AddDays(-1), 1, reader: 1);
            Ev(eEventCategory.Access_Granted, today.AddMinutes(1), 2, reader: 2);
            Ev(eEventCategory.Access_Granted_for_RT_PIN, today.AddMinutes(3), 2, reader: 3);
            Ev(eEventCategory.Access_Denied, today.AddMinutes(2), 3, reader: 1);

            ReportInfo row = Db.GetWhoHasBeenInToday().Single();
            // User 2 is counted for both grants, including the RT PIN one, with the first and last
            // times of the day.
            Assert.Equal(new object[] { 2, 2, today.AddMinutes(1), today.AddMinutes(3) }, new object[] { row.IdEmpNum, row.iCount, row.dtFirst, row.dtLast });
            // The last position uses grants of any day, so user 1 appears at reader 1; user 3,
            // with no grant, does not appear.
            Assert.Equal(new[] { "1:1", "2:3" }, Db.GetLastKnownPosition().Select(r => r.IdEmpNum + ":" + r.IdReader));
        }

        [Fact]
        public void OperatorsAndSystemReportsOfTheMessages()
        {
            Db.InsertMessage(new MessageInfo { tAction = "Edit", IdOperator = 1, tOperator = "Anna", dtDate = Day.AddHours(1), eMessageType = MessageInfo.eMessageTypes.FormMessage });
            Db.InsertMessage(new MessageInfo { tAction = "Delete", IdOperator = 2, dtDate = Day.AddHours(2), eMessageType = MessageInfo.eMessageTypes.FormMessage });
            Db.InsertMessage(new MessageInfo { tAction = "Login", IdOperator = 1, dtDate = Day.AddHours(3), eMessageType = MessageInfo.eMessageTypes.SystemMessage });
            // Dated two days later, outside every report window below.
            Db.InsertMessage(new MessageInfo { tAction = "Late", IdOperator = 1, dtDate = Day.AddDays(2) });

            // Operator 1's messages within the day; "Late" falls outside the window.
            Assert.Equal(new[] { "Edit", "Login" }, Db.GetOperatorsReport("1", "", Day, Day.AddDays(1)).Select(r => r.tAction));
            // The "3" filter leaves only "Edit".
            Assert.Equal(new[] { "Edit" }, Db.GetOperatorsReport("1", "3", Day, Day.AddDays(1)).Select(r => r.tAction));
            // The system report lists the day's messages of every operator in time order.
            Assert.Equal(new[] { "Edit", "Delete", "Login" }, Db.GetSystemReport(Day, Day.AddDays(1)).Select(r => r.tAction));
        }

        [Fact]
        public void FingerprintAndAlarmHandlerReports()
        {
            Ev(eEventCategory.Access_Denied, Day.AddHours(1), 1, reader: 2, sub: (int)eEventDetailsAccessDenied.Fingerprint_Read_Failed);
            Ev(eEventCategory.Access_Denied, Day.AddHours(2), 2, reader: 2, sub: (int)eEventDetailsAccessDenied.Fingerprint_Verify_Failed);
            var antipass = Ev(eEventCategory.Access_Denied, Day.AddHours(3), 3, reader: 2, sub: (int)eEventDetailsAccessDenied.Noacc_Antipas);
            var alarm = Ev(eEventCategory.AlarmEntry, Day.AddHours(4));
            var other = Ev(eEventCategory.Relay_In_Alarm, Day.AddHours(5));
            Db.UpdateEventAlarm(new EventPanelInfo { ID = alarm.ID, IdOperator = 1, tOperator = "Anna", tHandleDesc = "ok" });
            Db.UpdateEventAntipass(new EventPanelInfo { ID = antipass.ID, IdOperator = 1 });
            Db.UpdateEventAlarm(new EventPanelInfo { ID = other.ID, IdOperator = 2 });

            // With these flag strings only user 2's row is expected.
            Assert.Equal(new[] { 2 }, Users(Db.GetFingerprintReport("2", "0", "0", "0", "true", Day, Day.AddDays(1))));
            // With "1" as the second argument, all three denials at reader 2 are expected, in time
            // order.
            Assert.Equal(new[] { 1, 2, 3 }, Users(Db.GetFingerprintReport("2", "1", "0", "0", "0", Day, Day.AddDays(1))));
            // Empty or null flag arguments give an empty result rather than an exception.
            Assert.Empty(Db.GetFingerprintReport("2", "0", "", null, "0", Day, Day.AddDays(1)));
            ReportInfo[] rows = Db.GetAlarmAndAntipassbackHandlerReport("1", "", Day, Day.AddDays(1));
            // Operator 1 handled the antipassback denial and the alarm; they come in event-time
            // order, and the alarm row's tDetails is its tHandleDesc.
            Assert.Equal(new[] { antipass.ID, alarm.ID }, rows.Select(r => r.ID));
            Assert.Equal(new object[] { "Anna", "ok" }, new object[] { rows[1].tOperator, rows[1].tDetails });
            // The event handled by operator 2 is found with an empty operator list and the "40"
            // filter.
            Assert.Equal(new[] { other.ID }, Db.GetAlarmAndAntipassbackHandlerReport("", "40", Day, Day.AddDays(1)).Select(r => r.ID));
        }

        [Fact]
        public void AttendanceByDayWithAutomaticExitAndSummary()
        {
            // User 1: 8h, 12h (reader 2) and 17h on Day; 9h and 15h the next day; a lone 16h event
            // on the third day. User 2 has one event.
            Ev(eEventCategory.Access_Granted, Day.AddHours(8), 1, reader: 1);
            Ev(eEventCategory.Access_Granted, Day.AddHours(12), 1, reader: 2);
            Ev(eEventCategory.Access_Granted, Day.AddHours(17), 1, reader: 1);
            Ev(eEventCategory.Access_Granted, Day.AddDays(1).AddHours(9), 1, reader: 1);
            Ev(eEventCategory.Access_Granted, Day.AddDays(1).AddHours(15), 1, reader: 1);
            Ev(eEventCategory.Access_Granted, Day.AddDays(2).AddHours(16), 1, reader: 1);
            Ev(eEventCategory.Access_Granted, Day.AddHours(9), 2, reader: 1);
            DateTime start = Day.AddHours(8), end = Day.AddHours(17);

            ReportInfo[] rows = Db.GetAttendance("1", "1", 0, "1,2,3", false, true, start, end, false, Day, Day.AddDays(7));
            Assert.Equal(new[] { Day, Day.AddDays(1), Day.AddDays(2) }, rows.Select(r => r.dtDate));
            // Day: first 8h to last 17h = 9h. Next day: 9h to 15h = 6h. Third day: a single event
            // gives 0 and a default first time.
            Assert.Equal(new[] { 9.0, 6.0, 0.0 }, rows.Select(r => r.tsTotal.TotalHours));
            Assert.Equal(new[] { Day.AddHours(8), Day.AddDays(1).AddHours(9), default(DateTime) }, rows.Select(r => r.dtFirst));

            rows = Db.GetAttendance("1", "", 0, "", true, true, start, end, false, Day, Day.AddDays(7));
            // With the fifth argument true, the lone 16h event on the third day counts 8 hours
            // instead of 0.
            Assert.Equal(new[] { 9.0, 6.0, 8.0 }, rows.Select(r => r.tsTotal.TotalHours));
            Assert.Equal(new[] { 2 }, Db.GetAttendance("", "", 0, "2", false, false, start, end, false, Day, Day.AddDays(7)).Select(r => r.iCount));

            ReportInfo sum = Db.GetAttendance("1", "1", 1, "", false, true, start, end, false, Day, Day.AddDays(7)).Single();
            // Summary mode returns one row: 3 days and 9 + 6 + 0 = 15 hours.
            Assert.Equal(new object[] { 3, 15.0 }, new object[] { sum.iCount, sum.tsTotal.TotalHours });
        }

        [Fact]
        public void AttendanceOverNight()
        {
            Ev(eEventCategory.Access_Granted, Day.AddHours(21).AddMinutes(50), 1);
            Ev(eEventCategory.Access_Granted, Day.AddDays(1).AddHours(6).AddMinutes(10), 1);
            // The shift runs from 22h to 6h the next morning, so the end lies before the start on
            // the clock.
            DateTime start = Day.AddHours(22), end = Day.AddHours(6);

            ReportInfo row = Db.GetAttendance("1", "", 0, "", false, false, start, end, true, Day, Day.AddDays(2)).Single();
            // With the overnight flag, 21:50 to 06:10 counts as one day dated Day: 8h20m = 500
            // minutes.
            Assert.Equal(new object[] { Day, 8 * 60 + 20.0 }, new object[] { row.dtDate, row.tsTotal.TotalMinutes });
            // Without the flag, the two events fall on two separate days.
            Assert.Equal(2, Db.GetAttendance("1", "", 0, "", false, false, start, end, false, Day, Day.AddDays(2)).Length);
        }

        [Fact]
        public void AreaAccessAndUsersNotResponding()
        {
            int[] rdr = Readers();
            int ann = User("Ann", "Adams"), bob = User("Bob", "Brown");
            int hall = Db.InsertAccessArea(new AccAreaInfo { tDesc = "Hall", AreaReaders = new[] { new AccAreaReaderInfo { IdReader = rdr[0] }, new AccAreaReaderInfo { IdReader = rdr[1], bExit = true } } });
            // Bob's grant three days earlier lies before the report window.
            Ev(eEventCategory.Access_Granted, Day.AddDays(-3), bob, reader: rdr[0]);
            Ev(eEventCategory.Access_Granted, Day.AddHours(8), ann, reader: rdr[0]);
            Ev(eEventCategory.Access_Denied, Day.AddHours(9), bob, reader: rdr[1]);

            // Only in-window events: ann's entry grant (not an exit) and bob's denial at the exit
            // reader.
            Assert.Equal(new[] { "Hall:False", "Hall:True" }, Db.GetAreaAccessReport(hall.ToString(), Day, Day.AddDays(1)).Select(r => r.tArea + ":" + r.bExit));
            Assert.Equal(new[] { "Hall:" + rdr[0], "Hall:" + rdr[1] }, Db.GetReportAreaAccess().Select(r => r.tArea + ":" + r.IdReader));
            Assert.Equal(new[] { hall }, Db.GetAreaAccessList().Select(a => a.ID));
            ReportInfo absent = Db.GetNotRespondingUsersReport("", Day, Day.AddDays(1)).Single();
            // Bob has no event in the window; his name comes back as "last first" with his last
            // event time.
            Assert.Equal(new object[] { bob, "Brown Bob", Day.AddDays(-3) }, new object[] { absent.IdEmpNum, absent.tFullName, absent.dtLast });
        }

        [Fact]
        public void ReportsOfTheConfiguration()
        {
            int[] rdr = Readers();
            int dep = Db.InsertDepartment(new DepartmentInfo { tDesc = "Sales" });
            int grp = Db.InsertAccGrp(new AccGrpInfo { tDesc = "Staff" });
            int tz = Db.InsertTimezone(new TimezoneInfo { tDesc = "Office hours" });
            Db.InsertAccReaderTZ(new AccReaderTZInfo { IdAccGrp = grp, IdReader = rdr[1], IdTimeZone = tz });
            int ann = User("Ann", "Adams", dep, grp);
            // The card's site and card codes come back in the details as "5,1234".
            Db.InsertCard(new CardInfo { iSiteCode = 5, iCardCode = 1234, IdEmpNum = ann });
            // One visitor is valid around now; the other expired on Day.
            int valid = User("Val", "Visitor", DepartmentInfo.VisitorsId, 0, true, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1));
            int expired = User("Exp", "Visitor", DepartmentInfo.VisitorsId, 0, true, Day, Day.AddDays(1));
            Db.InsertLinksPanel(new LinksPanelInfo { IdPanel = Db.GetPanels()[0].ID, tDesc = "siren" });

            ReportInfo a = Db.GetUserDetailsReport(ann.ToString()).Single();
            Assert.Equal(new object[] { "Adams Ann", "Sales", "Staff", "5,1234" }, new object[] { a.tFullName, a.tDepartment, a.tAccessGroup, a.tDetails });
            // All three employees are returned, in the order ann, expired, valid, which differs
            // from insertion order.
            Assert.Equal(new[] { ann, expired, valid }, Users(Db.GetEmployeesReportInfo()));
            Assert.Equal(new[] { ann }, Users(Db.GetUsersForDepartment(new[] { dep })));
            Assert.Equal(new[] { ann }, Users(Db.GetUsersByAccessGroupOrDepartment(new[] { grp }, true)));
            Assert.Equal(new[] { valid }, Users(Db.GetVisitors(1)));
            Assert.Equal(new[] { expired }, Users(Db.GetVisitorsDetailsReport("", 2)));
            ReportInfo right = Db.GetUserAccessRightsReport(ann.ToString(), "").Single();
            // The access right comes from the group's reader-timezone row, with the reader,
            // timezone and group names.
            Assert.Equal(new object[] { rdr[1], "Reader 2", "Office hours", "Staff" }, new object[] { right.IdReader, right.tReader, right.tTimezone, right.tAccessGroup });
            Assert.Equal(new[] { "Main:Reader 1", "Main:Reader 2" }, Db.GetReadersReportInfo().Select(r => r.tPanel + ":" + r.tReader));
            Assert.Equal(new[] { "Main" }, Db.GetPanelsReportInfo().Select(r => r.tPanel));
            // The link is listed under its panel's description.
            Assert.Equal(new[] { "Main:siren" }, Db.GetACPanelLinksReport("").Select(r => r.tPanel + ":" + r.tDetails));
        }

        [Fact]
        public void SavedReportRows()
        {
            int id = Db.InsertReport(new ReportInfo { tDesc = "Monthly", tsTotal = TimeSpan.FromHours(3), iCardCode = 12 });
            ReportInfo read = Db.GetReportById(id);
            read.tDesc = "Weekly";
            Db.UpdateReport(read);

            // Besides the description, tsTotal and the card code round-trip, with the code read
            // back as the unsigned 12UL.
            Assert.Equal(new object[] { "Weekly", TimeSpan.FromHours(3), 12UL }, new object[] { Db.GetReportById(id).tDesc, read.tsTotal, read.iCardCode });
            Db.DeleteReport(id);
            // After the delete a lookup returns an object with ID 0, not null.
            Assert.Equal(0, Db.GetReportById(id).ID);
        }

        [Fact]
        public void DefinedReportsChangeTheirDescriptionAndSchedule()
        {
            Guid a = Db.InsertDefineReportObj("Access", "c:\\r", "PC1", "Access", "<obj/>", 1, 2, null);

            // Only the description changes; the definition is then read back by its first number.
            Db.UpdateReportDescription(new ReportObject { IdReport = a, tDesc = "Access of May" });
            Assert.Equal("Access of May", Db.GetArchReports(1).Single().tDesc);
            // A successful update returns the definition's own ID and replaces its object text and
            // schedule.
            Assert.Equal(a, Db.UpdateDefineReportObj(a, "Access of June", "", "PC1", "Access", "<x/>", 1, new ReportAutoInfo { ePeriod = eReportAutoPeriod.Weekly, dtStart = Day }));
            ReportObject changed = Db.GetArchReports(1).Single();
            Assert.Equal(new object[] { "Access of June", "<x/>", eReportAutoPeriod.Weekly }, new object[] { changed.tDesc, changed.tObj, changed.ReportAuto.ePeriod });
            // An unknown ID returns Guid.Empty.
            Assert.Equal(Guid.Empty, Db.UpdateDefineReportObj(Guid.NewGuid(), "", "", "", "", "", 1, null));
        }

        #endregion
    }
}
