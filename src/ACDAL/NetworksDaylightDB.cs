/*
 * Reads and writes the daylight-saving rows through the generic entity helpers of the base class,
 * keyed by ID. Deleting a setting also clears it from every network that points at it.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Daylight-saving settings that networks use (table NetworksDaylight, Networks.IdNetworksDaylight).</summary>
    public sealed class NetworksDaylightDB : BaseDB<NetworksDaylightDB>
    {
        public NetworksDaylightInfo[] GetNetworksDaylights()
        {
            return GetEntitys<NetworksDaylightInfo>();
        }

        public NetworksDaylightInfo GetNetworksDaylightById(int id)
        {
            return GetEntityById<NetworksDaylightInfo>(id);
        }

        public NetworksDaylightInfo InsertNetworksDaylight(NetworksDaylightInfo info)
        {
            InsertEntity("NetworksDaylight", info);
            return info;
        }

        public void UpdateNetworksDaylight(NetworksDaylightInfo info)
        {
            UpdateEntity("NetworksDaylight", info);
        }

        /// <summary>Deletes the setting; the networks that used it have none any more.</summary>
        public void DeleteNetworksDaylight(int id)
        {
            // Zero is written into the networks first, so no network row is left holding the ID of
            // a setting that no longer exists.
            Execute("UPDATE Networks SET IdNetworksDaylight = 0 WHERE IdNetworksDaylight = @p0", id);
            DeleteEntity("NetworksDaylight", id);
        }
    }
}
