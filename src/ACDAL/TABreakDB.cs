/*
 * Reads and writes the TABreak rows of work schedules through the BaseDB helpers. Each break
 * belongs to a schedule by IdSchedule and is placed within it by wLevel. TAPreviewDB reads them
 * through GetBreaksBySchedule and keeps only the unpaid ones.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Breaks of the work schedules.</summary>
    public sealed class TABreakDB : BaseDB<TABreakDB>
    {
        public TABreakInfo[] GetBreaks()
        {
            return GetEntitys<TABreakInfo>();
        }

        public TABreakInfo GetBreakById(int id)
        {
            return GetEntityById<TABreakInfo>(id);
        }

        /// <summary>The break of the schedule at the given order.</summary>
        public TABreakInfo GetBreakBySchedule(int idSchedule, byte level)
        {
            return QueryFirst<TABreakInfo>("SELECT * FROM TABreak WHERE IdSchedule = @p0 AND wLevel = @p1", idSchedule, level);
        }

        public TABreakInfo[] GetBreaksBySchedule(int idSchedule)
        {
            // Rows come ordered by wLevel, then by start time, so breaks of the same level arrive
            // in time order; TAPreviewDB takes each unpaid break's overlap with a day's clockings
            // off that day's worked minutes.
            return Query<TABreakInfo>("SELECT * FROM TABreak WHERE IdSchedule = @p0 ORDER BY wLevel, tsStart", idSchedule);
        }

        public int InsertBreak(TABreakInfo info)
        {
            return InsertEntity(TableName, info);
        }

        public void UpdateBreak(TABreakInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteBreak(int id)
        {
            DeleteEntity(TableName, id);
        }
    }
}
