/*
 * Carries one event-clearing request and runs it against the BackupDB instance. The scheduled flag
 * chooses the path in Run. Scheduled requests call LimitPanelEventsAndMessages and ignore the date
 * and path, while manual ones pass both to ClearPanelEventsAndMessages.
 */
using System;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;

using Brarenix.Musketeer.Server.ACDAL;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Handles Clear Events Message
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class ClearEventsDbMessage : BaseDbMessage
    {
        #region Fields

        private readonly DateTime _until;
        private readonly string _path;
        private readonly bool _scheduled;
        #endregion

        public ClearEventsDbMessage(DateTime until, string path, bool scheduled)
        {
            dbaAction = eDataBaseAction.ClearEvents;
            _until = until;
            _path = path;
            _scheduled = scheduled;
        }

        #region Methods

        internal override void Run()
        {
            try
            {
                RILCommonDebug.DBG("ClearEvents", false);
                // When _scheduled is true, _until and _path are stored but not used.
                if (_scheduled)
                {
                    BaseDB<BackupDB>.Instance.LimitPanelEventsAndMessages();
                }
                else
                {
                    BaseDB<BackupDB>.Instance.ClearPanelEventsAndMessages(_until, _path);
                }
            }
            catch (Exception ex)
            {
                // Errors from either path are logged, not rethrown.
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion
    }
}
