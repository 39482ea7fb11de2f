/*
 * Loads each reader format together with its bits and custom rules, and saves all three as a unit.
 * The format row goes through the entity helpers, then SaveParts rewrites the child lists.
 * SaveParts leaves a null list untouched and replaces a non-null one wholesale.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Reader formats, with their bits (Formats, table ReaderFormatRules) and their custom rules (Rules, table ReaderRuleData).</summary>
    public sealed class ReaderFormatDB : BaseDB<ReaderFormatDB>
    {
        public ReaderFormatInfo[] GetReaderFormats()
        {
            // Each format costs two more queries, one for each child table.
            return GetEntitys<ReaderFormatInfo>().Select(WithParts).ToArray();
        }

        public ReaderFormatInfo GetReaderFormatByID(int id)
        {
            return WithParts(GetEntityById<ReaderFormatInfo>(id));
        }

        public int InsertReaderFormat(ReaderFormatInfo info)
        {
            InsertEntity(TableName, info);
            SaveParts(info);
            return info.ID;
        }

        /// <summary>Updates the format, and its bits and rules when it has them.</summary>
        public void UpdateReaderFormat(ReaderFormatInfo info)
        {
            UpdateEntity(TableName, info);
            SaveParts(info);
        }

        public void DeleteReaderFormat(int id)
        {
            // The children are removed before the format, so no bits or rules keep an
            // IdReaderFormat that no longer exists.
            Execute("DELETE FROM ReaderFormatRules WHERE IdReaderFormat = @p0", id);
            Execute("DELETE FROM ReaderRuleData WHERE IdReaderFormat = @p0", id);
            DeleteEntity(TableName, id);
        }

        private static ReaderFormatInfo WithParts(ReaderFormatInfo info)
        {
            info.Formats = ReaderFormatRulesDB.Instance.GetReaderFormatRuleByReaderFormatId(info.ID);
            info.Rules = ReaderRuleDataDB.Instance.GetReaderRuleByFormatRuleId(info.ID);
            return info;
        }

        private void SaveParts(ReaderFormatInfo info)
        {
            // Example: Formats null and Rules empty keep the stored bits but delete every rule of
            // the format.
            if (info.Formats != null)
            {
                Execute("DELETE FROM ReaderFormatRules WHERE IdReaderFormat = @p0", info.ID);
                foreach (ReaderFormatRuleInfo f in info.Formats)
                {
                    // The ID is reset and the parent ID set on each bit, so it is stored as a new
                    // row of this format, whatever format it was loaded from.
                    f.ID = 0;
                    f.IdReaderFormat = info.ID;
                    ReaderFormatRulesDB.Instance.InsertReaderFormatRule(f);
                }
            }
            if (info.Rules != null)
            {
                Execute("DELETE FROM ReaderRuleData WHERE IdReaderFormat = @p0", info.ID);
                foreach (ReaderRuleDataInfo r in info.Rules)
                {
                    r.ID = 0;
                    r.IdReaderFormat = info.ID;
                }
                ReaderRuleDataDB.Instance.InsertReaderRuleData(info.Rules);
            }
        }
    }
}
