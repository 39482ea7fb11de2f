using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The site (facility) codes a reader accepts.</summary>
    public sealed class SiteCodeDB : BaseDB<SiteCodeDB>
    {
        public SiteCodeInfo[] GetSiteByReader(int rdr) => Query<SiteCodeInfo>("SELECT * FROM SiteCode WHERE IdReader = @p0 ORDER BY ID", rdr);

        /// <summary>The site codes of the readers whose card type (Reader.eReader) is <paramref name="crdtype"/>.</summary>
        public int[] GetSiteCodesListByReaderType(eCardType crdtype) =>
            Query<int>("SELECT DISTINCT s.IdSiteCode FROM SiteCode s JOIN Reader r ON r.ID = s.IdReader WHERE r.eReader = @p0 ORDER BY 1", crdtype);

        public void DeleteSiteByReader(int rdr) => Execute("DELETE FROM SiteCode WHERE IdReader = @p0", rdr);

        public void InsertSiteCode(SiteCodeInfo info) => InsertEntity(TableName, info);
    }
}
