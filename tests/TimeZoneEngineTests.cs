using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>
    /// TimezoneChecker decides by the time zones and holidays of the database, on the running engine: a modem
    /// network dials on the minute tick only inside its time zone (the plate reader's gate is in PlateReaderEngineTests);
    /// then the rules: a time zone across midnight, and on a holiday.
    /// </summary>
    [Collection("running engine")]
    public sealed class TimeZoneEngineTests : EngineTest
    {

        public TimeZoneEngineTests(RunningEngine engine) : base(engine)
        {
        }

        /// <summary>
        /// There is no modem on COM200 in the tests, so any dial on these networks fails and is
        /// reported as a failed connect.
        /// </summary>
        private static NetworkInfo Modem(string name, int zone) => (NetworkInfo)DB.Instance.InsertNetwork(new NetworkInfo
        {
            tDesc = name, wType = eNetworkType.Modem, iComPort = 200, iSpeed = 9600, wTimeZone = zone, bEnabled = true, tNetModDialStr = "ATDT",
        });

        [Fact]
        public void ModemNetworkDialsOnTheMinuteTickOnlyInsideItsTimeZone()
        {
            NetworkInfo inside = Modem("Modem now", engine.DayZone), outside = Modem("Modem tomorrow", engine.OtherDayZone);
            try
            {
                var networks = RunningEngine.Get<Dictionary<int, IAcNetwork>>("dctNetworks");
                // The tick below only reaches networks the engine has already loaded.
                Assert.True(RunningEngine.Until(() => networks.ContainsKey(inside.ID) && networks.ContainsKey(outside.ID), WAIT), "the engine runs the modem networks");
                int mark = engine.Client.Count;

                RunningEngine.Tick();

                // there is no modem on COM200 here: the dial that the time zone allows fails, and the client is told
                ServerEventArgs dial = engine.Client.Wait<ServerEventArgs>("ModemCommandStatus", e => e.Numbers[0] == inside.ID, WAIT, mark);
                Assert.NotNull(dial);
                Assert.Equal(eModemStatus.DialerModemConnectFailed, dial.ModemStatus);
                // One second with no status for the outside network stands for no dial.
                Assert.Null(engine.Client.Wait<ServerEventArgs>("ModemCommandStatus", e => e.Numbers[0] == outside.ID, 1000, mark));
            }
            finally
            {
                // The networks are removed even when an assert fails, as the other tests of the
                // collection share the engine.
                DB.Instance.DeleteNetwork(inside.ID);
                DB.Instance.DeleteNetwork(outside.ID);
            }
        }

        /// <summary>
        /// The start takes second 0 and the end second 59, so an interval to 23:59 covers up to
        /// 23:59:59. Only the time of day counts, as the asserts on 2025 dates show.
        /// </summary>
        private static TimezoneDayInfo Interval(int day, int fromHour, int fromMinute, int toHour, int toMinute) => new TimezoneDayInfo
        {
            eDay = (short)day, tStart = new DateTime(2000, 1, 1, fromHour, fromMinute, 0), tEnd = new DateTime(2000, 1, 1, toHour, toMinute, 59),
        };

        /// <summary>The rule: a night shift from Friday 22:00 to Saturday 06:00 is two intervals that meet at midnight.</summary>
        [Fact]
        public void TimeZoneAcrossMidnightHoldsOnBothSidesOfIt()
        {
            int night = DB.Instance.InsertTimezone(new TimezoneInfo
            {
                tDesc = "Night shift", arrDays = new List<TimezoneDayInfo> { Interval((int)DayOfWeek.Friday, 22, 0, 23, 59), Interval((int)DayOfWeek.Saturday, 0, 0, 5, 59) },
            });
            var friday = new DateTime(2025, 1, 3);   // not a holiday of the database
            Func<DateTime, bool> at = t => TimezoneChecker.Instance.IsTimezoneAt(t, night, new DateTime(0), false);

            Assert.False(at(friday.AddHours(21).AddMinutes(59)));
            Assert.True(at(friday.AddHours(22)));
            Assert.True(at(friday.AddHours(23).AddMinutes(59).AddSeconds(59)));
            Assert.True(at(friday.AddDays(1)));
            Assert.True(at(friday.AddDays(1).AddHours(5).AddMinutes(30)));
            Assert.False(at(friday.AddDays(1).AddHours(6).AddMinutes(1)));
            // Seven days on less an hour is Thursday 23:00, a day with no interval.
            Assert.False(at(friday.AddDays(7).AddHours(-1)), "Thursday night is not in the shift");
        }

        /// <summary>The rule: on a holiday (of one year, or of every year) the time zone's holiday interval holds.</summary>
        [Fact]
        public void TimeZoneOnAHolidayHoldsInItsHolidayInterval()
        {
            int zone = DB.Instance.InsertTimezone(new TimezoneInfo
            {
                tDesc = "Office", arrDays = new List<TimezoneDayInfo> { Interval((int)DayOfWeek.Wednesday, 8, 0, 9, 59), Interval(7, 10, 0, 11, 59) },
            });
            DB.Instance.InsertHoliday(new HolidayInfo { tDesc = "Founders' day", dtDate = new DateTime(2025, 3, 5) });   // a Wednesday, that year only
            // bEvery makes it hold on 1 January of any year, so the year given does not matter.
            DB.Instance.InsertHoliday(new HolidayInfo { tDesc = "New year", dtDate = new DateTime(2000, 1, 1), bEvery = true });
            Func<DateTime, bool> at = t => TimezoneChecker.Instance.IsTimezoneAt(t, zone, new DateTime(0), false);

            Assert.True(at(new DateTime(2025, 3, 5, 10, 30, 0)), "the holiday interval on the holiday");
            Assert.False(at(new DateTime(2025, 3, 5, 12, 30, 0)));
            Assert.False(at(new DateTime(2025, 3, 12, 10, 30, 0)), "not on the next Wednesday");
            Assert.True(at(new DateTime(2025, 3, 12, 9, 0, 0)));
            // 4 March 2026 is a plain Wednesday: the 2025 holiday does not carry over.
            Assert.False(at(new DateTime(2026, 3, 4, 10, 30, 0)), "the holiday of 2025 only");
            // 1 January 2031 is a Wednesday, whose own interval ends at 9:59:59, so 11:00 holds
            // only by the holiday interval.
            Assert.True(at(new DateTime(2031, 1, 1, 11, 0, 0)), "a holiday of every year");
            Assert.False(at(new DateTime(2031, 1, 2, 11, 0, 0)));
        }
    }
}
