using Brarenix.Musketeer.Shared.ACCSInterface;

using Brarenix.Musketeer.Shared.RILShared;

using Brarenix.Musketeer.Server.ACDAL;
using System;
using System.Threading;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Handles Backup Database Message
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class BackupDbMessage : BaseDbMessage
    {
        #region Fields

        /// <summary>
        /// Delay before each backup, in milliseconds: 30000 ms is 30 seconds.
        /// </summary>
        private const int BACKUP_WAIT = 30000; // ms.
        // ReSharper disable once InconsistentNaming
        private readonly string strBackupPath;
        // ReSharper disable once InconsistentNaming
        private readonly string strFilePref;
        #endregion

        #region Ctor
        /// <summary>
        /// </summary>
        /// <param name="path"></param>
        /// <param name="periodic">Defines whether backup is called by timer</param>
        /// <param name="filepref"></param>
        public BackupDbMessage(string path, bool periodic, string filepref)
        {
            strBackupPath = path;
            strFilePref = filepref;

            // The periodic flag only changes the reported Action; Run performs the same backup
            // either way.
            dbaAction = periodic ? eDataBaseAction.PeriodicBackup : eDataBaseAction.Backup;
        }

        #endregion

        #region Methods
        internal override void Run()
        {
            try
            {
                RILCommonDebug.DBG("Backup " + strBackupPath, false);
                // Blocks the calling thread for the whole delay before the backup starts.
                Thread.Sleep(BACKUP_WAIT);
                // It's mandatory to create new instance...
                BaseDB<BackupDB>.Instance.DoBackupNow(strBackupPath, strFilePref);
            }
            catch (Exception ex)
            {

                // Failures are logged and swallowed, so the caller is never told the backup
                // failed.
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion
    }
}
