/*
 * Imports an old-format database and relays its progress to remote clients while it runs. Run
 * subscribes OnImportOldDBStatus to the BackupDB status event, performs the import, and
 * unsubscribes in finally. Each status raised in the meantime is passed to the RemotingServer
 * given to the constructor.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server.ACDAL;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Import DB from AS525.
    /// </summary>
    internal sealed class ImportOldDbMessage : BaseDbMessage
    {
        #region Fields

        // ReSharper disable InconsistentNaming
        private readonly string strPath;
        private readonly string strPhotoFolder;
        private readonly RemotingServer srvRemoting;
        #endregion

        #region Ctor

        public ImportOldDbMessage(string path, string photofolder, RemotingServer server)
        {
            strPath = path;
            strPhotoFolder = photofolder;
            dbaAction = eDataBaseAction.ImportOld;
            this.srvRemoting = server;
        }

        #endregion

        #region Methods

        internal override void Run()
        {
            try
            {
                RILCommonDebug.DBG("Import Old DB " + strPath, false);
                // It's mandatory to create new instance...
                BaseDB<BackupDB>.Instance.ImportOldDBStatus += this.OnImportOldDBStatus;
                BaseDB<BackupDB>.Instance.DoImportEarlierDBAS525(strPath, strPhotoFolder);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            finally
            {
                // Unsubscribing in finally detaches the handler whether the import completed or
                // threw, so later imports do not also call this message's handler.
                BaseDB<BackupDB>.Instance.ImportOldDBStatus -= this.OnImportOldDBStatus;
            }
        }

        private void OnImportOldDBStatus(object sender, ImportOldDBArgs e)
        {
            // Forwards the status arguments unchanged.
            this.srvRemoting.FireImportOldDBStatus(e);
        }

        #endregion
    }
}
