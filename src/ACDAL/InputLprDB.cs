/*
 * Reads, adds, updates and deletes the camera input records through BaseDB's entity helpers on the
 * class's TableName; InsertLprPanel passes on InsertEntity's int result.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Plate-reading cameras used as panel inputs.</summary>
    public sealed class InputLprDB : BaseDB<InputLprDB>
    {
        public InOutLprInfo[] GetLprPanels()
        {
            return GetEntitys<InOutLprInfo>();
        }

        public int InsertLprPanel(InOutLprInfo info)
        {
            return InsertEntity(TableName, info);
        }

        public void UpdateLprPanel(InOutLprInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteLprPanel(int id)
        {
            DeleteEntity(TableName, id);
        }
    }
}
