using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Links of the panels (table LinksPanel): a link reacts to event eEvent of source number wSource of kind
    /// eSourceType (an input, output, reader or door number, or the panel) on panel IdPanel, in priority iPriority.
    /// </summary>
    public sealed class LinksPanelDB : BaseDB<LinksPanelDB>
    {
        public LinksPanelInfo[] GetLinksPanel()
        {
            return GetEntitys<LinksPanelInfo>();
        }

        public LinksPanelInfo GetLinksPanelById(int id)
        {
            return GetEntityById<LinksPanelInfo>(id);
        }

        public LinksPanelInfo[] GetLinksPanelByPanel(int pnl)
        {
            return Query<LinksPanelInfo>("SELECT * FROM LinksPanel WHERE IdPanel = @p0 ORDER BY wSource, iPriority", pnl);
        }

        public LinksPanelInfo[] GetLinksPanelBySource(int pnl, byte src)
        {
            return Query<LinksPanelInfo>("SELECT * FROM LinksPanel WHERE IdPanel = @p0 AND wSource = @p1 ORDER BY iPriority", pnl, src);
        }

        /// <summary>The links of a source that go to the panel in one download: those of that kind (0: all but guard links).</summary>
        public LinksPanelInfo[] GetLinksPanelCountBySource(int pnl, byte src, byte sourceType)
        {
            return Query<LinksPanelInfo>("SELECT * FROM LinksPanel WHERE IdPanel = @p0 AND wSource = @p1 AND " +
                                         "(eSourceType = @p2 OR @p2 = 0 AND eSourceType <> @p3) ORDER BY iPriority", pnl, src, sourceType, eLinkSorce.GUARD);
        }

        /// <summary>The alarm link that the panel event (its event type from its source number) set off.</summary>
        public LinksPanelInfo GetLinkPanelByAlarmEvent(EventPanelInfo info)
        {
            return QueryFirst<LinksPanelInfo>("SELECT * FROM LinksPanel WHERE IdPanel = @p0 AND wSource = @p1 AND eEvent = @p2 AND bAlarm = 1 " +
                                              "ORDER BY iPriority", info.IdPanel, info.iEventSource, info.iEventType);
        }

        /// <summary>Whether another link than <paramref name="link"/> raises an alarm on this event of this source of the panel.</summary>
        public bool GetIFAlarmInSource(int link, int src, int evnt, int pnl)
        {
            return ScalarInt("SELECT COUNT(*) FROM LinksPanel WHERE ID <> @p0 AND IdPanel = @p1 AND wSource = @p2 AND eEvent = @p3 AND bAlarm = 1",
                             link, pnl, src, evnt) > 0;
        }

        /// <summary>The link's priority, or for a new link the lowest free priority of the source (0 when all are taken).</summary>
        public byte GetPriority(int id, int pnl, byte src, eACType pnltype)
        {
            int own = ScalarInt("SELECT iPriority FROM LinksPanel WHERE ID = @p0 AND IdPanel = @p1 AND wSource = @p2", id, pnl, src);
            if (own > 0) return (byte)own;
            return (byte)PanelsDB.FreeNumber(Query<int>("SELECT iPriority FROM LinksPanel WHERE IdPanel = @p0 AND wSource = @p1", pnl, src), 0, PanelsDB.MAX_PRIORITY);
        }

        /// <summary>The description of the source number of this kind on the panel.</summary>
        public string GetLinkSourceName(int pnl, byte src, eLinkSorce kind)
        {
            string sql;
            switch (kind)
            {
                case eLinkSorce.Input: sql = "SELECT tDesc FROM Input WHERE IdPanel = @p0 AND IdInOut = @p1"; break;
                case eLinkSorce.Output: sql = "SELECT tDesc FROM Output WHERE IdPanel = @p0 AND IdInOut = @p1"; break;
                case eLinkSorce.Reader: sql = "SELECT tDesc FROM Reader WHERE IdPanel = @p0 AND wReader = @p1"; break;
                case eLinkSorce.Door: sql = "SELECT tDesc FROM Doors WHERE IdPanel = @p0 AND wDoorNumber = @p1"; break;
                case eLinkSorce.Panel: sql = "SELECT tDesc FROM Panels WHERE ID = @p0 AND @p1 = @p1"; break;
                default: return "";
            }
            return (string)Scalar(sql, pnl, src) ?? "";
        }

        /// <summary>The number on its panel of element <paramref name="src"/> of the link's source kind (0 for the panel, -1 when unknown).</summary>
        public short GetSourceNumberById(int link, int src)
        {
            var kind = (eLinkSorce)ScalarInt("SELECT eSourceType FROM LinksPanel WHERE ID = @p0", link);
            string sql;
            switch (kind)
            {
                case eLinkSorce.Input: sql = "SELECT IdInOut FROM Input WHERE ID = @p0"; break;
                case eLinkSorce.Output: sql = "SELECT IdInOut FROM Output WHERE ID = @p0"; break;
                case eLinkSorce.Reader: sql = "SELECT wReader FROM Reader WHERE ID = @p0"; break;
                case eLinkSorce.Door: sql = "SELECT wDoorNumber FROM Doors WHERE ID = @p0"; break;
                case eLinkSorce.Panel: return 0;
                default: return -1;
            }
            object n = Scalar(sql, src);
            return n == null ? (short)-1 : System.Convert.ToInt16(n);
        }

        public int InsertLinksPanel(LinksPanelInfo info)
        {
            return InsertEntity("LinksPanel", info);
        }

        public void UpdateLinksPanel(LinksPanelInfo info)
        {
            UpdateEntity("LinksPanel", info);
        }

        /// <summary>Deletes the link with the computers that pop up its alarm.</summary>
        public void DeleteLinksPanel(LinksPanelInfo info)
        {
            LinkAlarmPCDB.Instance.DeleteLinkAlarmPCByLinkId(info.ID);
            DeleteEntity("LinksPanel", info.ID);
        }

        public void DeleteLinksPanelByPanel(int pnl)
        {
            LinkAlarmPCDB.Instance.DeleteLinkAlarmPCByPanel(pnl);
            Execute("DELETE FROM LinksPanel WHERE IdPanel = @p0", pnl);
        }
    }
}
