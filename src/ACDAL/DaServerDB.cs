using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Dahua recorders (DahuaServerInfo); DB.DahuaServer hands this class out and uses its generic members only.</summary>
    public sealed class DaServerDB : BaseDB<DaServerDB>, IDahuaServer
    {
    }
}
