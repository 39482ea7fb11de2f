using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Miscellaneous communication settings of the HLX panels: one row a panel, its ID the panel's ID, read as HlxMiscellaneousInfo or HlxMiscellaneous40Info by the panel's type.
    /// </summary>
    public sealed class HlxMiscellaneousDB : BaseDB<HlxMiscellaneousDB>
    {
        public HlxMiscellaneousInfo GetHlxMiscellaneousInfo(int id)
        {
            return HlxPanelDB.Instance.Is40(id) ? (HlxMiscellaneousInfo)Get<HlxMiscellaneous40Info>(id) : Get<HlxMiscellaneousInfo>(id);
        }

        internal T Get<T>(int id) where T : HlxMiscellaneousInfo, new()
        {
            return Query<T>("SELECT * FROM HlxMiscellaneous WHERE ID = @p0", id).FirstOrDefault();
        }

        public void UpdateHlxMiscellaneousInfo(HlxMiscellaneousInfo info, bool noevents)
        {
            if (info.ID <= 0) throw new ArgumentException("HlxMiscellaneous needs the panel's ID");
            if (UpdateEntity(TableName, info) == 0) InsertEntity(TableName, info);
        }
    }
}
