using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Events read from the HLX panels' logs. The panels hand their whole log again at each reading, so an event is
    /// stored once: an event of the same panel, time, code and reporter is the one stored before.
    /// </summary>
    public sealed class HlxEventDB : BaseDB<HlxEventDB>
    {
        public HlxEventInfo[] GetHlxEvents()
        {
            return Query<HlxEventInfo>("SELECT * FROM HlxEvent ORDER BY EventDate, ID");
        }

        public HlxEventInfo GetHlxEvent(int id)
        {
            return Query<HlxEventInfo>("SELECT * FROM HlxEvent WHERE ID = @p0", id).FirstOrDefault();
        }

        public HlxEventInfo[] GetHlxEventsByDate(DateTime dtFrom, DateTime dtTo)
        {
            return Query<HlxEventInfo>("SELECT * FROM HlxEvent WHERE EventDate >= @p0 AND EventDate <= @p1 ORDER BY EventDate, ID", dtFrom, dtTo);
        }

        public HlxEventInfo[] GetHlxEventsByPanel(int pnlid)
        {
            return Query<HlxEventInfo>("SELECT * FROM HlxEvent WHERE PanelId = @p0 ORDER BY EventDate, ID", pnlid);
        }

        /// <summary>
        /// Stores the events not stored before and returns them all with their IDs; SavedNow tells which were stored
        /// now (with EventSaved the time they were), the others keep the ID and EventSaved of the stored one.
        /// </summary>
        public HlxEventInfo[] InsertHlxEvent(HlxEventInfo[] infos)
        {
            if (infos == null) return new HlxEventInfo[0];
            foreach (HlxEventInfo e in infos)
            {
                HlxEventInfo stored = Query<HlxEventInfo>(
                    "SELECT * FROM HlxEvent WHERE PanelId = @p0 AND EventDate = @p1 AND EventType = @p2 AND EventReporter = @p3",
                    e.PanelId, e.EventDate, e.EventType, e.EventReporter).FirstOrDefault();
                e.SavedNow = stored == null;
                if (stored == null)
                {
                    e.ID = 0;
                    DateTime now = DateTime.Now;
                    e.EventSaved = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMillisecond));
                    InsertEntity(TableName, e);
                }
                else
                {
                    e.ID = stored.ID;
                    e.EventSaved = stored.EventSaved;
                }
            }
            return infos;
        }
    }
}
