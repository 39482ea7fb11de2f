/*
 * Test helpers that run panel counterparts on loopback and watch what the server's network classes
 * do with them. StandIn starts an external panel process under mono and collects its output lines.
 * ScriptedPanel is an in-process TCP listener that answers each framed request with frames a test
 * supplies. Engine inserts network and panel rows through DB.Instance, reads them back, builds the
 * network objects and starts polling. Raised records their events by name. StandIn and Raised each
 * keep a list guarded by its own lock and filled from callbacks, with waits that block on
 * Monitor.Wait until a match appears or time runs out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>
    /// The panel stand-in (stubs/PanelStandIn) run as a process on a free loopback port, which it picks and binds itself
    /// (port 0) and tells in its "listening on" line, so that no other program can take it between choosing and binding:
    /// what it logged, one line per request and answer, and waits on it. Disposing kills it.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// Every output line, with stderr lines prefixed by "stderr: "; the list is also the
        /// monitor that WaitLines waits on and the output handlers pulse.
        /// </summary>
        private readonly List<string> lines = new List<string>();

        public int Port { get; }

        /// <param name="kind">ac215, ac825 or hlx</param>
        /// <param name="panels">AC-215 only: the panels on the bus, as the stand-in takes them ("1,2:3")</param>
        public StandIn(string kind, string panels = "")
        {
            // From tests/bin/<config>/net48, the parent folder's name gives the build
            // configuration, for example Debug, and four levels up is the folder that holds stubs,
            // so the exe comes from the same configuration's net48 output.
            string bin = Path.GetDirectoryName(typeof(StandIn).Assembly.Location); // tests/bin/<config>/net48
            string config = Path.GetFileName(Path.GetDirectoryName(bin));
            string exe = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "..", "stubs", "PanelStandIn", "bin", config, "net48", "PanelStandIn.exe"));
            Assert(File.Exists(exe), "the stand-in is built: " + exe);
            // Runs the exe under mono with port 0 and the panel list as arguments; output is
            // redirected so it can be read line by line, without a window.
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" {kind} 0 {panels}")
                {
                    UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true,
                },
            };
            // A null Data marks the end of a stream and is dropped; PulseAll wakes any WaitLines
            // caller so it recounts.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); Monitor.PulseAll(lines); } };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add("stderr: " + e.Data); Monitor.PulseAll(lines); } };
            process.Start();
            // The asynchronous reads can only begin after Start; they feed the two handlers above.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // On timeout the exception carries everything logged so far, which shows why the
            // process did not come up.
            Assert(WaitLine(l => l.Contains("listening on 127.0.0.1:"), 10000), "the stand-in listens" + Environment.NewLine + Log);
            string line = Lines.First(l => l.Contains("listening on 127.0.0.1:"));
            Port = int.Parse(line.Substring(line.LastIndexOf(':') + 1).Trim());
        }

        public string[] Lines { get { lock (lines) return lines.ToArray(); } }

        public string Log => string.Join(Environment.NewLine, Lines);

        /// <summary>Waits until a logged line matches.</summary>
        public bool WaitLine(Func<string, bool> match, int ms) => WaitLines(match, 1, ms);

        /// <summary>Waits until <paramref name="count"/> logged lines match.</summary>
        public bool WaitLines(Func<string, bool> match, int count, int ms)
        {
            // The deadline is fixed once, so each wake shortens the remaining wait rather than
            // restarting it.
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            lock (lines)
            {
                // All lines are recounted on each wake, so lines logged before the call also
                // count; with count 2 and one earlier match, one more match ends the wait.
                while (lines.Count(match) < count)
                {
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0) return false;
                    // Wait releases the lock so the output handlers can add lines, and returns on
                    // their pulse or when the remaining time runs out.
                    Monitor.Wait(lines, left);
                }
                return true;
            }
        }

        public void Dispose()
        {
            // The process can exit between the HasExited check and Kill, which then throws
            // InvalidOperationException; that case is ignored.
            try { if (!process.HasExited) process.Kill(); }
            catch (InvalidOperationException) { }
            // The wait is bounded, so a process that does not exit cannot hang the test run.
            process.WaitForExit(5000);
            process.Dispose();
        }

        private static void Assert(bool ok, string what)
        {
            if (!ok) throw new InvalidOperationException("failed: " + what);
        }
    }

    /// <summary>
    /// An AC-215 panel on loopback whose answers a test writes: each request (all CRC-checked here) goes to
    /// <c>answer</c>, which gets it and the number of earlier requests with the same command and gives the frames to write,
    /// each in its own write.
    /// </summary>
    internal sealed class ScriptedPanel : IDisposable
    {
        private readonly TcpListener listener;
        /// <summary>
        /// Called on the serving thread with a request and the count of earlier requests with the
        /// same command byte, so the first such request gets 0 and a repeat gets 1.
        /// </summary>
        private readonly Func<byte[], int, byte[][]> answer;
        private readonly List<byte[]> requests = new List<byte[]>();

        public int Port { get; }

        public ScriptedPanel(Func<byte[], int, byte[][]> answer)
        {
            this.answer = answer;
            // Port 0 lets the system pick a free port; the real port is read from LocalEndpoint
            // after Start.
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // A background thread does not keep the test process alive once the tests finish.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public byte[][] Requests { get { lock (requests) return requests.ToArray(); } }

        /// <summary>FF FF FF 55 01 01 srcSys srcId ver len cmd data CRC-16.</summary>
        public static byte[] Frame(byte srcSys, byte srcId, byte ver, AC215Commands cmd, byte[] data)
        {
            // The length byte counts the command byte plus the data, so 3 data bytes give 4; this
            // is the buf[9] that Serve uses to size a frame.
            var f = new List<byte> { 0xFF, 0xFF, 0xFF, 0x55, 1, 1, srcSys, srcId, ver, (byte)(data.Length + 1), (byte)cmd };
            f.AddRange(data);
            // The CRC covers everything after the FF FF FF 55 preamble, from offset 4 to the end,
            // and is appended high byte first.
            ushort crc = Messages.Protocol.BaseProtocolMessage.GetCRC(f.ToArray(), 4, f.Count - 4);
            f.Add((byte)(crc >> 8));
            f.Add((byte)crc);
            return f.ToArray();
        }

        private void Serve()
        {
            // Socket, IO and disposed-object errors end the thread without failing the test, as
            // when the client drops or the listener is stopped.
            try
            {
                // Only one connection is accepted; the thread ends when that client closes.
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    var buf = new List<byte>();
                    var chunk = new byte[4096];
                    int n;
                    // Read returns 0 when the peer closes, which ends the loop; bytes are kept
                    // across reads because a frame may arrive split, or several frames may arrive
                    // together.
                    while ((n = stream.Read(chunk, 0, chunk.Length)) > 0)
                    {
                        buf.AddRange(chunk.Take(n));
                        // A frame is 10 header bytes, then as many command and data bytes as the
                        // length byte says, then 2 CRC bytes, so 12 + buf[9] in all; with 3 data
                        // bytes the length is 4 and the frame is 16 bytes. Requiring more than 10
                        // bytes first makes buf[9] readable.
                        while (buf.Count > 10 && buf.Count >= 12 + buf[9])
                        {
                            byte[] req = buf.Take(12 + buf[9]).ToArray();
                            buf.RemoveRange(0, req.Length);
                            int earlier;
                            lock (requests)
                            {
                                // Counted before the request is added, so the current request is
                                // excluded; index 10 is the command byte.
                                earlier = requests.Count(r => r[10] == req[10]);
                                requests.Add(req);
                            }
                            // The answer runs outside the lock, so Requests can be read while it
                            // works.
                            foreach (byte[] a in answer(req, earlier))
                            {
                                stream.Write(a, 0, a.Length);
                                // The pause keeps successive frames from being written back to
                                // back.
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is IOException || ex is ObjectDisposedException) { }
        }

        /// <summary>
        /// This stops accepting connections; a client that was already accepted is not closed here.
        /// </summary>
        public void Dispose() => listener.Stop();
    }

    /// <summary>What a network raised, in order: the event's name, its sender and arguments; with waits on it.</summary>
    internal sealed class Raised
    {
        /// <summary>
        /// Every event in raise order; the list is also the monitor that Add pulses and Wait waits
        /// on.
        /// </summary>
        private readonly List<(string Name, object Sender, EventArgs Args)> seen = new List<(string, object, EventArgs)>();

        public void Add(string name, object sender, EventArgs args)
        {
            lock (seen)
            {
                seen.Add((name, sender, args));
                Monitor.PulseAll(seen);
            }
        }

        /// <summary>
        /// T must be the event's argument type, because the cast throws otherwise.
        /// </summary>
        public T[] All<T>(string name) where T : EventArgs
        {
            lock (seen) return seen.Where(e => e.Name == name).Select(e => (T)e.Args).ToArray();
        }

        /// <summary>The first arguments of the event <paramref name="name"/> that match, raised within <paramref name="ms"/>; null if none.</summary>
        public T Wait<T>(string name, Func<T, bool> match, int ms) where T : EventArgs
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            lock (seen)
            {
                while (true)
                {
                    // Each pass rescans from the start, so an event raised before the call counts,
                    // and the earliest match in raise order wins.
                    foreach (var e in seen.Where(e => e.Name == name))
                    {
                        if (match((T)e.Args)) return (T)e.Args;
                    }
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0) return null;
                    // Wait releases the lock so Add can record, and the PulseAll in Add wakes it
                    // for another scan.
                    Monitor.Wait(seen, left);
                }
            }
        }

        /// <summary>
        /// Finds the entry by reference identity of the arguments, so it works for arguments
        /// obtained from Wait or All; First throws if none was recorded.
        /// </summary>
        public object SenderOf(EventArgs args)
        {
            lock (seen) return seen.First(e => ReferenceEquals(e.Args, args)).Sender;
        }

        public string Names { get { lock (seen) return string.Join(", ", seen.Select(e => e.Name)); } }

        /// <summary>Subscribes to what MainEngine.AddEventHandlersToNetwork subscribes to.</summary>
        public void Hook(IAcNetwork net)
        {
            // nameof gives the bare member name, such as "AnswerAck80", which is the name All and
            // Wait look up.
            net.AnswerAck80 += (s, e) => Add(nameof(net.AnswerAck80), s, e);
            net.AnswerEvents += (s, e) => Add(nameof(net.AnswerEvents), s, e);
            net.AnswerFirmVer += (s, e) => Add(nameof(net.AnswerFirmVer), s, e);
            net.AnswerFirmwareAck += (s, e) => Add(nameof(net.AnswerFirmwareAck), s, e);
            net.AnswerTime += (s, e) => Add(nameof(net.AnswerTime), s, e);
            net.AnswerUsersStatus += (s, e) => Add(nameof(net.AnswerUsersStatus), s, e);
            net.EventNumChanged += (s, e) => Add(nameof(net.EventNumChanged), s, e);
            net.NetworkFailed += (s, e) => Add(nameof(net.NetworkFailed), s, e);
            net.PanelFailed += (s, e) => Add(nameof(net.PanelFailed), s, e);
            net.PanelFailCanceled += (s, e) => Add(nameof(net.PanelFailCanceled), s, e);
            net.TimeOutNow += (s, e) => Add(nameof(net.TimeOutNow), s, e);
            net.TransportState += (s, e) => Add(nameof(net.TransportState), s, e);
            net.ManualOperationState += (s, e) => Add(nameof(net.ManualOperationState), s, e);
            net.PanelDetected += (s, e) => Add(nameof(net.PanelDetected), s, e);
            net.PanelStatusChanged += (s, e) => Add(nameof(net.PanelStatusChanged), s, e);
            net.LinkedMessageFinished += (s, e) => Add(nameof(net.LinkedMessageFinished), s, e);
            net.DownloadStatusChanged += (s, e) => Add(nameof(net.DownloadStatusChanged), s, e);
            net.FirmwareProgrammingStatus += (s, e) => Add(nameof(net.FirmwareProgrammingStatus), s, e);
            net.FullUploadStatus += (s, e) => Add(nameof(net.FullUploadStatus), s, e);
            net.PanelsUpdated += (s, e) => Add(nameof(net.PanelsUpdated), s, e);
            net.StatusChanged += (s, e) => Add(nameof(net.StatusChanged), s, e);
        }
    }

    /// <summary>Networks and panels put in the database as a client does, and networks made and started as MainEngine does.</summary>
    internal static class Engine
    {
        /// <summary>
        /// Only the first and last octets are set, to 127 and 1; the others keep their defaults,
        /// and the inserted row is cast to the concrete type.
        /// </summary>
        public static NetworkInfo Ac215Network(int port) => (NetworkInfo)DB.Instance.InsertNetwork(new NetworkInfo
        {
            tDesc = "AC-215 network", wType = eNetworkType.Ethernet, wIp1 = 127, wIp4 = 1, iPort = port, bEnabled = true,
        });

        /// <summary>
        /// The two flag arrays handed to InsertPanel grow with the door count: one and two entries
        /// for a single panel, two and four when twodoors is set.
        /// </summary>
        public static PanelInfo Ac215Panel(NetworkInfo net, int id, bool twodoors = false, int eventnum = 0) =>
            (PanelInfo)DB.Instance.InsertPanel(new PanelInfo
            {
                tDesc = "Panel " + id, IdNetwork = net.ID, IdHardware = id, bDoublePanel = twodoors, bEnabled = true, iEventNum = eventnum,
            }, twodoors ? new[] { false, false } : new[] { false }, twodoors ? new[] { false, false, false, false } : new[] { false, false }, null);

        public static Ac825NetworkInfo Ac825Network(int port) => (Ac825NetworkInfo)DB.Instance.InsertNetwork(new Ac825NetworkInfo
        {
            tDesc = "AC-825 network", wType = eNetworkType.Ethernet, wIp1 = 127, wIp4 = 1, iPort = port, bEnabled = true,
        });

        public static Ac825PanelInfo Ac825Panel(Ac825NetworkInfo net) =>
            (Ac825PanelInfo)DB.Instance.InsertPanel(new Ac825PanelInfo
            {
                tDesc = "AC-825 panel", IdNetwork = net.ID, IdHardware = 1, bDoublePanel = true, bEnabled = true,
            }, new[] { false, false }, new[] { false, false, false, false }, null);

        /// <summary>
        /// MainEngine.AddNetwork(Ac825NetworkInfo), then StartPooling as UpdateNetworks does. Its event listener (port + 1)
        /// is bound to loopback through the INI key StaticIP.
        /// </summary>
        public static Ac825Network Start(Ac825NetworkInfo ni, Raised raised)
        {
            // This is set before the network is built or started.
            IniFile.SetValue("StaticIP", "127.0.0.1");
            // Reloads the row by ID so the network is built from what the database holds; Single
            // throws unless exactly one row matches.
            ni = (Ac825NetworkInfo)DB.Instance.GetNetworks().Single(n => n.ID == ni.ID);
            var net = new Ac825Network(ni);
            // Hooked before UpdatePanel and StartPooling, so events raised while starting are
            // recorded.
            raised.Hook(net);
            // Only the first panel stored for the network is passed in, together with all panel
            // links.
            net.UpdatePanel(DB.Instance.GetPanelsByNet(ni.ID).Cast<Ac825PanelInfo>().First(), DB.Instance.GetLinksPanel());
            net.StartPooling();
            return net;
        }

        /// <summary>Waits until <paramref name="condition"/> holds.</summary>
        public static bool Until(Func<bool> condition, int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            // The condition is checked before the deadline, so one that already holds returns true
            // even with ms 0; otherwise it is polled every 50 ms and checked once more after the
            // time has passed.
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public static AbstractHlxPanelInfo HlxPanel(int port) => DB.Instance.InsertHlxPanelInfo(new HLX40PanelInfo
        {
            tDesc = "HLX panel", wType = eHlxNetworkType.TCPIP, wIp = new byte[] { 127, 0, 0, 1 }, iPort = port, bEnabled = true,
        });

        /// <summary>MainEngine.AddHlxNetwork, then StartPooling as UpdateHlxNetworks does.</summary>
        public static HlxNetwork Start(AbstractHlxPanelInfo hpi, Raised raised)
        {
            hpi = DB.Instance.GetHlxPanelInfos().Single(p => p.ID == hpi.ID);
            var hlx = new HlxNetwork(hpi);
            // Hook is not used here; each event is recorded the same way, under its member name.
            hlx.AcknowledgeReceived += (s, e) => raised.Add(nameof(hlx.AcknowledgeReceived), s, e);
            hlx.PanelInformationReceived += (s, e) => raised.Add(nameof(hlx.PanelInformationReceived), s, e);
            hlx.ZoneInformationReceived += (s, e) => raised.Add(nameof(hlx.ZoneInformationReceived), s, e);
            hlx.SystemStatusReceived += (s, e) => raised.Add(nameof(hlx.SystemStatusReceived), s, e);
            hlx.EventsReceived += (s, e) => raised.Add(nameof(hlx.EventsReceived), s, e);
            hlx.TimeOutNow += (s, e) => raised.Add(nameof(hlx.TimeOutNow), s, e);
            hlx.LinkedMessageFinished += (s, e) => raised.Add(nameof(hlx.LinkedMessageFinished), s, e);
            hlx.WrongTypeDetected += (s, e) => raised.Add(nameof(hlx.WrongTypeDetected), s, e);
            hlx.SearchStatusChanged += (s, e) => raised.Add(nameof(hlx.SearchStatusChanged), s, e);
            hlx.StatusChanged += (s, e) => raised.Add(nameof(hlx.StatusChanged), s, e);
            // Links are added before StartPooling, so polling starts with them in place.
            hlx.AddLinks(DB.Instance.GetHLXACLinkInfoByHlxPanel(hpi.ID));
            hlx.StartPooling();
            return hlx;
        }

        /// <summary>MainEngine.AddNetwork(NetworkInfo), then StartPooling as UpdateNetworks does.</summary>
        public static Network Start(NetworkInfo ni, Raised raised)
        {
            ni = (NetworkInfo)DB.Instance.GetNetworks().Single(n => n.ID == ni.ID);
            var net = new Network(ni);
            raised.Hook(net);
            // PanelPassword is recorded separately, since Hook does not subscribe to it.
            net.PanelPassword += (s, e) => raised.Add(nameof(net.PanelPassword), s, e);
            net.UpdatePanels(DB.Instance.GetPanelsByNet(ni.ID).Cast<PanelInfo>(), DB.Instance.GetLinksPanel());
            // Cameras are loaded by network ID together with the panels, before polling starts.
            net.UpdateCameras(DB.Instance.GetCameraViTraxByNetworkId(ni.ID));
            net.StartPooling();
            return net;
        }
    }
}
