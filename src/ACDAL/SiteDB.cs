/*
 * Reads, inserts, updates and deletes site rows, each method handing its arguments straight to one
 * of BaseDB's generic entity helpers.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    public sealed class SiteDB : BaseDB<SiteDB>
    {
        public SiteInfo[] GetSites() => GetEntitys<SiteInfo>();

        public SiteInfo GetSiteById(int id) => GetEntityById<SiteInfo>(id);

        public void DeleteSite(int id) => DeleteEntity(TableName, id);

        public int InsertSite(SiteInfo info) => InsertEntity(TableName, info);

        public void UpdateSite(SiteInfo info) => UpdateEntity(TableName, info);
    }
}
