using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Time zones, their intervals (arrDays) in the table TimezoneDay. Time zone 1 is Never, 2 Always: no rows, the
    /// panels and TimezoneChecker know them by their numbers. The panels number time zones from 0 (ID less one) in a few
    /// slots, so a new time zone takes the lowest free ID from 3 on.
    /// </summary>
    public sealed class TimezonesDB : BaseDB<TimezonesDB>
    {
        public const int NeverID = 1;
        public const int AlwaysID = 2;

        public TimezoneInfo[] GetTimezones()
        {
            return GetEntitys<TimezoneInfo>().Select(WithDays).ToArray();
        }

        /// <summary>The time zone, or a new one (ID 0, no days) when there is none.</summary>
        public TimezoneInfo GetTimezoneById(int id)
        {
            return WithDays(GetEntityById<TimezoneInfo>(id));
        }

        public bool CheckTimeZone(int id)
        {
            return ScalarInt("SELECT COUNT(*) FROM Timezones WHERE ID = @p0", id) > 0;
        }

        public int InsertTimezone(TimezoneInfo info)
        {
            if (info.ID <= 0)
            {
                info.ID = ScalarInt("SELECT MIN(n) FROM (SELECT @p0 AS n UNION SELECT ID + 1 FROM Timezones WHERE ID >= @p0) " +
                                    "WHERE n NOT IN (SELECT ID FROM Timezones)", AlwaysID + 1);
            }
            InsertEntity(TableName, info);
            SaveDays(info);
            return info.ID;
        }

        public void UpdateTimezone(TimezoneInfo info)
        {
            UpdateEntity(TableName, info);
            SaveDays(info);
        }

        public void DeleteTimezone(int id)
        {
            Execute("DELETE FROM TimezoneDay WHERE IdTimezone = @p0", id);
            DeleteEntity(TableName, id);
        }

        private TimezoneInfo WithDays(TimezoneInfo info)
        {
            info.arrDays = Query<TimezoneDayInfo>("SELECT * FROM TimezoneDay WHERE IdTimezone = @p0 ORDER BY eDay, tStart, ID", info.ID).ToList();
            return info;
        }

        private void SaveDays(TimezoneInfo info)
        {
            Execute("DELETE FROM TimezoneDay WHERE IdTimezone = @p0", info.ID);
            foreach (TimezoneDayInfo day in info.arrDays ?? Enumerable.Empty<TimezoneDayInfo>())
            {
                day.ID = 0;
                day.IdTimezone = info.ID;
                InsertEntity("TimezoneDay", day);
            }
        }
    }
}
