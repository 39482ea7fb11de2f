using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// General security of the HLX panels: one row a panel, its ID the panel's ID, read as HlxGeneralSecurity20Info or HlxGeneralSecurityInfo by the panel's type.
    /// </summary>
    public sealed class HlxGeneralSecurityDB : BaseDB<HlxGeneralSecurityDB>
    {
        public HlxGeneralSecurityInfo GetHlxGeneralSecurityInfo(int id)
        {
            return HlxPanelDB.Instance.Is40(id) ? (HlxGeneralSecurityInfo)Get<HlxGeneralSecurityInfo>(id) : Get<HlxGeneralSecurity20Info>(id);
        }

        internal T Get<T>(int id) where T : HlxGeneralSecurityInfo, new()
        {
            return Query<T>("SELECT * FROM HlxGeneralSecurity WHERE ID = @p0", id).FirstOrDefault();
        }

        public void UpdateHlxGeneralSecurityInfo(HlxGeneralSecurityInfo info, bool noevents)
        {
            if (info.ID <= 0) throw new ArgumentException("HlxGeneralSecurity needs the panel's ID");
            if (UpdateEntity(TableName, info) == 0) InsertEntity(TableName, info);
        }
    }
}
