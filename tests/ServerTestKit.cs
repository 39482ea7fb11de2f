using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Threading;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>The tests that run against the server as ServerRoot starts it, once per test run.</summary>
    [Xunit.CollectionDefinition("server")]
    public sealed class ServerCollection : Xunit.ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// The server started as its program starts it: ServerRoot.Main on a thread of its own, with its database in a
    /// temp folder that already holds an AC-215 network of one two-door panel (the panel stand-in), so that the start
    /// connects it. A client reaches it over remoting at tcp://127.0.0.1:1001/Connect and receives its events.
    /// Disposing stops the server (ServerRoot.Stop) and frees the port.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const int PORT = 1001;
        public const string URL = "tcp://127.0.0.1:1001/Connect";
        public const int WAIT = 15000;

        private readonly Thread root;
        private readonly List<IDisposable> owned = new List<IDisposable>();
        private int ticks;

        public string Folder { get; }
        internal StandIn Panels { get; }
        public NetworkInfo Network { get; }
        public PanelInfo Panel { get; }
        /// <summary>A client's proxy of the server's remote object.</summary>
        internal CommServer Server { get; }
        /// <summary>What the client received.</summary>
        internal ClientSink Client { get; }
        public int Ticks => ticks;

        public ServerFixture()
        {
            WaitPortFree(PORT, TimeSpan.FromMinutes(10));
            Folder = Path.Combine(Path.GetTempPath(), "musketeer-server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            DB.DataFolder = Folder;
            IniFile.SetValue("database", "AxTrax1");
            IniFile.SetValue("StaticIP", "127.0.0.1");

            // the database the server opens: an AC-215 network on the stand-in, panel 1 with two doors
            Panels = new StandIn("ac215", "1:3,2");
            DB.Instance.InitDB();
            Network = Engine.Ac215Network(Panels.Port);
            Panel = Engine.Ac215Panel(Network, 1, twodoors: true);

            // the first use of MainEngine.Instance, as ServerRoot's loop makes it, opens remoting
            MainEngine engine = MainEngine.Instance;
            if (!engine.IsRemotingStarted) throw new InvalidOperationException("remoting did not start on port " + PORT);
            engine.TimerTick += (s, e) => Interlocked.Increment(ref ticks);
            root = new Thread(ServerRoot.Main) { IsBackground = true };
            root.Start();
            if (!Engine.Until(() => Works && engine.Engine != null && engine.Engine.IsAlive, WAIT))
                throw new InvalidOperationException("the engine did not start");

            Server = (CommServer)Activator.GetObject(typeof(CommServer), URL);
            Client = new ClientSink();
            Client.Subscribe(Server);
        }

        /// <summary>MainEngine's bEngineWorks, once its start is through: the engine takes messages and the DB's events.</summary>
        internal static bool Works => (bool)Field("bEngineWorks") && RunningEngine.Started;

        internal static object Field(string name) =>
            typeof(MainEngine).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MainEngine.Instance);

        private static T Handler<T>(string method) where T : class =>
            (T)(object)Delegate.CreateDelegate(typeof(T), MainEngine.Instance, typeof(MainEngine).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic));

        /// <summary>A panel stand-in that this fixture kills when it ends.</summary>
        internal StandIn Own(StandIn standin)
        {
            lock (owned) owned.Add(standin);
            return standin;
        }

        /// <summary>Waits until nobody listens on the loopback port (another run of the server may hold it).</summary>
        private static void WaitPortFree(int port, TimeSpan limit)
        {
            DateTime end = DateTime.Now + limit;
            while (true)
            {
                var probe = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    probe.Start();
                    probe.Stop();
                    return;
                }
                catch (SocketException)
                {
                    if (DateTime.Now > end) throw new InvalidOperationException("port " + port + " stays busy");
                    Thread.Sleep(1000);
                }
            }
        }

        public void Dispose()
        {
            try
            {
                ServerRoot.Stop = true;
                root.Join(WAIT);
            }
            finally
            {
                // what only the end of the process ends: the engine's hold on DB's status and watchdog events, remoting's port
                DB.Instance.DBStatusChanged -= Handler<EventHandler<ServerStatusChangedEventArgs>>("AddStatusChanged");
                DB.Instance.WatchdogMessage -= Handler<EventHandler<WatchdogMessageEventArgs>>("AddWatchdogMessage");
                foreach (IChannel channel in ChannelServices.RegisteredChannels)
                {
                    ChannelServices.UnregisterChannel(channel);
                }
                DB.DbBlocked = false;
                lock (owned) owned.ForEach(o => o.Dispose());
                Panels.Dispose();
                try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }

    /// <summary>What a client received of the server's events, through the shared library's EventSink as a client does.</summary>
    internal sealed class ClientSink
    {
        private readonly List<EventSink> sinks = new List<EventSink>();

        public Raised Seen { get; private set; } = new Raised();

        /// <summary>Forgets what was received (each test starts with nothing seen).</summary>
        public void Reset() => Seen = new Raised();

        public void Subscribe(CommServer server)
        {
            server.AccessEvent += Sink("AccessEvent").Handle;
            server.PoolingEvent += Sink("PoolingEvent").Handle;
            server.DeviceEvent += Sink("DeviceEvent").Handle;
            server.PanelStatusEvent += Sink("PanelStatusEvent").Handle;
            server.NetworkStatusEvent += Sink("NetworkStatusEvent").Handle;
            server.DoorStatusEvent += Sink("DoorStatusEvent").Handle;
            server.InputStatusEvent += Sink("InputStatusEvent").Handle;
            server.OutputStatusEvent += Sink("OutputStatusEvent").Handle;
            server.ReaderStatusEvent += Sink("ReaderStatusEvent").Handle;
            server.DownloadStatusChanged += Sink("DownloadStatusChanged").Handle;
            server.SystemStatus += Sink("SystemStatus").Handle;
            server.DBEvent += Sink("DBEvent").Handle;
            server.ServerStatusChanged += Sink("ServerStatusChanged").Handle;
            server.EntitiesChanged += Sink("EntitiesChanged").Handle;
            server.SystemEvent += Sink("SystemEvent").Handle;
        }

        private EventSink Sink(string name)
        {
            var sink = new EventSink();
            sink.Received += (s, e) => Seen.Add(name, null, e);
            sinks.Add(sink);
            return sink;
        }

        /// <summary>The first DeviceEvent of <paramref name="cmd"/> about the entity that <paramref name="match"/> accepts.</summary>
        public ServerEventArgs Device(AC215Commands cmd, Func<BaseEntityInfo, bool> match, int ms) =>
            Seen.Wait<ServerEventArgs>("DeviceEvent", e => e.Command == cmd && e.Entities != null && e.Entities.Any(x => x != null && match(x)), ms);
    }
}
