using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>
    /// The engine's own rules, on the engine as ServerRoot runs it: the queue's priority order, the relief of an
    /// overloaded queue (MashElimenation), and a stop and restart of the engine around a database job; with the jobs
    /// that stop it (backup) and that run long on a panel (firmware update).
    /// </summary>
    [Collection("server")]
    public class EngineRulesTests
    {
        private const int WAIT = ServerFixture.WAIT;
        private const BindingFlags ANY = BindingFlags.Instance | BindingFlags.NonPublic;
        private readonly ServerFixture server;

        /// <summary>
        /// xUnit makes a new instance for each test, so the client is reset before every test.
        /// </summary>
        public EngineRulesTests(ServerFixture server)
        {
            this.server = server;
            server.Client.Reset();
        }

        private CommServer Client => server.Server;
        private Raised Seen => server.Client.Seen;

        /// <summary>
        /// Push and Pop are private, so they are called through reflection on MainEngine.Instance;
        /// Pop returns null once the queue is empty, as the priority test checks.
        /// </summary>
        private static void Push(BaseMessage msg) => typeof(MainEngine).GetMethod("Push", ANY).Invoke(MainEngine.Instance, new object[] { msg });

        private static BaseMessage Pop() => (BaseMessage)typeof(MainEngine).GetMethod("Pop", ANY).Invoke(MainEngine.Instance, null);

        /// <summary>
        /// Runs <paramref name="test"/> on the engine's queue while the engine waits for it (under the queue's lock),
        /// with what was queued set aside and put back after.
        /// </summary>
        private static void OnQueue(Action test)
        {
            var queue = (List<BaseMessage>)ServerFixture.Field("lstMessages");
            // Holding objQueueLock keeps the engine thread off the queue while the test runs, so
            // whatever the test pushes is still there for it to pop.
            lock (ServerFixture.Field("objQueueLock"))
            {
                // The queued messages are set aside so the test sees only its own, and the finally
                // restores them even when an assertion fails.
                BaseMessage[] queued = queue.ToArray();
                queue.Clear();
                try { test(); }
                finally
                {
                    // Clears whatever the test left behind so none of its messages reach the
                    // engine's handlers, and areReactor is signalled afterwards so a thread
                    // waiting on it goes on with the restored queue.
                    queue.Clear();
                    queue.AddRange(queued);
                    ((AutoResetEvent)ServerFixture.Field("areReactor")).Set();
                }
            }
        }

        /// <summary>
        /// No sender and empty arguments; only the operation matters here, since it decides the
        /// priority.
        /// </summary>
        private static BaseClientMessage Message(ServerOperation op) => new BaseClientMessage(null, EventArgs.Empty, op);

        [Fact]
        public void TheQueueHandsOutMessagesByPriorityThenInTheOrderTheyCame()
        {
            OnQueue(() =>
            {
                BaseMessage status = Message(ServerOperation.StatusChanged);             // 100
                BaseMessage manual1 = Message(ServerOperation.PanelManualOperation);     // 10
                BaseMessage entities = Message(ServerOperation.EntitiesChanged);         // 40
                BaseMessage answer = new BaseNetworkMessage(null, EventArgs.Empty, NetworkOperation.AnswerEvents); // 200
                BaseMessage manual2 = Message(ServerOperation.PanelManualOperation);     // 10
                BaseMessage backup = Message(ServerOperation.BackupNow);                 // 1
                BaseMessage download = Message(ServerOperation.DownloadInserted);        // 100
                BaseMessage failed = new BaseNetworkMessage(null, EventArgs.Empty, NetworkOperation.PanelFailed); // 10
                BaseMessage[] pushed = { status, manual1, entities, answer, manual2, backup, download, failed };
                foreach (BaseMessage m in pushed) Push(m);

                BaseMessage[] popped = pushed.Select(_ => Pop()).ToArray();

                // A lower number pops first and equal numbers keep the order of arrival: backup
                // (1); then manual1, manual2 and failed (10, in push order); entities (40); status
                // then download (100); answer (200).
                Assert.Equal(new[] { backup, manual1, manual2, failed, entities, status, download, answer }, popped);
                Assert.Null(Pop());
            });
        }

        [Fact]
        public void AnOverloadedQueuePausesTheNetworksAndMovesOldMessagesForward()
        {
            using (var log = new LogWatch())
            {
                // Waits for at least one poll of the panel, so polling is under way before the
                // pause is measured.
                Assert.True(Engine.Until(() => server.Panels.Lines.Any(l => l.Contains("RX ")), WAIT));
                // Sets the time of the last pause back to the earliest date, so as much time as
                // possible seems to have passed since it.
                typeof(MainEngine).GetField("dtLastPause", ANY).SetValue(MainEngine.Instance, new DateTime(0));
                BaseMessage old = Message(ServerOperation.StatusChanged);
                // Backdates the creation time by a minute so the message counts as one that has
                // waited long.
                typeof(BaseMessage).GetProperty("Created").SetValue(old, DateTime.Now.AddMinutes(-1));
                BaseMessage urgent = Message(ServerOperation.EntitiesChanged);
                int limit = (int)typeof(MainEngine).GetField("MESSAGES_TO_PAUSE", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                try
                {
                    OnQueue(() =>
                    {
                        Push(urgent);
                        // urgent, limit-2 downloads and old make exactly limit messages (with a
                        // limit of 100: 1 + 98 + 1), so the queue is full but not over it, and no
                        // MashElimenation is logged yet.
                        for (int i = 0; i < limit - 2; i++) Push(Message(ServerOperation.DownloadInserted));
                        Push(old);                       // the queue holds as many as it may
                        Assert.DoesNotContain(log.Messages, m => m.Contains("MashElimenation"));
                        Assert.Same(old, ((List<BaseMessage>)ServerFixture.Field("lstMessages")).Last());

                        Push(Message(ServerOperation.DownloadInserted));  // one more than the queue holds

                        Assert.Contains(log.Messages, m => m.EndsWith("] MashElimenation 1"));
                        Assert.Contains(log.Messages, m => m.EndsWith("] PauseNetwork " + server.Network.tDesc));
                        // urgent (40) comes first, then old, lowered from 100 to 90, which puts it
                        // ahead of every download although it was pushed after them.
                        Assert.Same(urgent, Pop());
                        Assert.Same(old, Pop());        // waited too long: now ahead of the other 100s
                        Assert.Equal(90, old.Priority);
                    });
                    // The network polls every 0.5 s, so it would add about four RX lines in two
                    // seconds; at most one shows that the network paused.
                    int polls = server.Panels.Lines.Count(l => l.Contains("RX "));
                    Thread.Sleep(2000);
                    Assert.True(server.Panels.Lines.Count(l => l.Contains("RX ")) - polls <= 1, "the network pauses (it polls each 0.5 s)");
                }
                finally
                {
                    // the pause (15 s) is over at once
                    foreach (object net in ((System.Collections.IDictionary)ServerFixture.Field("dctNetworks")).Values)
                    {
                        MethodInfo start = null;
                        // DeclaredOnly finds StartTimerLoop only on the type that declares it, so
                        // the loop climbs from the network's type through its base types; calling
                        // it restarts polling without waiting out the pause.
                        for (Type t = net.GetType(); start == null && t != null; t = t.BaseType) start = t.GetMethod("StartTimerLoop", ANY | BindingFlags.DeclaredOnly);
                        start.Invoke(net, null);
                    }
                }
            }
        }

        /// <summary>A client's backup stops the engine, runs in DoDbWork, and the engine starts again.</summary>
        [Fact]
        public void ABackupAskedByAClientStopsTheEngineRunsAndStartsItAgain()
        {
            Assert.True(Engine.Until(() => server.Panels.Lines.Any(l => l.Contains("RX ")), WAIT));
            string folder = Path.Combine(server.Folder, "backups");
            // The old engine thread is kept to check that it ended and that a different thread
            // runs after the job.
            Thread engine = MainEngine.Instance.Engine;
            // Counts the connections made so far, so the wait below can ask for exactly one more.
            int connects = server.Panels.Lines.Count(l => l.Contains("-- connected"));
            var read = new List<eServerStatus>();
            var status = new EventSink();
            // Reads the status through the proxy inside the handler, to record what a client sees
            // when it is told, not only what the event carries.
            status.Received += (s, e) => { lock (read) read.Add(Client.ServerStatus); };   // what a client reads when told
            Client.ServerStatusChanged += status.Handle;

            Client.Backup.BackupNow(folder, "client");

            Assert.NotNull(Seen.Wait<ServerEventArgs>("DBEvent", e => e.DbAction == eDataBaseAction.Backup && !e.Received, WAIT));
            Assert.NotNull(Seen.Wait<ServerStatusChangedEventArgs>("ServerStatusChanged", e => e.ServerStatus == eServerStatus.DBWork, WAIT));
            // Checked once the DBWork status has been seen: the job is still in progress, so the
            // engine must be down and its thread gone.
            Assert.False(ServerFixture.Works, "the engine is stopped while the job runs");
            Assert.False(engine.IsAlive, "the engine thread ended");
            Assert.NotNull(Seen.Wait<ServerEventArgs>("DBEvent", e => e.DbAction == eDataBaseAction.Backup && e.Received, 60000));
            Assert.Single(Directory.GetFiles(folder, "client*.sqlite"));
            Client.ServerStatusChanged -= status.Handle;
            lock (read) Assert.Contains(eServerStatus.DBWork, read);

            // A thread other than the old one shows the root loop started the engine again and did
            // not resume the old thread.
            Assert.True(Engine.Until(() => ServerFixture.Works && MainEngine.Instance.Engine != engine && MainEngine.Instance.Engine.IsAlive, WAIT), "the engine runs again");
            Assert.True(server.Panels.WaitLines(l => l.Contains("-- connected"), connects + 1, WAIT), "the network connects again");
            // The engine subscribes to DB's events again as it starts; a second subscription would
            // handle each request twice, which is what the single cmd 38 below guards against.
            Assert.True(Engine.Until(() => Handlers("panelManualOperation", "AddPanelManualOperat") > 0, WAIT), "the engine takes the DB's events again");
            AssertOneHandler("panelManualOperation", "AddPanelManualOperat");

            // a request reaches the panel once
            int outputs = server.Panels.Lines.Count(l => l.Contains("RX ") && l.Contains("cmd 38"));
            Client.Panels.ManualOperaionPanel(server.Panel.ID, new ManualOperaionInfo { ManualType = eManual.Output, arrId = new[] { 2 }, iType = 3 });
            Assert.True(server.Panels.WaitLines(l => l.Contains("RX ") && l.Contains("cmd 38"), outputs + 1, WAIT));
            Thread.Sleep(1000);
            // After a further second there is still only one cmd 38 at the panel, so the request
            // was handled once.
            Assert.Equal(outputs + 1, server.Panels.Lines.Count(l => l.Contains("RX ") && l.Contains("cmd 38")));
        }

        /// <summary>
        /// A clear asked by a client leaves the minute timer recording the server's live time (the engine keeps its
        /// logon across the job); the database is brought back from a backup after.
        /// </summary>
        [Fact]
        public void AfterAClearTheTimerStillRecordsTheServersLiveTime()
        {
            string folder = Path.Combine(server.Folder, "beforeclear");
            // The tick count before the jobs is the baseline for StartTick.
            int ticks = server.Ticks;
            // The backup is taken first so the finally can import it and give the other tests
            // their database back.
            Client.Backup.BackupNow(folder, "kept");
            Assert.NotNull(Seen.Wait<ServerEventArgs>("DBEvent", e => e.DbAction == eDataBaseAction.Backup && e.Received, 60000));
            try
            {
                using (var log = new LogWatch())
                {
                    ticks = StartTick(ticks);
                    Client.Backup.ClearNow();
                    Assert.NotNull(Seen.Wait<ServerEventArgs>("DBEvent", e => e.DbAction == eDataBaseAction.Clear && e.Received, 60000));
                    StartTick(ticks);   // the tick of the engine's start after the clear
                    Assert.Empty(log.Errors);
                    var logon = (LogonServerInfo)ServerFixture.Field("lsiLogon");
                    // The logon row has to carry a live time from the last minute, written by a
                    // tick that ran after the clear.
                    Assert.True(ACDAL.LogonServerDB.Instance.GetEntityById<LogonServerInfo>(logon.ID).LastInLiveTime > DateTime.Now.AddMinutes(-1));
                }
            }
            finally
            {
                // Imports the backup made before the clear, then waits until the engine runs and
                // the shared network is connected again.
                Client.Backup.ImportNow(Directory.GetFiles(folder).Single(), false, true);
                Assert.NotNull(Seen.Wait<ServerEventArgs>("DBEvent", e => e.DbAction == eDataBaseAction.Import && e.Received, 60000));
                Assert.True(Engine.Until(() => ServerFixture.Works && Client.Networks.GetNetworkById(server.Network.ID)?.wStatus == (byte)eNetworkStatus.Network_connected, WAIT));
            }
        }

        /// <summary>Waits for the minute tick that the engine's start makes after <paramref name="ticks"/> ticks, until it ends.</summary>
        private int StartTick(int ticks)
        {
            // Waits for a tick past the baseline that runs while the engine works.
            Assert.True(Engine.Until(() => ServerFixture.Works && server.Ticks > ticks, WAIT));
            // Taking objTimerLock waits for a tick still in progress to finish, so the count
            // returned is of finished ticks.
            lock (ServerFixture.Field("objTimerLock")) return server.Ticks;
        }

        /// <summary>A restart asked by a client (no wait in its job) opens the database again and leaves one engine.</summary>
        [Fact]
        public void ARestartOpensTheDatabaseAgainAndLeavesOneEngineWithItsHandlersOnce()
        {
            Thread engine = MainEngine.Instance.Engine;
            Client.Backup.RestartServer();
            Assert.NotNull(Seen.Wait<ServerEventArgs>("DBEvent", e => e.DbAction == eDataBaseAction.RestartServer && e.Received, WAIT));
            Assert.True(Engine.Until(() => ServerFixture.Works && MainEngine.Instance.Engine != engine && MainEngine.Instance.Engine.IsAlive, WAIT), "the engine runs again");
            Assert.False(engine.IsAlive);
            // The database must be ready again for clients after the restart.
            Assert.True(Client.IsDbReady);
            Assert.True(Engine.Until(() => Handlers("panelManualOperation", "AddPanelManualOperat") > 0, WAIT), "the engine takes the DB's events again");
            AssertOneHandler("panelManualOperation", "AddPanelManualOperat");
            // These handlers are checked as well, because each is added again when the engine
            // starts and each must be there once.
            AssertOneHandler("entitiesChanged", "AddEntitiesChanged");
            AssertOneHandler("HikVisionCommand", "AddHikVisionCommand");
            Assert.True(Engine.Until(() => Client.Networks.GetNetworkById(server.Network.ID).wStatus == (byte)eNetworkStatus.Network_connected, WAIT));
        }

        /// <summary>DB's event (its backing field <paramref name="field"/>) has the engine's handler once.</summary>
        private static void AssertOneHandler(string field, string handler) => Assert.Equal(1, Handlers(field, handler));

        private static int Handlers(string field, string handler)
        {
            // Reads the event's backing field from DB.Instance; a null field means no subscriber
            // and gives 0, otherwise the entries whose method has the given name are counted.
            var d = (Delegate)typeof(DB).GetField(field, ANY).GetValue(DB.Instance);
            return d == null ? 0 : d.GetInvocationList().Count(h => h.Method.Name == handler);
        }

        /// <summary>A firmware file a client sends is programmed into an AC-215 panel block by block, as far as the stand-in acknowledges it.</summary>
        [Fact]
        public void AFirmwareFileIsProgrammedIntoThePanel()
        {
            StandIn standin = server.Own(new StandIn("ac215", "1"));
            // With the middle parts left at 0, the address is 127.0.0.1.
            var net = (NetworkInfo)Client.Networks.InsertNetwork(new NetworkInfo
            {
                tDesc = "Firmware network", wType = eNetworkType.Ethernet, wIp1 = 127, wIp4 = 1, iPort = standin.Port, bEnabled = true,
            });
            try
            {
                var panel = (PanelInfo)Client.Panels.InsertPanel(new PanelInfo { tDesc = "Firmware panel", IdNetwork = net.ID, IdHardware = 1, bEnabled = true }, new[] { false }, new[] { false, false }, null);
                Assert.True(Engine.Until(() => Client.Panels.GetPanelsById(panel.ID).wStatus == (byte)ePanelStatus.Panel_connected, WAIT), "the panel answers" + Environment.NewLine + standin.Log);
                string file = Path.Combine(server.Folder, "ac215.hex");
                // 12 lines of 16 bytes make 192 bytes of firmware.
                File.WriteAllText(file, Firmware(12));

                // The text of the file is sent, not its path.
                Client.Panels.FirmwareUpdatePanel(panel, File.ReadAllText(file));

                Assert.NotNull(Seen.Wait<SystemEventArgs>("SystemEvent", e => e.Message.IdPanel == panel.ID && e.Message.tActionEng == "Started", WAIT));
                // Completion can take longer than the usual wait, so this wait allows 30 seconds.
                Assert.NotNull(Seen.Wait<SystemEventArgs>("SystemEvent", e => e.Message.IdPanel == panel.ID && e.Message.tActionEng == "Complete", 30000));
                Assert.Equal(3, standin.Lines.Count(l => l.Contains("RX ") && l.Contains("cmd 67")));  // two data blocks and the end block
                Assert.Equal(3, standin.Lines.Count(l => l.Contains("TX ") && l.Contains("cmd 81")));  // DATA_BLOCK_RESPONSE: accepted
            }
            catch (Exception) { Console.WriteLine(standin.Log); throw; }
            finally { Client.Networks.DeleteNetwork(net); }
        }

        /// <summary>An Intel HEX firmware of <paramref name="lines"/> 16-byte lines.</summary>
        private static string Firmware(int lines)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < lines; i++)
            {
                byte[] rec = new byte[] { 16, (byte)(i * 16 >> 8), (byte)(i * 16), 0 }.Concat(Enumerable.Range(0, 16).Select(k => (byte)(i + k))).ToArray();
                sb.Append(':').Append(string.Concat(rec.Select(b => b.ToString("X2")))).Append(((byte)-rec.Sum(b => b)).ToString("X2")).Append("\r\n");
            }
            // The Intel HEX end-of-file record (type 01) closes the file.
            return sb.Append(":00000001FF\r\n").ToString();
        }
    }
}
