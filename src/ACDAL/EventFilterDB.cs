using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The event types each PC hides, per panel (table EventFilter).</summary>
    public sealed class EventFilterDB : BaseDB<EventFilterDB>
    {
        public EventFilterInfo[] GetEventFilters(string pcname)
        {
            return Query<EventFilterInfo>("SELECT * FROM EventFilter WHERE tPCName = @p0 ORDER BY IdPanel, iEventType", pcname ?? "");
        }

        /// <summary>Adds the filter unless the PC already hides that event type of that panel. Returns its ID.</summary>
        public int InsertEventFilter(EventFilterInfo info)
        {
            if (info == null) throw new System.ArgumentNullException("info");
            info.tPCName = info.tPCName ?? "";
            int id = ScalarInt("SELECT ID FROM EventFilter WHERE tPCName = @p0 AND IdPanel = @p1 AND iEventType = @p2",
                               info.tPCName, info.IdPanel, info.iEventType);
            if (id > 0) return info.ID = id;
            info.ID = 0;
            return InsertEntity("EventFilter", info);
        }

        /// <summary>Removes every filter of the panel on the PC.</summary>
        public void DeleteEventFilter(int pnlid, string pcname)
        {
            Execute("DELETE FROM EventFilter WHERE IdPanel = @p0 AND tPCName = @p1", pnlid, pcname ?? "");
        }
    }
}
