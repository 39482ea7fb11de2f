using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Extended security options of the HLX panels: one row a panel, its ID the panel's ID.</summary>
    public sealed class HlxExtendedOptionDB : BaseDB<HlxExtendedOptionDB>
    {
        public HlxExtendedOptionInfo GetHlxExtendedOptionInfo(int id)
        {
            return Query<HlxExtendedOptionInfo>("SELECT * FROM HlxExtendedOption WHERE ID = @p0", id).FirstOrDefault();
        }

        public void UpdateHlxExtendedOptionInfo(HlxExtendedOptionInfo info, bool noevents)
        {
            if (info.ID <= 0) throw new ArgumentException("HlxExtendedOption needs the panel's ID");
            if (UpdateEntity(TableName, info) == 0) InsertEntity(TableName, info);
        }
    }
}
