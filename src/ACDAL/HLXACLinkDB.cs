using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Links from an HLX panel's events to AC relays and cameras; a link names an HLX panel that exists.</summary>
    public sealed class HLXACLinkDB : BaseDB<HLXACLinkDB>
    {
        /// <summary>The links of the HLX panel's events.</summary>
        public HLXACLinkInfo[] GetHLXACLinkInfoByHlxPanel(int panelid)
        {
            return Query<HLXACLinkInfo>("SELECT * FROM HLXACLink WHERE HLXPanelId = @p0 ORDER BY ID", panelid);
        }

        /// <summary>The links that act on a relay of the AC panel.</summary>
        public HLXACLinkInfo[] GetHLXACLinkInfoByPanel(int panelid)
        {
            return Query<HLXACLinkInfo>("SELECT * FROM HLXACLink WHERE PanelId = @p0 ORDER BY ID", panelid);
        }

        public HLXACLinkInfo[] GetHLXACLinkInfos()
        {
            return GetEntitys<HLXACLinkInfo>();
        }

        public HLXACLinkInfo GetHLXACLinkInfoByID(int id)
        {
            return Query<HLXACLinkInfo>("SELECT * FROM HLXACLink WHERE ID = @p0", id).FirstOrDefault();
        }

        /// <summary>Stores a new link and returns it with its ID; null when its HLX panel does not exist.</summary>
        public HLXACLinkInfo InsertHLXACLinkInfo(HLXACLinkInfo info)
        {
            if (ScalarInt("SELECT COUNT(*) FROM HlxPanel WHERE ID = @p0", info.HLXPanelId) == 0) return null;
            InsertEntity(TableName, info);
            return info;
        }

        /// <summary>Stores the link; null when there is no such link or its HLX panel does not exist.</summary>
        public HLXACLinkInfo UpdateHLXACLinkInfo(HLXACLinkInfo info)
        {
            if (ScalarInt("SELECT COUNT(*) FROM HlxPanel WHERE ID = @p0", info.HLXPanelId) == 0) return null;
            return UpdateEntity(TableName, info) == 0 ? null : info;
        }

        /// <summary>Deletes the link and its video pop-ups.</summary>
        public void DeleteHLXACLinkInfo(int id)
        {
            Execute("DELETE FROM HLXACLinkVideoPopup WHERE LinkId = @p0; DELETE FROM HLXACLink WHERE ID = @p0;", id);
        }
    }
}
