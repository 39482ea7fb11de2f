using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Departments; the visitors' one has ID <see cref="DepartmentInfo.VisitorsId"/>.</summary>
    public sealed class DepartmentDB : BaseDB<DepartmentDB>
    {
        /// <summary>All departments, or all but the visitors' one when <paramref name="bVisitor"/> is false.</summary>
        public DepartmentInfo[] GetDepartment(bool bVisitor) =>
            Query<DepartmentInfo>("SELECT * FROM Department WHERE @p0 = 1 OR ID <> @p1 ORDER BY ID", bVisitor, DepartmentInfo.VisitorsId);

        public DepartmentInfo GetDepartmentById(int id) => GetEntityById<DepartmentInfo>(id);

        /// <summary>Deletes the department; its employees are left without one.</summary>
        public void DeleteDepartment(int id)
        {
            DeleteEntity(TableName, id);
            Execute("UPDATE Employees SET IdDepartment = 0 WHERE IdDepartment = @p0", id);
        }

        /// <summary>Inserts the department, under the lowest free ID when it has none (so below the visitors' one).</summary>
        public int InsertDepartment(DepartmentInfo info)
        {
            if (info.ID <= 0) info.ID = GetFreeID();
            return InsertEntity(TableName, info);
        }

        public void UpdateDepartment(DepartmentInfo info) => UpdateEntity(TableName, info);
    }
}
