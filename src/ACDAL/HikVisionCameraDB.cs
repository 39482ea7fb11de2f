/*
 * Stores the camera channels of HikVision recorders. Insert and update both run Check first: it
 * throws unless the recorder exists in HikVisionServerDB and no other camera of that recorder uses
 * the channel. Deleting a camera also deletes its CameraOptions rows.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Cameras (channels) of the HikVision recorders.</summary>
    public sealed class HikVisionCameraDB : BaseDB<HikVisionCameraDB>
    {
        public HikVisionCameraInfo[] GetHikVisionCameras()
        {
            return GetEntitys<HikVisionCameraInfo>();
        }

        public HikVisionCameraInfo GetHikVisionCameraById(int id)
        {
            return GetEntityById<HikVisionCameraInfo>(id);
        }

        public HikVisionCameraInfo[] GetHikVisionCameraByIdHikVisionServer(int idServer)
        {
            return Query<HikVisionCameraInfo>("SELECT * FROM HikVisionCamera WHERE IdHikVisionServer = @p0 ORDER BY iChannel, ID", idServer);
        }

        /// <summary>The cameras of all recorders (what the HASP channel limit counts).</summary>
        public int GetHikVisionCamerasCount()
        {
            // Counts only cameras whose IdHikVisionServer still matches a recorder row. Camera
            // rows without a recorder are left out, so this count can be smaller than the length
            // of GetHikVisionCameras().
            return ScalarInt("SELECT COUNT(*) FROM HikVisionCamera WHERE IdHikVisionServer IN (SELECT ID FROM HikVisionServer)");
        }

        public bool HasHikVisionCameras()
        {
            return GetHikVisionCamerasCount() > 0;
        }

        /// <summary>Adds a camera to an existing recorder on a channel of its own; returns its ID.</summary>
        public int InsertHikVisionCamera(HikVisionCameraInfo info)
        {
            Check(info);
            return InsertEntity(TableName, info);
        }

        public void UpdateHikVisionCamera(HikVisionCameraInfo info)
        {
            Check(info);
            UpdateEntity(TableName, info);
        }

        /// <summary>Deletes the camera with its viewing options.</summary>
        public void DeleteHikVisionCamera(int id)
        {
            // Both statements share @p0, the camera ID. The options are matched on eCameraType as
            // well, so options with the same IdCamera for another camera type stay.
            Execute("DELETE FROM CameraOptions WHERE eCameraType = @p1 AND IdCamera = @p0; DELETE FROM HikVisionCamera WHERE ID = @p0", id, eCameraType.HikVision);
        }

        private void Check(HikVisionCameraInfo info)
        {
            // Relies on the lookup giving an entity with ID 0, not null, when the recorder is
            // missing.
            if (HikVisionServerDB.Instance.GetHikVisionServerById(info.IdHikVisionServer).ID == 0)
            {
                throw new ArgumentException("No HikVision server " + info.IdHikVisionServer);
            }
            // "ID <> @p2" lets a camera keep its own channel. Updating camera 7 on channel 2 of
            // recorder 1 passes, while a new camera with ID 0 on that channel finds camera 7 and
            // throws.
            if (ScalarInt("SELECT COUNT(*) FROM HikVisionCamera WHERE IdHikVisionServer = @p0 AND iChannel = @p1 AND ID <> @p2",
                          info.IdHikVisionServer, info.iChannel, info.ID) > 0)
            {
                throw new ArgumentException("Channel " + info.iChannel + " of HikVision server " + info.IdHikVisionServer + " has a camera already");
            }
        }
    }
}
