using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>
    /// The engine's minute timer (OnTimerTick, driven here by its own tick method) on the running engine, with what
    /// reaches the database, the clients and the panel stand-ins; then the rule that a scheduled time is reached once.
    /// </summary>
    [Collection("running engine")]
    public sealed class TimerJobsTests : EngineTest
    {
        /// <summary>
        /// Raw SQL access to the engine's database, for rows and columns the DB API does not hand
        /// back directly.
        /// </summary>
        private readonly RunningEngine.Sql sql = new RunningEngine.Sql();

        public TimerJobsTests(RunningEngine engine) : base(engine)
        {
        }

        [Fact]
        public void TickRecordsTheHeartbeatFlushesBufferedEventsAndClearsDuplicatesOnceADay()
        {
            RunningEngine.Tick();   // after the tick of the start, if it still runs
            var logon = RunningEngine.Get<LogonServerInfo>("lsiLogon");
            DateTime before = DateTime.Now;
            string desc = "buffered " + Guid.NewGuid().ToString("N");
            // The event goes into the in-memory buffer, not the database; only the tick's flush
            // writes it, so a count of exactly one shows a single flush.
            EventBuffer.Instance.PushEvent(new EventPanelInfo
            {
                IdPanel = engine.Panel.ID, IdNetwork = engine.Network.ID, iEventType = (int)eEventCategory.Local_Open, tDesc = desc,
                dtEventReal = before, dtEventUpload = before,
            });
            var twin = new EventPanelInfo { IdPanel = engine.Panel.ID, iEventType = (int)eEventCategory.Exit_Open, tDesc = "twin", dtEventReal = new DateTime(2024, 5, 6, 7, 8, 9) };
            DB.Instance.InsertEvent(twin);
            // Resetting ID to 0 makes the second insert store the same event again as a new row,
            // which gives the duplicate pair that the daily clearing removes.
            twin.ID = 0;
            DB.Instance.InsertEvent(twin);

            RunningEngine.Tick();

            LogonServerInfo row = sql.Rows<LogonServerInfo>("SELECT * FROM LogonServer WHERE ID = @p0", logon.ID).Single();
            Assert.True(row.LastInLiveTime >= before.AddSeconds(-1), "the heartbeat is stored: " + row.LastInLiveTime);
            Assert.Equal(1, sql.Count("SELECT COUNT(*) FROM Event WHERE tDesc = @p0", desc));
            Assert.Equal(2, sql.Count("SELECT COUNT(*) FROM Event WHERE tDesc = 'twin'"));   // cleared at the start, not again within the day

            // Moving the last clearing 25 hours back makes the once-a-day clearing due on the next
            // tick; afterwards the field must be within a minute of now, which shows it was set
            // again.
            RunningEngine.Set("dtLastClearDuplicate", DateTime.Now.AddHours(-25));
            RunningEngine.Tick();

            Assert.Equal(1, sql.Count("SELECT COUNT(*) FROM Event WHERE tDesc = 'twin'"));
            Assert.InRange((DateTime.Now - RunningEngine.Get<DateTime>("dtLastClearDuplicate")).TotalMinutes, 0, 1);
        }

        [Fact]
        public void DueAutomaticReportIsSignalledToClientsUntilItRan()
        {
            // A daily schedule whose start lies a minute in the past is due on the very next tick.
            Guid report = DB.Instance.InsertDefineReportObj("Daily access", "", "PC1", "Access", "", 1, 1,
                new ReportAutoInfo { ePeriod = eReportAutoPeriod.Daily, dtStart = DateTime.Now.AddMinutes(-1) });
            int mark = engine.Client.Count;

            RunningEngine.Tick();

            AutoReportEventArgs due = engine.Client.Wait<AutoReportEventArgs>("AutoReportNeed", a => a.Report.IdReport == report, WAIT, mark);
            Assert.NotNull(due);
            DB.Instance.UpdateReportAutoToNextTime(report);   // the client ran it
            mark = engine.Client.Count;
            RunningEngine.Tick();
            // The short one-second wait only checks that nothing arrives once the report's next
            // time has been moved forward.
            Assert.Null(engine.Client.Wait<AutoReportEventArgs>("AutoReportNeed", a => a.Report.IdReport == report, 1000, mark));
        }

        [Fact]
        public void VisitorsAreExportedWhenTheirExtraActionIsDue()
        {
            string file = Path.Combine(engine.Folder, "visitors.csv");
            DB.Instance.InsertEmployee(new EmployeeInfo { tDesc = "Guest", tFirstName = "Vera", tLastName = "Visitor", UserDepartment = new DepartmentInfo { ID = DepartmentInfo.VisitorsId } });
            // With the last export two days ago and a one-day period, the export is due now.
            DB.Instance.UpdateExtraAction(new ExtraActionInfo { eAction = eExtraAction.export_visitors, tPath = file, iPeriodDays = 1, dtLastAction = DateTime.Now.AddDays(-2) });
            // The engine picks up the new schedule into infNextExtraActions on its own; without
            // this wait the tick could still use the old schedule. The null case covers the field
            // before any schedule is loaded.
            Assert.True(RunningEngine.Until(() => (RunningEngine.Get<ExtraActionInfo[]>("infNextExtraActions") ?? new ExtraActionInfo[0]).Any(a => a.tPath == file), WAIT),
                "the engine knows the new schedule");

            RunningEngine.Tick();

            Assert.True(File.Exists(file));
            Assert.Contains("Vera", File.ReadAllText(file));
            Assert.Equal(DateTime.Today, DB.Instance.GetExtraAction(eExtraAction.export_visitors).dtLastAction.Date);
            // Deleting the file and ticking again means a new file would prove a second run; the
            // last action is now today and the period is one day.
            File.Delete(file);
            RunningEngine.Tick();
            Assert.False(File.Exists(file), "not again within its period");
        }

        [Fact]
        public void PanelAndCameraClocksAreSetAgainWhenTheComputersClockJumps()
        {
            Func<string, bool> ac215Time = l => l.Contains(" RX ac215 ") && l.Contains(" cmd 40 ");
            Func<string, bool> hlxTime = l => l.Contains(" RX hlx ") && l.Contains(" cmd 1E ");
            int ac215 = engine.Ac215.Lines.Count(ac215Time), hlx = engine.Hlx.Lines.Count(hlxTime);
            var vitrax = RunningEngine.Get<Dictionary<int, Shared.VitraxLib.VitraxServerObject>>("dctVitrax")[engine.VitraxServer][engine.Camera.tCameraIdent];
            var dahua = RunningEngine.Get<Dictionary<int, Shared.DahuaCamera.DahuaCameraObject>>("dctDahuaCameras")[engine.DahuaCamera];
            // Setting the camera clocks three hours ahead makes a reset to within a minute of now
            // visible.
            vitrax.SetDateTime(DateTime.Now.AddHours(3));
            dahua.SetDateTime(DateTime.Now.AddHours(3));

            RunningEngine.Set("dtCurrentTime", DateTime.Now.AddMinutes(-20));   // the last tick seems 20 minutes ago: the clock jumped
            RunningEngine.Tick();

            Assert.True(engine.Ac215.WaitLines(ac215Time, ac215 + 1, WAIT), "the AC-215 panel's clock is set");
            Assert.True(engine.Hlx.WaitLines(hlxTime, hlx + 1, WAIT), "the HLX panel's clock is set");
            Assert.InRange((vitrax.GetDateTime() - DateTime.Now).TotalMinutes, -1, 1);
            Assert.InRange((dahua.GetDateTime() - DateTime.Now).TotalMinutes, -1, 1);
        }

        [Fact]
        public void NetworksBeyondTheHaspsSixtyFourPanelsAreDisabled()
        {
            // A second Ethernet network aimed at a closed port, so the engine runs it even though
            // nothing answers there.
            var second = (NetworkInfo)DB.Instance.InsertNetwork(new NetworkInfo
            {
                tDesc = "Far network", wType = eNetworkType.Ethernet, wIp1 = 127, wIp4 = 1, iPort = RunningEngine.ClosedPort(), bEnabled = true,
            });
            try
            {
                var networks = RunningEngine.Get<Dictionary<int, IAcNetwork>>("dctNetworks");
                Assert.True(RunningEngine.Until(() => networks.ContainsKey(second.ID), WAIT), "the engine runs the new network");
                for (int id = 1; id <= 64; id++)
                {
                    // The tick inside the loop runs just before the 64th far panel is added, when
                    // the total is at the limit; after the loop that panel makes 65 in all, which
                    // the later tick finds.
                    if (id == 64)
                    {
                        RunningEngine.Tick();
                        Assert.True(networks[second.ID].Info.bEnabled, "64 panels in all stay enabled");
                    }
                    PanelsDB.Instance.InsertPanel(new PanelInfo { tDesc = "Far " + id, IdNetwork = second.ID, IdHardware = id, bEnabled = true }, new[] { false }, new[] { false, false }, null);
                }
                Assert.Equal(64, HaspObject.PanelsHaspLimit());   // no dongle: the server's own limit

                RunningEngine.Tick();   // the 65th

                Assert.False(networks[second.ID].Info.bEnabled, "the network past the limit is disabled");
                Assert.True(networks[engine.Network.ID].Info.bEnabled, "the first network stays");
                // The message text columns are joined with SQLite's || operator, so the network's
                // name is found in any one of them.
                Assert.True(sql.Count("SELECT COUNT(*) FROM Messages WHERE tDesc || tDescEng || tEntity || tEntityEng || tDetails || tDetailsEng LIKE '%Far network%'") > 0,
                    "the operators are told");
            }
            finally
            {
                // Removing the network keeps later tests in the collection to the engine's own
                // network.
                DB.Instance.DeleteNetwork(second.ID);
            }
        }

        /// <summary>The rule: a scheduled job runs once its time has come, then not again until its next time.</summary>
        [Fact]
        public void ScheduledBackupClearEventsAndExportRunOnceAtTheirTimes()
        {
            string backups = Path.Combine(engine.Folder, "backups");
            var old = new EventPanelInfo { IdPanel = engine.Panel.ID, iEventType = (int)eEventCategory.Access_Granted, tDesc = "old", dtEventReal = DateTime.Now.AddDays(-60) };
            DB.Instance.InsertEvent(old);
            int mark = engine.Client.Count;
            DateTime now = DateTime.Now;
            // The three jobs start 3, 2 and 1 minute ago, so all are due on one tick in that
            // order; the clearing's 30-day period puts the 60-day-old event past it.
            DB.Instance.UpdateBackup(new BackupInfo { eDataBaseAction = eDataBaseAction.Backup, iPeriodDays = 1, dtDataBaseAction = now.AddMinutes(-3), tBackUpFolder = backups, tFilePrefix = "auto" });
            DB.Instance.UpdateBackup(new BackupInfo { eDataBaseAction = eDataBaseAction.ClearEvents, iPeriodDays = 30, dtDataBaseAction = now.AddMinutes(-2) });
            DB.Instance.UpdateBackup(new BackupInfo { eDataBaseAction = eDataBaseAction.Export, iPeriodDays = 7, dtDataBaseAction = now.AddMinutes(-1), tExportDBName = "Archive", bExportAccGrant = true });

            RunningEngine.Tick();

            // The backup job is reported in DBEvent as PeriodicBackup; each completion is awaited
            // for up to a minute.
            foreach (eDataBaseAction action in new[] { eDataBaseAction.PeriodicBackup, eDataBaseAction.ClearEvents, eDataBaseAction.Export })
            {
                Assert.True(engine.Client.Wait<ServerEventArgs>("DBEvent", e => e.DbAction == action && e.Received, 60000, mark) != null,
                    action + " done; the client had: " + engine.Client.Names(mark));
            }
            // The files and rows are read only once the engine reports working again.
            Assert.True(RunningEngine.Until(() => engine.Works, WAIT), "the engine works again");
            // Exactly one file with the configured prefix shows a single backup run.
            Assert.Single(Directory.GetFiles(backups, "auto*.sqlite"));
            Assert.Equal(0, sql.Count("SELECT COUNT(*) FROM Event WHERE tDesc = 'old' AND dtEventReal < @p0", now.AddDays(-30)));
            Assert.True(File.Exists(Path.Combine(engine.Folder, "Archive.sqlite")));
            Assert.All(new[] { eDataBaseAction.Backup, eDataBaseAction.ClearEvents, eDataBaseAction.Export },
                a => Assert.True(DB.Instance.GetBackup(a).dtDataBaseAction > DateTime.Now, a + " is next due after now"));
            // The completion notifications come in the order of the jobs' start times.
            Assert.Equal(new[] { ServerStatusOf(eDataBaseAction.PeriodicBackup), ServerStatusOf(eDataBaseAction.ClearEvents), ServerStatusOf(eDataBaseAction.Export) },
                engine.Client.All<ServerEventArgs>("DBEvent", mark).Where(e => e.Received).Select(e => e.DbAction.ToString()));

            mark = engine.Client.Count;
            // Two further ticks with no DBEvent within two seconds show that no job runs again
            // before its next time.
            RunningEngine.Tick();
            RunningEngine.Tick();
            Assert.Null(engine.Client.Wait<ServerEventArgs>("DBEvent", e => true, 2000, mark));
        }

        /// <summary>
        /// The enum name, for comparison with the DbAction strings taken from the notifications.
        /// </summary>
        private static string ServerStatusOf(eDataBaseAction a) => a.ToString();
    }
}
