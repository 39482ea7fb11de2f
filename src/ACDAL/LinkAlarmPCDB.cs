/*
 * Stores which computers, by name, show the alarm of each panel link. Rows are read by computer,
 * by link or by both. They are deleted one at a time, all of a link's rows at once, or all rows of
 * a panel's links, which are found through LinksPanel.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The computers that pop up the alarms of panel links (table LinkAlarmPC).</summary>
    public sealed class LinkAlarmPCDB : BaseDB<LinkAlarmPCDB>
    {
        public LinkAlarmPCInfo[] GetLinkAlarmPCbyPC(string pc)
        {
            return Query<LinkAlarmPCInfo>("SELECT * FROM LinkAlarmPC WHERE tPCName = @p0 ORDER BY IdLink", pc);
        }

        public LinkAlarmPCInfo[] GetLinksAlarmPCByLinkId(int link)
        {
            return Query<LinkAlarmPCInfo>("SELECT * FROM LinkAlarmPC WHERE IdLink = @p0 ORDER BY tPCName", link);
        }

        public LinkAlarmPCInfo GetLinksAlarmPCByLinkIdAndPC(int link, string pc)
        {
            return QueryFirst<LinkAlarmPCInfo>("SELECT * FROM LinkAlarmPC WHERE IdLink = @p0 AND tPCName = @p1", link, pc);
        }

        public int InsertLinkAlarmPC(LinkAlarmPCInfo info)
        {
            return InsertEntity("LinkAlarmPC", info);
        }

        public void UpdateLinkAlarmPC(LinkAlarmPCInfo info)
        {
            UpdateEntity("LinkAlarmPC", info);
        }

        public void DeleteLinkAlarmPC(int id)
        {
            DeleteEntity("LinkAlarmPC", id);
        }

        public void DeleteLinkAlarmPCByLinkId(int link)
        {
            Execute("DELETE FROM LinkAlarmPC WHERE IdLink = @p0", link);
        }

        /// <summary>Deletes the alarm computers of the panel's links.</summary>
        public void DeleteLinkAlarmPCByPanel(int pnl)
        {
            // The subquery finds the panel's links through LinksPanel, so this must run while
            // those rows still exist; removing the links first would leave these rows behind.
            Execute("DELETE FROM LinkAlarmPC WHERE IdLink IN (SELECT ID FROM LinksPanel WHERE IdPanel = @p0)", pnl);
        }
    }
}
