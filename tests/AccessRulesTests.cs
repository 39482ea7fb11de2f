/*
 * Tests the DB singleton's access-rule, slot, area and car-park methods on a fresh database. Each
 * test builds rows with the Insert calls, reads them back through the getters, and asserts on the
 * returned IDs, slots, levels and counters. Many asserts depend on numbers handed out in order
 * from an empty database, such as the third time zone getting 3 or the first slot on a panel being
 * 1. Deleted rows are checked through getters that are expected to return an object with ID 0 or
 * an empty array rather than null. The helpers Panel, Readers, AreaReader and Zone build the
 * fixtures that the tests share.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>Access rules through DB's remote interfaces, each test on a new database started as the server does.</summary>
    [Collection("database")]
    public sealed class AccessRulesTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own
        /// TestDatabase, and Dispose releases it afterwards.
        /// </summary>
        private readonly TestDatabase db = new TestDatabase(true);

        /// <summary>
        /// Every call goes through the one DB.Instance. Tests in the "database" collection are
        /// therefore not run in parallel with each other.
        /// </summary>
        private static DB Db => DB.Instance;

        /// <summary>
        /// xUnit calls this after each test, because the class implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>A panel of the hardware area (network <paramref name="net"/>, address <paramref name="hardware"/>) with two readers and a door.</summary>
        private static BasePanelInfo Panel(int hardware, int net = 1) =>
            Db.InsertPanel(new BasePanelInfo { IdNetwork = net, IdHardware = hardware, tDesc = "P" + hardware }, new bool[1], new bool[2], null);

        /// <summary>
        /// The tests index r[0] and r[1] as the panel's two readers, so they depend on the order in
        /// which GetReadersByPanel returns them.
        /// </summary>
        private static ReaderInfo[] Readers(BasePanelInfo panel) => Db.GetReadersByPanel(panel.ID);

        /// <summary>
        /// Copies the reader's panel ID along with its ID. IdAccessArea is left 0, so a test that
        /// needs the area sets it by hand. bExit true makes the reader leave the area instead of
        /// entering it.
        /// </summary>
        private static AccAreaReaderInfo AreaReader(ReaderInfo reader, bool exit) =>
            new AccAreaReaderInfo { IdReader = reader.ID, IdPanel = reader.IdPanel, bExit = exit };

        /// <summary>
        /// Gives each listed day number one interval from 08:00 to 17:00 on a fixed date. The
        /// asserts compare only the day number and the hours.
        /// </summary>
        private static TimezoneInfo Zone(string name, params int[] days)
        {
            var d = new DateTime(2000, 1, 1);
            var tz = new TimezoneInfo { tDesc = name };
            foreach (int day in days) tz.arrDays.Add(new TimezoneDayInfo { eDay = (short)day, tStart = d.AddHours(8), tEnd = d.AddHours(17) });
            return tz;
        }

        // ---- one test per job

        [Fact]
        public void AnAccessGroupPassesItsReadersInTheirTimeZones()
        {
            // This is hardware address 1 on network 1, with its two readers.
            ReaderInfo[] r = Readers(Panel(1));
            int work = Db.InsertTimezone(Zone("Work", 1, 2, 3, 4, 5));
            int grp = Db.InsertAccGrp(new AccGrpInfo { tDesc = "Staff" });
            // In one group, reader 0 follows Work and reader 1 follows the built-in Always zone.
            Db.InsertMassAccReaderTZ(new[]
            {
                new AccReaderTZInfo { IdAccGrp = grp, IdReader = r[0].ID, IdTimeZone = work },
                new AccReaderTZInfo { IdAccGrp = grp, IdReader = r[1].ID, IdTimeZone = TimezonesDB.AlwaysID },
            });

            Assert.Equal("Staff", Db.GetAccessGrpById(grp).tDesc);
            Assert.Equal(1, Db.GetAccessGrpDS().Tables[0].Rows.Count);
            // The rows come back in insertion order, with Work first and then Always.
            Assert.Equal(new[] { work, TimezonesDB.AlwaysID }, Db.GetReadresTZByAcc(grp).Select(x => x.IdTimeZone));
            // Filtering by group and time zone leaves only reader 0, the one on Work.
            Assert.Equal(new[] { r[0].ID }, Db.GetReadresTZByAccTZ(grp, work).Select(x => x.IdReader));
            AccReaderTZInfo row = Db.GetReadresTZByAllParam(grp, work, r[0].ID).Single();
            // Moving reader 0's row to Never excludes it from the not-Never lookup below, so only
            // reader 1 remains.
            row.IdTimeZone = TimezonesDB.NeverID;
            Db.UpdateAccReaderTZ(row);
            Assert.Equal(new[] { r[1].ID }, Db.GetAccReadresNotNeverByAccTZ(grp).Select(x => x.IdReader));

            // Deleting the group is expected to remove its reader/time-zone rows as well, which
            // leaves both tables empty.
            Db.DeleteAccGrp(grp);
            Assert.Empty(Db.GetAccessGrp());
            Assert.Empty(Db.GetAccReaderTZ());
        }

        [Fact]
        public void ATimeZoneKeepsItsIntervalsInDayOrderAndTakesTheLowestNumberAfterNeverAndAlways()
        {
            // The days are listed out of order (3, then 1), so index 1 is day 1. Its start moves
            // to 13:00, which gives 13-17.
            TimezoneInfo tz = Zone("Work", 3, 1);
            tz.arrDays[1].tStart = tz.arrDays[1].tStart.AddHours(5);
            // A second interval on day 1 (08-12) sorts ahead of the 13-17 one.
            tz.arrDays.Add(new TimezoneDayInfo { eDay = 1, tStart = new DateTime(2000, 1, 1, 8, 0, 0), tEnd = new DateTime(2000, 1, 1, 12, 0, 0) });
            int id = Db.InsertTimezone(tz);

            // Never and Always hold the lowest numbers, so the first new zone on a fresh database
            // is 3.
            Assert.Equal(3, id);
            TimezoneInfo got = Db.GetTimezoneById(id);
            // Intervals come back sorted by day, then by start: day 1 08-12, day 1 13-17, day 3
            // 08-17.
            Assert.Equal(new[] { "1 08-12", "1 13-17", "3 08-17" }, got.arrDays.Select(x => x.eDay + " " + x.tStart.ToString("HH") + "-" + x.tEnd.ToString("HH")));
            // After the sort, index 0 is day 1 08-12. Removing it and updating leaves two
            // intervals.
            got.arrDays.RemoveAt(0);
            Db.UpdateTimezone(got);
            Assert.Equal(2, Db.GetTimezoneById(id).arrDays.Count);

            // With 3 taken, Late gets 4.
            int next = Db.InsertTimezone(Zone("Late", 2));
            Db.DeleteTimezone(id);
            Assert.False(Db.CheckTimeZone(id));
            // The zone is deleted, yet the getter still returns a zone object, only with no
            // intervals.
            Assert.Empty(Db.GetTimezoneById(id).arrDays);
            // With 3 deleted and 4 held by Late, the next insert reuses 3, the lowest free number.
            Assert.Equal(new[] { 4, id }, new[] { next, Db.InsertTimezone(Zone("Again", 1)) });
        }

        [Fact]
        public void HolidaysAreImportedOnceAndThoseEnabledAreYearlyOrToCome()
        {
            // This holiday is dated yesterday and is not yearly, so it is not enabled until it is
            // made yearly below.
            int past = Db.InsertHoliday(new HolidayInfo { tDesc = "past", dtDate = DateTime.Today.AddDays(-1) });
            Db.InsertHoliday(new HolidayInfo { tDesc = "yearly", dtDate = new DateTime(2001, 1, 1), bEvery = true });
            // The imported "again" shares the date and yearly flag of "yearly" but has a different
            // description. It is not added, because the total stays 3 (past, yearly, next).
            Assert.True(Db.InsertHolidayObj(new[]
            {
                new AxTraxHoliday { tDesc = "next", dtDate = DateTime.Today.AddDays(1) },
                new AxTraxHoliday { tDesc = "again", dtDate = new DateTime(2001, 1, 1), bEvery = true },
            }));

            Assert.Equal(3, Db.GetHolidays().Length);
            // Enabled means yearly or dated today or later. The past one-off holiday is left out.
            Assert.Equal(new[] { "yearly", "next" }, Db.GetHolidaysEnabled().Select(h => h.tDesc));
            // Marking the past holiday yearly makes it enabled, which raises the count to 3.
            Db.UpdateHoliday(new HolidayInfo { ID = past, tDesc = "past", dtDate = DateTime.Today.AddDays(-1), bEvery = true });
            Assert.Equal(3, Db.GetHolidaysEnabled().Length);
            Db.DeleteHoliday(past);
            // A deleted holiday is read back as an object with ID 0.
            Assert.Equal(0, Db.GetHolidayById(past).ID);
        }

        [Fact]
        public void AnAreaWithReadersOnTwoPanelsHasAGlobalAntiPassback()
        {
            // The two panels sit on networks 3 and 4 at hardware addresses 5 and 6, so the row
            // checked below can be traced to p2.
            BasePanelInfo p1 = Panel(5, net: 3), p2 = Panel(6, net: 4);
            ReaderInfo[] r1 = Readers(p1), r2 = Readers(p2);
            // The area has p1's reader 0 entering, p1's reader 1 exiting and p2's reader 0
            // entering, which spreads it over two panels.
            int area = Db.InsertAccessArea(new AccAreaInfo { tDesc = "Site", AreaReaders = new[] { AreaReader(r1[0], false), AreaReader(r1[1], true), AreaReader(r2[0], false) } });
            int emp = Db.InsertEmployee(new EmployeeInfo { tDesc = "A" });
            // The employee holds slot 40 on p2 only.
            Assert.True(Db.InsertSlotUser(new SlotInfo { IdPanel = p2.ID, IdUser = emp, iSlot = 40 }));

            // An area is offered for a global anti-passback only until one is created on it.
            Assert.Equal(new[] { area }, Db.GetAvailbleAccessArea().Select(a => a.ID));
            int gap = Db.InsertGlobalAp(new GlobalApInfo { IdAccessArea = area, bSoft = true, IdTimeZone = TimezonesDB.AlwaysID });
            Assert.True(Db.GetGlobalApByID(gap).bSoft);
            Assert.Empty(Db.GetAvailbleAccessArea());

            // The panel's readers carry the anti-passback's soft flag and time zone, so they can
            // be sent to p1 as one command.
            GlobalAntipReaderInfo[] cmd = Db.GetReadersForCommand(p1.ID);
            Assert.Equal(r1.Select(x => x.ID), cmd.Select(x => x.ID));
            Assert.All(cmd, x => Assert.True(x.bSoft && x.IdTimeZone == TimezonesDB.AlwaysID));
            GlobalAntipUserSlotInfo entered = Db.CheckGlobalAnitpassback(r1[0].ID, emp).Single();
            // Entering through p1's reader gives one row aimed at p2 (network 4, hardware 6) with
            // the user's slot 40 there, reader number 1 and Blocked 2.
            Assert.Equal(new[] { 40, 1, 2, 4, 6 }, new[] { entered.UserSlot, entered.ReaderNum, entered.Blocked, entered.NetworkId, entered.PanelIdHardware });
            // The exit reader of the same area gives Blocked 1 instead of 2.
            Assert.Equal(1, Db.CheckGlobalAnitpassback(r1[1].ID, emp).Single().Blocked);
            // An ID with no employee and no slot gives no rows.
            Assert.Empty(Db.CheckGlobalAnitpassback(r1[0].ID, emp + 1));

            Db.DeleteGlobalAp(gap);
            Assert.Empty(Db.GetGlobalAp());
        }

        [Fact]
        public void AReaderFormatKeepsItsBitsAndRulesAndReachesItsReaders()
        {
            // wNumberOfBytes, the facility flag and limits, two bit-pattern rules and one
            // rule-data row are all stored with the format.
            var f = new ReaderFormatInfo
            {
                tDesc = "W26", wNumberOfBytes = 4, bFasility = true, iMaxFasility = 255, iMaxCardID = 65535,
                Formats = new[] { new ReaderFormatRuleInfo { tDesc = "EFFFFFFFF" }, new ReaderFormatRuleInfo { tDesc = "CCCCCCCCCCCCCCCCO" } },
                Rules = new[] { new ReaderRuleDataInfo { wByte = new byte[] { 1, 2, 3 } } },
            };
            int id = Db.InsertReaderFormat(f);
            ReaderInfo reader = Readers(Panel(1))[0];
            // The format ID goes into the reader's one-byte eReader. Together with IsRuleType,
            // this links the reader to the format, as GetReaderById shows below.
            reader.eReader = (byte)id;
            reader.IsRuleType = true;
            Db.UpdateReader(reader);

            ReaderFormatInfo got = Db.GetReaderFormats().Single(x => x.ID == id);
            // iMaxCardID is compared as a ulong.
            Assert.Equal(65535UL, got.iMaxCardID);
            // The rules keep their order, so their descriptions concatenate back in insertion
            // order.
            Assert.Equal("EFFFFFFFFCCCCCCCCCCCCCCCCO", string.Concat(got.Formats.Select(x => x.tDesc)));
            // The rule data is looked up by the format's ID, and its bytes come back unchanged.
            Assert.Equal(new byte[] { 1, 2, 3 }, Db.GetReaderRuleByFormatRuleId(id).Single().wByte);
            Assert.Equal(new[] { id }, Db.GetReaderById(reader.ID).ReaderFormats.Select(x => x.ID));

            // Deleting one bit-pattern rule leaves the other.
            Db.DeleteReaderFormatRule(got.Formats[0].ID);
            Assert.Single(Db.GetReaderFormatRuleByReaderFormatId(id));
            // Deleting the format also removes its rule data, and the format is then read back
            // with ID 0.
            Db.DeleteReaderFormat(id);
            Assert.Empty(Db.GetReaderRules());
            Assert.Equal(0, Db.GetReaderFormatByID(id).ID);
        }

        [Fact]
        public void UsersAndCardsHoldSlotsOnPanels()
        {
            int pnl = Panel(1).ID;
            // The card is inserted together with its employee, and its ID is read back through
            // GetCardsByUser.
            int emp = Db.InsertEmployee(new EmployeeInfo { tDesc = "A", UserCards = new[] { new CardInfo { iCardCode = 5 } } });
            int card = Db.GetCardsByUser(emp).Single().ID;
            Assert.True(Db.InsertSlotUser(new SlotInfo { IdPanel = pnl, IdUser = emp, iSlot = 4 }));
            Assert.True(Db.InsertSlotCard(new SlotInfo { IdPanel = pnl, IdUser = emp, IdCard = card, iSlot = 7 }));

            // A user slot and a card slot are kept separately on the same panel: the user has 4
            // and the card has 7.
            Assert.Equal(new[] { 4, 7 }, new[] { Db.GetSlotUserById(emp, pnl), Db.GetSlotCardById(card, pnl) });
            // The reverse lookups from slot and panel return the employee and the card.
            Assert.Equal(new[] { emp, card }, new[] { Db.GetUserIdBySlot(4, pnl), Db.GetCardIdBySlot(7, pnl) });
            SlotInfo slot = Db.GetSlotCards().Single();
            slot.iSlot = 9;
            // Updating the card slot moves the card from 7 to 9, and the lookup by 9 finds it.
            Assert.True(Db.UpdateSlotCard(slot));
            Assert.Equal(card, Db.GetCardIdBySlot(9, pnl));

            // A user slot is deleted by panel and user, and a card slot by panel and card.
            Db.DeleteSlotUser(new SlotInfo { IdPanel = pnl, IdUser = emp });
            Db.DeleteSlotCard(new SlotInfo { IdPanel = pnl, IdCard = card });
            Assert.Empty(Db.GetSlotUsers());
            Assert.Empty(Db.GetSlotCards());
        }

        [Fact]
        public void ReaderAccessIsByReaderAndPc()
        {
            ReaderInfo[] r = Readers(Panel(1));
            // A reader-access row pairs a reader with a PC name. Both readers are first given to
            // Desk1.
            int id = Db.InsertReaderAccess(new ReaderAccessInfo { IdReader = r[0].ID, tPcName = "Desk1" });
            Db.InsertReaderAccess(new ReaderAccessInfo { IdReader = r[1].ID, tPcName = "Desk1" });
            // The update moves reader 0's row to Desk2, leaving only reader 1 on Desk1.
            Db.UpdateReaderAccess(new ReaderAccessInfo { ID = id, IdReader = r[0].ID, tPcName = "Desk2" });

            // PC names match regardless of case, since "DESK1" and "desk1" both find "Desk1".
            Assert.Equal(r[1].ID, Db.GetReaderAccessByReaderAndPcName(r[1].ID, "DESK1").IdReader);
            Assert.Equal(new[] { r[1].ID }, Db.GetReaderAccessByPcName("desk1").Select(a => a.IdReader));
            Assert.Equal("Desk2", Db.GetReaderAccessById(id).tPcName);
            // Deleting by reader removes reader 0's row. The remaining row is then deleted by its
            // ID.
            Db.DeleteReaderAccessByReader(r[0].ID);
            Assert.Empty(Db.GetReaderAccessByReader(r[0].ID));
            Db.DeleteReaderAccess(Db.GetReaderAccess().Single().ID);
            Assert.Empty(Db.GetReaderAccess());
        }

        [Fact]
        public void DoorWarningsAreByDoorAndPc()
        {
            // The test panel has exactly one door, so Single succeeds.
            int door = Db.GetDoorsByPanel(Panel(1).ID).Single().ID;
            int id = Db.InsertDoorWarning(new DoorWarningInfo { IdDoor = door, tPcName = "Guard", bPopupEnabled = true });
            Db.InsertDoorWarning(new DoorWarningInfo { IdDoor = door, tPcName = "Office" });

            // The PC name matches regardless of case, since "guard" finds "Guard".
            Assert.Equal(id, Db.GetDoorWarningByDoorAndPC(door, "guard").ID);
            // Warnings come back in insertion order, and Office keeps the default popup flag of
            // false.
            Assert.Equal(new[] { true, false }, Db.GetDoorWarningByDoor(door).Select(w => w.bPopupEnabled));
            Db.DeleteDoorWarning(id);
            // The deleted warning is read back with ID 0. Deleting by door then clears the rest.
            Assert.Equal(0, Db.GetDoorWarningById(id).ID);
            Db.DeleteDoorWarningByDoor(door);
            Assert.Empty(Db.GetDoorWarning());
        }

        [Fact]
        public void AnExtraActionHasOneRowPerAction()
        {
            // On a fresh database, the action comes back with ID 0 and its own eAction.
            ExtraActionInfo act = Db.GetExtraAction(eExtraAction.export_visitors);
            Assert.Equal(new object[] { 0, eExtraAction.export_visitors }, new object[] { act.ID, act.eAction });

            act.tPath = "/tmp/v.csv";
            // Two updates on the same object leave a single row. Both the path and the period
            // survive, because act carries the path into the second update.
            Db.UpdateExtraAction(act);
            act.iPeriodDays = 7;
            Db.UpdateExtraAction(act);

            ExtraActionInfo got = Db.GetExtraActions().Single();
            Assert.Equal(new object[] { "/tmp/v.csv", 7 }, new object[] { got.tPath, got.iPeriodDays });
        }

        [Fact]
        public void CarParkUserGroupsBelongToTheirArea()
        {
            // The area is marked as a car park that counts by user group.
            int park = Db.InsertAccessArea(new AccAreaInfo { IsParking = true, bCarParkingByGroup = true, tDescCarParking = "P" });
            var staff = new UserGroupCarParkingInfo { tDesc = "Staff", iAccessAreaId = park, iCarParkingMaxCount = 2 };
            // Group numbers start at 1 and rise with each insert.
            Assert.Equal(1, Db.InsertUserGroupCarParking(staff));
            Assert.Equal(2, Db.InsertUserGroupCarParking(new UserGroupCarParkingInfo { tDesc = "Guests", iAccessAreaId = park }));
            // The employee is linked to Staff both by name (tCarParking) and by group ID.
            Db.InsertEmployee(new EmployeeInfo { tDesc = "A", tCarParking = "Staff", IdCarParkingGroup = staff.ID });

            Assert.Equal(new[] { "Staff", "Guests" }, Db.GetAccessAreaByID(park).UserGroupCarParkings.Select(g => g.tDesc));
            Assert.Equal(new[] { park }, Db.GetCarParkingAccessAreas().Select(a => a.ID));
            Assert.True(Db.GetAccessAreaCarParkingExist());
            // This check is true here, and false after Staff is renamed to Crew with nothing else
            // changed. It therefore goes by the group name stored on the employee, not by the
            // group ID.
            Assert.True(Db.GetUsersByCarParking(park));
            // The employee is counted by the group ID, which still holds after the rename.
            Assert.Equal(1, Db.GetEmployeesByCarParkingGroup(staff.ID));
            staff.tDesc = "Crew";
            Db.UpdateUserGroupCarParking(staff);
            Assert.Equal("Crew", Db.GetUserGroupCarParkingById(staff.ID).tDesc);
            Assert.False(Db.GetUsersByCarParking(park));

            Db.DeleteUserGroupCarParkingById(staff.ID);
            // Deleting Staff by ID leaves one group, Guests. Deleting by area then removes it.
            Assert.Equal(1, Db.GetUserGroupCarParkingNum());
            Db.DeleteUserGroupCarParkingByAccArea(park);
            Assert.Empty(Db.GetUserGroupCarParking());
        }

        // ---- the rules and their error paths

        [Fact]
        public void AReadersTimeZoneForAGroupIsZeroWhenNeverOrNone()
        {
            // Groups 1 and 2 are used as plain numbers, without inserting access groups.
            ReaderInfo[] r = Readers(Panel(1));
            int work = Db.InsertTimezone(Zone("Work", 1));
            Db.InsertMassAccReaderTZ(new[]
            {
                new AccReaderTZInfo { IdAccGrp = 1, IdReader = r[0].ID, IdTimeZone = work },
                new AccReaderTZInfo { IdAccGrp = 1, IdReader = r[1].ID, IdTimeZone = TimezonesDB.NeverID },
                new AccReaderTZInfo { IdAccGrp = 2, IdReader = r[0].ID, IdTimeZone = TimezonesDB.AlwaysID },
            });

            // The lookup returns the zone ID, and 0 both for a Never row and for a group with no
            // row.
            Assert.Equal(work, Db.GetReadresTZNumByAccessGroupReader(1, r[0].ID));
            Assert.Equal(0, Db.GetReadresTZNumByAccessGroupReader(1, r[1].ID));
            Assert.Equal(0, Db.GetReadresTZNumByAccessGroupReader(3, r[0].ID));

            // a group has one time zone per reader: inserting the pair again replaces it
            Db.InsertAccReaderTZ(new AccReaderTZInfo { IdAccGrp = 1, IdReader = r[0].ID, IdTimeZone = TimezonesDB.NeverID });
            // Inserting the pair again replaced the row instead of adding one: the zone reads 0
            // (Never) and there are still three rows.
            Assert.Equal(0, Db.GetReadresTZNumByAccessGroupReader(1, r[0].ID));
            Assert.Equal(3, Db.GetAccReaderTZ().Length);
            // Group 2's only row is removed, so its lookup falls back to 0.
            Db.DeleteAccReaderTZ(Db.GetReadresTZByAcc(2).Single());
            Assert.Equal(0, Db.GetReadresTZNumByAccessGroupReader(2, r[0].ID));
        }

        [Fact]
        public void ANewSlotIsTheLowestFreeOneOfItsPanel()
        {
            int p1 = Panel(1).ID, p2 = Panel(2).ID;
            // On an empty panel, a slot left at 0 becomes 1.
            Assert.True(Db.InsertSlotUser(new SlotInfo { IdPanel = p1, IdUser = 100 }));
            // Slot 3 is taken outright, so the panel now has a gap at 2.
            Assert.True(Db.InsertSlotUser(new SlotInfo { IdPanel = p1, IdUser = 101, iSlot = 3 }));
            // Slots are counted per panel, so the same user gets 1 on p2.
            Assert.True(Db.InsertSlotUser(new SlotInfo { IdPanel = p2, IdUser = 101 }));
            // Card slots are numbered apart from user slots, so card 500 also gets 1 on p1.
            Assert.True(Db.InsertSlotCard(new SlotInfo { IdPanel = p1, IdCard = 500, IdUser = 100 }));
            var next = new SlotInfo { IdPanel = p1, IdUser = 102 };
            Assert.True(Db.InsertSlotUser(next));

            // The lowest free user slot on p1, with 1 and 3 taken, is 2.
            Assert.Equal(new[] { 2, 1, 1 }, new[] { next.iSlot, Db.GetSlotUserById(101, p2), Db.GetSlotCardById(500, p1) });
            // Deleting user 100 frees slot 1, and the next new user gets it.
            Db.DeleteSlotUser(new SlotInfo { IdPanel = p1, IdUser = 100 });
            Assert.True(Db.InsertSlotUser(new SlotInfo { IdPanel = p1, IdUser = 103 }));
            Assert.Equal(1, Db.GetSlotUserById(103, p1));
        }

        [Fact]
        public void ASlotIsRefusedWhenTakenTwiceOrOutOfRangeAndFreedWithItsPanel()
        {
            BasePanelInfo panel = Panel(1);
            int pnl = panel.ID;
            Assert.True(Db.InsertSlotUser(new SlotInfo { IdPanel = pnl, IdUser = 100, iSlot = 5 }));
            // Slot 5 is already taken on this panel, so a second user is refused.
            Assert.False(Db.InsertSlotUser(new SlotInfo { IdPanel = pnl, IdUser = 101, iSlot = 5 }));
            // User 100 already has a slot on this panel, so a second one is refused even without a
            // slot number.
            Assert.False(Db.InsertSlotUser(new SlotInfo { IdPanel = pnl, IdUser = 100 }));
            // 32768 is just above the short range, so it is refused.
            Assert.False(Db.InsertSlotUser(new SlotInfo { IdPanel = pnl, IdUser = 102, iSlot = short.MaxValue + 1 }));
            // A card slot with no card ID is refused.
            Assert.False(Db.InsertSlotCard(new SlotInfo { IdPanel = pnl, IdUser = 100 }));

            var other = new SlotInfo { IdPanel = pnl, IdUser = 103 };
            // This user gets the lowest free slot, 1, since only 5 is taken.
            Assert.True(Db.InsertSlotUser(other));
            other.iSlot = 5;
            // Moving to a taken slot is refused. Moving to a free one (9) succeeds.
            Assert.False(Db.UpdateSlotUser(other));
            other.iSlot = 9;
            Assert.True(Db.UpdateSlotUser(other));
            // The slots come back in insertion order: user 100's 5, then the other user's 9.
            Assert.Equal(new[] { 5, 9 }, Db.GetSlotUsers().Select(x => x.iSlot));

            // After the panel is deleted and UpdateAllSlots runs, no user slot is left.
            Db.DeletePanel(panel);
            Db.UpdateAllSlots();
            Assert.Empty(Db.GetSlotUsers());
        }

        [Fact]
        public void TheAreasOfAReaderKeepTheTreeLevelsAndTakeFreeReadersOnly()
        {
            // r[0] and r[1] are panel 1's readers, and r[2] and r[3] are panel 2's.
            ReaderInfo[] r = Readers(Panel(1)).Concat(Readers(Panel(2))).ToArray();
            // This builds a three-level tree (Site, Hall, Room). In Room, r[0] exits and r[1]
            // enters, while r[0] also enters Site.
            int root = Db.InsertAccessArea(new AccAreaInfo { tDesc = "Site", AreaReaders = new[] { AreaReader(r[0], false) } });
            int hall = Db.InsertAccessArea(new AccAreaInfo { tDesc = "Hall", IdParent = root });
            int room = Db.InsertAccessArea(new AccAreaInfo { tDesc = "Room", IdParent = hall, AreaReaders = new[] { AreaReader(r[1], false), AreaReader(r[0], true) } });

            // The recursive lookup from the root lists Hall at level 1 and Room at level 2.
            Assert.Equal(new[] { 1, 2 }, Db.GetAccessAreaReqursiveByParentID(root).Select(a => a.iLevel));
            // The plain lookup by parent gives the direct children only.
            Assert.Equal(new[] { hall }, Db.GetAccessAreaByParentID(root).Select(a => a.ID));
            Assert.Equal(new[] { true }, Db.GetAreaReaderByAreaReader(room, r[0].ID).Select(x => x.bExit));
            // Hall holds no readers of its own, so r[0] is not found there.
            Assert.Empty(Db.GetAreaReaderByAreaReader(hall, r[0].ID));
            // Three area-reader rows lie in the subtree: r[0] in Site, plus r[1] and r[0] in Room.
            Assert.Equal(3, Db.GetAreaReaderReqursiveByAreaID(root).Length);
            Assert.Equal(new[] { r[1].ID }, Db.GetSelectedEnterByAreaId(room).Select(x => x.IdReader));
            Assert.Equal(new[] { r[0].ID }, Db.GetSelectedExitByAreaId(room).Select(x => x.IdReader));

            // on one level a reader enters one area and leaves one at most
            int other = Db.InsertAccessArea(new AccAreaInfo { tDesc = "Other", IdParent = hall });
            // For a second area on level 2, the enter list leaves out r[1], which already enters
            // Room on that level. The exit list leaves out r[0], which already exits Room.
            AccAreaReaderInfo[][] avail = Db.GetAvailableEnterAndExitByLevel(2, other);
            Assert.Equal(new[] { r[0].ID, r[2].ID, r[3].ID }, avail[0].Select(x => x.IdReader));
            Assert.Equal(new[] { r[1].ID, r[2].ID, r[3].ID }, avail[1].Select(x => x.IdReader));
            // The first array lists r[1], the reader already entering an area on level 2.
            Assert.Equal(new[] { r[1].ID }, Db.GetEnterAndExitByLevel(2, other)[0].Select(x => x.IdReader));
            Assert.True(Db.IsMoveToAvaiable(Db.GetAreaReaderByIdAccessArea(room)[0]));

            // moving the hall to the top renumbers its subtree; it can't go under its own room
            AccAreaInfo h = Db.GetAccessAreaByID(hall);
            // Moving Hall to the top drops Room from level 2 to level 1.
            h.IdParent = 0;
            Db.UpdateAccessArea(h);
            Assert.Equal(1, Db.GetAccessAreaByID(room).iLevel);
            // Putting Hall under its own Room is refused, so Hall's parent stays 0.
            h.IdParent = room;
            Db.UpdateAccessArea(h);
            Assert.Equal(0, Db.GetAccessAreaByID(hall).IdParent);

            // Deleting Hall also removes Room and Room's two area readers, which leaves Site and
            // its one reader.
            Db.DeleteAccessArea(hall);
            Assert.Equal(new[] { root }, Db.GetAccessArea().Select(a => a.ID));
            Assert.Single(Db.GetAreaReader());
        }

        [Fact]
        public void AGlobalAntiPassbackTakesOneAreaThatIsNoCarPark()
        {
            int area = Db.InsertAccessArea(new AccAreaInfo { tDesc = "Site" });
            int park = Db.InsertAccessArea(new AccAreaInfo { tDesc = "Park", IsParking = true });
            AccAreaReaderInfo reader = AreaReader(Readers(Panel(1))[0], false);
            // AreaReader leaves IdAccessArea 0, so it is set here to place the reader in the area.
            reader.IdAccessArea = area;

            // Before any anti-passback exists, only the area that is not a car park is listed.
            Assert.Equal(new[] { area }, Db.GetAvailableAccessAreasForCarParking().Select(a => a.ID));
            // A successful insert returns a positive ID. After it, the area counts as occupied and
            // its reader may no longer be moved.
            Assert.True(Db.InsertGlobalAp(new GlobalApInfo { IdAccessArea = area }) > 0);
            Assert.True(Db.IsOccupiedByGlobalApOrCarParking(area));
            Assert.False(Db.IsMoveToAvaiable(reader));
            // A second anti-passback on the same area is refused with 0. So is one on a car-park
            // area.
            Assert.Equal(0, Db.InsertGlobalAp(new GlobalApInfo { IdAccessArea = area }));
            Assert.Equal(0, Db.InsertGlobalAp(new GlobalApInfo { IdAccessArea = park }));
            Assert.Empty(Db.GetAvailableAccessAreasForCarParking());
            Assert.Single(Db.GetGlobalAp());
        }

        [Fact]
        public void CarParkCountersStayWithinTheirMaximum()
        {
            BasePanelInfo panel = Panel(1);
            // This car park allows up to 3 cars and is fed by panel 1's first reader.
            var park = new AccAreaInfo { IsParking = true, iCarParkingMaxCounter = 3, AreaReaders = new[] { AreaReader(Readers(panel)[0], false) } };
            Db.InsertAccessArea(park);
            // The counter is written as 9, above the maximum. After the maximum is lowered to 2,
            // it reads 2.
            park.iCarParkingCurrCounter = 9;
            Db.UpdateAccessAreaCounter(park);
            park.iCarParkingMaxCounter = 2;
            Db.UpdateAccessAreaMaxCounter(park);
            Assert.Equal(2, Db.GetAccessAreaCarParkingByPanel(panel.ID).Single().iCarParkingCurrCounter);

            var staff = new UserGroupCarParkingInfo { tDesc = "Staff", iAccessAreaId = park.ID, iCarParkingMaxCount = 2 };
            var guests = new UserGroupCarParkingInfo { tDesc = "Guests", iAccessAreaId = park.ID, iCarParkingMaxCount = 1 };
            Db.InsertUserGroupCarParking(staff);
            Db.InsertUserGroupCarParking(guests);
            // Staff (maximum 2) is written as 5 and reads 2. Guests is written as -1 and reads 0,
            // so the count stays between 0 and the maximum.
            staff.iCarParkingCurrCount = 5;
            Db.UpdateUserGroupCarParkingCounter(staff);
            guests.iCarParkingCurrCount = -1;
            Db.UpdateUserGroupCarParkingCounter(guests);
            Assert.Equal(new[] { 2, 0 }, Db.GetUserGroupCarParkingByAccAreaId(park.ID).Select(g => g.iCarParkingCurrCount));

            // Lowering Staff's maximum to 1 brings its count down to 1. The general update then
            // passes 0, yet the count still reads 1, so that update does not overwrite the
            // counter.
            staff.iCarParkingMaxCount = 1;
            Db.UpdateUserGroupCarParkingMaxCounter(staff);
            staff.iCarParkingCurrCount = 0;
            Db.UpdateUserGroupCarParking(staff);
            Assert.Equal(1, Db.GetUserGroupCarParkingById(staff.ID).iCarParkingCurrCount);
        }

        [Fact]
        public void CarParkUserGroupNumbersAreOneByteAndReused()
        {
            int park = Db.InsertAccessArea(new AccAreaInfo { IsParking = true });
            // 255 inserts take group numbers 1 through 255.
            for (int i = 0; i < byte.MaxValue; i++) Db.InsertUserGroupCarParking(new UserGroupCarParkingInfo { iAccessAreaId = park });

            // With every one-byte number used, a further insert returns 0.
            Assert.Equal(0, Db.InsertUserGroupCarParking(new UserGroupCarParkingInfo { iAccessAreaId = park }));
            Db.DeleteUserGroupCarParkingById(7);
            // Deleting group 7 frees its number, and the next insert reuses it.
            Assert.Equal(7, Db.InsertUserGroupCarParking(new UserGroupCarParkingInfo { iAccessAreaId = park }));
        }
    }
}
