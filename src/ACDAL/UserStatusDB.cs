/*
 * Keeps one status row per pair of panel and employee. Insert and update both go through
 * UpdateUserStatus, which looks the pair up and either updates the row it finds or inserts a new
 * one, so storing the same pair twice updates its row instead of adding a second. Rows can be
 * deleted one at a time, by panel or by employee.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Counters of the employees in the panels: one row per panel and employee.</summary>
    public sealed class UserStatusDB : BaseDB<UserStatusDB>
    {
        public UserStatusInfo[] GetUserStatus() => GetEntitys<UserStatusInfo>();

        public UserStatusInfo[] GetUserStatusByPanel(int pnlid) => Query<UserStatusInfo>("SELECT * FROM UserStatus WHERE PanelId = @p0 ORDER BY ID", pnlid);

        public UserStatusInfo[] GetUserStatusByUser(int empid) => Query<UserStatusInfo>("SELECT * FROM UserStatus WHERE IdEmp = @p0 ORDER BY ID", empid);

        public void InsertUserStatus(UserStatusInfo des) => UpdateUserStatus(des);

        /// <summary>Stores the status in the row of its panel and employee, made when missing.</summary>
        public void UpdateUserStatus(UserStatusInfo des)
        {
            // The ID found by the lookup overwrites whatever ID the caller set, so the panel and
            // employee pair decides the row, not des.ID.
            des.ID = ScalarInt("SELECT ID FROM UserStatus WHERE PanelId = @p0 AND IdEmp = @p1", des.PanelId, des.IdEmp);
            if (des.ID > 0) UpdateEntity(TableName, des); else InsertEntity(TableName, des);
        }

        public void UpdateUserStatuses(UserStatusInfo[] des)
        {
            foreach (UserStatusInfo d in des) UpdateUserStatus(d);
        }

        /// <summary>
        /// AND binds tighter than OR, so this deletes the row with info.ID and also any row for
        /// that panel and employee, even when info.ID is 0 or stale.
        /// </summary>
        public void DeleteUserStatus(UserStatusInfo info) =>
            Execute("DELETE FROM UserStatus WHERE ID = @p0 OR PanelId = @p1 AND IdEmp = @p2", info.ID, info.PanelId, info.IdEmp);

        public void DeleteUserStatusByPanel(int pnlid) => Execute("DELETE FROM UserStatus WHERE PanelId = @p0", pnlid);

        public void DeleteUserStatusByUser(int empid) => Execute("DELETE FROM UserStatus WHERE IdEmp = @p0", empid);
    }
}
