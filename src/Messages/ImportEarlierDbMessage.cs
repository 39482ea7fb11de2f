/*
 * Imports an earlier-format database together with its photo folder. The constructor stores both
 * paths and tags the message as ImportEarlier. Run logs the path and forwards both paths to
 * DoImportEarlierDBAxTraxNG on the BackupDB instance.
 */
using System;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;

using Brarenix.Musketeer.Server.ACDAL;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Handles Import Earlier Database Message
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class ImportEarlierDbMessage : BaseDbMessage
    {
        #region Fields

        // ReSharper disable InconsistentNaming
        private readonly string strPath;
        private readonly string strPhotoFolder;
        // ReSharper restore InconsistentNaming
        #endregion

        #region Ctor

        public ImportEarlierDbMessage(string path, string photofolder)
        {
            strPath = path;
            strPhotoFolder = photofolder;
            dbaAction = eDataBaseAction.ImportEarlier;
        }

        #endregion

        #region Methods

        internal override void Run()
        {
            try
            {
                RILCommonDebug.DBG("Import Earlier DB " + strPath, false);
                // It's mandatory to create new instance...
                BaseDB<BackupDB>.Instance.DoImportEarlierDBAxTraxNG(strPath, strPhotoFolder);
            }
            catch (Exception ex)
            {
                // Errors are only logged, and unlike ImportDbMessage, no restart flag is set on
                // either outcome.
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion
    }
}
