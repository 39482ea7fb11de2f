using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Threading;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.VitraxLib;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>Tests that drive the one running engine (MainEngine.Instance) run one after another, on its fixture.</summary>
    [CollectionDefinition("running engine")]
    public sealed class RunningEngineCollection : ICollectionFixture<RunningEngine>
    {
    }

    /// <summary>
    /// A test on the running engine: it starts once the engine and its panels have settled, and it fails when the server
    /// logged an error meanwhile (a handler that failed at run time).
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected const int WAIT = RunningEngine.WAIT;
        protected readonly RunningEngine engine;
        private readonly int errors;

        protected EngineTest(RunningEngine engine)
        {
            this.engine = engine;
            engine.Settle();
            errors = engine.Errors.Length;
        }

        public void Dispose()
        {
            string[] logged = engine.Errors.Skip(errors).ToArray();
            Assert.True(logged.Length == 0, "the server logged errors: " + string.Join(Environment.NewLine, logged));
        }
    }

    /// <summary>
    /// A client of the server as the client application is one over remoting: it subscribes to the events of the
    /// remoting object (CommServer) through the engine's proxy, and what reaches it comes back over the remoting channel.
    /// </summary>
    public sealed class ClientEvents : MarshalByRefObject
    {
        private readonly List<(string Name, EventArgs Args)> seen = new List<(string, EventArgs)>();

        /// <summary>One subscription: the name of the event it records under (a handler of the event's own type, which remoting can carry).</summary>
        public sealed class Handler<T> : MarshalByRefObject where T : EventArgs
        {
            private readonly ClientEvents owner;
            private readonly string name;

            public Handler(ClientEvents owner, string name)
            {
                this.owner = owner;
                this.name = name;
            }

            public void On(object sender, T args) => owner.Add(name, args);

            public override object InitializeLifetimeService() => null;
        }

        /// <summary>Subscribes to every event of the remoting object <paramref name="server"/> (a proxy).</summary>
        public void Subscribe(CommServer server)
        {
            foreach (EventInfo ev in typeof(CommServer).GetEvents().Where(e => e.Name != "MessageAdded" && e.Name != "ErrorAdded"))
            {
                Type handler = typeof(Handler<>).MakeGenericType(ev.EventHandlerType.GetGenericArguments());
                object target = Activator.CreateInstance(handler, this, ev.Name);
                ev.GetAddMethod().Invoke(server, new object[] { Delegate.CreateDelegate(ev.EventHandlerType, target, handler.GetMethod("On")) });
            }
        }

        public override object InitializeLifetimeService() => null;

        private void Add(string name, EventArgs args)
        {
            lock (seen)
            {
                seen.Add((name, args));
                Monitor.PulseAll(seen);
            }
        }

        /// <summary>How many events the client has had so far: a mark to look after.</summary>
        public int Count { get { lock (seen) return seen.Count; } }

        /// <summary>The arguments of the events <paramref name="name"/> had after <paramref name="mark"/>.</summary>
        public T[] All<T>(string name, int mark = 0) where T : EventArgs
        {
            lock (seen) return seen.Skip(mark).Where(e => e.Name == name).Select(e => (T)e.Args).ToArray();
        }

        /// <summary>The first event <paramref name="name"/> after <paramref name="mark"/> that matches, within <paramref name="ms"/>; null if none.</summary>
        public T Wait<T>(string name, Func<T, bool> match, int ms, int mark = 0) where T : EventArgs
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            lock (seen)
            {
                while (true)
                {
                    foreach (var e in seen.Skip(mark).Where(e => e.Name == name))
                    {
                        if (match((T)e.Args)) return (T)e.Args;
                    }
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0) return null;
                    Monitor.Wait(seen, left);
                }
            }
        }

        public string Names(int mark = 0)
        {
            lock (seen) return string.Join(", ", seen.Skip(mark).Select(e => e.Name));
        }
    }

    /// <summary>
    /// The server as its program starts it (ServerRoot.Main), with the panel stand-ins and the device stand-ins, on a
    /// database of its own in a temp folder. Before the start the database holds what the jobs under test need: an AC-215
    /// network with one panel and an HLX panel, each on its panel stand-in; a ViTrax server (answering) with a camera and a
    /// plate-reader camera; a Dahua and a HikVision camera; an HLX link from the HLX panel's events to an output of the
    /// AC-215 panel and to the ViTrax camera; vehicles, their groups and time zones. Then MainEngine.Instance is made
    /// (remoting on 127.0.0.1:1001, waiting while another run holds that port), a client subscribes to its events, and the
    /// root loop of ServerRoot.Main runs on a thread of its own: StartEngine, wait for the engine thread, DoDbWork, again
    /// (without the LPR host, which the LPR test opens on a port of its own).
    /// </summary>
    public sealed class RunningEngine : IDisposable
    {
        public const int WAIT = 15000;
        private const int REMOTING_PORT = 1001;

        private readonly Thread trdRoot;
        private volatile bool bStopping;
        private readonly LogWatch log = new LogWatch();

        public string Folder { get; }
        internal StandIn Ac215 { get; }
        internal StandIn Hlx { get; }
        public ClientEvents Client { get; } = new ClientEvents();

        public NetworkInfo Network { get; }
        public PanelInfo Panel { get; }
        public AbstractHlxPanelInfo HlxPanel { get; }
        public int VitraxServer { get; }
        public CameraViTraxInfo Camera { get; }
        public CameraViTraxInfo PlateCamera { get; }
        public int DahuaCamera { get; } = 1;
        public int HikVisionCamera { get; }
        public int DayZone { get; }
        public int OtherDayZone { get; }
        public int ZoneGroup { get; }

        /// <summary>Output of the AC-215 panel that the plate camera opens, and the one the HLX link closes.</summary>
        public const int GATE_OUTPUT = 2, HLX_OUTPUT = 1;

        public RunningEngine()
        {
            WaitRemotingPortFree();
            Folder = Path.Combine(Path.GetTempPath(), "musketeer-engine-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            DB.DataFolder = Folder;
            DB.Instance.InitDB();
            Assert.True(DB.Instance.Started, "the database starts");

            Ac215 = new StandIn("ac215");
            Hlx = new StandIn("hlx");
            Network = Engine.Ac215Network(Ac215.Port);
            Panel = Engine.Ac215Panel(Network, 1);
            HlxPanel = Engine.HlxPanel(Hlx.Port);

            // a whole day, every day of the week, and the whole of the day after today only
            DayZone = DB.Instance.InsertTimezone(new TimezoneInfo { tDesc = "Every day", arrDays = Enumerable.Range(0, 7).Select(d => Day(d)).ToList() });
            OtherDayZone = DB.Instance.InsertTimezone(new TimezoneInfo { tDesc = "Tomorrow", arrDays = new List<TimezoneDayInfo> { Day(((int)DateTime.Now.DayOfWeek + 1) % 7) } });

            VitraxServer = DB.Instance.InsertVitraxServer(new ViTraxServerInfo { tDesc = "Video server", tIPAddress = "127.0.0.1" });
            Camera = DB.Instance.InsertCameraViTrax(new CameraViTraxInfo
            {
                tDesc = "Lobby", ServerVitraxId = VitraxServer, tCameraIdent = "1", NetworkId = Network.ID, PanelId = Panel.ID, bMotionSnapshot = true,
            });
            PlateCamera = DB.Instance.InsertCameraViTrax(new CameraViTraxInfo
            {
                tDesc = "Gate", ServerVitraxId = VitraxServer, tCameraIdent = "2", bLPREnabled = true, Type = 2, TransmitTo = 2,
            });
            DB.Instance.InsertLPROutput(new[] { new LPROutputInfo { LPRCameraId = PlateCamera.ID, PanelId = Panel.ID, wOtputSlot = GATE_OUTPUT } });
            ZoneGroup = DB.Instance.InsertVehicleAccessGroup(new VehicleAccessGroupInfo { tDesc = "Staff" });
            DB.Instance.InsertVehicleAccessGrpCameraTZ(new VehicleAccessGrpCameraTZInfo { IdVehicleAccessGroup = ZoneGroup, IdLPRCamera = PlateCamera.ID, IdTimeZone = DayZone });
            int nightGroup = DB.Instance.InsertVehicleAccessGroup(new VehicleAccessGroupInfo { tDesc = "Tomorrow only" });
            DB.Instance.InsertVehicleAccessGrpCameraTZ(new VehicleAccessGrpCameraTZInfo { IdVehicleAccessGroup = nightGroup, IdLPRCamera = PlateCamera.ID, IdTimeZone = OtherDayZone });
            DB.Instance.InsertVehicle(new VehicleInfo { VehiclePlateInfo = "STAFF1", AccessGroup = ZoneGroup });
            DB.Instance.InsertVehicle(new VehicleInfo { VehiclePlateInfo = "LATE22", AccessGroup = nightGroup });
            DB.Instance.InsertVehicle(new VehicleInfo { VehiclePlateInfo = "BOSS33", AccessGroup = VehicleAccessGroupInfo.Unlimited });

            new Sql().Run("INSERT INTO DaServer (ID, tDesc, tIPAddress) VALUES (1, 'NVR', '127.0.0.1'); " +
                          "INSERT INTO DaCamera (ID, tDesc, IdDahuaServer, iChannel, IsMotionDetection, SaveSnapshot) VALUES (@p0, 'Yard', 1, 1, 1, 1)", DahuaCamera);
            HikVisionServerInfo dvr = DB.Instance.InsertHikVisionServer(new HikVisionServerInfo { tDesc = "DVR", tIPAddress = "127.0.0.1" });
            HikVisionCamera = DB.Instance.InsertHikVisionCamera(new HikVisionCameraInfo
            {
                tDesc = "Hall", IdHikVisionServer = dvr.ID, iChannel = 1, bEnabled = true, bMotionDetector = true, bMotionSnapshot = true,
            });

            // the HLX panel's events of type 1 from zone 1 close output 1 of the AC-215 panel; those from zone 2 take a snapshot
            DB.Instance.InsertHLXACLinkInfo(new HLXACLinkInfo
            {
                HLXPanelId = HlxPanel.ID, EventCode = 1, EventSubCode = 1, eHLXACLinkDestinType = eHLXACLinkDestinationType.ServerRemoteRelay,
                NetworkId = Network.ID, PanelId = Panel.ID, DestinationId = HLX_OUTPUT, wOperation = 3,
            });
            DB.Instance.InsertHLXACLinkInfo(new HLXACLinkInfo
            {
                HLXPanelId = HlxPanel.ID, EventCode = 1, EventSubCode = 2, eHLXACLinkDestinType = eHLXACLinkDestinationType.ServerVitrax,
                eCameraType = eCameraType.Vitrax, ServerVitraxId = VitraxServer, DestinationId = Camera.ID, eCameraPopupOption = eCameraPopupOption.Snapshots,
            });

            VitraxServerObject.Answering = true;

            Assert.True(MainEngine.Instance.IsRemotingStarted, "remoting starts");
            Client.Subscribe(Get<RemotingServer>("srvRemoting"));
            trdRoot = new Thread(RootLoop) { Name = "root", IsBackground = true };
            trdRoot.Start();
            Assert.True(Until(() => Works && Get<Dictionary<int, HlxNetwork>>("dctHlxNetworks").ContainsKey(HlxPanel.ID), WAIT), "the engine works");
        }

        private static TimezoneDayInfo Day(int day) =>
            new TimezoneDayInfo { eDay = (short)day, tStart = new DateTime(2000, 1, 1, 0, 0, 0), tEnd = new DateTime(2000, 1, 1, 23, 59, 59) };

        /// <summary>The loop of ServerRoot.Main.</summary>
        private void RootLoop()
        {
            try
            {
                while (MainEngine.Instance.IsRemotingStarted)
                {
                    MainEngine.Instance.StartEngine();
                    MainEngine.Instance.Engine.Join();
                    if (bStopping) break;
                    MainEngine.Instance.DoDbWork();
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>Waits while another run (the other tests of this machine) holds the remoting port.</summary>
        private static void WaitRemotingPortFree()
        {
            DateTime end = DateTime.Now.AddMinutes(10);
            while (true)
            {
                try
                {
                    var l = new TcpListener(IPAddress.Loopback, REMOTING_PORT);
                    l.Start();
                    l.Stop();
                    return;
                }
                catch (SocketException)
                {
                    if (DateTime.Now > end) throw;
                    Thread.Sleep(2000);
                }
            }
        }

        /// <summary>The engine runs: its queue is open, its thread alive and its start through.</summary>
        public bool Works => Get<bool>("bEngineWorks") && MainEngine.Instance.Engine != null && MainEngine.Instance.Engine.IsAlive && Started;

        /// <summary>
        /// StartEngine made its last subscription (to the TimeKeeper sync's status), after DB's events: a client's
        /// request reaches the engine. The queue opens (bEngineWorks) before these.
        /// </summary>
        public static bool Started =>
            typeof(TimeKeeperSync).GetField("StatusChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Get<TimeKeeperSync>("tksSync")) != null;

        /// <summary>
        /// Waits until the engine works with its panels connected: the AC-215 panel past its downloads, the HLX panel
        /// answering (after a start or a restart of the engine).
        /// </summary>
        public void Settle()
        {
            Assert.True(Until(() =>
            {
                if (!Works) return false;
                var networks = Get<Dictionary<int, IAcNetwork>>("dctNetworks");
                var hlxs = Get<Dictionary<int, HlxNetwork>>("dctHlxNetworks");
                IAcNetwork net;
                HlxNetwork hlx;
                return Get<Dictionary<int, VitraxServerObject>>("dctVitrax").ContainsKey(VitraxServer) &&
                       Get<Dictionary<int, LPR_Server.IPlateDetectionAgent>>("luxLprCameras").ContainsKey(PlateCamera.ID) &&
                       networks.TryGetValue(Network.ID, out net) && net.Panels.All(p => p.BaseInfo.wStatus == (byte)ePanelStatus.Panel_connected) &&
                       hlxs.TryGetValue(HlxPanel.ID, out hlx) && hlx.Info.wStatus == (byte)eHlxStatus.Connected && hlx.MessageCount == 0;
            }, 30000), "the engine and its panels settle");
        }

        /// <summary>A private field of the engine.</summary>
        public static T Get<T>(string field) =>
            (T)typeof(MainEngine).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MainEngine.Instance);

        public static void Set(string field, object value) =>
            typeof(MainEngine).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MainEngine.Instance, value);

        /// <summary>A private method of the engine.</summary>
        public static object Call(string method, params object[] args) =>
            typeof(MainEngine).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, args.Select(a => a.GetType()).ToArray(), null)
                .Invoke(MainEngine.Instance, args);

        /// <summary>One tick of the engine's minute timer, as the timer itself calls it.</summary>
        public static void Tick() =>
            typeof(MainEngine).GetMethod("OnTimerTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MainEngine.Instance, new object[] { null });

        public static bool Until(Func<bool> condition, int ms) => Engine.Until(condition, ms);

        /// <summary>The errors the server logged since the fixture began.</summary>
        public string[] Errors => log.Errors;

        public void Dispose()
        {
            bStopping = true;
            try
            {
                if (Works) MainEngine.Instance.AddFullStop(null, null);
                trdRoot.Join(30000);
                var sync = Get<TimeKeeperSync>("tksSync");
                var thread = (Thread)typeof(TimeKeeperSync).GetField("trdSync", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sync);
                thread.Abort();
                thread.Join(5000);
                foreach (IChannel channel in ChannelServices.RegisteredChannels)
                {
                    ChannelServices.UnregisterChannel(channel);
                }
            }
            finally
            {
                VitraxServerObject.Answering = false;
                log.Dispose();
                Ac215.Dispose();
                Hlx.Dispose();
                try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>A look into the engine's database, as a person would look.</summary>
        internal sealed class Sql : BaseDB
        {
            public int Count(string sql, params object[] args) => ScalarInt(sql, args);

            public T[] Rows<T>(string sql, params object[] args) => Query<T>(sql, args);

            public void Run(string sql, params object[] args) => Execute(sql, args);
        }

        /// <summary>A loopback port where nothing listens.</summary>
        public static int ClosedPort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
