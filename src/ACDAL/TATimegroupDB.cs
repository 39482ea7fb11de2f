using System.Data;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Time groups: a schedule for a department, with its clocking readers (TAReaders).</summary>
    public sealed class TATimegroupDB : BaseDB<TATimegroupDB>
    {
        public TATimegroupInfo[] GetTimegroups()
        {
            return GetEntitys<TATimegroupInfo>();
        }

        public TATimegroupInfo GetTimegroupById(int id)
        {
            return GetEntityById<TATimegroupInfo>(id);
        }

        /// <summary>Table "TAUsers": the employees of the department (0 = all), with the time group of their department.</summary>
        public DataSet GetTAUsersDSByDep(int idDepartment)
        {
            return QueryDataSet("TAUsers",
                "SELECT e.*, IFNULL((SELECT g.ID FROM TATimegroup g WHERE g.IdDepartment = e.IdDepartment ORDER BY g.ID LIMIT 1), 0) AS IdTimegroup " +
                "FROM Employees e WHERE @p0 = 0 OR e.IdDepartment = @p0 ORDER BY e.tDesc, e.ID", idDepartment);
        }

        public int InsertTimegroup(TATimegroupInfo info)
        {
            return InsertEntity(TableName, info);
        }

        public void UpdateTimegroup(TATimegroupInfo info)
        {
            UpdateEntity(TableName, info);
        }

        /// <summary>Deletes the time group with its readers.</summary>
        public void DeleteTimegroup(int id)
        {
            Execute("DELETE FROM TAReaders WHERE IdTimegroup = @p0; DELETE FROM TATimegroup WHERE ID = @p0", id);
        }
    }
}
