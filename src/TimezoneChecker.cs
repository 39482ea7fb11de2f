/*
 * Decides whether a time zone holds at a given moment. A time zone is a set of weekly day and time
 * ranges read from the database, and holidays count as an extra day. The instance built on first
 * access loads all time zones into a dictionary by ID, along with the holiday list.
 * UpdateTimezones and UpdateHolidays reload them only if that instance already exists.
 * IsTimezoneAt can also require that a last-connect time falls within the same range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    internal sealed class TimezoneChecker
    {
        /// <summary>
        /// Reserved IDs answered without a lookup: 1 never holds and 2 always holds.
        /// </summary>
        private const int NEVER = 1;
        private const int ALLWAYS = 2;
        /// <summary>
        /// Day value that makes a range apply on holidays instead of on a weekday.
        /// </summary>
        private const int HOLIDAY_DAY = 7;

        private static TimezoneChecker tzcInstance;
        private readonly Dictionary<int, TimezoneInfo> dctTimeZones;
        /// <summary>
        /// Starts empty, so checks made before a successful load find no holidays.
        /// </summary>
        private HolidayInfo[] hdiHolidays = new HolidayInfo[0];

        private TimezoneChecker()
        {
            dctTimeZones = new Dictionary<int,TimezoneInfo>();
            GetTimezones();
            GetHolidays();
        }


        public static TimezoneChecker Instance
        {
            // Building the instance on first access loads both lists from the database.
            get { return tzcInstance ?? (tzcInstance = new TimezoneChecker()); }
        }

        public static void UpdateTimezones()
        {
            // Before first use there is nothing to refresh, since the lists are loaded when
            // Instance is first read.
            if (tzcInstance != null)
            {
                RILCommonDebug.DBG("UpdateTimezones", false);
                tzcInstance.GetTimezones();
            }
        }

        public static void UpdateHolidays()
        {
            if (tzcInstance != null)
            {
                RILCommonDebug.DBG("UpdateHolidays", false);
                tzcInstance.GetHolidays();
            }
        }

        public bool IsTimezoneNow(int idtz)
        {
            // Passes false, so the last-connect value has no effect on the result.
            return IsTimezoneNow(idtz, new DateTime(0), false);
        }

        public bool IsTimezoneNow(int idtz, DateTime lastconnect, bool checklastconnect = true)
        {
            return IsTimezoneAt(DateTime.Now, idtz, lastconnect, checklastconnect);
        }

        /// <summary>Whether the time zone holds at <paramref name="now"/>.</summary>
        internal bool IsTimezoneAt(DateTime now, int idtz, DateTime lastconnect, bool checklastconnect)
        {
            // The reserved IDs are checked before the lookup, so they need no database entry. An
            // ID missing from the dictionary never holds.
            if (idtz == ALLWAYS) return true;
            if (idtz == NEVER) return false;
            if (!dctTimeZones.ContainsKey(idtz)) return false;

            bool isholiday = false;
            foreach (var hol in hdiHolidays)
            {
                // A recurring holiday matches on month and day in any year; a one-off holiday
                // matches only on its exact date.
                if (hol.bEvery)
                {
                    if (hol.dtDate.Month == now.Month && hol.dtDate.Day == now.Day)
                    {
                        isholiday = true;
                        break;
                    }
                }
                else
                {
                    if (hol.dtDate.Year == now.Year && hol.dtDate.Month == now.Month && hol.dtDate.Day == now.Day)
                    {
                        isholiday = true;
                        break;
                    }
                }
            }

            var info = dctTimeZones[idtz];
            // Ranges compare time of day only and include both ends. Example: a Monday 08:00–17:00
            // range holds on a Monday at 17:00, and on a holiday a range with eDay 7 holds too.
            // With checklastconnect, the lastconnect time of day must also fall within that same
            // range.
            return info.arrDays.Any(i =>
                ((i.eDay == (short)now.DayOfWeek) || (isholiday && (i.eDay == HOLIDAY_DAY))) &&
                (now.TimeOfDay >= i.tStart.TimeOfDay) &&
                (now.TimeOfDay <= i.tEnd.TimeOfDay) &&
                (!checklastconnect || ((lastconnect.TimeOfDay >= i.tStart.TimeOfDay) &&
                (lastconnect.TimeOfDay <= i.tEnd.TimeOfDay)))
                );
        }

        private void GetTimezones()
        {
            try
            {
                // The dictionary is cleared first, so if the read fails only the zones added
                // before the failure remain. A duplicate ID makes Add throw, which ends the load
                // at that point.
                dctTimeZones.Clear();
                TimezoneInfo tzinfo;
                TimezoneInfo[] timz = DB.Instance.GetTimezones();
                foreach (TimezoneInfo timzinfo in timz)
                {
                    tzinfo = timzinfo;
                    dctTimeZones.Add(tzinfo.ID, tzinfo);
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        private void GetHolidays()
        {
            try
            {
                // A null result keeps the previous holiday list.
                hdiHolidays = DB.Instance.GetHolidays() ?? hdiHolidays;
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }
    }
}
