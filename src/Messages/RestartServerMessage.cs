/*
 * Requests a server restart: Run only logs the step and sets DB.RestartDb, the same flag
 * ImportDbMessage sets after a successful import.
 */
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Restart Server Message
    /// </summary>
    internal sealed class RestartServerMessage : BaseDbMessage
    {
        #region Ctor
        public RestartServerMessage()
        {
            dbaAction = eDataBaseAction.RestartServer;
        }

        #endregion

        #region Methods
        internal override void Run()
        {
            RILCommonDebug.DBG("Restart", false);
            DB.RestartDb = true;
        }
        #endregion
    }
}
