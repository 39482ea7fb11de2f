using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The pay levels of the report days.</summary>
    public sealed class TADetailDB : BaseDB<TADetailDB>
    {
        public TADetailsInfo[] GetDetailByPreview(long idPreview)
        {
            return Query<TADetailsInfo>("SELECT * FROM TADetail WHERE IdPreview = @p0 ORDER BY eLevel", idPreview);
        }

        /// <summary>Stores a corrected detail; its day's worked minutes become the sum of the day's details.</summary>
        public void UpdateDetailGrid(TADetailsInfo detail)
        {
            UpdateEntity(TableName, detail);
            Execute("UPDATE TAPreview SET iWorkedMinutes = (SELECT IFNULL(SUM(iMinutes), 0) FROM TADetail WHERE IdPreview = @p0) WHERE ID = @p0",
                    detail.IdPreview);
        }
    }
}
