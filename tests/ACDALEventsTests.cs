using System;
using System.Linq;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>Events, system messages, reports and alarms on a new database each.</summary>
    [Collection("database")]
    public sealed class ACDALEventsTests : IDisposable
    {
        private readonly TestDatabase db = new TestDatabase();
        private static readonly DateTime Day = new DateTime(2024, 3, 4); // a Monday

        public void Dispose()
        {
            db.Dispose();
        }

        private static EventPanelInfo Ev(object type, DateTime at, int user = 0, int panel = 1, int reader = 0, int sub = 0)
        {
            return EventDB.Instance.InsertEvent(new EventPanelInfo
            {
                iEventType = Convert.ToInt32(type), iEventSubType = sub, dtEventReal = at, dtEventUpload = at, IdEmpNum = user,
                tFullName = user == 0 ? "" : "User " + user, IdPanel = panel, IdReader = reader, tDesc = "Panel " + panel + " - Reader " + reader,
            });
        }

        private static int[] Ids(EventPanelInfo[] events)
        {
            return events.Select(e => e.ID).ToArray();
        }

        #region events

        [Fact]
        public void InsertedEventsAreReadBack()
        {
            var first = Ev(eEventCategory.Access_Granted, Day, 5, 2, 7);
            var a = new EventPanelInfo { iEventType = 17, dtEventReal = Day.AddHours(8).AddMilliseconds(250), iCardCode = 4000000000UL, IdEmpNum = 5, IdPanel = 2 };
            var b = new EventPanelInfo { iEventType = 20, dtEventReal = Day.AddHours(9) };
            EventDB.Instance.MassInsertEvent(new[] { a, b });

            EventPanelInfo read = EventDB.Instance.GetEvent(a.ID);
            Assert.Equal(new[] { 1, 2, 3 }, new[] { first.ID, a.ID, b.ID });
            Assert.Equal(new object[] { 4000000000UL, Day.AddHours(8).AddMilliseconds(250), 17, 5, 2 },
                         new object[] { read.iCardCode, read.dtEventReal, read.iEventType, read.IdEmpNum, read.IdPanel });
            Assert.Equal("User 5", EventDB.Instance.GetEvent(first.ID).tFullName);
        }

        [Fact]
        public void EventsAreSelectedByPeriodAndKind()
        {
            var access = Ev(eEventCategory.Access_Denied, Day.AddHours(9), 1);
            var alarm = Ev(eEventCategory.AlarmEntry, Day.AddHours(10));
            var handled = Ev(eEventCategory.Relay_In_Alarm, Day.AddHours(11));
            EventDB.Instance.UpdateEventAlarm(handled);
            var camera = Ev(EventType.evMotionDetected, Day.AddHours(12), 0, 0);
            var door = Ev(eEventCategory.Local_Open, Day.AddHours(13));
            Ev(eEventCategory.Access_Granted, Day.AddDays(1), 1);
            DateTime from = Day, to = Day.AddHours(23);

            Assert.Equal(new[] { access.ID }, Ids(EventDB.Instance.GetEventsAccess(from, to)));
            Assert.Equal(new[] { alarm.ID }, Ids(EventDB.Instance.GetEventsAlarms(from, to)));
            Assert.Equal(new[] { handled.ID }, Ids(EventDB.Instance.GetEventsArchive(from, to)));
            Assert.Equal(new[] { camera.ID }, Ids(EventDB.Instance.GetEventsCameras(from, to)));
            Assert.Equal(new[] { access.ID, alarm.ID, handled.ID, camera.ID, door.ID }, Ids(EventDB.Instance.GetEventsAll(from, to)));
        }

        [Fact]
        public void AccessEventsOfAUser()
        {
            var a = Ev(eEventCategory.Access_Granted, Day, 3);
            Ev(eEventCategory.Local_Open, Day.AddMinutes(1), 3);
            Ev(eEventCategory.Access_Granted, Day.AddMinutes(2), 4);
            var b = Ev(eEventCategory.Access_Denied_Card, Day.AddMinutes(3), 3);

            Assert.Equal(new[] { a.ID, b.ID }, Ids(EventDB.Instance.GetEventsAccessByUserID(3)));
        }

        [Fact]
        public void DateOfLastEventOfAPanelCountsItsOwnEventsOnly()
        {
            Assert.Equal(EventPanelInfo.UNKNOWN_DATE, EventDB.Instance.GetDateOfLastEvent(1));
            Ev(eEventCategory.Access_Granted, Day.AddHours(1));
            Ev(eEventCategory.Input_Fault, Day.AddHours(2));
            Ev(EventType.evRecordingStarted, Day.AddHours(5));
            Ev(eEventCategory.Access_Granted, Day.AddHours(9), panel: 2);

            Assert.Equal(Day.AddHours(2), EventDB.Instance.GetDateOfLastEvent(1));
        }

        [Fact]
        public void DeletingEventsBeforeADateOrAll()
        {
            Ev(eEventCategory.Access_Granted, Day);
            var kept = Ev(eEventCategory.Access_Granted, Day.AddDays(2));
            EventDB.Instance.DeleteEvent(true, Day.AddDays(1));
            Assert.Equal(new[] { kept.ID }, Ids(EventDB.Instance.GetEventsAll(DateTime.MinValue, DateTime.MaxValue)));

            EventDB.Instance.DeleteEvent(false, DateTime.MinValue);
            Assert.Equal(0, EventDB.Instance.GetEntityCount());
        }

        [Fact]
        public void DuplicateEventsAreCleared()
        {
            var first = Ev(eEventCategory.Access_Granted, Day, 1, 1, 1);
            Ev(eEventCategory.Access_Granted, Day, 1, 1, 1);
            var otherUser = Ev(eEventCategory.Access_Granted, Day, 2, 1, 1);
            var otherPanel = Ev(eEventCategory.Access_Granted, Day, 1, 2, 1);
            Ev(eEventCategory.Access_Granted, Day, 1, 1, 1);

            Assert.Equal(2, EventDB.Instance.ClearDuplicateEvents());
            Assert.Equal(new[] { first.ID, otherUser.ID, otherPanel.ID }, Ids(EventDB.Instance.GetEventsAll(Day, Day)));
        }

        [Fact]
        public void OperatorAcknowledgesAnAlarm()
        {
            var alarm = Ev(eEventCategory.AlarmEntry, Day);
            EventDB.Instance.UpdateEventAlarm(new EventPanelInfo { ID = alarm.ID, IdOperator = 4, tOperator = "Anna", tHandleDesc = "checked" });

            EventPanelInfo read = EventDB.Instance.GetEvent(alarm.ID);
            Assert.True(read.bHandled);
            Assert.Equal(new object[] { 4, "Anna", "checked" }, new object[] { read.IdOperator, read.tOperator, read.tHandleDesc });
            Assert.True(DateTime.Now - read.dtHandled < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void OnlyAlarmsAreAcknowledgedAsAlarms()
        {
            var access = Ev(eEventCategory.Access_Granted, Day);

            Assert.Throws<ArgumentException>(() => EventDB.Instance.UpdateEventAlarm(access));
            Assert.Throws<ArgumentException>(() => EventDB.Instance.UpdateEventAlarm(new EventPanelInfo { ID = 99 }));
            Assert.False(EventDB.Instance.GetEvent(access.ID).bHandled);
        }

        [Fact]
        public void OperatorAcknowledgesAnAntipassbackDenialOnly()
        {
            var antipass = Ev(eEventCategory.Access_Denied, Day, 1, sub: (int)eEventDetailsAccessDenied.Noacc_Antipas);
            var timezone = Ev(eEventCategory.Access_Denied, Day, 1, sub: (int)eEventDetailsAccessDenied.Noacc_Timezone);

            EventDB.Instance.UpdateEventAntipass(new EventPanelInfo { ID = antipass.ID, IdOperator = 2 });
            Assert.Throws<ArgumentException>(() => EventDB.Instance.UpdateEventAntipass(timezone));
            Assert.Equal(new[] { true, false }, new[] { EventDB.Instance.GetEvent(antipass.ID).bHandled, EventDB.Instance.GetEvent(timezone.ID).bHandled });
        }

        #endregion

        #region alarms, filters, messages, logons

        [Fact]
        public void AlarmKeepsTheLinkThatRaisedIt()
        {
            var alarm = Ev(eEventCategory.AlarmEntry, Day);
            AlarmInfo info = AlarmDB.Instance.GetAlarmsLinkHandler(
                new EventPanelInfo { ID = alarm.ID, LinksInfo = new LinksPanelInfo { ID = 6, bAlarm = true } }, "PC1");

            Assert.Equal(new object[] { alarm.ID, "PC1", 6, 6 }, new object[] { info.EventInfo.ID, info.tPCName, info.EventInfo.LinksInfo.ID, EventDB.Instance.GetEvent(alarm.ID).IdLink });
            Assert.Throws<ArgumentException>(() => AlarmDB.Instance.GetAlarmsLinkHandler(Ev(eEventCategory.Access_Granted, Day), ""));
        }

        [Fact]
        public void EventFiltersOfAPc()
        {
            EventFilterDB.Instance.InsertEventFilter(new EventFilterInfo { tPCName = "PC1", IdPanel = 1, iEventType = 20 });
            EventFilterDB.Instance.InsertEventFilter(new EventFilterInfo { tPCName = "PC1", IdPanel = 1, iEventType = 20 });
            EventFilterDB.Instance.InsertEventFilter(new EventFilterInfo { tPCName = "PC1", IdPanel = 2, iEventType = 20 });
            EventFilterDB.Instance.InsertEventFilter(new EventFilterInfo { tPCName = "PC2", IdPanel = 1, iEventType = 21 });

            Assert.Equal(new[] { 1, 2 }, EventFilterDB.Instance.GetEventFilters("PC1").Select(f => f.IdPanel).ToArray());
            EventFilterDB.Instance.DeleteEventFilter(1, "PC1");
            Assert.Equal(new[] { 2 }, EventFilterDB.Instance.GetEventFilters("PC1").Select(f => f.IdPanel).ToArray());
            Assert.Single(EventFilterDB.Instance.GetEventFilters("PC2"));
        }

        [Fact]
        public void SystemMessagesAreWrittenAndReadByDate()
        {
            MessagesDB.Instance.InsertMessage(new MessageInfo("Wrong code", "Wrong code", "Card", "Card", "1, 2", "1, 2", 0, "Server", 0, "AxTraxNG") { dtDate = Day });
            MessagesDB.Instance.InsertMessageForm("Edit", "Edit", "User", "User", "John", "John", 3, "Anna", 4, "PC1", "name", "name");
            MessagesDB.Instance.InsertMessageForm("Add", "Add", "Door", "Door", "Front", "Front", 1);
            MessagesDB.Instance.InsertMessageDownload(false, "Download", "Download", "Panel 1", 1);

            MessageInfo[] today = MessagesDB.Instance.GetSystemEventsByDate(DateTime.Today, DateTime.Now.AddMinutes(1));
            Assert.Equal(new[] { "Edit", "Add", "Download" }, today.Select(m => m.tAction).ToArray());
            Assert.Equal(new object[] { MessageInfo.eMessageTypes.FormMessage, "Anna", 4, "PC1", "name", 3 },
                         new object[] { today[0].eMessageType, today[0].tOperator, today[0].IdOperator, today[0].tLocation, today[0].tDetailsEng, today[0].IdPanel });
            Assert.Equal(new object[] { MessageInfo.eMessageTypes.DownloadMessage, false }, new object[] { today[2].eMessageType, today[2].bSuccess });
            Assert.Equal("Card", MessagesDB.Instance.GetSystemEventsByDate(Day, Day.AddDays(1)).Single().tEntity);

            MessagesDB.Instance.DeleteMessage(true, DateTime.Today);
            Assert.Equal(3, MessagesDB.Instance.GetEntityCount());
            MessagesDB.Instance.DeleteMessage(false, DateTime.MinValue);
            Assert.Equal(0, MessagesDB.Instance.GetEntityCount());
        }

        [Fact]
        public void ServerLogonIsKeptAlive()
        {
            var logon = new LogonServerInfo { LogonTime = Day, LastInLiveTime = Day };
            logon.ID = LogonServerDB.Instance.InsertLogonServer(logon);
            logon.LastInLiveTime = Day.AddMinutes(5);
            LogonServerDB.Instance.UpdateLogonServer(logon);

            Assert.Equal(Day.AddMinutes(5), LogonServerDB.Instance.GetEntityById<LogonServerInfo>(logon.ID).LastInLiveTime);
            Assert.Throws<ArgumentException>(() => LogonServerDB.Instance.UpdateLogonServer(new LogonServerInfo { ID = 9 }));
        }

        #endregion

        #region reports of the events and messages

        private static int[] Users(ReportInfo[] rows)
        {
            return rows.Select(r => r.IdEmpNum).ToArray();
        }

        [Fact]
        public void AccessReportByUsersEventsAndPeriod()
        {
            Ev(eEventCategory.Access_Granted, Day.AddHours(8), 1, reader: 3);
            Ev(eEventCategory.Access_Denied, Day.AddHours(9), 2, reader: 3);
            Ev(eEventCategory.Access_Granted, Day.AddHours(10), 3, reader: 3);
            Ev(eEventCategory.Local_Open, Day.AddHours(11), 1, reader: 3);
            Ev(eEventCategory.Access_Granted, Day.AddDays(3), 1, reader: 3);

            Assert.Equal(new[] { 1, 2 }, Users(ReportDB.Instance.GetAccessReport("1, 2", "", Day, Day.AddDays(1))));
            ReportInfo row = ReportDB.Instance.GetAccessReport("1,2", "20", Day, Day.AddDays(1)).Single();
            Assert.Equal(new object[] { 2, "User 2", 3, Day.AddHours(9) }, new object[] { row.IdEmpNum, row.tFullName, row.IdReader, row.dtDate });
            Assert.Throws<ArgumentException>(() => ReportDB.Instance.GetAccessReport("1,x", "", Day, Day));
        }

        [Fact]
        public void ReaderReportByReadersAndEvents()
        {
            Ev(eEventCategory.Access_Granted, Day.AddHours(8), 1, reader: 3);
            Ev(eEventCategory.Access_Denied, Day.AddHours(9), 2, reader: 4);
            Ev(eEventCategory.Access_Granted, Day.AddHours(10), 3, reader: 5);

            Assert.Equal(new[] { 1, 2 }, Users(ReportDB.Instance.GetReaderReport("3;4", null, Day, Day.AddDays(1))));
            Assert.Equal(new[] { 2 }, Users(ReportDB.Instance.GetReaderReport("3;4", "20,21", Day, Day.AddDays(1))));
        }

        [Fact]
        public void PanelsReportByPanelsAndEvents()
        {
            Ev(eEventCategory.Input_Fault, Day.AddHours(8), panel: 1);
            var b = Ev(eEventCategory.Local_Open, Day.AddHours(9), panel: 2);
            Ev(eEventCategory.Input_Fault, Day.AddHours(10), panel: 3);

            Assert.Equal(new[] { b.ID }, ReportDB.Instance.GetPanelsReport("1,2", "32", Day, Day.AddDays(1)).Select(r => r.ID).ToArray());
            Assert.Equal(3, ReportDB.Instance.GetPanelsReport("", "", Day, Day.AddDays(1)).Length);
        }

        [Fact]
        public void VisitorReportGrantedOrDenied()
        {
            Ev(eEventCategory.Access_Granted, Day.AddHours(8), 7);
            Ev(eEventCategory.Access_Denied_Card, Day.AddHours(9), 7);
            Ev(eEventCategory.Access_Granted, Day.AddHours(9), 8);

            Assert.Equal(new[] { 17 }, ReportDB.Instance.GetVisitorReport("7", 1, Day, Day.AddDays(1)).Select(r => r.iEventType).ToArray());
            Assert.Equal(new[] { 21 }, ReportDB.Instance.GetVisitorReport("7", 2, Day, Day.AddDays(1)).Select(r => r.iEventType).ToArray());
            Assert.Equal(2, ReportDB.Instance.GetVisitorReport("7", 0, Day, Day.AddDays(1)).Length);
        }

        [Fact]
        public void FingerprintReportByKindOfDenial()
        {
            Ev(eEventCategory.Access_Denied, Day.AddHours(1), 1, reader: 2, sub: (int)eEventDetailsAccessDenied.Fingerprint_Read_Failed);
            Ev(eEventCategory.Access_Denied, Day.AddHours(2), 2, reader: 2, sub: (int)eEventDetailsAccessDenied.Fingerprint_Verify_Failed);
            Ev(eEventCategory.Access_Denied, Day.AddHours(3), 3, reader: 2, sub: (int)eEventDetailsAccessDenied.Noacc_Timezone);
            Ev(eEventCategory.Access_Granted, Day.AddHours(4), 4, reader: 2);

            Assert.Equal(new[] { 2 }, Users(ReportDB.Instance.GetFingerprintReport("2", "0", "0", "0", "true", Day, Day.AddDays(1))));
            Assert.Equal(new[] { 1, 2 }, Users(ReportDB.Instance.GetFingerprintReport("2", "0", "0", "1", "1", Day, Day.AddDays(1))));
            Assert.Equal(new[] { 1, 2, 3 }, Users(ReportDB.Instance.GetFingerprintReport("2", "1", "0", "0", "0", Day, Day.AddDays(1))));
            Assert.Empty(ReportDB.Instance.GetFingerprintReport("2", "0", "", null, "0", Day, Day.AddDays(1)));
        }

        [Fact]
        public void AlarmAndAntipassbackHandlers()
        {
            var alarm = Ev(eEventCategory.AlarmEntry, Day.AddHours(1));
            var antipass = Ev(eEventCategory.Access_Denied, Day.AddHours(2), 1, sub: (int)eEventDetailsAccessDenied.Noacc_Antipas);
            var other = Ev(eEventCategory.Relay_In_Alarm, Day.AddHours(3));
            Ev(eEventCategory.AlarmEntry, Day.AddHours(4));
            EventDB.Instance.UpdateEventAlarm(new EventPanelInfo { ID = alarm.ID, IdOperator = 1, tOperator = "Anna", tHandleDesc = "ok" });
            EventDB.Instance.UpdateEventAntipass(new EventPanelInfo { ID = antipass.ID, IdOperator = 1 });
            EventDB.Instance.UpdateEventAlarm(new EventPanelInfo { ID = other.ID, IdOperator = 2 });

            ReportInfo[] rows = ReportDB.Instance.GetAlarmAndAntipassbackHandlerReport("1", "", Day, Day.AddDays(1));
            Assert.Equal(new[] { alarm.ID, antipass.ID }, rows.Select(r => r.ID).ToArray());
            Assert.Equal(new object[] { "Anna", "ok" }, new object[] { rows[0].tOperator, rows[0].tDetails });
            Assert.Equal(new[] { other.ID }, ReportDB.Instance.GetAlarmAndAntipassbackHandlerReport("", "40", Day, Day.AddDays(1)).Select(r => r.ID).ToArray());
        }

        [Fact]
        public void RollCallByReadersTakesEachUsersLastAccess()
        {
            DateTime now = DateTime.Now;
            Ev(eEventCategory.Access_Granted, now.AddHours(-5), 1, reader: 1);
            Ev(eEventCategory.Access_Granted, now.AddHours(-4), 1, reader: 2);
            Ev(eEventCategory.Access_Denied, now.AddHours(-1), 1, reader: 1);
            Ev(eEventCategory.Access_Granted, now.AddHours(-3), 2, reader: 1);
            Ev(eEventCategory.Access_Granted, now.AddHours(-1), 3, reader: 1);

            Assert.Equal(new[] { 2, 3 }, Users(ReportDB.Instance.GetReportRollCallReaders("1")));
            Assert.Equal(new[] { 3 }, Users(ReportDB.Instance.GetReportRollCallReadersByHours("1", 2)));
        }

        [Fact]
        public void LastKnownPositionOfEachUser()
        {
            Ev(eEventCategory.Access_Granted, Day.AddHours(1), 1, reader: 1);
            Ev(eEventCategory.Access_Granted, Day.AddHours(2), 1, reader: 2);
            Ev(eEventCategory.Access_Granted, Day.AddHours(1), 2, reader: 3);

            Assert.Equal(new[] { "1:2", "2:3" }, ReportDB.Instance.GetLastKnownPosition().Select(r => r.IdEmpNum + ":" + r.IdReader).ToArray());
        }

        [Fact]
        public void WhoHasBeenInToday()
        {
            DateTime today = DateTime.Today;
            Ev(eEventCategory.Access_Granted, today.AddDays(-1), 1);
            Ev(eEventCategory.Access_Granted, today.AddMinutes(1), 2);
            Ev(eEventCategory.Access_Granted_for_RT_PIN, today.AddMinutes(3), 2);
            Ev(eEventCategory.Access_Denied, today.AddMinutes(2), 3);

            ReportInfo row = ReportDB.Instance.GetWhoHasBeenInToday().Single();
            Assert.Equal(new object[] { 2, 2, today.AddMinutes(1), today.AddMinutes(3) }, new object[] { row.IdEmpNum, row.iCount, row.dtFirst, row.dtLast });
        }

        [Fact]
        public void AttendanceByDayWithAutomaticExitAndSummary()
        {
            Ev(eEventCategory.Access_Granted, Day.AddHours(8), 1, reader: 1);
            Ev(eEventCategory.Access_Granted, Day.AddHours(12), 1, reader: 2);
            Ev(eEventCategory.Access_Granted, Day.AddHours(17), 1, reader: 1);
            Ev(eEventCategory.Access_Granted, Day.AddDays(1).AddHours(9), 1, reader: 1);
            Ev(eEventCategory.Access_Granted, Day.AddDays(1).AddHours(15), 1, reader: 1);
            Ev(eEventCategory.Access_Granted, Day.AddDays(2).AddHours(16), 1, reader: 1);
            Ev(eEventCategory.Access_Granted, Day.AddHours(9), 2, reader: 1);
            DateTime start = Day.AddHours(8), end = Day.AddHours(17);

            ReportInfo[] rows = ReportDB.Instance.GetAttendance("1", "1", 0, "1,2,3", false, true, start, end, false, Day, Day.AddDays(7));
            Assert.Equal(new[] { Day, Day.AddDays(1), Day.AddDays(2) }, rows.Select(r => r.dtDate).ToArray());
            Assert.Equal(new[] { 9.0, 6.0, 0.0 }, rows.Select(r => r.tsTotal.TotalHours).ToArray());
            Assert.Equal(new[] { Day.AddHours(8), Day.AddDays(1).AddHours(9), default(DateTime) }, rows.Select(r => r.dtFirst).ToArray());

            rows = ReportDB.Instance.GetAttendance("1", "", 0, "", true, true, start, end, false, Day, Day.AddDays(7));
            Assert.Equal(new[] { 9.0, 6.0, 8.0 }, rows.Select(r => r.tsTotal.TotalHours).ToArray());
            Assert.Equal(new[] { 2 }, ReportDB.Instance.GetAttendance("", "", 0, "2", false, false, start, end, false, Day, Day.AddDays(7)).Select(r => r.iCount).ToArray());

            ReportInfo sum = ReportDB.Instance.GetAttendance("1", "1", 1, "", false, true, start, end, false, Day, Day.AddDays(7)).Single();
            Assert.Equal(new object[] { 3, 15.0 }, new object[] { sum.iCount, sum.tsTotal.TotalHours });
        }

        [Fact]
        public void AttendanceOverNight()
        {
            Ev(eEventCategory.Access_Granted, Day.AddHours(21).AddMinutes(50), 1);
            Ev(eEventCategory.Access_Granted, Day.AddDays(1).AddHours(6).AddMinutes(10), 1);
            DateTime start = Day.AddHours(22), end = Day.AddHours(6);

            ReportInfo row = ReportDB.Instance.GetAttendance("1", "", 0, "", false, false, start, end, true, Day, Day.AddDays(2)).Single();
            Assert.Equal(new object[] { Day, 8 * 60 + 20.0 }, new object[] { row.dtDate, row.tsTotal.TotalMinutes });
            Assert.Equal(2, ReportDB.Instance.GetAttendance("1", "", 0, "", false, false, start, end, false, Day, Day.AddDays(2)).Length);
        }

        [Fact]
        public void OperatorsAndSystemReportsOfTheMessages()
        {
            MessagesDB.Instance.InsertMessage(new MessageInfo { tAction = "Edit", IdOperator = 1, tOperator = "Anna", dtDate = Day.AddHours(1), eMessageType = MessageInfo.eMessageTypes.FormMessage });
            MessagesDB.Instance.InsertMessage(new MessageInfo { tAction = "Delete", IdOperator = 2, dtDate = Day.AddHours(2), eMessageType = MessageInfo.eMessageTypes.FormMessage });
            MessagesDB.Instance.InsertMessage(new MessageInfo { tAction = "Login", IdOperator = 1, dtDate = Day.AddHours(3), eMessageType = MessageInfo.eMessageTypes.SystemMessage });
            MessagesDB.Instance.InsertMessage(new MessageInfo { tAction = "Late", IdOperator = 1, dtDate = Day.AddDays(2) });

            Assert.Equal(new[] { "Edit", "Login" }, ReportDB.Instance.GetOperatorsReport("1", "", Day, Day.AddDays(1)).Select(r => r.tAction).ToArray());
            Assert.Equal(new[] { "Edit" }, ReportDB.Instance.GetOperatorsReport("1", "3", Day, Day.AddDays(1)).Select(r => r.tAction).ToArray());
            Assert.Equal(new[] { "Edit", "Delete", "Login" }, ReportDB.Instance.GetSystemReport(Day, Day.AddDays(1)).Select(r => r.tAction).ToArray());
        }

        #endregion

        #region saved and defined reports

        [Fact]
        public void SavedReportRows()
        {
            int id = ReportDB.Instance.InsertReport(new ReportInfo { tDesc = "Monthly", tsTotal = TimeSpan.FromHours(3), iCardCode = 12 });
            ReportInfo read = ReportDB.Instance.GetReportById(id);
            read.tDesc = "Weekly";
            ReportDB.Instance.UpdateReport(read);

            Assert.Equal(new object[] { "Weekly", TimeSpan.FromHours(3), 12UL }, new object[] { ReportDB.Instance.GetReportById(id).tDesc, read.tsTotal, read.iCardCode });
            Assert.Equal(2, ReportDB.Instance.GetFreeID());
            ReportDB.Instance.DeleteReport(id);
            Assert.Equal(0, ReportDB.Instance.GetReportById(id).ID);
            Assert.Throws<ArgumentException>(() => ReportDB.Instance.UpdateReport(read));
        }

        [Fact]
        public void DefinedReportsAreSavedListedAndDeleted()
        {
            Guid a = ReportDB.Instance.InsertDefineReportObj("Access", "c:\\r", "PC1", "Access", "<obj/>", 1, 2, null);
            Guid b = ReportDB.Instance.InsertDefineReportObj("Late", "", "PC1", "Attendance", "<obj/>", 1, 1,
                                                             new ReportAutoInfo { ePeriod = eReportAutoPeriod.Daily, dtStart = Day });
            ReportDB.Instance.InsertDefineReportObj("Panels", "", "PC2", "Panels", "", 2, 1, null);

            ReportObject[] ones = ReportDB.Instance.GetArchReports(1);
            Assert.Equal(new[] { b, a }, ones.Select(r => r.IdReport).ToArray());
            Assert.Equal(new object[] { eReportAutoPeriod.Daily, Day, true }, new object[] { ones[0].ReportAuto.ePeriod, ones[0].ReportAuto.dtNextTime, ones[1].ReportAuto == null });
            Assert.Equal(new[] { 2, 1, 0 }, ReportDB.Instance.GetArchReports(new[] { 1, 2, 3 }).Select(r => r.Length).ToArray());

            ReportDB.Instance.UpdateReportDescription(new ReportObject { IdReport = a, tDesc = "Access of May" });
            Assert.Equal(a, ReportDB.Instance.UpdateDefineReportObj(a, "Access of June", "", "PC1", "Access", "<x/>", 1, new ReportAutoInfo { ePeriod = eReportAutoPeriod.Weekly, dtStart = Day }));
            Assert.Equal(Guid.Empty, ReportDB.Instance.UpdateDefineReportObj(Guid.NewGuid(), "", "", "", "", "", 1, null));
            Assert.Throws<ArgumentException>(() => ReportDB.Instance.UpdateReportDescription(new ReportObject { IdReport = Guid.NewGuid() }));
            ReportObject changed = ReportDB.Instance.GetArchReports(1).Single(r => r.IdReport == a);
            Assert.Equal(new object[] { "Access of June", "<x/>", eReportAutoPeriod.Weekly }, new object[] { changed.tDesc, changed.tObj, changed.ReportAuto.ePeriod });

            ReportDB.Instance.DeleteDefineReportObj(b);
            Assert.Equal(new[] { a }, ReportDB.Instance.GetArchReports(1).Select(r => r.IdReport).ToArray());
            System.Data.DataTable t = ReportDB.Instance.GetReportsDS().Tables["Reports"];
            Assert.Equal(new object[] { 2, a.ToString(), 1L }, new object[] { t.Rows.Count, t.Rows[0]["IdReport"], t.Rows[0]["bEnabled"] });
            Assert.Equal(1, ReportAutoDB.Instance.GetEntityCount());
        }

        [Fact]
        public void NextAutomaticReportAndItsNextTime()
        {
            Assert.Null(ReportAutoDB.Instance.GetNextReportAuto());
            DateTime start = DateTime.Now.AddDays(-2).AddMinutes(-1);
            start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerSecond));
            Guid daily = ReportDB.Instance.InsertDefineReportObj("Daily", "", "PC1", "Access", "", 1, 1,
                                                                 new ReportAutoInfo { ePeriod = eReportAutoPeriod.Daily, dtStart = start });
            Guid once = ReportDB.Instance.InsertDefineReportObj("Once", "", "PC1", "Access", "", 1, 2,
                                                                new ReportAutoInfo { ePeriod = eReportAutoPeriod.Once, dtStart = start.AddHours(1) });
            ReportDB.Instance.InsertDefineReportObj("Later", "", "PC1", "Access", "", 1, 3,
                                                    new ReportAutoInfo { ePeriod = eReportAutoPeriod.Daily, dtStart = DateTime.Now.AddHours(1) });
            ReportDB.Instance.InsertDefineReportObj("Off", "", "PC1", "Access", "", 1, 4,
                                                    new ReportAutoInfo { ePeriod = eReportAutoPeriod.Daily, dtStart = start.AddDays(-1), bEnabled = false });

            ReportObject next = ReportAutoDB.Instance.GetNextReportAuto();
            Assert.Equal(new object[] { daily, "Daily" }, new object[] { next.IdReport, next.tDesc });
            ReportAutoDB.Instance.UpdateReportAutoToNextTime(daily);
            Assert.Equal(start.AddDays(3), ReportDB.Instance.GetArchReports(1).Single(r => r.IdReport == daily).ReportAuto.dtNextTime);

            Assert.Equal(once, ReportAutoDB.Instance.GetNextReportAuto().IdReport);
            ReportAutoDB.Instance.UpdateReportAutoToNextTime(once);
            Assert.Null(ReportAutoDB.Instance.GetNextReportAuto());
            Assert.Throws<ArgumentException>(() => ReportAutoDB.Instance.UpdateReportAutoToNextTime(Guid.NewGuid()));
        }

        #endregion
    }
}
