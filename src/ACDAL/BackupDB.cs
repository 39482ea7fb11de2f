using System;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Mono.Data.Sqlite;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// The database jobs on the SQLite files: backup (VACUUM INTO a file), restore (import) from one, copy to a new
    /// database, shrink (VACUUM), clear, clear events and export events to another database, and their schedules
    /// (the Backup table). The *Now members check a client's request; the Do* members do the job while the engine is stopped.
    /// </summary>
    public sealed class BackupDB : BaseDB<BackupDB>
    {
        private const string EVENTS = "Event", EVENT_DATE = "dtEventReal", MESSAGES = "Messages", MESSAGE_DATE = "dtDate";

        public event EventHandler<ImportOldDBArgs> ImportOldDBStatus;

        private static string FileOf(string connectionString)
        {
            return new SqliteConnectionStringBuilder(connectionString).DataSource;
        }

        private static string FileOfDatabase(string name)
        {
            return Path.Combine(Path.GetDirectoryName(FileOf(MyConnectionString)), name + ".sqlite");
        }

        #region schedules
        public BackupInfo GetBackup(eDataBaseAction act)
        {
            return QueryFirst<BackupInfo>("SELECT * FROM Backup WHERE eDataBaseAction = @p0", act);
        }

        public BackupInfo[] GetBackups()
        {
            return GetEntitys<BackupInfo>();
        }

        /// <summary>The scheduled jobs (a period of some days), with the time each is next due.</summary>
        public BackupInfo[] GetNextDataBaseActions()
        {
            return Query<BackupInfo>("SELECT * FROM Backup WHERE iPeriodDays > 0 ORDER BY dtDataBaseAction");
        }

        public void UpdateBackup(BackupInfo info)
        {
            info.ID = GetBackup(info.eDataBaseAction).ID;
            if (info.ID == 0)
                InsertEntity(TableName, info);
            else
                UpdateEntity(TableName, info);
        }

        /// <summary>Records that the scheduled job ran and moves its next time past now.</summary>
        private void Done(eDataBaseAction act)
        {
            BackupInfo info = GetBackup(act);
            if (info.ID == 0) return;
            info.dtLastAction = DateTime.Now;
            while (info.iPeriodDays > 0 && info.dtDataBaseAction <= DateTime.Now)
                info.dtDataBaseAction = info.dtDataBaseAction.AddDays(info.iPeriodDays);
            UpdateEntity(TableName, info);
        }
        #endregion

        #region information
        public string GetServerPCName()
        {
            return Environment.MachineName;
        }

        public string GetServerDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public int GetDataBaseVersion()
        {
            return ScalarInt("SELECT iVersionDB FROM Run ORDER BY ID LIMIT 1");
        }

        public string GetDBSize()
        {
            return (new FileInfo(FileOf(MyConnectionString)).Length / 1024.0 / 1024.0).ToString("0.00") + " MB";
        }

        public object[] GetFullBackupInfo()
        {
            return new object[] { GetServerPCName(), GetServerDirectory(), GetDBSize(), GetDataBaseVersion(), GetBackups() };
        }
        #endregion

        #region requests of the clients
        public void BackupNow(string path, string filepref)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("No backup folder");
        }

        public void ShrinkNow()
        {
        }

        public void ClearNow()
        {
        }

        public void RestartServer()
        {
        }

        public void ClearEventsNow(DateTime until, string path)
        {
            if (until > DateTime.Now) throw new ArgumentException("Events of the future cannot be cleared");
        }

        public void ImportNow(string path, bool configonly, bool nomessage)
        {
            CheckDatabaseFile(path);
        }

        public void ImportEarlierDBAxTraxNG(string path, string photofolder)
        {
            CheckDatabaseFile(path);
        }

        public void ImportEarlierDBAS525(string path, string photofolder)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("No such database", path);
        }

        public void CopyDBNow(string newdb)
        {
            if (string.IsNullOrEmpty(newdb) || newdb.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new ArgumentException("Invalid database name " + newdb);
            if (File.Exists(FileOfDatabase(newdb))) throw new IOException("Database " + newdb + " exists");
        }

        /// <summary>A backup to import must be a database of this server: an SQLite file with a Run table.</summary>
        private static void CheckDatabaseFile(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("No such backup", path);
            using (var con = Connect("Data Source=" + path + ";Version=3;Read Only=True;"))
            {
                con.Open();
                using (var cmd = Command(con, "SELECT COUNT(*) FROM Run", new object[0]))
                    cmd.ExecuteScalar();
            }
        }
        #endregion

        #region jobs
        public void DoBackupNow(string path, string filepref)
        {
            Directory.CreateDirectory(path);
            string file = Path.Combine(path, filepref + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".sqlite");
            Execute("VACUUM INTO @p0", file);
            Done(eDataBaseAction.Backup);
        }

        /// <summary>Takes the database of the backup file; with <paramref name="configonly"/> the events and messages stay the current ones.</summary>
        public void DoImportNow(string path, bool configonly, bool nomessage)
        {
            CheckDatabaseFile(path);
            string db = FileOf(MyConnectionString);
            string keep = db + ".events";
            File.Delete(keep);
            if (configonly) Execute("VACUUM INTO @p0", keep);
            SqliteConnection.ClearAllPools();
            File.Copy(path, db, true);
            if (configonly)
            {
                CopyRows(keep, "DELETE FROM main.{0}; INSERT INTO main.{0} SELECT * FROM src.{0};", null);
                File.Delete(keep);
            }
        }

        public void DoImportEarlierDBAxTraxNG(string path, string photofolder)
        {
            DoImportNow(path, false, true);
            UpgradeDB();
        }

        /// <summary>The AS-525 database is another product's format, which this server cannot read: the import reports that it failed.</summary>
        public void DoImportEarlierDBAS525(string path, string photofolder)
        {
            var h = ImportOldDBStatus;
            if (h != null) h(this, new ImportOldDBArgs("The AS-525 database format cannot be read: " + path, 0, true, true));
        }

        /// <summary>Empties the database: every table as the schema makes it, with the Run row kept.</summary>
        public void DoClearNow()
        {
            RunInfo run = RunDB.Instance.GetRun();
            string[] tables = Query<string>("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'");
            foreach (string t in tables) Execute("DROP TABLE " + t);
            CreateSchema(MyConnectionString);
            if (run != null) RunDB.Instance.InsertRun(run);
        }

        public void DoShrinkNow()
        {
            Execute("VACUUM");
        }

        /// <summary>Copies the database <paramref name="currentdb"/> to the new database <paramref name="newdb"/>.</summary>
        public void DoCopyDB(string currentdb, string newdb)
        {
            using (var con = Connect("Data Source=" + FileOfDatabase(currentdb) + ";Version=3;"))
            {
                con.Open();
                using (var cmd = Command(con, "VACUUM INTO @p0", new object[] { FileOfDatabase(newdb) }))
                    cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Adds the events of the chosen kinds that the database of <paramref name="connectionString"/> does not hold yet.</summary>
        public void DoExportNow(string connectionString, string dbname, bool denied, bool granted, bool recorded)
        {
            string target = FileOf(connectionString);
            if (!File.Exists(target)) CreateSchema(connectionString);
            CopyRows(target, "INSERT INTO dst." + EVENTS + " SELECT * FROM main." + EVENTS + " WHERE ID NOT IN (SELECT ID FROM dst." + EVENTS + ")" +
                             EventKindCondition(denied, granted, recorded), "dst");
            Done(eDataBaseAction.Export);
        }

        /// <summary>The scheduled clearing: keeps the events and messages of the last period.</summary>
        public void LimitPanelEventsAndMessages()
        {
            BackupInfo info = GetBackup(eDataBaseAction.ClearEvents);
            if (info.iPeriodDays > 0) ClearPanelEventsAndMessages(DateTime.Now.AddDays(-info.iPeriodDays), null);
            Done(eDataBaseAction.ClearEvents);
        }

        /// <summary>Removes the events and messages before <paramref name="until"/>, first saving them to the database file <paramref name="path"/> when one is given.</summary>
        public void ClearPanelEventsAndMessages(DateTime until, string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                if (!File.Exists(path)) CreateSchema("Data Source=" + path + ";Version=3;");
                CopyRows(path, "INSERT INTO dst." + EVENTS + " SELECT * FROM main." + EVENTS + " WHERE " + EVENT_DATE + " < @p0;" +
                               "INSERT INTO dst." + MESSAGES + " SELECT * FROM main." + MESSAGES + " WHERE " + MESSAGE_DATE + " < @p0;", "dst", until);
            }
            Execute("DELETE FROM " + EVENTS + " WHERE " + EVENT_DATE + " < @p0; DELETE FROM " + MESSAGES + " WHERE " + MESSAGE_DATE + " < @p0", until);
        }

        /// <summary>Runs SQL with the database file attached as "src" (<paramref name="alias"/> null) or as <paramref name="alias"/>;
        /// a "{0}" in the SQL is run once for the events and once for the messages table.</summary>
        private void CopyRows(string file, string sql, string alias, params object[] args)
        {
            using (var con = Open())
            {
                using (var cmd = Command(con, "ATTACH DATABASE @p0 AS " + (alias ?? "src"), new object[] { file }))
                    cmd.ExecuteNonQuery();
                string text = sql.Contains("{0}") ? string.Format(sql, EVENTS) + string.Format(sql, MESSAGES) : sql;
                using (var tr = con.BeginTransaction())
                {
                    using (var cmd = Command(con, text, args)) cmd.ExecuteNonQuery();
                    tr.Commit();
                }
            }
        }

        /// <summary>Condition on the events of the kinds chosen for an export: access denied, access granted, recorded by a camera.</summary>
        private static string EventKindCondition(bool denied, bool granted, bool recorded)
        {
            var kinds = new System.Collections.Generic.List<string>();
            if (denied) kinds.Add("iEventType BETWEEN " + (int)eEventCategory.Access_Denied + " AND " + (int)eEventCategory.Access_Denied_Disabled_User);
            if (granted) kinds.Add("iEventType BETWEEN " + (int)eEventCategory.Access_Granted + " AND " + (int)eEventCategory.Access_Granted_AndDisableAlarm);
            if (recorded) kinds.Add("CameraId > 0");
            return " AND (" + (kinds.Count == 0 ? "0" : string.Join(" OR ", kinds)) + ")";
        }
        #endregion

        #region versions
        /// <summary>Brings a database of an earlier version to this one: the tables it lacks are created.</summary>
        public bool UpgradeDB()
        {
            string[] have = Query<string>("SELECT name FROM sqlite_master WHERE type = 'table'");
            foreach (string statement in Schema().Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var m = System.Text.RegularExpressions.Regex.Match(statement, @"CREATE TABLE (\w+)");
                if (m.Success && !have.Contains(m.Groups[1].Value)) Execute(statement);
            }
            Execute("UPDATE Run SET iVersionDB = @p0", RunInfo.iVersionDBCurrent);
            return GetDataBaseVersion() == RunInfo.iVersionDBCurrent;
        }

        public void MinorUpgradeDB()
        {
            Execute("UPDATE Run SET iVersionServer = @p0", RunInfo.iVersionServerCurrent);
        }
        #endregion
    }
}
