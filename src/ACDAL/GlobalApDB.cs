/*
 * Stores global anti-passback records, at most one per access area. Insert and update both run
 * CheckArea before touching the table, and it throws rather than return false, so nothing is
 * written when the area is refused. Delete removes the row by ID with no check.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Global anti-passbacks, one per access area at most (an area that is no car park).</summary>
    public sealed class GlobalApDB : BaseDB<GlobalApDB>
    {
        /// <summary>The areas a new global anti-passback may take.</summary>
        public AccAreaInfo[] GetAvailbleAccessArea()
        {
            // Picks the areas through AccAreaDB's own Free condition rather than a query of this
            // class.
            return AccAreaDB.Instance.Areas(AccAreaDB.Free);
        }

        public GlobalApInfo[] GetGlobalAp()
        {
            return GetEntitys<GlobalApInfo>();
        }

        public GlobalApInfo GetGlobalApByID(int id)
        {
            return GetEntityById<GlobalApInfo>(id);
        }

        public int InsertGlobalAp(GlobalApInfo info)
        {
            CheckArea(info);
            return InsertEntity(TableName, info);
        }

        public void UpdateGlobalAp(GlobalApInfo info)
        {
            CheckArea(info);
            UpdateEntity(TableName, info);
        }

        public void DeleteGlobalAp(int id)
        {
            DeleteEntity(TableName, id);
        }

        private void CheckArea(GlobalApInfo info)
        {
            // Two tests, either of which refuses the area. The first counts other records on the
            // area; "ID <> @p1" leaves the record's own row out, so updating record 5 on area 3
            // passes unless some other record holds area 3. The second count is 0 when the area
            // does not exist or is a car park (IsParking not 0).
            if (ScalarInt("SELECT COUNT(*) FROM GlobalAp WHERE IdAccessArea = @p0 AND ID <> @p1", info.IdAccessArea, info.ID) > 0 ||
                ScalarInt("SELECT COUNT(*) FROM AccArea WHERE ID = @p0 AND IsParking = 0", info.IdAccessArea) == 0)
            {
                throw new System.InvalidOperationException("Access area " + info.IdAccessArea + " can't take a global anti-passback");
            }
        }
    }
}
