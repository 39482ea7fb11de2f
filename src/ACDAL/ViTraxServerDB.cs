/*
 * Passes ViTrax server records through the BaseDB helpers, and finds a server by the text of its
 * IP address.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>ViTrax video servers.</summary>
    public sealed class ViTraxServerDB : BaseDB<ViTraxServerDB>
    {
        public ViTraxServerInfo[] GetTraxServers()
        {
            return GetEntitys<ViTraxServerInfo>();
        }

        public ViTraxServerInfo GetViTraxServerByID(int id)
        {
            return GetEntityById<ViTraxServerInfo>(id);
        }

        public ViTraxServerInfo GetViTraxServerByIPAdress(string address)
        {
            // The address is trimmed and then compared exactly as text, and a null address is
            // searched as an empty string. When several servers share an address, the one with the
            // lowest ID comes first.
            return QueryFirst<ViTraxServerInfo>("SELECT * FROM ViTraxServer WHERE tIPAddress = @p0 ORDER BY ID", (address ?? "").Trim());
        }

        public int InsertVitraxServer(ViTraxServerInfo info)
        {
            return InsertEntity(TableName, info);
        }

        public void UpdateVitraxServer(ViTraxServerInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteVitraxServer(int id)
        {
            DeleteEntity(TableName, id);
        }
    }
}
