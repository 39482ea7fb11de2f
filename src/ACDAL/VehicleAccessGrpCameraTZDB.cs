using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The LPR cameras a vehicle access group passes, each during a time zone.</summary>
    public sealed class VehicleAccessGrpCameraTZDB : BaseDB<VehicleAccessGrpCameraTZDB>
    {
        /// <summary>The time zone "never" (TimezoneChecker.NEVER).</summary>
        internal const int NeverTimeZone = TimezonesDB.NeverID;

        public VehicleAccessGrpCameraTZInfo[] GetVehicleAccessGrpCameraTZ()
        {
            return GetEntitys<VehicleAccessGrpCameraTZInfo>();
        }

        public VehicleAccessGrpCameraTZInfo[] GetCameraTZByID(int id)
        {
            // Matches at most one row, still returned as an array.
            return Where("ID = @p0", id);
        }

        public VehicleAccessGrpCameraTZInfo[] GetCameraTZByAcc(int idGroup)
        {
            return Where("IdVehicleAccessGroup = @p0", idGroup);
        }

        public VehicleAccessGrpCameraTZInfo[] GetCameraTZByAccTZ(int idGroup, int idTimeZone)
        {
            return Where("IdVehicleAccessGroup = @p0 AND IdTimeZone = @p1", idGroup, idTimeZone);
        }

        /// <summary>The group's cameras whose time zone is not "never".</summary>
        public VehicleAccessGrpCameraTZInfo[] GetAccCameraNotNeverByAccTZ(int idGroup)
        {
            return Where("IdVehicleAccessGroup = @p0 AND IdTimeZone <> @p1", idGroup, NeverTimeZone);
        }

        /// <summary>The rows of the group, time zone and camera; a 0 among them matches any (so (group, 0, camera) gives the group's time zones at the camera).</summary>
        public VehicleAccessGrpCameraTZInfo[] GetCameraTZByAllParam(int idGroup, int idTimeZone, int idCamera)
        {
            // The 0 tests are done in SQL, so (0, 0, 0) returns every row.
            return Where("(@p0 = 0 OR IdVehicleAccessGroup = @p0) AND (@p1 = 0 OR IdTimeZone = @p1) AND (@p2 = 0 OR IdLPRCamera = @p2)",
                         idGroup, idTimeZone, idCamera);
        }

        /// <summary>Adds the row unless the same group, camera and time zone is there already; returns its ID.</summary>
        public int InsertVehicleAccessGrpCameraTZ(VehicleAccessGrpCameraTZInfo info)
        {
            // No matching row leaves info.ID at 0, and the row is then inserted.
            info.ID = ScalarInt("SELECT ID FROM VehicleAccessGrpCameraTZ WHERE IdVehicleAccessGroup = @p0 AND IdLPRCamera = @p1 AND IdTimeZone = @p2",
                                info.IdVehicleAccessGroup, info.IdLPRCamera, info.IdTimeZone);
            return info.ID > 0 ? info.ID : InsertEntity(TableName, info);
        }

        /// <summary>Adds the rows as InsertVehicleAccessGrpCameraTZ does; returns them with their IDs.</summary>
        public VehicleAccessGrpCameraTZInfo[] InsertMassVehicleAccessGrpCameraTZ(VehicleAccessGrpCameraTZInfo[] infos)
        {
            // Each row is looked up before it is inserted, so duplicates within the array are
            // stored once. The same array is returned, and each element's ID is set.
            foreach (VehicleAccessGrpCameraTZInfo info in infos)
            {
                InsertVehicleAccessGrpCameraTZ(info);
            }
            return infos;
        }

        public void UpdateVehicleAccessGrpCameraTZ(VehicleAccessGrpCameraTZInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteVehicleAccessGrpCameraTZ(int id)
        {
            DeleteEntity(TableName, id);
        }

        /// <summary>Deletes the row of that ID, or (ID 0) the rows of its group, camera and time zone.</summary>
        public void DeleteVehicleAccessGrpCameraTZ(VehicleAccessGrpCameraTZInfo info)
        {
            // All four arguments go to both statements; the ID form uses only @p3. The other form
            // deletes every matching row.
            Execute(info.ID > 0 ? "DELETE FROM VehicleAccessGrpCameraTZ WHERE ID = @p3"
                                : "DELETE FROM VehicleAccessGrpCameraTZ WHERE IdVehicleAccessGroup = @p0 AND IdLPRCamera = @p1 AND IdTimeZone = @p2",
                    info.IdVehicleAccessGroup, info.IdLPRCamera, info.IdTimeZone, info.ID);
        }

        private VehicleAccessGrpCameraTZInfo[] Where(string condition, params object[] args)
        {
            // Every read through here is in ID order.
            return Query<VehicleAccessGrpCameraTZInfo>("SELECT * FROM VehicleAccessGrpCameraTZ WHERE " + condition + " ORDER BY ID", args);
        }
    }
}
