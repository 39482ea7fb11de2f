/*
 * Reads and writes the AccGrp table, named as the class without its DB ending, through the BaseDB
 * helpers.
 */
using System.Data;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Access groups; deleting one deletes its reader time zones.</summary>
    public sealed class AccGrpDB : BaseDB<AccGrpDB>
    {
        public AccGrpInfo[] GetAccessGrp()
        {
            return GetEntitys<AccGrpInfo>();
        }

        public AccGrpInfo GetAccessGrpById(int id)
        {
            // No matching row gives a new entity with ID 0.
            return GetEntityById<AccGrpInfo>(id);
        }

        public DataSet GetAccessGrpDS()
        {
            return QueryDataSet(TableName, "SELECT * FROM AccGrp ORDER BY ID");
        }

        public int InsertAccGrp(AccGrpInfo info)
        {
            // An ID of 0 or less becomes one past the highest stored ID, e.g. IDs 1, 2 and 5 give
            // 6.
            return InsertEntity(TableName, info);
        }

        public void UpdateAccGrp(AccGrpInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteAccGrp(int id)
        {
            // The time zone rows go first, so none is left naming the deleted group.
            Execute("DELETE FROM AccReaderTZ WHERE IdAccGrp = @p0", id);
            DeleteEntity(TableName, id);
        }
    }
}
