using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Sirens of the HLX panels: one row a panel, its ID the panel's ID.</summary>
    public sealed class HlxSirensDB : BaseDB<HlxSirensDB>
    {
        public HlxSirensInfo GetHlxSirensInfo(int id)
        {
            return Query<HlxSirensInfo>("SELECT * FROM HlxSirens WHERE ID = @p0", id).FirstOrDefault();
        }

        public void UpdateHlxSirensInfo(HlxSirensInfo info, bool noevents)
        {
            if (info.ID <= 0) throw new ArgumentException("HlxSirens needs the panel's ID");
            if (UpdateEntity(TableName, info) == 0) InsertEntity(TableName, info);
        }
    }
}
