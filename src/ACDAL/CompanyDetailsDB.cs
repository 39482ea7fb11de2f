/*
 * Company details live in one row with ID 1.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The one row (ID 1) of the company's details.</summary>
    public sealed class CompanyDetailsDB : BaseDB<CompanyDetailsDB>
    {
        public CompanyDetailsInfo GetCompanyDetails() => GetEntityById<CompanyDetailsInfo>(1);

        public void UpdateCompanyDetails(CompanyDetailsInfo info)
        {
            info.ID = 1;
            // When UpdateEntity returns 0, the row is inserted with the ID forced to 1 above.
            if (UpdateEntity(TableName, info) == 0) InsertEntity(TableName, info);
        }
    }
}
