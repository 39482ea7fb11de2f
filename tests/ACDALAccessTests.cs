using System;
using System.Data;
using System.Linq;
using System.Reflection;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>The access-rule tables of the data layer, each test on a new database.</summary>
    [Collection("database")]
    public sealed class ACDALAccessTests : IDisposable
    {
        private readonly TestDatabase db = new TestDatabase();

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>Runs SQL on the test database (for the other areas' tables the access rules read).</summary>
        private void Sql(string sql)
        {
            Type conType = typeof(BaseDB).GetMethod("Command", BindingFlags.NonPublic | BindingFlags.Static).GetParameters()[0].ParameterType;
            using (var con = (IDbConnection)Activator.CreateInstance(conType, db.ConnectionString))
            {
                con.Open();
                using (IDbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Readers 11, 12 on panel 1 (hardware 5, network 3) and 21 on panel 2 (hardware 6, network 4).</summary>
        private void ReadersAndPanels()
        {
            Sql("CREATE TABLE IF NOT EXISTS Reader (ID INTEGER PRIMARY KEY, tDesc TEXT, IdPanel INTEGER, wReader INTEGER);" +
                "CREATE TABLE IF NOT EXISTS Panels (ID INTEGER PRIMARY KEY, tDesc TEXT, IdHardware INTEGER, IdNetwork INTEGER);" +
                "INSERT INTO Reader (ID, tDesc, IdPanel, wReader) VALUES (11, 'R11', 1, 1), (12, 'R12', 1, 2), (21, 'R21', 2, 1);" +
                "INSERT INTO Panels (ID, tDesc, IdHardware, IdNetwork) VALUES (1, 'P1', 5, 3), (2, 'P2', 6, 4);");
        }

        private static AccAreaReaderInfo AreaReader(int reader, int panel, bool exit)
        {
            return new AccAreaReaderInfo { IdReader = reader, IdPanel = panel, bExit = exit };
        }

        [Fact]
        public void AccessGroupDeletedWithItsReaderTimeZones()
        {
            int grp = AccGrpDB.Instance.InsertAccGrp(new AccGrpInfo { tDesc = "Staff" });
            AccReaderTZDB.Instance.InsertAccReaderTZ(new AccReaderTZInfo { IdAccGrp = grp, IdReader = 11, IdTimeZone = 2 });

            Assert.Equal("Staff", AccGrpDB.Instance.GetAccessGrpById(grp).tDesc);
            Assert.Equal(1, AccGrpDB.Instance.GetAccessGrpDS().Tables[0].Rows.Count);
            AccGrpDB.Instance.DeleteAccGrp(grp);
            Assert.Empty(AccGrpDB.Instance.GetAccessGrp());
            Assert.Empty(AccReaderTZDB.Instance.GetReadresTZByAcc(grp));
        }

        [Fact]
        public void ReaderTimeZoneOfAccessGroupIsZeroWhenNeverOrNone()
        {
            AccReaderTZDB.Instance.InsertMassAccReaderTZ(new[]
            {
                new AccReaderTZInfo { IdAccGrp = 1, IdReader = 11, IdTimeZone = 5 },
                new AccReaderTZInfo { IdAccGrp = 1, IdReader = 12, IdTimeZone = TimezonesDB.NeverID },
                new AccReaderTZInfo { IdAccGrp = 2, IdReader = 11, IdTimeZone = 7 },
            });

            Assert.Equal(5, AccReaderTZDB.Instance.GetReadresTZNumByAccessGroupReader(1, 11));
            Assert.Equal(0, AccReaderTZDB.Instance.GetReadresTZNumByAccessGroupReader(1, 12));
            Assert.Equal(0, AccReaderTZDB.Instance.GetReadresTZNumByAccessGroupReader(1, 13));
            Assert.Equal(new[] { 11 }, AccReaderTZDB.Instance.GetAccReadresNotNeverByAccTZ(1).Select(r => r.IdReader));

            // a group has one time zone per reader: inserting the pair again replaces it
            AccReaderTZDB.Instance.InsertAccReaderTZ(new AccReaderTZInfo { IdAccGrp = 1, IdReader = 11, IdTimeZone = TimezonesDB.NeverID });
            Assert.Equal(0, AccReaderTZDB.Instance.GetReadresTZNumByAccessGroupReader(1, 11));
            Assert.Equal(3, AccReaderTZDB.Instance.GetAccReaderTZ().Length);
        }

        [Fact]
        public void TimeZoneKeepsItsDaysInOrder()
        {
            var d = new DateTime(2000, 1, 1);
            var tz = new TimezoneInfo { tDesc = "Work" };
            tz.arrDays.Add(new TimezoneDayInfo { eDay = 3, tStart = d.AddHours(8), tEnd = d.AddHours(17) });
            tz.arrDays.Add(new TimezoneDayInfo { eDay = 1, tStart = d.AddHours(13), tEnd = d.AddHours(18) });
            tz.arrDays.Add(new TimezoneDayInfo { eDay = 1, tStart = d.AddHours(8), tEnd = d.AddHours(12) });
            int id = TimezonesDB.Instance.InsertTimezone(tz);

            TimezoneInfo got = TimezonesDB.Instance.GetTimezoneById(id);
            Assert.Equal(new[] { "1 08", "1 13", "3 08" }, got.arrDays.Select(x => x.eDay + " " + x.tStart.ToString("HH")));
            Assert.Equal(17, got.arrDays[2].tEnd.Hour);

            got.arrDays.RemoveAt(0);
            TimezonesDB.Instance.UpdateTimezone(got);
            Assert.Equal(2, TimezonesDB.Instance.GetTimezones().Single().arrDays.Count);

            TimezonesDB.Instance.DeleteTimezone(id);
            Assert.False(TimezonesDB.Instance.CheckTimeZone(id));
            TimezoneInfo none = TimezonesDB.Instance.GetTimezoneById(id);
            Assert.Equal(0, none.ID);
            Assert.Empty(none.arrDays);
        }

        [Fact]
        public void EnabledHolidaysAreYearlyOrToCome()
        {
            HolidayDB.Instance.InsertHoliday(new HolidayInfo { tDesc = "past", dtDate = DateTime.Today.AddDays(-1) });
            HolidayDB.Instance.InsertHoliday(new HolidayInfo { tDesc = "yearly", dtDate = new DateTime(2001, 1, 1), bEvery = true });
            HolidayDB.Instance.InsertHolidayObj(new[]
            {
                new AxTraxHoliday { tDesc = "next", dtDate = DateTime.Today.AddDays(1) },
                new AxTraxHoliday { tDesc = "again", dtDate = new DateTime(2001, 1, 1), bEvery = true },
            });

            Assert.Equal(3, HolidayDB.Instance.GetHolidays().Length);
            Assert.Equal(new[] { "yearly", "next" }, HolidayDB.Instance.GetHolidaysEnabled().Select(h => h.tDesc));
        }

        [Fact]
        public void AreaTreeKeepsLevelsAndTheAreasOfAReader()
        {
            int root = AccAreaDB.Instance.InsertAccessArea(new AccAreaInfo { tDesc = "Site", AreaReaders = new[] { AreaReader(11, 1, false) } });
            int hall = AccAreaDB.Instance.InsertAccessArea(new AccAreaInfo { tDesc = "Hall", IdParent = root });
            int room = AccAreaDB.Instance.InsertAccessArea(new AccAreaInfo
            {
                tDesc = "Room", IdParent = hall, AreaReaders = new[] { AreaReader(12, 1, false), AreaReader(11, 1, true) }
            });

            Assert.Equal(new[] { 1, 2 }, AccAreaDB.Instance.GetAccessAreaReqursiveByParentID(root).Select(a => a.iLevel));
            Assert.Equal(new[] { true }, AccAreaReaderDB.Instance.GetAreaReaderByAreaReader(room, 11).Select(r => r.bExit));
            Assert.Empty(AccAreaReaderDB.Instance.GetAreaReaderByAreaReader(hall, 11));
            Assert.Equal(3, AccAreaReaderDB.Instance.GetAreaReaderReqursiveByAreaID(root).Length);
            Assert.Equal(new[] { 12 }, AccAreaDB.Instance.GetAccessAreaByID(room).AreaReaders.Where(r => !r.bExit).Select(r => r.IdReader));

            // moving the hall to the top renumbers its subtree; it can't go under its own room
            AccAreaInfo h = AccAreaDB.Instance.GetAccessAreaByID(hall);
            h.IdParent = 0;
            AccAreaDB.Instance.UpdateAccessArea(h, false);
            Assert.Equal(1, AccAreaDB.Instance.GetAccessAreaByID(room).iLevel);
            h.IdParent = room;
            Assert.Throws<InvalidOperationException>(() => AccAreaDB.Instance.UpdateAccessArea(h, false));

            AccAreaDB.Instance.DeleteAccessArea(hall);
            Assert.Equal(new[] { root }, AccAreaDB.Instance.GetAccessArea().Select(a => a.ID));
            Assert.Single(AccAreaReaderDB.Instance.GetAreaReader());
        }

        [Fact]
        public void AvailableReadersOfALevelLeaveOutThoseTaken()
        {
            ReadersAndPanels();
            int a = AccAreaDB.Instance.InsertAccessArea(new AccAreaInfo { AreaReaders = new[] { AreaReader(11, 1, false) } });
            int b = AccAreaDB.Instance.InsertAccessArea(new AccAreaInfo());
            AccAreaReaderDB.Instance.InsertAreaReaders(new[] { AreaReader(12, 1, true) }, b);

            AccAreaReaderInfo[][] avail = AccAreaReaderDB.Instance.GetAvailableEnterAndExitByLevel(0, b);
            Assert.Equal(new[] { 21 }, avail[0].Select(r => r.IdReader));
            Assert.Equal(new[] { 11, 21 }, avail[1].Select(r => r.IdReader));
            Assert.Equal(new[] { 11 }, AccAreaReaderDB.Instance.GetEnterAndExitByLevel(0, b)[0].Select(r => r.IdReader));
            Assert.Equal(new[] { 12 }, AccAreaReaderDB.Instance.GetSelectedExitByAreaId(b).Select(r => r.IdReader));
            Assert.True(AccAreaReaderDB.Instance.IsMoveToAvaiable(AccAreaReaderDB.Instance.GetSelectedEnterByAreaId(a)[0]));
        }

        [Fact]
        public void CarParkCountersPerUserGroupStayWithinTheirMaximum()
        {
            int park = AccAreaDB.Instance.InsertAccessArea(new AccAreaInfo { IsParking = true, bCarParkingByGroup = true, tDescCarParking = "P" });
            var staff = new UserGroupCarParkingInfo { tDesc = "Staff", iAccessAreaId = park, iCarParkingMaxCount = 2 };
            var guests = new UserGroupCarParkingInfo { tDesc = "Guests", iAccessAreaId = park, iCarParkingMaxCount = 1 };
            Assert.Equal(1, UserGroupCarParkingDB.Instance.InsertUserGroupCarParking(staff));
            Assert.Equal(2, UserGroupCarParkingDB.Instance.InsertUserGroupCarParking(guests));

            staff.iCarParkingCurrCount = 5;
            UserGroupCarParkingDB.Instance.UpdateUserGroupCarParkingCounter(staff, true);
            guests.iCarParkingCurrCount = -1;
            UserGroupCarParkingDB.Instance.UpdateUserGroupCarParkingCounter(guests, true);
            Assert.Equal(new[] { 2, 0 }, AccAreaDB.Instance.GetAccessAreaByID(park).UserGroupCarParkings.Select(g => g.iCarParkingCurrCount));

            staff.iCarParkingMaxCount = 1;
            UserGroupCarParkingDB.Instance.UpdateUserGroupCarParkingMaxCounter(staff);
            Assert.Equal(1, UserGroupCarParkingDB.Instance.GetUserGroupCarParkingById(staff.ID).iCarParkingCurrCount);

            // editing a group keeps its counters; a deleted group's number is taken again
            staff.tDesc = "Crew";
            staff.iCarParkingCurrCount = 0;
            UserGroupCarParkingDB.Instance.UpdateUserGroupCarParking(staff);
            Assert.Equal(1, UserGroupCarParkingDB.Instance.GetUserGroupCarParkingById(staff.ID).iCarParkingCurrCount);
            UserGroupCarParkingDB.Instance.DeleteUserGroupCarParkingById(staff.ID);
            Assert.Equal(1, UserGroupCarParkingDB.Instance.InsertUserGroupCarParking(new UserGroupCarParkingInfo { iAccessAreaId = park }));
            Assert.Equal(2, UserGroupCarParkingDB.Instance.GetUserGroupCarParkingNum());
        }

        [Fact]
        public void CarParkAreaCounterStaysWithinItsMaximum()
        {
            var park = new AccAreaInfo { IsParking = true, iCarParkingMaxCounter = 3 };
            AccAreaDB.Instance.InsertAccessArea(park);
            park.iCarParkingCurrCounter = 9;
            AccAreaDB.Instance.UpdateAccessAreaCounter(park, true);
            park.iCarParkingMaxCounter = 2;
            AccAreaDB.Instance.UpdateAccessAreaMaxCounter(park);

            Assert.Equal(2, AccAreaDB.Instance.GetCarParkingAccessAreas().Single().iCarParkingCurrCounter);
            Assert.True(AccAreaDB.Instance.GetAccessAreaCarParkingExist());
            Assert.True(AccAreaDB.Instance.IsOccupiedByGlobalApOrCarParking(park.ID));
        }

        [Fact]
        public void GlobalAntiPassbackTakesOneFreeArea()
        {
            int area = AccAreaDB.Instance.InsertAccessArea(new AccAreaInfo { tDesc = "Site" });
            int park = AccAreaDB.Instance.InsertAccessArea(new AccAreaInfo { tDesc = "Park", IsParking = true });
            Assert.Equal(new[] { area }, GlobalApDB.Instance.GetAvailbleAccessArea().Select(a => a.ID));

            int gap = GlobalApDB.Instance.InsertGlobalAp(new GlobalApInfo { IdAccessArea = area, bSoft = true });
            Assert.True(GlobalApDB.Instance.GetGlobalApByID(gap).bSoft);
            Assert.Empty(GlobalApDB.Instance.GetAvailbleAccessArea());
            Assert.True(AccAreaDB.Instance.IsOccupiedByGlobalApOrCarParking(area));
            Assert.Throws<InvalidOperationException>(() => GlobalApDB.Instance.InsertGlobalAp(new GlobalApInfo { IdAccessArea = area }));
            Assert.Throws<InvalidOperationException>(() => GlobalApDB.Instance.InsertGlobalAp(new GlobalApInfo { IdAccessArea = park }));
        }

        [Fact]
        public void GlobalAntiPassbackTellsTheOtherPanelsOfTheArea()
        {
            ReadersAndPanels();
            int area = AccAreaDB.Instance.InsertAccessArea(new AccAreaInfo
            {
                AreaReaders = new[] { AreaReader(11, 1, false), AreaReader(12, 1, true), AreaReader(21, 2, false) }
            });
            GlobalApDB.Instance.InsertGlobalAp(new GlobalApInfo { IdAccessArea = area, bSoft = true, IdTimeZone = 2 });
            SlotDB.Instance.InsertSlotUser(new SlotInfo { IdPanel = 2, IdUser = 7, iSlot = 40 });

            GlobalAntipReaderInfo[] cmd = GlobalAntipReaderDB.Instance.GetReadersForCommand(1);
            Assert.Equal(new[] { 11, 12 }, cmd.Select(r => r.ID));
            Assert.All(cmd, r => Assert.True(r.bSoft && r.IdTimeZone == 2));

            GlobalAntipUserSlotInfo entered = GlobalAntipReaderDB.Instance.CheckGlobalAnitpassback(11, 7).Single();
            Assert.Equal(new[] { 40, 1, 2, 4, 6 }, new[] { entered.UserSlot, entered.ReaderNum, entered.Blocked, entered.NetworkId, entered.PanelIdHardware });
            Assert.Equal(1, GlobalAntipReaderDB.Instance.CheckGlobalAnitpassback(12, 7).Single().Blocked);
            Assert.Empty(GlobalAntipReaderDB.Instance.CheckGlobalAnitpassback(11, 8));
        }

        [Fact]
        public void SlotsTakeTheLowestFreeOneOfTheirPanel()
        {
            SlotDB s = SlotDB.Instance;
            Assert.True(s.InsertSlotUser(new SlotInfo { IdPanel = 1, IdUser = 100 }));
            Assert.True(s.InsertSlotUser(new SlotInfo { IdPanel = 1, IdUser = 101, iSlot = 3 }));
            Assert.True(s.InsertSlotUser(new SlotInfo { IdPanel = 2, IdUser = 101 }));
            Assert.True(s.InsertSlotCard(new SlotInfo { IdPanel = 1, IdCard = 500, IdUser = 100 }));
            var next = new SlotInfo { IdPanel = 1, IdUser = 102 };
            Assert.True(s.InsertSlotUser(next));

            Assert.Equal(2, next.iSlot);
            Assert.Equal(1, s.GetSlotUserById(101, 2));
            Assert.Equal(1, s.GetSlotCardById(500, 1));
            Assert.Equal(101, s.GetUserIdBySlot(3, 1));
            Assert.Equal(500, s.GetCardIdBySlot(1, 1));

            s.DeleteSlotUser(new SlotInfo { IdPanel = 1, IdUser = 100 });
            Assert.True(s.InsertSlotUser(new SlotInfo { IdPanel = 1, IdUser = 103 }));
            Assert.Equal(1, s.GetSlotUserById(103, 1));
        }

        [Fact]
        public void SlotRefusedWhenTakenTwiceOrOutOfRange()
        {
            SlotDB s = SlotDB.Instance;
            Assert.True(s.InsertSlotUser(new SlotInfo { IdPanel = 1, IdUser = 100, iSlot = 5 }));
            Assert.False(s.InsertSlotUser(new SlotInfo { IdPanel = 1, IdUser = 101, iSlot = 5 }));
            Assert.False(s.InsertSlotUser(new SlotInfo { IdPanel = 1, IdUser = 100 }));
            Assert.False(s.InsertSlotUser(new SlotInfo { IdPanel = 1, IdUser = 102, iSlot = SlotDB.MaxSlot + 1 }));
            Assert.False(s.InsertSlotCard(new SlotInfo { IdPanel = 1, IdUser = 100 }));

            SlotInfo other = new SlotInfo { IdPanel = 1, IdUser = 103 };
            Assert.True(s.InsertSlotUser(other));
            other.iSlot = 5;
            Assert.False(s.UpdateSlotUser(other));
            other.iSlot = 9;
            Assert.True(s.UpdateSlotUser(other));
            Assert.Equal(new[] { 5, 9 }, s.GetSlotUsers().Select(x => x.iSlot));
            Assert.Equal(0, s.GetUserIdBySlot(1, 1));

            // slots of a panel that is gone are freed
            Sql("CREATE TABLE IF NOT EXISTS Panels (ID INTEGER PRIMARY KEY, tDesc TEXT); INSERT INTO Panels (ID) VALUES (2);");
            s.UpdateAllSlots();
            Assert.Empty(s.GetSlotUsers());
        }

        [Fact]
        public void ReaderAccessByReaderAndPc()
        {
            ReaderAccessDB.Instance.InsertReaderAccess(new ReaderAccessInfo { IdReader = 11, tPcName = "Desk1" });
            ReaderAccessDB.Instance.InsertReaderAccess(new ReaderAccessInfo { IdReader = 12, tPcName = "Desk1" });

            Assert.Equal(12, ReaderAccessDB.Instance.GetReaderAccessByReaderAndPcName(12, "DESK1").IdReader);
            Assert.Equal(2, ReaderAccessDB.Instance.GetReaderAccessByPcName("desk1").Length);
            ReaderAccessDB.Instance.DeleteReaderAccessByReader(11);
            Assert.Empty(ReaderAccessDB.Instance.GetReaderAccessByReader(11));
            Assert.Equal(0, ReaderAccessDB.Instance.GetReaderAccessByReaderAndPcName(11, "Desk1").ID);
        }

        [Fact]
        public void DoorWarningByDoorAndPc()
        {
            int id = DoorWarningDB.Instance.InsertDoorWarning(new DoorWarningInfo { IdDoor = 3, tPcName = "Guard", bPopupEnabled = true });
            DoorWarningDB.Instance.InsertDoorWarning(new DoorWarningInfo { IdDoor = 3, tPcName = "Office" });

            Assert.Equal(id, DoorWarningDB.Instance.GetDoorWarningByDoorAndPC(3, "guard").ID);
            Assert.Equal(new[] { true, false }, DoorWarningDB.Instance.GetDoorWarningByDoor(3).Select(w => w.bPopupEnabled));
            DoorWarningDB.Instance.DeleteDoorWarningByDoor(3);
            Assert.Empty(DoorWarningDB.Instance.GetDoorWarning());
        }

        [Fact]
        public void ReaderFormatKeepsItsBitsAndRules()
        {
            var f = new ReaderFormatInfo
            {
                tDesc = "W26", wNumberOfBytes = 4, bFasility = true, iMaxFasility = 255, iMaxCardID = 65535,
                Formats = new[] { new ReaderFormatRuleInfo { tDesc = "EFFFFFFFF" }, new ReaderFormatRuleInfo { tDesc = "CCCCCCCCCCCCCCCCO" } },
                Rules = new[] { new ReaderRuleDataInfo { wByte = new byte[] { 1, 2, 3 } } },
            };
            int id = ReaderFormatDB.Instance.InsertReaderFormat(f);

            ReaderFormatInfo got = ReaderFormatDB.Instance.GetReaderFormats().Single();
            Assert.Equal(65535UL, got.iMaxCardID);
            Assert.Equal("EFFFFFFFFCCCCCCCCCCCCCCCCO", string.Concat(got.Formats.Select(x => x.tDesc)));
            Assert.Equal(new byte[] { 1, 2, 3 }, ReaderRuleDataDB.Instance.GetReaderRuleByFormatRuleId(id).Single().wByte);

            ReaderFormatRulesDB.Instance.DeleteReaderFormatRule(got.Formats[0].ID);
            Assert.Single(ReaderFormatRulesDB.Instance.GetReaderFormatRuleByReaderFormatId(id));
            ReaderFormatDB.Instance.DeleteReaderFormat(id);
            Assert.Empty(ReaderRuleDataDB.Instance.GetReaderRules());
            Assert.Equal(0, ReaderFormatDB.Instance.GetReaderFormatByID(id).ID);
        }

        [Fact]
        public void ExtraActionHasOneRowPerAction()
        {
            ExtraActionInfo act = ExtraActionDB.Instance.GetExtraAction(eExtraAction.export_visitors);
            Assert.Equal(0, act.ID);
            Assert.Equal(eExtraAction.export_visitors, act.eAction);

            act.tPath = "/tmp/v.csv";
            ExtraActionDB.Instance.UpdateExtraAction(act);
            act.iPeriodDays = 7;
            ExtraActionDB.Instance.UpdateExtraAction(act);

            ExtraActionInfo got = ExtraActionDB.Instance.GetExtraActions().Single();
            Assert.Equal(new object[] { "/tmp/v.csv", 7 }, new object[] { got.tPath, got.iPeriodDays });
        }
    }
}
