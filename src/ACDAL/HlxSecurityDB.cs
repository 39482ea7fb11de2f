/*
 * Assembles a panel's security from the HlxSecurity row plus its parts, all keyed by the same
 * panel ID. The parts are general security and delays in the 20 or 40 form chosen by the closed
 * generic type, extended options, sirens and numbered auto-arming entries. Reading fills the parts
 * that were stored and keeps defaults for the rest. Writing upserts the main row first, then
 * stamps the panel's ID on each part and hands it to that part's table class.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Security of the HLX panels as one: a row a panel (ID = the panel's ID) that holds its general security, delays,
    /// extended options, auto-arming and sirens, each kept by its own table class.
    /// </summary>
    public sealed class HlxSecurityDB : BaseDB<HlxSecurityDB>
    {
        /// <summary>The panel's security with all its parts, or null when it was never stored.</summary>
        public SecurityType GetHlxSecurityInfo<SecurityType>(int id) where SecurityType : AbstractHlxSecurityInfo, new()
        {
            SecurityType info = Query<SecurityType>("SELECT * FROM HlxSecurity WHERE ID = @p0", id).FirstOrDefault();
            if (info == null) return null;
            // Only these two closed types get general security and delays; any other SecurityType
            // keeps the values new() gave them.
            var s20 = info as HlxSecurityInfo<HlxDelays20Info, HlxGeneralSecurity20Info>;
            var s40 = info as HlxSecurityInfo<HlxDelays40Info, HlxGeneralSecurityInfo>;
            if (s20 != null)
            {
                s20.GeneralSecurity = HlxGeneralSecurityDB.Instance.Get<HlxGeneralSecurity20Info>(id) ?? s20.GeneralSecurity;
                s20.delaysInfo = HlxDelaysDB.Instance.Get<HlxDelays20Info>(id) ?? s20.delaysInfo;
            }
            else if (s40 != null)
            {
                s40.GeneralSecurity = HlxGeneralSecurityDB.Instance.Get<HlxGeneralSecurityInfo>(id) ?? s40.GeneralSecurity;
                s40.delaysInfo = HlxDelaysDB.Instance.Get<HlxDelays40Info>(id) ?? s40.delaysInfo;
            }
            info.ExtendedOption = HlxExtendedOptionDB.Instance.GetHlxExtendedOptionInfo(id) ?? info.ExtendedOption;
            info.sirens = HlxSirensDB.Instance.GetHlxSirensInfo(id) ?? info.sirens;
            // Each stored entry goes to the slot its 1-based iNumber names, for example number 3
            // into autoArming[2]. Numbers outside 1..Length are skipped, and a later entry with
            // the same number overwrites an earlier one.
            foreach (HlxAutoArmingInfo aa in HlxAutoArmingDB.Instance.GetHlxAutoArmingInfos(id))
            {
                if (aa.iNumber >= 1 && aa.iNumber <= info.autoArming.Length) info.autoArming[aa.iNumber - 1] = aa;
            }
            return info;
        }

        /// <summary>Stores the security and all its parts as the panel's (info.ID).</summary>
        public void UpdateHlxSecurityInfo<SecurityType>(SecurityType info, bool noevents) where SecurityType : AbstractHlxSecurityInfo
        {
            if (info.ID <= 0) throw new ArgumentException("HlxSecurity needs the panel's ID");
            // UpdateEntity returns the count of rows changed; 0 means this panel has no row yet,
            // so it is inserted.
            if (UpdateEntity(TableName, info) == 0) InsertEntity(TableName, info);
            int id = info.ID;
            if (info.General != null)
            {
                info.General.ID = id;
                HlxGeneralSecurityDB.Instance.UpdateHlxGeneralSecurityInfo(info.General, true);
            }
            if (info.Delays != null)
            {
                info.Delays.ID = id;
                HlxDelaysDB.Instance.UpdateHlxDelaysInfo(info.Delays, true);
            }
            if (info.ExtendedOption != null)
            {
                info.ExtendedOption.ID = id;
                HlxExtendedOptionDB.Instance.UpdateHlxExtendedOptionInfo(info.ExtendedOption, true);
            }
            if (info.sirens != null)
            {
                info.sirens.ID = id;
                HlxSirensDB.Instance.UpdateHlxSirensInfo(info.sirens, true);
            }
            if (info.autoArming != null)
            {
                // Numbers follow slot position, so autoArming[0] is stored as number 1, matching
                // how the reader places entries back.
                for (int i = 0; i < info.autoArming.Length; i++)
                {
                    info.autoArming[i].PanelId = id;
                    info.autoArming[i].iNumber = i + 1;
                }
                HlxAutoArmingDB.Instance.UpdateHlxAutoArmingInfos(info.autoArming, true);
            }
        }
    }
}
