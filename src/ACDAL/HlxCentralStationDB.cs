/*
 * Reads and writes one central-station row per HLX panel, keyed by the panel's ID. The two
 * receiver columns are read raw by a second query and unpacked with HlxPack, and on saving they
 * are packed back by a separate UPDATE after the row is stored.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Central-station reporting of the HLX panels (both receivers): one row a panel, its ID the panel's ID.</summary>
    public sealed class HlxCentralStationDB : BaseDB<HlxCentralStationDB>
    {
        /// <summary>
        /// Carries the two receiver columns as stored, for HlxPack.FromXml to read.
        /// </summary>
        private sealed class Receivers
        {
            public string CSPrimary;
            public string CSSecondary;
        }

        public HlxCentralStationInfo GetHlxCentralStationInfo(int id)
        {
            HlxCentralStationInfo info = Query<HlxCentralStationInfo>("SELECT * FROM HlxCentralStation WHERE ID = @p0", id).FirstOrDefault();
            if (info != null)
            {
                // Index 0 relies on the row the first query has just found.
                Receivers r = Query<Receivers>("SELECT CSPrimary, CSSecondary FROM HlxCentralStation WHERE ID = @p0", id)[0];
                info.CSPrimary = HlxPack.FromXml(r.CSPrimary, info.CSPrimary);
                info.CSSecondary = HlxPack.FromXml(r.CSSecondary, info.CSSecondary);
            }
            return info;
        }

        public void UpdateHlxCentralStationInfo(HlxCentralStationInfo info, bool noevents)
        {
            if (info.ID <= 0) throw new ArgumentException("HlxCentralStation needs the panel's ID");
            // A save that changes 0 rows means the panel has no row yet, so it is inserted. The
            // UPDATE that follows writes both receivers onto it.
            if (UpdateEntity(TableName, info) == 0) InsertEntity(TableName, info);
            Execute("UPDATE HlxCentralStation SET CSPrimary = @p0, CSSecondary = @p1 WHERE ID = @p2",
                    HlxPack.Xml(info.CSPrimary), HlxPack.Xml(info.CSSecondary), info.ID);
        }
    }
}
