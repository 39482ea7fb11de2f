/*
 * Plain access to table ReaderFormatRules. The bits of one format are read by IdReaderFormat in ID
 * order, which ReaderFormatDB uses to fill and rewrite ReaderFormatInfo.Formats.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The bits of the reader formats (ReaderFormatInfo.Formats), in ID order.</summary>
    public sealed class ReaderFormatRulesDB : BaseDB<ReaderFormatRulesDB>
    {
        public ReaderFormatRuleInfo[] GetReaderFormatRuleByReaderFormatId(int id)
        {
            return Query<ReaderFormatRuleInfo>("SELECT * FROM ReaderFormatRules WHERE IdReaderFormat = @p0 ORDER BY ID", id);
        }

        public ReaderFormatRuleInfo GetReaderFormatRuleByID(int id)
        {
            return GetEntityById<ReaderFormatRuleInfo>(id);
        }

        public int InsertReaderFormatRule(ReaderFormatRuleInfo info)
        {
            // Returns what the base insert returns. ReaderFormatDB sets ID to 0 and the parent ID
            // before calling it.
            return InsertEntity(TableName, info);
        }

        public void UpdateReaderFormatRule(ReaderFormatRuleInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteReaderFormatRule(int id)
        {
            DeleteEntity(TableName, id);
        }
    }
}
