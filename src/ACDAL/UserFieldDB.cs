/*
 * Manages the definitions of the extra employee fields. Reads come sorted for display. Each delete
 * path removes the employees' values and the list values before the field rows, whether for one
 * field or for all of them. MassUpdateUserFields applies a batch of changes in a fixed order.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The extra fields an employee can have; deleting a field deletes its list values and the employees' values.</summary>
    public sealed class UserFieldDB : BaseDB<UserFieldDB>
    {
        /// <summary>
        /// Sorted by iOrder, with ID breaking ties so that fields of equal order keep a stable
        /// sequence.
        /// </summary>
        public UserFieldInfo[] GetUserFields() => Query<UserFieldInfo>("SELECT * FROM UserField ORDER BY iOrder, ID");

        public UserFieldInfo GetUserFieldByFieldID(int id) => GetEntityById<UserFieldInfo>(id);

        public void DeleteUserFields()
        {
            // Employee values go first and list values next, so no dependent row outlives the
            // UserField rows that are deleted last.
            Execute("DELETE FROM EmployeeUserField");
            UserFieldListDB.Instance.DeleteUserFieldList();
            Execute("DELETE FROM UserField");
        }

        public void DeleteUserFieldByID(int id)
        {
            EmployeeUserFieldDB.Instance.DeleteEmployeeUserFieldByFieldId(id);
            UserFieldListDB.Instance.DeleteUserFieldListByFieldId(id);
            DeleteEntity(TableName, id);
        }

        public int InsertUserField(UserFieldInfo info) => InsertEntity(TableName, info);

        public void UpdateUserField(UserFieldInfo info) => UpdateEntity(TableName, info);

        public void MassUpdateUserFields(UserFieldInfo[] toinsert, UserFieldInfo[] toupdate, UserFieldInfo[] todelete)
        {
            // Deletes run before updates, and updates before inserts. A null array counts as
            // empty.
            foreach (UserFieldInfo f in todelete ?? new UserFieldInfo[0]) DeleteUserFieldByID(f.ID);
            foreach (UserFieldInfo f in toupdate ?? new UserFieldInfo[0]) UpdateUserField(f);
            foreach (UserFieldInfo f in toinsert ?? new UserFieldInfo[0]) InsertUserField(f);
        }
    }
}
