using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Holidays: on a date, or every year on its day and month (bEvery).</summary>
    public sealed class HolidayDB : BaseDB<HolidayDB>
    {
        public HolidayInfo GetHolidayById(int id)
        {
            return GetEntityById<HolidayInfo>(id);
        }

        public HolidayInfo[] GetHolidays()
        {
            return Query<HolidayInfo>("SELECT * FROM Holiday ORDER BY dtDate, ID");
        }

        /// <summary>The holidays still to come (yearly ones and those from today on), as the panels get them.</summary>
        public HolidayInfo[] GetHolidaysEnabled()
        {
            return Query<HolidayInfo>("SELECT * FROM Holiday WHERE bEvery = 1 OR dtDate >= @p0 ORDER BY dtDate, ID", DateTime.Today);
        }

        public int InsertHoliday(HolidayInfo info)
        {
            return InsertEntity(TableName, info);
        }

        /// <summary>Imports the holidays that are not there yet (same date and yearly flag).</summary>
        public bool InsertHolidayObj(AxTraxHoliday[] list)
        {
            foreach (AxTraxHoliday h in list)
            {
                if (ScalarInt("SELECT COUNT(*) FROM Holiday WHERE dtDate = @p0 AND bEvery = @p1", h.dtDate.Date, h.bEvery) == 0)
                {
                    InsertEntity(TableName, new HolidayInfo { tDesc = h.tDesc, dtDate = h.dtDate.Date, bEvery = h.bEvery });
                }
            }
            return true;
        }

        public void UpdateHoliday(HolidayInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteHoliday(int id)
        {
            DeleteEntity(TableName, id);
        }
    }
}
