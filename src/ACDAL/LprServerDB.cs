using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The plate-recognition server; its cameras are in LprCamera.</summary>
    public sealed class LprServerDB : BaseDB<LprServerDB>
    {
        /// <summary>The server (the first; ID 0 when there is none) with its cameras.</summary>
        public LPRServerInfo GetLPRServer()
        {
            LPRServerInfo info = QueryFirst<LPRServerInfo>("SELECT * FROM LprServer ORDER BY ID LIMIT 1");
            info.Cameras = Query<LprCameraInfo>("SELECT * FROM LprCamera WHERE IdLPRServer = @p0 ORDER BY ID", info.ID);
            return info;
        }

        /// <summary>Stores the server only, not its cameras.</summary>
        public int InsertLPRServer(LPRServerInfo info)
        {
            return InsertEntity(TableName, info);
        }

        public void UpdateLPRServer(LPRServerInfo info)
        {
            UpdateEntity(TableName, info);
        }

        /// <summary>Deletes the server with its cameras.</summary>
        public void DeleteLPRServer(int id)
        {
            Execute("DELETE FROM LprCamera WHERE IdLPRServer = @p0; DELETE FROM LprServer WHERE ID = @p0", id);
        }
    }
}
