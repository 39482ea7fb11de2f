using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>HikVision recorders (DVR/NVR); their cameras are in HikVisionCamera.</summary>
    public sealed class HikVisionServerDB : BaseDB<HikVisionServerDB>
    {
        public HikVisionServerInfo[] GetHikVisionServers()
        {
            return GetEntitys<HikVisionServerInfo>();
        }

        public HikVisionServerInfo GetHikVisionServerById(int id)
        {
            return GetEntityById<HikVisionServerInfo>(id);
        }

        public int GetHikVisionServersCount()
        {
            return GetEntityCount();
        }

        /// <summary>Whether no other recorder has the same address (IP, compared without case, and port).</summary>
        public bool IsAddressUnique(HikVisionServerInfo info)
        {
            return ScalarInt("SELECT COUNT(*) FROM HikVisionServer WHERE UPPER(TRIM(tIPAddress)) = UPPER(TRIM(@p0)) AND iPort = @p1 AND ID <> @p2",
                             info.tIPAddress ?? "", info.iPort, info.ID) == 0;
        }

        /// <summary>Adds the recorder and returns it with its ID; its address must be unique.</summary>
        public HikVisionServerInfo InsertHikVisionServer(HikVisionServerInfo info)
        {
            if (!IsAddressUnique(info))
            {
                throw new ArgumentException("A HikVision server at " + info.tIPAddress + ":" + info.iPort + " exists already");
            }
            InsertEntity(TableName, info);
            return info;
        }

        public void UpdateHikVisionServer(HikVisionServerInfo info)
        {
            if (!IsAddressUnique(info))
            {
                throw new ArgumentException("A HikVision server at " + info.tIPAddress + ":" + info.iPort + " exists already");
            }
            UpdateEntity(TableName, info);
        }

        /// <summary>Deletes the recorder with its cameras and their viewing options.</summary>
        public void DeleteHikVisionServer(int id)
        {
            Execute("DELETE FROM CameraOptions WHERE eCameraType = @p1 AND IdCamera IN (SELECT ID FROM HikVisionCamera WHERE IdHikVisionServer = @p0); " +
                    "DELETE FROM HikVisionCamera WHERE IdHikVisionServer = @p0; DELETE FROM HikVisionServer WHERE ID = @p0", id, eCameraType.HikVision);
        }
    }
}
