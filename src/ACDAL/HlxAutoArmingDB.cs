using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Auto-arming tables of the HLX panels: one row an entry, keyed by PanelId and its place iNumber (from 1).</summary>
    public sealed class HlxAutoArmingDB : BaseDB<HlxAutoArmingDB>
    {
        public HlxAutoArmingInfo[] GetHlxAutoArmingInfos(int pnlid)
        {
            return Query<HlxAutoArmingInfo>("SELECT * FROM HlxAutoArming WHERE PanelId = @p0 ORDER BY iNumber", pnlid);
        }

        /// <summary>Stores each entry as entry iNumber of its panel, replacing the one stored before.</summary>
        public void UpdateHlxAutoArmingInfos(HlxAutoArmingInfo[] infos, bool noevents)
        {
            foreach (HlxAutoArmingInfo info in infos)
            {
                if (info.PanelId <= 0 || info.iNumber <= 0) throw new ArgumentException("An auto-arming entry needs its panel and its place");
                info.ID = ScalarInt("SELECT ID FROM HlxAutoArming WHERE PanelId = @p0 AND iNumber = @p1", info.PanelId, info.iNumber);
                if (info.ID == 0) InsertEntity(TableName, info);
                else UpdateEntity(TableName, info);
            }
        }
    }
}
