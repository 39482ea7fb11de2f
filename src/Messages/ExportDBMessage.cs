/*
 * Holds the settings for one database export. Run resolves the connection string from the database
 * name and hands it, the name and the three flags to DoExportNow.
 */
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;

using Brarenix.Musketeer.Server.ACDAL;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Export Database Message. 
    /// </summary>
    internal sealed class ExportDBMessage : BaseDbMessage
    {
        #region Fields
        private readonly string strDBName;
        private readonly bool bDenied;
        private readonly bool bGranted;
        private readonly bool bRecorded;
        
        #endregion

        #region Ctor
        public ExportDBMessage(string dbname, bool denied, bool granted, bool recorded) 
        {
            dbaAction = eDataBaseAction.Export;
            strDBName = dbname;
            bDenied = denied;
            bGranted = granted;
            bRecorded = recorded;
        }

        #endregion

        #region Methods
        internal override void Run()
        {
            RILCommonDebug.DBG("Export DB", false);
            // Run has no try/catch here, so any exception from resolving the connection string or
            // exporting reaches whatever calls Run.
            BaseDB<BackupDB>.Instance.DoExportNow(DB.GetConnectionString(strDBName), strDBName, bDenied, bGranted, bRecorded);
        }
        #endregion
    }
}
