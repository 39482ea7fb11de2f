using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>How each client PC shows each camera.</summary>
    public sealed class CameraOptionsDB : BaseDB<CameraOptionsDB>
    {
        public CameraOptionsInfo[] GetCameraOptions()
        {
            return GetEntitys<CameraOptionsInfo>();
        }

        public CameraOptionsInfo GetCameraOptionsById(int id)
        {
            return GetEntityById<CameraOptionsInfo>(id);
        }

        public CameraOptionsInfo[] GetCameraOptionsByCamera(int idCamera, eCameraType type)
        {
            return Query<CameraOptionsInfo>("SELECT * FROM CameraOptions WHERE IdCamera = @p0 AND eCameraType = @p1 ORDER BY ID", idCamera, type);
        }

        /// <summary>The options of the camera on that PC (its name compared without case).</summary>
        public CameraOptionsInfo GetCameraOptionsByCameraAndPC(int idCamera, string pcName, eCameraType type)
        {
            return QueryFirst<CameraOptionsInfo>("SELECT * FROM CameraOptions WHERE IdCamera = @p0 AND eCameraType = @p2 AND UPPER(tPCName) = UPPER(@p1) ORDER BY ID",
                                                 idCamera, pcName ?? "", type);
        }

        /// <summary>Stores the options of a camera on a PC; a PC has one set per camera, which a second insert replaces.</summary>
        public int InsertCameraOptions(CameraOptionsInfo info)
        {
            int id = GetCameraOptionsByCameraAndPC(info.IdCamera, info.tPCName, info.eCameraType).ID;
            if (id > 0)
            {
                info.ID = id;
                UpdateEntity(TableName, info);
                return id;
            }
            return InsertEntity(TableName, info);
        }

        public void UpdateCameraOptions(CameraOptionsInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteCameraOptions(int id)
        {
            DeleteEntity(TableName, id);
        }

        public void DeleteCameraOptionsByCamera(int idCamera, eCameraType type)
        {
            Execute("DELETE FROM CameraOptions WHERE IdCamera = @p0 AND eCameraType = @p1", idCamera, type);
        }
    }
}
