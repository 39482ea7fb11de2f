/*
 * Keeps pairs of reader and client PC name in table ReaderAccess. Lookups by PC name compare
 * case-insensitively, and all rows of one reader can be listed or deleted at once.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The readers each client PC may use.</summary>
    public sealed class ReaderAccessDB : BaseDB<ReaderAccessDB>
    {
        /// <summary>
        /// Shared start of the filtered queries; each caller appends its own condition and
        /// ordering.
        /// </summary>
        private const string Select = "SELECT * FROM ReaderAccess WHERE ";

        public ReaderAccessInfo[] GetReaderAccess()
        {
            return GetEntitys<ReaderAccessInfo>();
        }

        public ReaderAccessInfo GetReaderAccessById(int id)
        {
            return GetEntityById<ReaderAccessInfo>(id);
        }

        public ReaderAccessInfo[] GetReaderAccessByReader(int rdr)
        {
            return Query<ReaderAccessInfo>(Select + "IdReader = @p0 ORDER BY ID", rdr);
        }

        public ReaderAccessInfo[] GetReaderAccessByPcName(string pcname)
        {
            // COLLATE NOCASE lets "PC1" match "pc1"; SQLite folds only ASCII letters this way.
            return Query<ReaderAccessInfo>(Select + "tPcName = @p0 COLLATE NOCASE ORDER BY ID", pcname);
        }

        public ReaderAccessInfo GetReaderAccessByReaderAndPcName(int rdr, string pcname)
        {
            // Only the first matching row is taken, so a duplicated pair of reader and PC yields
            // just one.
            return QueryFirst<ReaderAccessInfo>(Select + "IdReader = @p0 AND tPcName = @p1 COLLATE NOCASE", rdr, pcname);
        }

        public int InsertReaderAccess(ReaderAccessInfo info)
        {
            return InsertEntity(TableName, info);
        }

        public void UpdateReaderAccess(ReaderAccessInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteReaderAccess(int id)
        {
            DeleteEntity(TableName, id);
        }

        public void DeleteReaderAccessByReader(int rdr)
        {
            Execute("DELETE FROM ReaderAccess WHERE IdReader = @p0", rdr);
        }
    }
}
