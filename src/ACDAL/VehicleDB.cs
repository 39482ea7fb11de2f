using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Vehicles, found by their plate as the plate readers read it.</summary>
    public sealed class VehicleDB : BaseDB<VehicleDB>
    {
        /// <summary>A plate as compared: upper case without spaces and dashes.</summary>
        private const string PlateColumn = "UPPER(REPLACE(REPLACE(VehiclePlateInfo, ' ', ''), '-', ''))";

        public VehicleInfo[] GetVehicles()
        {
            return GetEntitys<VehicleInfo>();
        }

        public VehicleInfo GetVehicleById(int id)
        {
            return GetEntityById<VehicleInfo>(id);
        }

        /// <summary>The vehicle with that plate (case, spaces and dashes aside), or null.</summary>
        public VehicleInfo GetVehicleByPlateNumber(string plate)
        {
            VehicleInfo[] found = Query<VehicleInfo>("SELECT * FROM Vehicle WHERE " + PlateColumn + " = @p0 ORDER BY ID LIMIT 1", Plate(plate));
            return found.Length > 0 ? found[0] : null;
        }

        public VehicleInfo[] GetVehicleByType(int type)
        {
            return Query<VehicleInfo>("SELECT * FROM Vehicle WHERE VehicleType = @p0 ORDER BY ID", type);
        }

        /// <summary>How many vehicles are in the vehicle access group.</summary>
        public int GetVehiclesByVehicleAccessGroup(int idGroup)
        {
            return ScalarInt("SELECT COUNT(*) FROM Vehicle WHERE AccessGroup = @p0", idGroup);
        }

        /// <summary>The second lowest ID above 0 that no vehicle holds (the one after GetFreeID).</summary>
        public int GetFreeIDSecond()
        {
            int[] ids = Query<int>("SELECT ID FROM Vehicle WHERE ID > 0 ORDER BY ID");
            int candidate = 1, free = 0;
            foreach (int id in ids)
            {
                for (; candidate < id; candidate++)
                {
                    if (++free == 2)
                    {
                        return candidate;
                    }
                }
                candidate = id + 1;
            }
            return free == 1 ? candidate : candidate + 1;
        }

        /// <summary>Adds the vehicle; its plate must be valid and no other vehicle's.</summary>
        public int InsertVehicle(VehicleInfo info)
        {
            Check(info);
            return InsertEntity(TableName, info);
        }

        public void UpdateVehicle(VehicleInfo info)
        {
            Check(info);
            UpdateEntity(TableName, info);
        }

        public void DeleteVehicle(int id)
        {
            DeleteEntity(TableName, id);
        }

        private void Check(VehicleInfo info)
        {
            if (!VehicleInfo.ValidatePlate(info.VehiclePlateInfo))
            {
                throw new ArgumentException("Invalid plate " + info.VehiclePlateInfo);
            }
            if (ScalarInt("SELECT COUNT(*) FROM Vehicle WHERE " + PlateColumn + " = @p0 AND ID <> @p1", Plate(info.VehiclePlateInfo), info.ID) > 0)
            {
                throw new ArgumentException("Another vehicle has the plate " + info.VehiclePlateInfo);
            }
        }

        private static string Plate(string plate)
        {
            return (plate ?? "").Replace(" ", "").Replace("-", "").ToUpperInvariant();
        }
    }
}
