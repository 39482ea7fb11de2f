/*
 * Keeps the rows that tie a door to an HLX panel, read or deleted by door, by HLX panel or by row
 * ID. The inserts and the update hand rows straight to the base entity methods with no check for
 * duplicates or for whether the door or panel exists. Replacing a door's links therefore takes a
 * delete by DoorId before the inserts, since inserting alone adds rows beside the old ones.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Which HLX panel a door arms or disarms (eRemoteActivation) when it is used: one row a door and HLX panel.</summary>
    public sealed class HLXDoorRemoteActivationDB : BaseDB<HLXDoorRemoteActivationDB>
    {
        public HLXDoorRemoteActivationInfo[] GetHLXDoorRemoteActivationInfoByHLX(int id)
        {
            return Query<HLXDoorRemoteActivationInfo>("SELECT * FROM HLXDoorRemoteActivation WHERE HLXId = @p0 ORDER BY ID", id);
        }

        public HLXDoorRemoteActivationInfo[] GetHLXDoorRemoteActivationInfoLinkByDoor(int id)
        {
            return Query<HLXDoorRemoteActivationInfo>("SELECT * FROM HLXDoorRemoteActivation WHERE DoorId = @p0 ORDER BY ID", id);
        }

        public HLXDoorRemoteActivationInfo GetHLXDoorRemoteActivationInfoLinkByID(int id)
        {
            // Gives null, not an empty entity, when no row has the ID, so callers test for null.
            return Query<HLXDoorRemoteActivationInfo>("SELECT * FROM HLXDoorRemoteActivation WHERE ID = @p0", id).FirstOrDefault();
        }

        public HLXDoorRemoteActivationInfo InsertHLXDoorRemoteActivationInfo(HLXDoorRemoteActivationInfo info)
        {
            InsertEntity(TableName, info);
            // The int InsertEntity returns is dropped; the same object goes back to the caller.
            return info;
        }

        public void InsertHLXDoorRemoteActivationInfos(HLXDoorRemoteActivationInfo[] infos)
        {
            // Each row goes in through its own InsertEntity call with no transaction here, so a
            // failure partway leaves the earlier rows stored. A null array throws before any
            // insert.
            foreach (HLXDoorRemoteActivationInfo info in infos) InsertEntity(TableName, info);
        }

        public void UpdateHLXDoorRemoteActivationInfo(HLXDoorRemoteActivationInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteHLXDoorRemoteActivationInfoDoorId(int id)
        {
            // Clears every HLX link of the door, the usual step before storing its new set.
            Execute("DELETE FROM HLXDoorRemoteActivation WHERE DoorId = @p0", id);
        }

        public void DeleteHLXDoorRemoteActivationInfoHLXId(int id)
        {
            Execute("DELETE FROM HLXDoorRemoteActivation WHERE HLXId = @p0", id);
        }

        public void DeleteHLXDoorRemoteActivationInfoById(int id)
        {
            DeleteEntity(TableName, id);
        }
    }
}
