/*
 * Stores the event filters of the panels, keyed by ID and grouped by IdPanel. The array insert
 * stores a whole set of filters under one panel.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Event filters of the panels (table PanelFilter).</summary>
    public sealed class PanelFilterDB : BaseDB<PanelFilterDB>
    {
        public PanelFilterInfo[] GetPanelsFilter()
        {
            return GetEntitys<PanelFilterInfo>();
        }

        public PanelFilterInfo GetFilterByID(int id)
        {
            return GetEntityById<PanelFilterInfo>(id);
        }

        public PanelFilterInfo[] GetFilterByIdPanel(int pnl)
        {
            return Query<PanelFilterInfo>("SELECT * FROM PanelFilter WHERE IdPanel = @p0 ORDER BY ID", pnl);
        }

        public int InsertFilter(PanelFilterInfo info)
        {
            return InsertEntity("PanelFilter", info);
        }

        /// <summary>Inserts the filters as filters of the panel; returns them with their IDs.</summary>
        public PanelFilterInfo[] InsertFilterArray(PanelFilterInfo[] infos, int pnl)
        {
            // A null array throws here. Each filter is changed in place, so the caller's objects
            // come back pointing at pnl.
            foreach (PanelFilterInfo f in infos)
            {
                f.IdPanel = pnl;
                // The ID is cleared so each filter is inserted as a new row rather than keeping
                // the ID it arrived with.
                f.ID = 0;
                InsertEntity("PanelFilter", f);
            }
            return infos;
        }

        public void UpdateFilter(PanelFilterInfo info)
        {
            UpdateEntity("PanelFilter", info);
        }

        public void DeleteFilter(long id)
        {
            Execute("DELETE FROM PanelFilter WHERE ID = @p0", id);
        }

        public void DeleteFilterByPanel(int pnl)
        {
            Execute("DELETE FROM PanelFilter WHERE IdPanel = @p0", pnl);
        }
    }
}
