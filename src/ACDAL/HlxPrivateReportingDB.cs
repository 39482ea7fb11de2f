using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Private and pager reporting of the HLX panels: two rows a panel, keyed by PanelId and eReportingType.</summary>
    public sealed class HlxPrivateReportingDB : BaseDB<HlxPrivateReportingDB>
    {
        /// <summary>The panel's reporting group of the type, or null.</summary>
        public HlxPrivateReportingInfo GetHlxPrivateReportingInfo(int id, eHlxReportingType type)
        {
            HlxPrivateReportingInfo info = Query<HlxPrivateReportingInfo>(
                "SELECT * FROM HlxPrivateReporting WHERE PanelId = @p0 AND eReportingType = @p1", id, type).FirstOrDefault();
            if (info != null)
            {
                info.arrPhoneNumber = HlxPack.FromXml(Scalar("SELECT arrPhoneNumber FROM HlxPrivateReporting WHERE ID = @p0", info.ID), info.arrPhoneNumber);
            }
            return info;
        }

        /// <summary>Stores the group as the panel's (info.PanelId) group of the type, replacing the one stored before.</summary>
        public void UpdateHlxPrivateReportingInfo(HlxPrivateReportingInfo info, eHlxReportingType type, bool noevents)
        {
            if (info.PanelId <= 0) throw new ArgumentException("HlxPrivateReporting needs the panel's ID");
            info.eReportingType = type;
            info.ID = ScalarInt("SELECT ID FROM HlxPrivateReporting WHERE PanelId = @p0 AND eReportingType = @p1", info.PanelId, type);
            if (info.ID == 0) InsertEntity(TableName, info);
            else UpdateEntity(TableName, info);
            Execute("UPDATE HlxPrivateReporting SET arrPhoneNumber = @p0 WHERE ID = @p1", HlxPack.Xml(info.arrPhoneNumber), info.ID);
        }
    }
}
