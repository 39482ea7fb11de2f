/*
 * Defines the states of the TimeKeeper synchronisation and a Serializable event argument that
 * carries the state before and after a change across the remoting boundary to a client's
 * EventSink.
 */
using System;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    /// <summary>State of the TimeKeeper synchronisation (TimeKeeperSync.RunningStatus); 0 = not running.</summary>
    public enum eTKStatus
    {
        /// <summary>
        /// Explicit values keep each stored number's meaning if members are reordered.
        /// </summary>
        Disconnected = 0,
        Connected = 1,
        DisconnectedInvalidServer = 2,
        DisconnectedInvalidLicense = 3,
        DisconnectedSqlFailure = 4,
    }

    /// <summary>The TimeKeeper synchronisation changed state.</summary>
    [Serializable]
    public class TKStatusChangedEventArgs : EventArgs
    {
        public eTKStatus PrevStatus { get; private set; }
        public eTKStatus CurStatus { get; private set; }

        public TKStatusChangedEventArgs(eTKStatus prev, eTKStatus cur)
        {
            PrevStatus = prev;
            CurStatus = cur;
        }
    }
}
