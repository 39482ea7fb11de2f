using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;

using Brarenix.Musketeer.Server.ACDAL;

namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Copy Database Message. Copies from current db to db specified in argument. Makes new db renewed db.
    /// </summary>
    internal sealed class CopyDBMessage : BaseDbMessage
    {
        #region Fields
        private readonly string _newdb;
        #endregion

        public CopyDBMessage(string newdb)
        {
            dbaAction = eDataBaseAction.CopyDB;
            _newdb = newdb;
        }

        #region Overrides
        /// <summary>
        /// Exceptions are not caught here and reach the caller of Run.
        /// </summary>
        internal override void Run()
        {
            RILCommonDebug.DBG("CopyDB", false);

            // Read before the ini is overwritten, so the copy source is the old database.
            string currentdb = IniFile.GetValue("database", "AxTrax1");

            IniFile.SetValue("database", _newdb);
            IniFile.SaveIniFile();
            // Renewed before the copy, so the connection strings already point at _newdb.
            DB.RenewConnectionStrings();

            BaseDB<BackupDB>.Instance.DoCopyDB(currentdb, _newdb);
        }
        #endregion
    }
}
