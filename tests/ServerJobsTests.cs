/*
 * Runs the server's jobs end to end through the ServerFixture shared by the "server" collection.
 * Client is a remoting CommServer proxy into the running server, and Seen records the events it
 * raises back. StandIn objects answer as panels on loopback and log each frame they receive as an
 * "RX" line. A command is checked by counting matching RX lines before the call and waiting for
 * one more, and an event by waiting on the sink. Tests add their own networks and delete them in
 * finally blocks so the shared engine and database stay usable. One test runs the built program
 * under mono, and one calls the LPR WCF service directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Brarenix.Musketeer.Server.ServiceReference1;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>
    /// The jobs the server does from its start, each through the server as ServerRoot runs it, asked by a remoting
    /// client (ServerFixture.Server, with the events it receives in ServerFixture.Client) and answered by the panel
    /// stand-in on loopback.
    /// </summary>
    [Collection("server")]
    public class ServerJobsTests
    {
        /// <summary>
        /// The common timeout, in milliseconds, for every wait in these tests.
        /// </summary>
        private const int WAIT = ServerFixture.WAIT;
        private readonly ServerFixture server;

        /// <summary>
        /// xUnit builds a new instance for each test, so the recorded client events are reset
        /// before every test and a wait cannot match an event raised by an earlier one.
        /// </summary>
        public ServerJobsTests(ServerFixture server)
        {
            this.server = server;
            server.Client.Reset();
        }

        private CommServer Client => server.Server;
        private ClientSink Seen => server.Client;

        private static bool Connected(BaseNetworkInfo n) => n.wStatus == (byte)eNetworkStatus.Network_connected;

        /// <summary>
        /// Reads the panel anew on each call, so a poll in Engine.Until sees its current status
        /// rather than a copy taken once.
        /// </summary>
        private bool PanelConnected(int id) => Client.Panels.GetPanelsById(id).wStatus == (byte)ePanelStatus.Panel_connected;

        /// <summary>A new panel stand-in, and its network and panel 1 added by the client over remoting.</summary>
        private (StandIn Standin, NetworkInfo Network, PanelInfo Panel) AddNetwork(string name, bool twodoors = false)
        {
            // The StandIn is handed to the fixture through Own, and its port is where the new
            // network points.
            StandIn standin = server.Own(new StandIn("ac215", twodoors ? "1:3" : "1"));
            // wIp1 127 and wIp4 1 with the other parts left unset address the loopback StandIn.
            var net = (NetworkInfo)Client.Networks.InsertNetwork(new NetworkInfo
            {
                tDesc = name, wType = eNetworkType.Ethernet, wIp1 = 127, wIp4 = 1, iPort = standin.Port, bEnabled = true,
            });
            // The two array lengths follow bDoublePanel: one and two entries for a single panel,
            // two and four for a double one.
            var panel = (PanelInfo)Client.Panels.InsertPanel(new PanelInfo
            {
                tDesc = name + " panel 1", IdNetwork = net.ID, IdHardware = 1, bDoublePanel = twodoors, bEnabled = true,
            }, twodoors ? new[] { false, false } : new[] { false }, twodoors ? new[] { false, false, false, false } : new[] { false, false }, null);
            return (standin, net, panel);
        }

        /// <summary>
        /// A leading newline starts the StandIn log on its own line when it is appended to an
        /// assertion message or printed.
        /// </summary>
        private static string Dump(StandIn standin) => Environment.NewLine + standin.Log;

        [Fact]
        public void StartOpensRemotingTheDatabaseAndTheNetworksThenRunsTheEngineAndTheTimer()
        {
            // The fixture's start has created the database file in its folder.
            Assert.True(File.Exists(Path.Combine(server.Folder, "AxTrax1.sqlite")));
            // A round trip over remoting before the state is read.
            Client.DoNothing();
            Assert.True(Client.IsDbReady);
            Assert.Contains(Client.Networks.GetNetworks(), n => n.ID == server.Network.ID);
            Assert.True(Engine.Until(() => Connected(Client.Networks.GetNetworkById(server.Network.ID)), WAIT), "the network connects");
            Assert.True(Engine.Until(() => PanelConnected(server.Panel.ID), WAIT), "the panel answers");
            Assert.True(server.Panels.WaitLine(l => l.Contains("RX ac215 panel 1 type 3"), WAIT), "the stand-in is polled");
            Assert.True(MainEngine.Instance.Engine.IsAlive, "the engine thread runs");
            // The minute timer has ticked at least once, at the start.
            Assert.True(server.Ticks >= 1, "the minute timer ticked at the start");
            // Either of the two states counts, as the state announced depends on the components
            // found.
            Assert.True(Engine.Until(() => Client.ServerStatus == eServerStatus.eServerStatus_Normal || Client.ServerStatus == eServerStatus.eServerStatus_NoComponents, WAIT),
                "the client reads the state last announced: " + Client.ServerStatus);
            // TIMER_LOOP is private and static, so reflection reads it; the loop must be one
            // minute.
            Assert.Equal(TimeSpan.FromMinutes(1), typeof(MainEngine).GetField("TIMER_LOOP", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null));
        }

        /// <summary>
        /// The program itself, copied to a folder of its own with its ports moved to free ones, starts as the README
        /// says: it creates its database, answers over remoting and listens for LPR clients. A second start from the
        /// same folder is refused.
        /// </summary>
        [Fact]
        public void TheProgramStartsFromItsFolderAndASecondStartIsRefused()
        {
            // The test binaries sit in <config>/<framework> under the test output, so the parent
            // folder's name is the build configuration, such as Debug.
            string bin = Path.GetDirectoryName(typeof(ServerRoot).Assembly.Location);
            string config = Path.GetFileName(Path.GetDirectoryName(bin));
            // Climbs four levels from the test output to reach the server's own output for the
            // same configuration under src.
            string built = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "..", "src", "bin", config, "net48"));
            string folder = Path.Combine(Path.GetTempPath(), "musketeer-program-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Only the files at the top of the output folder are copied; GetFiles does not descend
            // into subfolders.
            foreach (string f in Directory.GetFiles(built)) File.Copy(f, Path.Combine(folder, Path.GetFileName(f)));
            // Two free ports: one for remoting, which replaces 1001, and one for the LPR host,
            // which replaces 1002 in the config file.
            int port = RunningEngine.ClosedPort(), lpr = RunningEngine.ClosedPort();
            string cfg = Path.Combine(folder, "Brarenix.Musketeer.Server.exe.config");
            File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("port=\"1001\"", $"port=\"{port}\"")
                .Replace("<value>1001</value>", $"<value>{port}</value>").Replace("127.0.0.1:1002", "127.0.0.1:" + lpr));
            // The INI file names the database "Program", which the run must create as
            // Data/Program.sqlite.
            File.WriteAllText(Path.Combine(folder, "Brarenix.Musketeer.Server.ini"), "[Misc]\ndatabase=Program\n");
            // Disposing Program kills the process, so a failed assertion still ends the first
            // instance.
            using (Program first = new Program(folder))
            {
                try
                {
                    // 30 seconds rather than WAIT, since the program starts from nothing and
                    // builds its database.
                    Assert.True(first.WaitLine(l => l.Contains("OnStatusChanged work work"), 30000), "the engine works");
                    Assert.True(File.Exists(Path.Combine(folder, "Data", "Program.sqlite")), "the database named by the INI file is created");
                    // Activator.GetObject only builds a proxy for the URL; the DoNothing call is
                    // the first real round trip.
                    var remote = (CommServer)Activator.GetObject(typeof(CommServer), $"tcp://127.0.0.1:{port}/Connect");
                    Assert.Contains($"tcp://127.0.0.1:{port}/Connect", first.Log);  // the engine reaches its own remote object
                    remote.DoNothing();
                    Assert.True(remote.IsDbReady);
                    Assert.Empty(remote.Networks.GetNetworks());
                    // the log lines reach a subscribed client; a client whose handler fails is dropped once
                    var lines = new Raised();
                    // Two sinks: one records every log and error line through lines, the other
                    // throws on every call, which the server must handle by dropping it.
                    var log = new EventSink();
                    log.Received += (s, e) => lines.Add("log", null, e);
                    var failing = new EventSink();
                    failing.Received += (s, e) => throw new InvalidOperationException("client gone");
                    remote.MessageAdded += log.Handle;
                    remote.ErrorAdded += log.Handle;
                    remote.MessageAdded += failing.Handle;
                    // a client's change reaches the program's engine
                    remote.Networks.InsertNetwork(new NetworkInfo { tDesc = "Program network", wType = eNetworkType.Ethernet, wIp1 = 127, wIp4 = 1, iPort = RunningEngine.ClosedPort() });
                    Assert.True(first.WaitLine(l => l.Contains("OnEntitiesChanged ADDED NETWORK Program network"), WAIT), "the program's engine takes the new network");
                    Assert.NotNull(lines.Wait<LogEventArgs>("log", e => e.Text.Contains("OnEntitiesChanged ADDED NETWORK Program network"), WAIT));
                    Assert.True(first.WaitLine(l => l.Contains("A client's handler failed and is dropped"), WAIT));
                    // once, or as often as lines were being raised to it at that moment: not without end
                    Assert.InRange(first.Log.Split('\n').Count(l => l.Contains("A client's handler failed and is dropped")), 1, 3);
                    using (var tcp = new TcpClient())
                    {
                        // Connect throws if nothing listens on the LPR port, failing the test.
                        tcp.Connect("127.0.0.1", lpr);  // the LPR host listens
                    }

                    using (Program second = new Program(folder))
                    {
                        Assert.True(second.Process.WaitForExit(30000), "the second start ends");
                        // After the timed wait succeeds, WaitForExit without a timeout also waits
                        // for the redirected output to be read to its end, so the check on Log
                        // below sees the last line.
                        second.Process.WaitForExit();
                        Assert.Contains("AxTraxNG Server already run", second.Log);
                    }
                    remote.DoNothing();  // the first still answers
                }
                catch (Exception)
                {
                    // The first program's whole output is printed before the failure is rethrown.
                    Console.WriteLine(first.Log);
                    throw;
                }
            }
            // An IOException while deleting leaves the temp folder behind rather than failing a
            // test that passed.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>The server program run by mono in its folder, its output collected; disposing kills it.</summary>
        private sealed class Program : IDisposable
        {
            /// <summary>
            /// Written by both output handlers and read by Log and WaitLine, always under a lock on
            /// itself; each new line pulses waiters.
            /// </summary>
            private readonly StringBuilder output = new StringBuilder();

            public Process Process { get; }

            public Program(string folder)
            {
                Process = new Process
                {
                    StartInfo = new ProcessStartInfo("mono", "Brarenix.Musketeer.Server.exe")
                    {
                        WorkingDirectory = folder, UseShellExecute = false, CreateNoWindow = true,
                        RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true,
                    },
                };
                // A null Data marks the end of that stream and is not appended.
                Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) { output.AppendLine(e.Data); Monitor.PulseAll(output); } };
                Process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) { output.AppendLine(e.Data); Monitor.PulseAll(output); } };
                Process.Start();
                // Asynchronous reading can only begin after Start and must begin before the output
                // is read anywhere else.
                Process.BeginOutputReadLine();
                Process.BeginErrorReadLine();
                // Closing standard input gives the program an input stream that has already ended.
                Process.StandardInput.Close();
            }

            public string Log { get { lock (output) return output.ToString(); } }

            /// <summary>
            /// Scans all output gathered so far, line by line, each time it wakes. It returns true
            /// once a line matches, or false when the time runs out or the process has exited.
            /// Monitor.Wait releases the lock so the handlers can append. Waiting at most 500 ms
            /// per round keeps HasExited checked without new output: with ms 1200 and no match, it
            /// waits 500, 500 and 200 ms.
            /// </summary>
            public bool WaitLine(Func<string, bool> match, int ms)
            {
                DateTime end = DateTime.Now.AddMilliseconds(ms);
                lock (output)
                {
                    while (!output.ToString().Split('\n').Any(match))
                    {
                        int left = (int)(end - DateTime.Now).TotalMilliseconds;
                        if (left <= 0 || Process.HasExited) return false;
                        Monitor.Wait(output, Math.Min(left, 500));
                    }
                    return true;
                }
            }

            public void Dispose()
            {
                // The process may end between HasExited and Kill, which then throws
                // InvalidOperationException; this is ignored.
                try { if (!Process.HasExited) Process.Kill(); } catch (InvalidOperationException) { }
                Process.WaitForExit(5000);
                Process.Dispose();
            }
        }

        /// <summary>LPR clients of the WCF host that ServerRoot opens, registering at once: the plate data one client sends reaches every registered client.</summary>
        [Fact]
        public void LprClientsReceiveThePlateDataOneOfThemSends()
        {
            // The LPR host of the fixture's server at its configured port 1002, with no transport
            // security.
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress("net.tcp://127.0.0.1:1002/LprData");
            var a = new LprClient();
            var b = new LprClient();
            // Each client has its own callback instance, so each one's receipt is seen apart from
            // the other's.
            var fa = new DuplexChannelFactory<ILprData>(new InstanceContext(a), binding, address);
            var fb = new DuplexChannelFactory<ILprData>(new InstanceContext(b), binding, address);
            try
            {
                ILprData ca = fa.CreateChannel(), cb = fb.CreateChannel();
                ((ICommunicationObject)ca).Open();
                ((ICommunicationObject)cb).Open();
                // Both threads are released at once from the barrier, so the two RegisterClient
                // calls reach the service together.
                var together = new Barrier(2);
                var ta = new Thread(() => { together.SignalAndWait(); ca.RegisterClient("gate A"); });
                ta.Start();
                together.SignalAndWait();
                cb.RegisterClient("gate B");   // at once with gate A: the service's first requests
                ta.Join();
                // Gives both registrations time to be taken before the data is sent.
                Thread.Sleep(300);
                cb.SendLPRData(new[] { "12-345-67", "gate B" });
                // The sender, gate B, must receive its own data as well as gate A.
                Assert.True(a.Wait(WAIT) && b.Wait(WAIT), "both registered clients receive the data");
                Assert.Equal(new[] { "12-345-67", "gate B" }, a.Received);
            }
            finally
            {
                // Abort tears down both factories at once, also when a channel has faulted, where
                // a graceful close could throw or block.
                fa.Abort();
                fb.Abort();
            }
        }

        /// <summary>
        /// Callbacks run on WCF threads rather than through a synchronisation context, and more
        /// than one may run at once.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        private sealed class LprClient : ILprDataCallback
        {
            /// <summary>
            /// Stays set once signalled, so Wait also succeeds when the callback came before it;
            /// Received is written before Set.
            /// </summary>
            private readonly ManualResetEvent got = new ManualResetEvent(false);
            public string[] Received;

            public void OnCallBack(string[] args)
            {
                Received = args;
                got.Set();
            }

            public bool Wait(int ms) => got.WaitOne(ms);
        }

        /// <summary>A client reads and changes data; a network and panel it adds come up on the engine.</summary>
        [Fact]
        public void ANetworkAndPanelAddedByAClientComeUpOnTheEngine()
        {
            var (standin, net, panel) = AddNetwork("Added network");
            try
            {
                Assert.Contains(Client.Networks.GetNetworks(), n => n.ID == net.ID && n.tDesc == "Added network");
                Assert.True(standin.WaitLine(l => l.Contains("RX ac215 panel 1 type 2"), WAIT), "the new network polls its panel");
                Assert.True(Engine.Until(() => Connected(Client.Networks.GetNetworkById(net.ID)), WAIT), "the network connects");
                Assert.True(Engine.Until(() => PanelConnected(panel.ID), WAIT), "the panel answers");
                // The network event must carry this network's ID in connected state; earlier
                // events for it with another status do not match.
                Assert.NotNull(Seen.Seen.Wait<ServerEventArgs>("NetworkStatusEvent", e => e.Entity?.ID == net.ID && Connected((BaseNetworkInfo)e.Entity), WAIT));
                Assert.NotNull(Seen.Seen.Wait<ServerEventArgs>("PanelStatusEvent", e => e.Entity?.ID == panel.ID, WAIT));

                net.tDesc = "Renamed network";
                Client.Networks.UpdateNetwork(net);
                Assert.Equal("Renamed network", Client.Networks.GetNetworkById(net.ID).tDesc);
            }
            catch (Exception) { Console.WriteLine(Dump(standin)); throw; }
            finally
            {
                // Deleting in finally takes the network off the shared engine even when an
                // assertion fails.
                Client.Networks.DeleteNetwork(net);
            }
            // After the delete, the StandIn logs that its connection was dropped.
            Assert.True(standin.WaitLine(l => l.Contains("-- disconnected"), WAIT), "a deleted network lets go of its panels");
        }

        /// <summary>A client's manual operation reaches the panel, and the client receives the device event.</summary>
        [Fact]
        public void AClientsManualOperationReachesThePanelAndTheClientHearsOfIt()
        {
            Assert.True(Engine.Until(() => PanelConnected(server.Panel.ID), WAIT), "the panel answers");
            // RX lines of cmd 38 already logged, so the wait below needs one new line.
            int before = server.Panels.Lines.Count(l => l.Contains("RX ") && l.Contains("cmd 38"));

            Client.Panels.ManualOperaionPanel(server.Panel.ID, new ManualOperaionInfo { ManualType = eManual.Output, arrId = new[] { 1 }, iType = 3 });

            Assert.True(server.Panels.WaitLines(l => l.Contains("RX ") && l.Contains("cmd 38"), before + 1, WAIT), "the output command reaches the panel" + Dump(server.Panels));
            // The device event of the manual output command; Received true means the panel
            // acknowledged it.
            ServerEventArgs ev = Seen.Device(AC215Commands.COMM_SET_MANUAL_OUTPUT, e => true, WAIT);
            Assert.NotNull(ev);
            Assert.True(ev.Received, "the panel acknowledged");
            // the next status block shows door 1 open, and the client hears of the door
            Assert.NotNull(Seen.Seen.Wait<ServerEventArgs>("DoorStatusEvent", e => e.Entity is DoorInfo d && d.IdPanel == server.Panel.ID && d.wStatus == 1, WAIT));
        }

        /// <summary>The panel's events are polled, stored and sent to the clients, with the panel's status.</summary>
        [Fact]
        public void PanelEventsAreStoredAndReachTheClientsWithThePanelStatus()
        {
            // Lower bound of the stored-events query below; one hour back covers events timed by
            // the StandIn.
            DateTime from = DateTime.Now.AddHours(-1);
            var (standin, net, panel) = AddNetwork("Events network");
            // The sink also records the fixture network's events, so only events whose description
            // starts with this network's name count.
            Func<ServerEventArgs, bool> ours = e => e.Entity is EventPanelInfo ev && ev.tDesc.StartsWith("Events network");
            try
            {
                ServerEventArgs access = Seen.Seen.Wait("AccessEvent", ours, WAIT);
                Assert.NotNull(access);
                var granted = (EventPanelInfo)access.Entity;
                Assert.Equal((int)eEventCategory.Access_Granted, granted.iEventType);
                Assert.Equal(panel.ID, granted.IdPanel);
                Assert.EndsWith(" - Reader 1", granted.tDesc);
                // PoolingEvent carries the two door events after the access event.
                Assert.True(Engine.Until(() => Seen.Seen.All<ServerEventArgs>("PoolingEvent").Count(ours) >= 2, WAIT), "the two door events reach the client");
                Assert.NotNull(Seen.Seen.Wait<ServerEventArgs>("ReaderStatusEvent", e => e.Entity is ReaderInfo r && r.IdPanel == panel.ID, WAIT));

                EventPanelInfo stored = Client.Events.GetEvent(granted.ID);
                Assert.NotNull(stored);
                // The stored event keeps the panel's own event time.
                Assert.Equal(granted.dtEventReal, stored.dtEventReal);
                EventPanelInfo[] all = null;
                // the panel's initialisation may read its events once more (ClearDuplicateEvents takes the copies away
                // later), so the copies of the first two can be stored before the third
                Assert.True(Engine.Until(() => (all = Client.Events.GetEventsAll(from, DateTime.Now.AddHours(1)).Where(e => e.tDesc.StartsWith("Events network")).ToArray())
                                                   .Select(e => new { e.iEventType, e.dtEventReal }).Distinct().Count() == 3, WAIT),
                    string.Join("; ", all.Select(e => e.ID + " " + e.iEventType + " " + e.dtEventReal.ToString("HH:mm:ss"))));
                // The panel record keeps the number of the last event read, 3 after three events.
                Assert.True(Engine.Until(() => Client.Panels.GetPanelsById(panel.ID).iEventNum == 3, WAIT), "the panel's event number is kept");
            }
            catch (Exception) { Console.WriteLine(Dump(standin)); throw; }
            finally { Client.Networks.DeleteNetwork(net); }
        }

        /// <summary>Set and read the panel's time, read users status, test the panel (firmware version), find panels.</summary>
        [Fact]
        public void PanelTimeUsersStatusPanelTestAndFindPanels()
        {
            Assert.True(Engine.Until(() => PanelConnected(server.Panel.ID), WAIT), "the panel answers");
            BasePanelInfo[] panels = { Client.Panels.GetPanelsById(server.Panel.ID) };
            // Three days back, so the time read back cannot be taken for the server's own clock.
            DateTime set = DateTime.Now.AddDays(-3);

            Client.mProtocol.SendUpdateTimeDate(panels, set);
            Assert.NotNull(Seen.Device(AC215Commands.SET_TIME_DATE, p => p.ID == server.Panel.ID, WAIT));
            Client.mProtocol.SendRequestTimeDate(panels);
            ServerEventArgs time = Seen.Device(AC215Commands.AnswerTime, p => p.ID == server.Panel.ID, WAIT);
            Assert.NotNull(time);
            // One minute either way allows for the time that passed between setting and reading
            // the clock.
            Assert.InRange(((BasePanelInfo)time.Entity).dtPanelClock, set.AddMinutes(-1), set.AddMinutes(1));
            // With no time given, the panel's clock is set back to the server's time.
            Client.mProtocol.SendUpdateTimeDate(panels);  // back to the server's time

            Client.mProtocol.SendRequestUserStatus(panels, 0);
            Assert.NotNull(Seen.Seen.Wait<ServerEventArgs>("DeviceEvent", e => e.Command == AC215Commands.AnswerUserStatus, WAIT));

            Client.Panels.TestPanel(panels[0]);
            ServerEventArgs test = Seen.Device(AC215Commands.AnswerFirmwareVersion, p => p.ID == server.Panel.ID, WAIT);
            Assert.NotNull(test);
            // The firmware text is the StandIn's answer to the test request.
            Assert.Equal("ac215IPv04_05", ((BasePanelInfo)test.Entity).tFirmware);

            NetworkInfo net = (NetworkInfo)Client.Networks.GetNetworkById(server.Network.ID);
            Client.Networks.StartFindPanel(net);
            try
            {
                // The search finds a second panel, hardware id 2, answering on the same network as
                // a single-door panel.
                ServerEventArgs found = Seen.Device(AC215Commands.COMM_DETECT_PANELS_END, p => p is PanelInfo pi && pi.IdHardware == 2, WAIT);
                Assert.NotNull(found);
                Assert.False(((PanelInfo)found.Entity).bDoublePanel);
            }
            finally { Client.Networks.StopFindPanel(net); }
            // dctNetworks is the engine's private table of running networks, keyed by network ID
            // and read through ServerFixture.Field.
            var network = (Network)((System.Collections.IDictionary)ServerFixture.Field("dctNetworks"))[server.Network.ID];
            Assert.True(Engine.Until(() => !network.DetectPanels, WAIT), "the search stops");
        }

        /// <summary>
        /// The other client requests that go to the engine through DB's events: a mass manual operation, a car-park
        /// counter reset and the HASP figures (IProtocol), a language change (IRun), a Dahua camera command.
        /// </summary>
        [Fact]
        public void TheClientsOtherRequestsReachTheEngine()
        {
            Assert.True(Engine.Until(() => PanelConnected(server.Panel.ID), WAIT), "the panel answers");
            // LogWatch gathers the server's log messages and errors while it is open; the checks
            // below match on message endings.
            using (var log = new LogWatch())
            {
                // RX lines of cmd 37 already logged, so the wait below needs one new line.
                int sounders = server.Panels.Lines.Count(l => l.Contains("RX ") && l.Contains("cmd 37"));
                Client.mProtocol.SendMassManualOperation(new[] { new ManualOperaionInfo { ManualType = eManual.Sounder, iType = 2, IdPanel = server.Panel.ID } });
                Assert.True(server.Panels.WaitLines(l => l.Contains("RX ") && l.Contains("cmd 37"), sounders + 1, WAIT), "the sounder command reaches the panel");

                // Only the area's description reaches the log line the check waits for.
                Client.mProtocol.DoResetCounter(new AccAreaInfo { ID = 77, tDesc = "Car park" });
                Assert.True(Engine.Until(() => log.Messages.Any(m => m.EndsWith("] OnResetCounter Car park")), WAIT), "the counter reset reaches the engine");

                Assert.NotNull(Client.mProtocol.GetHASPInfo());
                // With no dongle, CanAddPanels still reports room under the server's own panel
                // limit.
                Assert.True(Client.mProtocol.CanAddPanels() > 0, "no dongle: the server's own panel limit");

                RunInfo run = Client.Run.GetRun();
                run.Culture = "fr-FR";
                run.NeitralCulture = "fr";
                // The run settings are shared by every test, so the finally block puts English
                // back even when the wait fails.
                Client.Run.UpdateRun(run, Environment.MachineName);
                try
                {
                    Assert.True(Engine.Until(() => log.Messages.Any(m => m.EndsWith("] OnLanguageChanged fr-FR fr")), WAIT), "the language change reaches the engine");
                }
                finally
                {
                    run.Culture = "en-US";
                    run.NeitralCulture = "en";
                    Client.Run.UpdateRun(run, Environment.MachineName);
                }

                Client.DahuaCamera.DoDahuaCommand(new DahuaCameraInfo { ID = 99, tDesc = "Gate camera" }, eDahuaCommand.StartRecording, TimeSpan.FromSeconds(5));
                Assert.True(Engine.Until(() => log.Messages.Any(m => m.EndsWith("] OnDahuaCommand Gate camera StartRecording")), WAIT), "the camera command reaches the engine");
                // None of the requests above may have logged an error.
                Assert.Empty(log.Errors);
            }
        }

        /// <summary>
        /// A client changes a door and asks for its download, as the client application does; the engine sends
        /// it to the panel and deletes the download record when the panel acknowledges it.
        /// </summary>
        [Fact]
        public void AConfigurationChangeIsDownloadedAndItsRecordDeletedWhenAcknowledged()
        {
            Assert.True(Engine.Until(() => PanelConnected(server.Panel.ID), WAIT), "the panel answers");
            // Downloads queued at the start must be done first, so the empty list below can only
            // mean this download was acknowledged.
            Assert.True(Engine.Until(() => Client.Download.GetDownloadsByNetwork(server.Network.ID).Length == 0, WAIT), "the start's downloads are done");
            int doors = server.Panels.Lines.Count(l => l.Contains("RX ") && l.Contains("cmd 56"));

            DoorInfo door = Client.Doors.GetDoorsByPanel(server.Panel.ID).First();
            door.wAutoRelock = 1;
            Client.Doors.UpdateDoor(door);
            // The download record points at the door through IdRecord; the engine reads the door
            // from the database when it sends it.
            var download = new DownloadInfo { IdNetwork = server.Network.ID, IdPanel = server.Panel.ID, eCommand = AC215Commands.UPDATE_DOOR_CONFIGURATIONS, IdRecord = door.ID };
            Client.Download.InsertDownload(download);

            Assert.True(server.Panels.WaitLines(l => l.Contains("RX ") && l.Contains("cmd 56"), doors + 1, WAIT), "the door configuration reaches the panel" + Dump(server.Panels));
            Assert.True(Engine.Until(() => Client.Download.GetDownloadsByNetwork(server.Network.ID).Length == 0, WAIT), "the acknowledged download is deleted");
            // The download status event reports zero downloads left in its first number.
            Assert.NotNull(Seen.Seen.Wait<ServerEventArgs>("DownloadStatusChanged", e => e.Numbers[0] == 0, WAIT));

            // the input groups go by page, groups 1 to 64 from range 0: group 2's input 1 is bit 0 of the page's byte 3
            int groups = server.Panels.Lines.Count(l => l.Contains("RX ") && l.Contains("cmd 59"));
            Client.InputPanel.InsertInputPanel(new InOutPanelInfo { IdPanel = server.Panel.ID, IdInOut = 1, IdInOutGroup = 2 });
            Client.Download.InsertDownload(new DownloadInfo(server.Network.ID, server.Panel.ID, AC215Commands.UPDATE_INPUT_GROUPS, 0, 0, 0));
            Assert.True(server.Panels.WaitLines(l => l.Contains("RX ") && l.Contains("cmd 59"), groups + 1, WAIT), "the group page reaches the panel" + Dump(server.Panels));
            // The text after the first '|' of the last cmd 59 RX line holds the frame's bytes in
            // hex; the page's data starts at index 11.
            string[] page = server.Panels.Lines.Last(l => l.Contains("RX ") && l.Contains("cmd 59")).Split('|')[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("01", page[11 + 3]);
        }

        /// <summary>An AC-825 network a client adds waits for its panel, added next; they connect, a manual operation reaches the panel and its events the client.</summary>
        [Fact]
        public void AnAc825NetworkAndItsPanelAddedByAClientComeUp()
        {
            // A StandIn that answers as an AC-825 panel.
            StandIn standin = server.Own(new StandIn("ac825"));
            using (var log = new LogWatch())
            {
                BaseNetworkInfo net = Client.Networks.InsertNetwork(new Ac825NetworkInfo { tDesc = "AC-825 added", wType = eNetworkType.Ethernet, wIp1 = 127, wIp4 = 1, iPort = standin.Port, bEnabled = true });
                try
                {
                    // The panel is only inserted once the engine holds the new network.
                    Assert.True(Engine.Until(() => ((System.Collections.IDictionary)ServerFixture.Field("dctNetworks")).Contains(net.ID), WAIT), "the engine takes the network");
                    BasePanelInfo panel = Client.Panels.InsertPanel(new Ac825PanelInfo { tDesc = "AC-825 panel", IdNetwork = net.ID, IdHardware = 1, bDoublePanel = true, bEnabled = true },
                        new[] { false, false }, new[] { false, false, false, false }, null);
                    Assert.True(Engine.Until(() => Connected(Client.Networks.GetNetworkById(net.ID)) && PanelConnected(panel.ID), WAIT), "they connect");
                    Client.Panels.ManualOperaionPanel(panel.ID, new ManualOperaionInfo { ManualType = eManual.Output, arrId = new[] { 1 }, iType = 3 });
                    Assert.True(standin.WaitLine(l => l.Contains("RX ac825 ") && l.Contains("cmd 38"), WAIT), "the output command reaches the panel");
                    // A missing event yields null through ?., and Assert.True fails on null.
                    Assert.True(Seen.Device(AC215Commands.COMM_SET_MANUAL_OUTPUT, e => e is InOutInfo o && o.IdPanel == panel.ID, WAIT)?.Received, "the panel acknowledged");
                    ServerEventArgs access = Seen.Seen.Wait<ServerEventArgs>("AccessEvent", e => e.Entity is EventPanelInfo ev && ev.IdPanel == panel.ID, WAIT);
                    // The access event raised to the client is also stored under its ID.
                    Assert.NotNull(Client.Events.GetEvent(access.Entity.ID));
                    Assert.Empty(log.Errors);
                }
                catch (Exception) { Console.WriteLine(Dump(standin)); throw; }
                finally { Client.Networks.DeleteNetwork(net); }
            }
        }

        /// <summary>
        /// A user of an access group and its card download to the panel (cmd 49, cmd 50), the user with the
        /// group's time zone on reader 1 as the panel numbers it, the card in the standard format of its type.
        /// </summary>
        [Fact]
        public void AUserOfAnAccessGroupAndItsCardDownloadToThePanel()
        {
            int net = server.Network.ID, pnl = server.Panel.ID;
            // Waits until no download is pending, so the empty list checked after the new
            // downloads can only mean they were acknowledged.
            Assert.True(Engine.Until(() => PanelConnected(pnl) && Client.Download.GetDownloadsByNetwork(net).Length == 0, WAIT), "the panel answers");
            var tz = new TimezoneInfo { tDesc = "Office hours" };
            // Day 1 from 08:00 to 17:00; only the time of day of tStart and tEnd is used, so the
            // date is a fixed 2000-01-01.
            tz.arrDays.Add(new TimezoneDayInfo { eDay = 1, tStart = new DateTime(2000, 1, 1, 8, 0, 0), tEnd = new DateTime(2000, 1, 1, 17, 0, 0) });
            int tzid = Client.TimeZone.InsertTimezone(tz), grp = Client.AccessGrp.InsertAccGrp(new AccGrpInfo { tDesc = "Staff" });
            ReaderInfo reader = Client.Readers.GetReadersByPanel(pnl).Single(r => r.wReader == 1);
            // Links the group, reader 1 and the time zone, which gives the user its time zone on
            // that reader.
            Client.AccReaderTZ.InsertAccReaderTZ(new AccReaderTZInfo { IdAccGrp = grp, IdReader = reader.ID, IdTimeZone = tzid });
            int emp = Client.Employees.InsertEmployee(new EmployeeInfo { tFirstName = "Dana", tLastName = "Staff", UserAccGrp = new AccGrpInfo { ID = grp },
                dtStartDate = DateTime.Today, UserCards = new[] { new CardInfo { iCardCode = 424242, eCardType = (byte)eCardType.UNIQUE_CARD } } });
            int card = Client.Cards.GetCardsByUser(emp).Single().ID;
            // && stops after a failed user slot, so the card slot is only inserted once the user
            // slot is.
            Assert.True(Client.Slot.InsertSlotUser(new SlotInfo { IdPanel = pnl, IdUser = emp }) && Client.Slot.InsertSlotCard(new SlotInfo { IdPanel = pnl, IdUser = emp, IdCard = card }));
            int users = server.Panels.Lines.Count(l => l.Contains("RX ") && l.Contains("cmd 49")), cards = server.Panels.Lines.Count(l => l.Contains("RX ") && l.Contains("cmd 50"));

            // Time zone, reader, user and card downloads, the last two naming their records
            // through MassIds.
            foreach (DownloadInfo d in new[] { new DownloadInfo(net, pnl, AC215Commands.UPDATE_TIMEZONES, tzid, 0, 0), new DownloadInfo(net, pnl, AC215Commands.UPDATE_TIMEZONES, tzid, 1, 0),
                new DownloadInfo(net, pnl, AC215Commands.UPDATE_READERS, reader.ID, 1, 0), new DownloadInfo(net, pnl, AC215Commands.UPDATE_USER_PROP, 0, 0, 0) { MassIds = new[] { emp } },
                new DownloadInfo(net, pnl, AC215Commands.UPDATE_ID_CODES_DOWNLOAD, 0, 0, 0) { MassIds = new[] { card } } })
                Client.Download.InsertDownload(d);

            Assert.True(server.Panels.WaitLines(l => l.Contains("RX ") && l.Contains("cmd 49"), users + 1, WAIT), "the user reaches the panel" + Dump(server.Panels));
            Assert.True(server.Panels.WaitLines(l => l.Contains("RX ") && l.Contains("cmd 50"), cards + 1, WAIT), "the card reaches the panel" + Dump(server.Panels));
            Assert.True(Engine.Until(() => Client.Download.GetDownloadsByNetwork(net).Length == 0, WAIT), "the acknowledged downloads are deleted");
            string[] user = server.Panels.Lines.Last(l => l.Contains("RX ") && l.Contains("cmd 49")).Split('|')[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // The panel numbers the time zones from 0, so the database ID minus one is sent: with
            // tzid 3 the byte reads "02".
            Assert.Equal((tzid - 1).ToString("X2"), user[11 + 12]);  // the frame's data from byte 11, reader 1's time zone at 12
        }
    }
}
