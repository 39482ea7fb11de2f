using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Time zones, their intervals (arrDays) in the table TimezoneDay. Time zone 1 is Never, 2 Always.</summary>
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
