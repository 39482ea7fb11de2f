// Stand-in for the Brarenix AC-215 / AC-825 / HLX panels (devices that cannot be had here): listens on loopback TCP,
// where the server's network connects as a client, and answers the server as the chosen panel kind.
//   mono PanelStandIn.exe <ac215|ac825|hlx> <port> [panels]
// <port> 0: a free port the system picks (for ac825 one whose next port is free too), shown in the "listening on" line.
// [panels] (AC-215 only): the panels on the bus as id or id:type (2 single door, 3 two doors), e.g. "1,2:3"; default "1".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Brarenix.Musketeer.Stubs.PanelStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[1], out int port) || port < 0 || port >= 65535)
            {
                return Usage();
            }
            string kind = args[0].ToLowerInvariant();
            Dictionary<int, byte> panels = null;
            switch (kind)
            {
                case "ac215":
                    panels = ParsePanels(args.Length > 2 ? args[2] : "1");
                    if (panels == null) return Usage();
                    break;
                case "ac825":
                case "hlx": break;
                default: return Usage();
            }
            TcpListener listener = Listen(port, kind == "ac825");
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            StandIn panel = kind == "ac215" ? new Ac215StandIn(panels) : kind == "ac825" ? new Ac825StandIn(port + 1) : (StandIn)new HlxStandIn();
            Log.Line($"-- {args[0]} panel stand-in listening on 127.0.0.1:{port}");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, panel)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Listens on 127.0.0.1:<paramref name="port"/>, or, for port 0, on a free port the system picks, kept from then
        /// on; with <paramref name="nextFree"/> (AC-825, whose server listens on port+1) one whose next port is free too.
        /// </summary>
        private static TcpListener Listen(int port, bool nextFree)
        {
            for (int attempt = 0; ; attempt++)
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                int bound = ((IPEndPoint)listener.LocalEndpoint).Port;
                if (port != 0 || !nextFree || attempt >= 50) return listener;
                if (bound < 65535)
                {
                    try
                    {
                        var next = new TcpListener(IPAddress.Loopback, bound + 1);
                        next.Start();
                        next.Stop();
                        return listener;
                    }
                    catch (SocketException) { }
                }
                listener.Stop();
            }
        }

        /// <summary>Reads the server's requests off one connection and writes each answer in one write.</summary>
        private static void Serve(TcpClient client, StandIn panel)
        {
            string peer = client.Client.RemoteEndPoint.ToString();
            Log.Line("-- connected " + peer);
            var buf = new List<byte>();
            var chunk = new byte[4096];
            try
            {
                NetworkStream stream = client.GetStream();
                int n;
                while ((n = stream.Read(chunk, 0, chunk.Length)) > 0)
                {
                    buf.AddRange(chunk.Take(n));
                    byte[] frame;
                    while ((frame = panel.Cut(buf, out bool crc)) != null)
                    {
                        byte[] answer = panel.Answer(frame, crc);
                        if (answer != null) stream.Write(answer, 0, answer.Length);
                    }
                }
            }
            catch (Exception ex) { Log.Line("-- " + peer + ": " + ex.Message); }
            client.Close();
            Log.Line("-- disconnected " + peer);
        }

        private static Dictionary<int, byte> ParsePanels(string text)
        {
            var panels = new Dictionary<int, byte>();
            foreach (string item in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] p = item.Split(':');
                if (!int.TryParse(p[0], out int id) || id < 1 || id > 254) return null;
                byte type = 2;
                if (p.Length > 1 && (!byte.TryParse(p[1], out type) || type < 2 || type > 4)) return null;
                panels[id] = type;
            }
            return panels.Count > 0 ? panels : null;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: mono PanelStandIn.exe <ac215|ac825|hlx> <port> [panels]");
            Console.Error.WriteLine("  listens on 127.0.0.1:<port> (0: a free port, shown in the \"listening on\" line);");
            Console.Error.WriteLine("  ac825 also pushes its events to 127.0.0.1:<port+1>");
            Console.Error.WriteLine("  panels (ac215): id or id:type (2 single door, 3 two doors), comma separated; default 1");
            return 2;
        }
    }
}
