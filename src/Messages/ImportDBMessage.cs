/*
 * Runs a database import from a backup path and then asks for a database restart. The constructor
 * records the path and the config-only and no-message flags, and Run passes them straight to
 * DoImportNow.
 */
using System;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;

using Brarenix.Musketeer.Server.ACDAL;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Handles Import Database Message
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class ImportDbMessage : BaseDbMessage
    {
        #region Fields

        // ReSharper disable InconsistentNaming
        private readonly string strBackupPath;
        private readonly bool bConfigOnly;
        private readonly bool bNoMessage;
        // ReSharper restore InconsistentNaming
        #endregion

        #region Ctor

        public ImportDbMessage(string path, bool configonly, bool nomessage)
        {
            strBackupPath = path;
            bConfigOnly = configonly;
            bNoMessage = nomessage;

            dbaAction = eDataBaseAction.Import;
        }

        #endregion

        #region Methods

        internal override void Run()
        {
            try
            {
                RILCommonDebug.DBG("Import " + strBackupPath, false);
                // It's mandatory to create new instance...
                BaseDB<BackupDB>.Instance.DoImportNow(strBackupPath, bConfigOnly, bNoMessage);
                // RestartDb is set only when DoImportNow returns without throwing. On an exception
                // the catch logs it and no restart is requested.
                DB.RestartDb = true;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion
    }
}
