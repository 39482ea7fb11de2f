using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Entry and exit delays of the HLX panels: one row a panel, its ID the panel's ID, read as HlxDelays20Info or HlxDelays40Info by the panel's type.
    /// </summary>
    public sealed class HlxDelaysDB : BaseDB<HlxDelaysDB>
    {
        public HlxDelaysInfo GetHlxDelaysInfo(int id)
        {
            return HlxPanelDB.Instance.Is40(id) ? (HlxDelaysInfo)Get<HlxDelays40Info>(id) : Get<HlxDelays20Info>(id);
        }

        internal T Get<T>(int id) where T : HlxDelaysInfo, new()
        {
            return Query<T>("SELECT * FROM HlxDelays WHERE ID = @p0", id).FirstOrDefault();
        }

        public void UpdateHlxDelaysInfo(HlxDelaysInfo info, bool noevents)
        {
            if (info.ID <= 0) throw new ArgumentException("HlxDelays needs the panel's ID");
            if (UpdateEntity(TableName, info) == 0) InsertEntity(TableName, info);
        }
    }
}
