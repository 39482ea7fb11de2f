using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>GPRS settings of the HLX panels: one row a panel, its ID the panel's ID.</summary>
    public sealed class HlxGprsDB : BaseDB<HlxGprsDB>
    {
        public HlxGprsInfo GetHlxGprsInfo(int id)
        {
            return Query<HlxGprsInfo>("SELECT * FROM HlxGprs WHERE ID = @p0", id).FirstOrDefault();
        }

        public void UpdateHlxGprsInfo(HlxGprsInfo info, bool noevents)
        {
            if (info.ID <= 0) throw new ArgumentException("HlxGprs needs the panel's ID");
            if (UpdateEntity(TableName, info) == 0) InsertEntity(TableName, info);
        }
    }
}
