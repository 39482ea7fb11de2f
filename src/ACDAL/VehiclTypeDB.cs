/*
 * Passes vehicle types through the BaseDB helpers. Deleting a type first resets the type of its
 * vehicles to 0 and then removes the type row, in a single batch.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Vehicle types.</summary>
    public sealed class VehiclTypeDB : BaseDB<VehiclTypeDB>
    {
        public VehicleTypeInfo[] GetVehicleType()
        {
            return GetEntitys<VehicleTypeInfo>();
        }

        public VehicleTypeInfo GetVehicleTypeById(int id)
        {
            return GetEntityById<VehicleTypeInfo>(id);
        }

        public int InsertVehicleType(VehicleTypeInfo info)
        {
            return InsertEntity(TableName, info);
        }

        public void UpdateVehicleType(VehicleTypeInfo info)
        {
            UpdateEntity(TableName, info);
        }

        /// <summary>Deletes the type; its vehicles are left without type.</summary>
        public void DeleteVehicleType(int id)
        {
            // Both statements use @p0. Deleting type 3 first sets every VehicleType of 3 to 0 and
            // only then removes the type row.
            Execute("UPDATE Vehicle SET VehicleType = 0 WHERE VehicleType = @p0; DELETE FROM VehiclType WHERE ID = @p0", id);
        }
    }
}
