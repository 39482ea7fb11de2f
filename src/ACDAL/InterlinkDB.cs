/*
 * Reads, adds, updates and deletes interlink records with BaseDB's entity helpers on TableName;
 * InsertInterlink passes on InsertEntity's int result.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Interlinks: panel events that operate a camera and an output.</summary>
    public sealed class InterlinkDB : BaseDB<InterlinkDB>
    {
        public InterlinkInfo[] GetInterlinks()
        {
            return GetEntitys<InterlinkInfo>();
        }

        public InterlinkInfo GetInterlinkById(int id)
        {
            return GetEntityById<InterlinkInfo>(id);
        }

        public int InsertInterlink(InterlinkInfo info)
        {
            return InsertEntity(TableName, info);
        }

        public void UpdateInterlink(InterlinkInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteInterlink(int id)
        {
            DeleteEntity(TableName, id);
        }
    }
}
