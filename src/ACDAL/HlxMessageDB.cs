/*
 * Keeps one message row per panel. CustomDescription is stored as XML text through HlxPack and is
 * read and written by its own query beside the entity mapping.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Voice and keypad messages of the HLX panels: one row a panel, its ID the panel's ID.</summary>
    public sealed class HlxMessageDB : BaseDB<HlxMessageDB>
    {
        public HlxMessageInfo GetHlxMessageInfo(int id)
        {
            HlxMessageInfo info = Query<HlxMessageInfo>("SELECT * FROM HlxMessage WHERE ID = @p0", id).FirstOrDefault();
            if (info != null)
            {
                // An empty or NULL column leaves the CustomDescription the entity mapping
                // produced.
                info.CustomDescription = HlxPack.FromXml(Scalar("SELECT CustomDescription FROM HlxMessage WHERE ID = @p0", id), info.CustomDescription);
            }
            return info;
        }

        public void UpdateHlxMessageInfo(HlxMessageInfo msg, bool noevents)
        {
            if (msg.ID <= 0) throw new ArgumentException("HlxMessage needs the panel's ID");
            if (UpdateEntity(TableName, msg) == 0) InsertEntity(TableName, msg);
            // Follows the upsert so the row exists before the packed text is written.
            Execute("UPDATE HlxMessage SET CustomDescription = @p0 WHERE ID = @p1", HlxPack.Xml(msg.CustomDescription), msg.ID);
        }
    }
}
