/*
 * Runs the server's database jobs against a fresh TestDatabase per test: a backup message and an
 * import of its file, imports that must be refused, a clear, a shrink and an upgrade. Each test
 * writes rows through the RunDB and BackupDB singletons, runs the job directly through a message's
 * Run or a BackupDB call, and reads the singletons back to judge the result. The "database"
 * collection keeps these tests from running in parallel with the others of that collection, which
 * use the same singletons.
 */
using System;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    [Collection("database")]
    public class DatabaseJobsTests
    {
        /// <summary>
        /// Writes one schedule row through UpdateBackup and returns the object it wrote; folder and
        /// prefix get fixed values because no test reads them back.
        /// </summary>
        private static BackupInfo Schedule(eDataBaseAction act, int days, DateTime due)
        {
            var info = new BackupInfo { eDataBaseAction = act, iPeriodDays = days, dtDataBaseAction = due, tBackUpFolder = "b", tFilePrefix = "p" };
            BackupDB.Instance.UpdateBackup(info);
            return info;
        }

        [Fact]
        public void BackupThenRestoreBringsBackWhatWasThere()
        {
            using (var db = new TestDatabase())
            {
                RunDB.Instance.InsertRun(new RunInfo { iVersionDB = RunInfo.iVersionDBCurrent, iLanguage = 3 });
                // Due an hour ago, so a date after now found later can only come from the backup
                // moving the schedule on.
                Schedule(eDataBaseAction.Backup, 7, DateTime.Now.AddHours(-1));
                string folder = Path.Combine(db.Folder, "backups");

                new BackupDbMessage(folder, true, "pre").Run();

                // Single fails unless the backup wrote exactly one file into the new folder.
                string file = Directory.GetFiles(folder).Single();
                Assert.StartsWith("pre", Path.GetFileName(file));
                Assert.True(BackupDB.Instance.GetBackup(eDataBaseAction.Backup).dtDataBaseAction > DateTime.Now, "the schedule moves on");

                // Both the schedule (7 days becomes 1) and the run row (language 3 becomes 5)
                // change after the backup, so the import has to bring back both for the asserts
                // below to pass.
                BackupDB.Instance.UpdateBackup(new BackupInfo { eDataBaseAction = eDataBaseAction.Backup, iPeriodDays = 1 });
                RunDB.Instance.UpdateRun(new RunInfo { iVersionDB = RunInfo.iVersionDBCurrent, iLanguage = 5 }, "pc");

                BackupDB.Instance.DoImportNow(file, false, true);

                Assert.Equal(3, RunDB.Instance.GetRun().iLanguage);
                Assert.Equal(7, BackupDB.Instance.GetBackup(eDataBaseAction.Backup).iPeriodDays);
            }
        }

        [Fact]
        public void ImportRefusesAFileThatIsNoDatabaseOfTheServer()
        {
            using (var db = new TestDatabase())
            {
                string bad = Path.Combine(db.Folder, "bad.sqlite");
                File.WriteAllText(bad, "not a database");
                // A text file only has to fail with some exception, while a path with no file must
                // raise FileNotFoundException in particular.
                Assert.ThrowsAny<Exception>(() => BackupDB.Instance.ImportNow(bad, false, false));
                Assert.Throws<FileNotFoundException>(() => BackupDB.Instance.ImportNow(Path.Combine(db.Folder, "none"), false, false));
            }
        }

        [Fact]
        public void ClearEmptiesTheDatabaseAndKeepsTheRunRow()
        {
            using (new TestDatabase())
            {
                RunDB.Instance.InsertRun(new RunInfo { iVersionDB = RunInfo.iVersionDBCurrent, iLanguage = 2 });
                // A schedule row exists before the clear, so the empty list below shows the clear
                // removed it, while the run row written with language 2 must survive.
                Schedule(eDataBaseAction.Export, 1, DateTime.Now);

                new ClearDbMessage().Run();

                Assert.Empty(BackupDB.Instance.GetBackups());
                Assert.Equal(2, RunDB.Instance.GetRun().iLanguage);
            }
        }

        [Fact]
        public void ShrinkGivesBackTheSpaceOfDeletedRows()
        {
            using (var db = new TestDatabase())
            {
                RunDB.Instance.InsertRun(new RunInfo());
                // 300 rows with 2000 characters each, about 600 KB of text; the casts give every
                // row its own action value.
                for (int i = 0; i < 300; i++)
                    BackupDB.Instance.UpdateBackup(new BackupInfo { eDataBaseAction = (eDataBaseAction)(100 + i), tBackUpFolder = new string('x', 2000) });
                // Writing each row again with only its action set drops the long folder text and
                // leaves free space inside the file for the shrink to give back.
                foreach (var b in BackupDB.Instance.GetBackups()) BackupDB.Instance.UpdateBackup(new BackupInfo { eDataBaseAction = b.eDataBaseAction });
                // The file size is taken before the shrink, since the assert compares the file
                // with itself.
                long before = new FileInfo(Path.Combine(db.Folder, "AxTrax1.sqlite")).Length;

                new ShrinkDBMessage().Run();

                Assert.True(new FileInfo(Path.Combine(db.Folder, "AxTrax1.sqlite")).Length < before);
            }
        }

        [Fact]
        public void UpgradeCreatesTheTablesAnEarlierDatabaseLacks()
        {
            using (new TestDatabase())
            {
                // Version 0 together with the dropped Backup table stands for an earlier database;
                // UpgradeDB must report success and leave an empty, readable Backup table.
                RunDB.Instance.InsertRun(new RunInfo { iVersionDB = 0 });
                Assert.Equal(0, BackupDB.Instance.GetDataBaseVersion());
                var probe = new Probe();
                probe.Run("DROP TABLE Backup");

                Assert.True(BackupDB.Instance.UpgradeDB());
                Assert.Empty(BackupDB.Instance.GetBackups());
            }
        }

        /// <summary>
        /// Opens BaseDB's Execute to the test so it can run raw SQL on the same database.
        /// </summary>
        private sealed class Probe : BaseDB<Probe>
        {
            public void Run(string sql) { Execute(sql); }
        }
    }
}
