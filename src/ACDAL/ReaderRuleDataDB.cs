/*
 * Plain access to table ReaderRuleData. The rules of a format are read by IdReaderFormat in ID
 * order, and ReaderFormatDB writes them as a batch.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The custom rules of the reader formats (ReaderFormatInfo.Rules).</summary>
    public sealed class ReaderRuleDataDB : BaseDB<ReaderRuleDataDB>
    {
        public ReaderRuleDataInfo[] GetReaderRules()
        {
            return GetEntitys<ReaderRuleDataInfo>();
        }

        public ReaderRuleDataInfo GetReaderRuleByID(int id)
        {
            return GetEntityById<ReaderRuleDataInfo>(id);
        }

        /// <summary>The rules of the reader format.</summary>
        public ReaderRuleDataInfo[] GetReaderRuleByFormatRuleId(int id)
        {
            // Despite the method name, the filter is the reader format's ID, the same value
            // WithParts passes.
            return Query<ReaderRuleDataInfo>("SELECT * FROM ReaderRuleData WHERE IdReaderFormat = @p0 ORDER BY ID", id);
        }

        public void InsertReaderRuleData(ReaderRuleDataInfo[] infos)
        {
            // Each rule is inserted as given, one call per row. A null array throws, and clearing
            // the IDs is left to the caller.
            foreach (ReaderRuleDataInfo info in infos)
            {
                InsertEntity(TableName, info);
            }
        }

        public void UpdateReaderRule(ReaderRuleDataInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteReaderRule(int id)
        {
            DeleteEntity(TableName, id);
        }
    }
}
