using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Car-park counters by user group. A group's ID is its sub-group number on the panels (one byte), so a new group
    /// takes the lowest free ID; its current count stays between 0 and its maximum.
    /// </summary>
    public sealed class UserGroupCarParkingDB : BaseDB<UserGroupCarParkingDB>
    {
        public UserGroupCarParkingInfo[] GetUserGroupCarParking()
        {
            return GetEntitys<UserGroupCarParkingInfo>();
        }

        public UserGroupCarParkingInfo GetUserGroupCarParkingById(int id)
        {
            return GetEntityById<UserGroupCarParkingInfo>(id);
        }

        public UserGroupCarParkingInfo[] GetUserGroupCarParkingByAccAreaId(int id)
        {
            return Query<UserGroupCarParkingInfo>("SELECT * FROM UserGroupCarParking WHERE iAccessAreaId = @p0 ORDER BY ID", id);
        }

        public int GetUserGroupCarParkingNum()
        {
            return GetEntityCount();
        }

        public int InsertUserGroupCarParking(UserGroupCarParkingInfo grp)
        {
            grp.ID = GetFreeID();
            if (grp.ID > byte.MaxValue)
            {
                throw new InvalidOperationException("No free car-park user group number");
            }
            grp.iCarParkingMaxCount = Math.Max(0, grp.iCarParkingMaxCount);
            grp.iCarParkingCurrCount = Math.Max(0, Math.Min(grp.iCarParkingCurrCount, grp.iCarParkingMaxCount));
            return InsertEntity(TableName, grp);
        }

        /// <summary>Updates the group but its counters.</summary>
        public void UpdateUserGroupCarParking(UserGroupCarParkingInfo grp)
        {
            Execute("UPDATE UserGroupCarParking SET tDesc = @p0, iAccessAreaId = @p1, UserGroupId = @p2 WHERE ID = @p3",
                    grp.tDesc, grp.iAccessAreaId, grp.UserGroupId, grp.ID);
        }

        /// <summary>Stores the group's maximum; the current count drops to it when above.</summary>
        public void UpdateUserGroupCarParkingMaxCounter(UserGroupCarParkingInfo grp)
        {
            grp.iCarParkingMaxCount = Math.Max(0, grp.iCarParkingMaxCount);
            Execute("UPDATE UserGroupCarParking SET iCarParkingMaxCount = @p0, iCarParkingCurrCount = MIN(iCarParkingCurrCount, @p0) WHERE ID = @p1",
                    grp.iCarParkingMaxCount, grp.ID);
            grp.iCarParkingCurrCount = GetUserGroupCarParkingById(grp.ID).iCarParkingCurrCount;
        }

        /// <summary>Stores the group's current count, kept between 0 and its maximum.</summary>
        public void UpdateUserGroupCarParkingCounter(UserGroupCarParkingInfo grp, bool noevents)
        {
            grp.iCarParkingCurrCount = Math.Max(0, Math.Min(grp.iCarParkingCurrCount,
                ScalarInt("SELECT iCarParkingMaxCount FROM UserGroupCarParking WHERE ID = @p0", grp.ID)));
            Execute("UPDATE UserGroupCarParking SET iCarParkingCurrCount = @p0 WHERE ID = @p1", grp.iCarParkingCurrCount, grp.ID);
        }

        public void DeleteUserGroupCarParkingById(int id)
        {
            DeleteEntity(TableName, id);
        }

        public void DeleteUserGroupCarParkingByAccArea(int id)
        {
            Execute("DELETE FROM UserGroupCarParking WHERE iAccessAreaId = @p0", id);
        }
    }
}
