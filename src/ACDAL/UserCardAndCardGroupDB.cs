/*
 * Reads, adds, changes and deletes card-and-card groups through the BaseDB helpers on this class's
 * own table; only deletion does more, clearing the group from every employee that held it.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Card-and-card groups; an employee's group is EmployeeInfo.wCardAndCardGroup.</summary>
    public sealed class UserCardAndCardGroupDB : BaseDB<UserCardAndCardGroupDB>
    {
        public UserCardAndCardGroupInfo[] GetUserCardAndCardGroups() => GetEntitys<UserCardAndCardGroupInfo>();

        public int InsertUserCardAndCardGroup(UserCardAndCardGroupInfo info) => InsertEntity(TableName, info);

        public void UpdateUserCardAndCardGroup(UserCardAndCardGroupInfo info) => UpdateEntity(TableName, info);

        /// <summary>Deletes the group; its employees are left without one.</summary>
        public void DeleteUserCardAndCardGroup(int id)
        {
            DeleteEntity(TableName, id);
            // This runs after the group row is gone. Deleting group 5 sets every wCardAndCardGroup
            // of 5 to 0.
            Execute("UPDATE Employees SET wCardAndCardGroup = 0 WHERE wCardAndCardGroup = @p0", id);
        }
    }
}
