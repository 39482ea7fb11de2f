/*
 * Runs the engine's TimeKeeper synchronisation on the shared running engine and watches its status
 * through TKStatusChanged notifications recorded by the test client. Each wait gets a mark, which
 * is the client's notification count taken just before the action, so only notifications raised
 * after that action match. The synchronisation object is fetched by its field name and stopped
 * around each scenario, so that one test's passes do not run into the next. WithTimeKeeperDatabase
 * makes sure the TimeKeeper database file exists while a test runs, and removes it afterwards only
 * if the test created it.
 */
using System;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>
    /// The TimeKeeper synchronisation of the running engine: a client restarts it, its status changes reach the
    /// clients, and once the TimeKeeper database is there a change made in it is taken.
    /// </summary>
    [Collection("running engine")]
    public sealed class TimeKeeperEngineTests : EngineTest
    {

        public TimeKeeperEngineTests(RunningEngine engine) : base(engine)
        {
        }

        /// <summary>
        /// Waits up to WAIT for the first TKStatusChanged notification after mark whose CurStatus
        /// is the wanted one; the callers assert it is not null.
        /// </summary>
        private TKStatusChangedEventArgs Status(eTKStatus to, int mark) =>
            engine.Client.Wait<TKStatusChangedEventArgs>("TKStatusChanged", e => e.CurStatus == to, WAIT, mark);

        [Fact]
        public void RestartedSynchronisationReportsItsStatusAndTakesTheTimeKeepersChanges()
        {
            var sync = RunningEngine.Get<TimeKeeperSync>("tksSync");
            // Stopping first gives a known state, and the mark is taken after the stop so the
            // stop's own Disconnected status is not counted.
            sync.Stop();
            int mark = engine.Client.Count;

            DB.Instance.RestartSyncronization();   // a client restarts it: no TimeKeeper database yet

            // Both waits start from the same mark, so they show that both statuses arrived, not in
            // which order.
            Assert.NotNull(Status(eTKStatus.Connected, mark));
            Assert.NotNull(Status(eTKStatus.DisconnectedInvalidServer, mark));

            DB.Instance.InsertEmployee(new EmployeeInfo { tDesc = "Tom", tFirstName = "Tom", EmpNumCompany = 41 });
            // This creates the TimeKeeper database with the employee Tom in it; the mark is then
            // moved so the earlier Connected does not satisfy the next wait.
            Assert.True(DB.Instance.ImportToTimeKeeper());
            mark = engine.Client.Count;
            Assert.NotNull(Status(eTKStatus.Connected, mark));   // the next pass finds it

            sync.Stop();
            Assert.NotNull(Status(eTKStatus.Disconnected, mark));
            // Writes straight into the TimeKeeper database while the synchronisation is stopped: a
            // user with ID 42 and a change row that refers to it, so the restarted pass has a
            // pending change to take.
            new TimeAttendanceTests.TimeKeeperSide().Run("INSERT INTO TKUser (ID, tDesc, tFirstName) VALUES (42, 'Tina', 'Tina'); INSERT INTO TimeKeeper (eChange, IdEntity) VALUES (1, 42)");
            mark = engine.Client.Count;

            DB.Instance.RestartSyncronization();

            Assert.NotNull(Status(eTKStatus.Connected, mark));
            // Polls because the import happens on a later pass; the TimeKeeper user's ID comes
            // back as the employee's company number.
            Assert.True(RunningEngine.Until(() => DB.Instance.GetEmployeeByCompanyNum(42)?.tDesc == "Tina", WAIT), "the TimeKeeper's new user is taken");
            sync.Stop();
        }

        /// <summary>
        /// Runs <paramref name="work"/> with a TimeKeeper database, so that no synchronisation pass meanwhile finds none; it goes
        /// again when there was none before (the test above starts without one).
        /// </summary>
        private void WithTimeKeeperDatabase(Action work)
        {
            string file = Path.Combine(engine.Folder, "AxTraxNGTimeKeeper.sqlite");
            // The file is checked before the import, so only a file created here is deleted and a
            // database that a test already had is left alone.
            bool had = File.Exists(file);
            Assert.True(DB.Instance.ImportToTimeKeeper());
            work();
            if (!had) File.Delete(file);
        }

        [Fact]
        public void TimeKeeperSwitchedOnInTheRunSettingsStartsTheSynchronisation() => WithTimeKeeperDatabase(() =>
        {
            RunningEngine.Get<TimeKeeperSync>("tksSync").Stop();
            RunInfo run = DB.Instance.GetRun();
            int mark = engine.Client.Count;

            run.bTimeKeeper = true;
            DB.Instance.UpdateRun(run, Environment.MachineName);
            Assert.NotNull(Status(eTKStatus.Connected, mark));

            mark = engine.Client.Count;
            run.bTimeKeeper = false;
            DB.Instance.UpdateRun(run, Environment.MachineName);
            Assert.NotNull(Status(eTKStatus.Disconnected, mark));
        });

        [Fact]
        public void EmployeeAClientAddsOrDeletesIsPassedOnToTheTimeKeeper() => WithTimeKeeperDatabase(() =>
        {
            var sync = RunningEngine.Get<TimeKeeperSync>("tksSync");
            var tk = new TimeAttendanceTests.TimeKeeperSide();
            sync.Start();

            int id = DB.Instance.InsertEmployee(new EmployeeInfo { tDesc = "Ann", tFirstName = "Ann", EmpNumCompany = 43 });
            Assert.True(RunningEngine.Until(() => tk.Count("SELECT COUNT(*) FROM TKUser WHERE ID = 43") == 1, WAIT), "the new employee reaches the TimeKeeper");

            DB.Instance.DeleteEmployee(id);
            Assert.True(RunningEngine.Until(() => tk.Count("SELECT COUNT(*) FROM TKUser WHERE ID = 43") == 0, WAIT), "the deleted employee leaves it");
            sync.Stop();
        });
    }
}
