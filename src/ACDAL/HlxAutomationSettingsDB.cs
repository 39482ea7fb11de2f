/*
 * Reads and writes one automation row per HLX panel, keyed by the panel's ID. The PGM value takes
 * its own path: the get reads the PGM column with a separate query after the row query, and the
 * update writes it with its own UPDATE after the entity is stored.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Automation (the two PGM outputs and the keypad option) of the HLX panels: one row a panel, its ID the panel's ID.</summary>
    public sealed class HlxAutomationSettingsDB : BaseDB<HlxAutomationSettingsDB>
    {
        public HlxAutomationSettingsInfo GetHlxAutomationSettingsInfo(int id)
        {
            HlxAutomationSettingsInfo info = Query<HlxAutomationSettingsInfo>("SELECT * FROM HlxAutomationSettings WHERE ID = @p0", id).FirstOrDefault();
            if (info != null)
            {
                // The raw PGM column goes to HlxPack.FromXml along with the value the row query
                // filled in.
                info.PGM = HlxPack.FromXml(Scalar("SELECT PGM FROM HlxAutomationSettings WHERE ID = @p0", id), info.PGM);
            }
            return info;
        }

        public void UpdateHlxAutomationSettingsInfo(HlxAutomationSettingsInfo info, bool noevents)
        {
            if (info.ID <= 0) throw new ArgumentException("HlxAutomationSettings needs the panel's ID");
            // Update first; 0 rows changed means no row yet, so the first save inserts it. The PGM
            // UPDATE then finds the row either way.
            if (UpdateEntity(TableName, info) == 0) InsertEntity(TableName, info);
            Execute("UPDATE HlxAutomationSettings SET PGM = @p0 WHERE ID = @p1", HlxPack.Xml(info.PGM), info.ID);
        }
    }
}
