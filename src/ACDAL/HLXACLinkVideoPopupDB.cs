using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>On which computers a camera link of an HLX event pops up its video: one row a link and computer.</summary>
    public sealed class HLXACLinkVideoPopupDB : BaseDB<HLXACLinkVideoPopupDB>
    {
        public HLXACLinkVideoPopupInfo[] GetHLXACLinkVideoPopupInfoLinkId(int linkid)
        {
            return Query<HLXACLinkVideoPopupInfo>("SELECT * FROM HLXACLinkVideoPopup WHERE LinkId = @p0 ORDER BY tPC", linkid);
        }

        public HLXACLinkVideoPopupInfo GetHLXACLinkVideoPopupInfoLinkIdPC(int linkid, string pc)
        {
            return Query<HLXACLinkVideoPopupInfo>("SELECT * FROM HLXACLinkVideoPopup WHERE LinkId = @p0 AND tPC = @p1", linkid, pc).FirstOrDefault();
        }

        /// <summary>
        /// Stores the pop-up of the link on the computer (replacing the one stored before) and returns it with its ID;
        /// null when the link does not exist.
        /// </summary>
        public HLXACLinkVideoPopupInfo InsertHLXACLinkVideoPopupInfo(HLXACLinkVideoPopupInfo info)
        {
            if (ScalarInt("SELECT COUNT(*) FROM HLXACLink WHERE ID = @p0", info.LinkId) == 0) return null;
            info.ID = ScalarInt("SELECT ID FROM HLXACLinkVideoPopup WHERE LinkId = @p0 AND tPC = @p1", info.LinkId, info.tPC);
            if (info.ID == 0) InsertEntity(TableName, info);
            else UpdateEntity(TableName, info);
            return info;
        }

        public void UpdateHLXACLinkVideoPopupInfo(HLXACLinkVideoPopupInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteHLXACLinkVideoPopupInfoLinkId(int id)
        {
            Execute("DELETE FROM HLXACLinkVideoPopup WHERE LinkId = @p0", id);
        }

        public void DeleteHLXACLinkVideoPopupInfoLinkIdPC(int id, string pc)
        {
            Execute("DELETE FROM HLXACLinkVideoPopup WHERE LinkId = @p0 AND tPC = @p1", id, pc);
        }
    }
}
