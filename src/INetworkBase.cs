using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Public base contract, so callers outside this assembly can pause, stop and watch a network
    /// without IAcNetwork.
    /// </summary>
    public interface INetworkBase
    {
        /// <summary>
        /// Indicates that the network status changed, and raised when the status of the network change.
        /// </summary>
        event System.EventHandler<StatusChangedEventArgs> StatusChanged;

        void PauseNetwork();
        void StopNetwork();

        /// <summary>
        /// Gets variable which holds if the network active  
        /// </summary>
        bool Enabled { get; }
    }
}
