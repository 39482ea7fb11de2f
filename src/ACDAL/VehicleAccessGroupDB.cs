using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Vehicle access groups; the cameras and time zones they pass are in VehicleAccessGrpCameraTZ.</summary>
    public sealed class VehicleAccessGroupDB : BaseDB<VehicleAccessGroupDB>
    {
        public VehicleAccessGroupInfo[] GetVehicleAccessGroup()
        {
            return GetEntitys<VehicleAccessGroupInfo>();
        }

        public VehicleAccessGroupInfo GetVehicleAccessGroupById(int id)
        {
            return GetEntityById<VehicleAccessGroupInfo>(id);
        }

        public int InsertVehicleAccessGroup(VehicleAccessGroupInfo info)
        {
            return InsertEntity(TableName, info);
        }

        public void UpdateVehicleAccessGroup(VehicleAccessGroupInfo info)
        {
            UpdateEntity(TableName, info);
        }

        /// <summary>Deletes the group with its camera time zones; its vehicles are left without group.</summary>
        public void DeleteVehicleAccessGroup(int id)
        {
            Execute("DELETE FROM VehicleAccessGrpCameraTZ WHERE IdVehicleAccessGroup = @p0; UPDATE Vehicle SET AccessGroup = 0 WHERE AccessGroup = @p0; " +
                    "DELETE FROM VehicleAccessGroup WHERE ID = @p0", id);
        }
    }
}
