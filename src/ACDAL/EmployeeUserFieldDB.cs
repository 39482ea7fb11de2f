/*
 * Reads the user-field values of one employee (IdUser) and deletes the values of one field
 * (IdField) from every employee.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The values of the user fields of each employee.</summary>
    public sealed class EmployeeUserFieldDB : BaseDB<EmployeeUserFieldDB>
    {
        public EmployeeUserFieldInfo[] GetEmployeeUserFieldByUserId(int IdUser) =>
            Query<EmployeeUserFieldInfo>("SELECT * FROM EmployeeUserField WHERE IdUser = @p0 ORDER BY ID", IdUser);

        /// <summary>Inserts the values and returns them with their IDs.</summary>
        public EmployeeUserFieldInfo[] InsertEmployeeUserFields(EmployeeUserFieldInfo[] field)
        {
            // Each value is inserted by its own call, and the array passed in is returned as it
            // is, its entries holding whatever IDs the inserts gave them; a null array throws.
            foreach (EmployeeUserFieldInfo f in field) InsertEmployeeUserField(f);
            return field;
        }

        public int InsertEmployeeUserField(EmployeeUserFieldInfo field) => InsertEntity(TableName, field);

        public void UpdateEmployeeUserField(EmployeeUserFieldInfo field) => UpdateEntity(TableName, field);

        /// <summary>
        /// Removes that field's value from every employee at once.
        /// </summary>
        public void DeleteEmployeeUserFieldByFieldId(int FieldId) => Execute("DELETE FROM EmployeeUserField WHERE IdField = @p0", FieldId);
    }
}
