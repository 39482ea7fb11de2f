/*
 * Runs a database shrink. The constructor tags the message with the Shrink action, and Run logs
 * the step and calls DoShrinkNow on the BackupDB instance with no exception handling of its own.
 */
using Brarenix.Musketeer.Shared.RILShared;

using Brarenix.Musketeer.Server.ACDAL;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Handles Shrink Database Message
    /// </summary>
    internal sealed class ShrinkDBMessage : BaseDbMessage
    {
        #region Ctor

        public ShrinkDBMessage()
        {
            dbaAction = Shared.ACCSInterface.eDataBaseAction.Shrink;
        }

        #endregion

        #region Methods

        internal override void Run()
        {
            RILCommonDebug.DBG("Shrink DB", false);
            BaseDB<BackupDB>.Instance.DoShrinkNow();
        }
        #endregion
    }
}
