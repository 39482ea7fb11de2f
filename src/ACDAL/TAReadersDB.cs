using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The clocking readers of the time groups.</summary>
    public sealed class TAReadersDB : BaseDB<TAReadersDB>
    {
        public TAReadersInfo[] GetTAReadersByTimegroup(int idTimegroup)
        {
            return Query<TAReadersInfo>("SELECT * FROM TAReaders WHERE IdTimegroup = @p0 ORDER BY ID", idTimegroup);
        }

        /// <summary>Adds a reader to a time group; a reader is in a time group once.</summary>
        public int InsertTAReaders(TAReadersInfo info)
        {
            int id = ScalarInt("SELECT ID FROM TAReaders WHERE IdTimegroup = @p0 AND IdReader = @p1", info.IdTimegroup, info.IdReader);
            if (id > 0)
            {
                info.ID = id;
                UpdateEntity(TableName, info);
                return id;
            }
            return InsertEntity(TableName, info);
        }

        /// <summary>Removes all readers of the time group.</summary>
        public void DeleteTAReaders(int idTimegroup)
        {
            Execute("DELETE FROM TAReaders WHERE IdTimegroup = @p0", idTimegroup);
        }
    }
}
