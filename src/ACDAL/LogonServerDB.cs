using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The starts of the server and when each was last seen alive (table LogonServer).</summary>
    public sealed class LogonServerDB : BaseDB<LogonServerDB>
    {
        public int InsertLogonServer(LogonServerInfo info)
        {
            info.ID = 0;
            return InsertEntity("LogonServer", info);
        }

        /// <summary>Stores the logon; one that a database job removed (the engine keeps its record) is stored again.</summary>
        public void UpdateLogonServer(LogonServerInfo info)
        {
            if (UpdateEntity("LogonServer", info) == 0) InsertEntity("LogonServer", info);
        }
    }
}
