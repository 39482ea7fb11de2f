/*
 * Queues a full database clear as a DB task. The constructor tags the message with
 * eDataBaseAction.Clear, and Run logs the step and calls DoClearNow on the BackupDB instance.
 */
using System;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server.ACDAL;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Handles Clear Database Message
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class ClearDbMessage : BaseDbMessage
    {
        #region Ctor

        public ClearDbMessage()
        {
            dbaAction = eDataBaseAction.Clear;
        }

        #endregion

        #region Methods

        internal override void Run()
        {
            try
            {
                RILCommonDebug.DBG("Clear", false);
                // It's mandatory to create new instance...
                BaseDB<BackupDB>.Instance.DoClearNow();
            }
            catch (Exception ex)
            {

                // Failures are logged and swallowed, so Run returns normally to its caller.
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion
    }
}
