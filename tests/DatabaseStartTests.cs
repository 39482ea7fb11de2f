/*
 * Checks how the DB singleton starts and switches its database: a second InitDB keeps the rows of
 * a database it already made, a copy moves the connection string to the new file, and InitDB
 * brings a run row of version 0 up to the current version. Each test starts from a TestDatabase
 * built with true, in which AxTrax1.sqlite already exists and the run row already holds the
 * current version.
 */
using System.IO;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    [Collection("database")]
    public class DatabaseStartTests
    {
        [Fact]
        public void InitDBCreatesADatabaseThatTheNextStartOpensWithoutLoss()
        {
            using (var db = new TestDatabase(true))
            {
                Assert.True(File.Exists(Path.Combine(db.Folder, "AxTrax1.sqlite")));
                RunInfo run = DB.Instance.GetRun();
                Assert.Equal(RunInfo.iVersionDBCurrent, run.iVersionDB);
                // Written before the second InitDB, so reading it back afterwards shows the start
                // opened the file as it was and did not rebuild it.
                DB.Instance.UpdateBackup(new BackupInfo { eDataBaseAction = eDataBaseAction.Export, iPeriodDays = 3, tExportDBName = "Archive" });

                DB.Instance.InitDB();

                Assert.True(DB.Instance.Started);
                Assert.Equal("Archive", DB.Instance.GetBackup(eDataBaseAction.Export).tExportDBName);
            }
        }

        [Fact]
        public void CopyMakesASecondDatabaseThatTheConnectionStringsThenPointAt()
        {
            using (var db = new TestDatabase(true))
            {
                DB.Instance.UpdateBackup(new BackupInfo { eDataBaseAction = eDataBaseAction.Backup, iPeriodDays = 2 });
                // The copy is made through DB first and the message then runs with the same name;
                // the row written before the copy must be readable from Second.sqlite.
                DB.Instance.CopyDBNow("Second");

                new CopyDBMessage("Second").Run();

                Assert.Contains("Second.sqlite", BaseDB.MyConnectionString);
                Assert.True(File.Exists(Path.Combine(db.Folder, "Second.sqlite")));
                Assert.Equal(2, DB.Instance.GetBackup(eDataBaseAction.Backup).iPeriodDays);
                // Sets the ini file's database entry back to AxTrax1 and saves it, undoing the
                // switch to the copy for what runs after this test.
                IniFile.SetValue("database", "AxTrax1");
                IniFile.SaveIniFile();
            }
        }

        [Fact]
        public void AnEarlierDatabaseIsUpgradedWhenItStarts()
        {
            using (var db = new TestDatabase(true))
            {
                var run = DB.Instance.GetRun();
                // Version 0 in the run row makes the database look earlier than the current one,
                // so the next InitDB must upgrade it.
                run.iVersionDB = 0;
                DB.Instance.UpdateRun(run, "pc");

                DB.Instance.InitDB();

                Assert.True(DB.Instance.Started);
                Assert.Equal(RunInfo.iVersionDBCurrent, DB.Instance.GetRun().iVersionDB);
            }
        }
    }
}
