// Stand-in for the Brarenix AC-825 panel (a device that cannot be had here): one panel that answers the server's
// ciphered requests on the command link and pushes its events to the server's listener at port+1
// (Ac825Network.Received in src/Ac825Network.cs and Ac825ByteBuffer are the readers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace Brarenix.Musketeer.Stubs.PanelStandIn
{
    internal sealed class Ac825StandIn : StandIn
    {
        /// <summary>Names that match Ac825Network's VERSION_CONTROL and BOOTLOADER_CONTROL.</summary>
        private const string FIRMWARE = "ac825v00_01_05", BOOTLOADER = "btl_ac825v_01";

        private readonly PanelState s = new PanelState();
        private readonly byte[] runKey = new byte[16];
        private readonly int eventPort;
        private readonly AutoResetEvent pushWanted = new AutoResetEvent(false);
        private readonly ManualResetEvent acked = new ManualResetEvent(false);
        private bool keyGiven, lastCrc = true;
        private byte lastSys = 2, lastId = 1, pushVer, ackFor;
        private TcpClient link;

        public Ac825StandIn(int eventPort)
        {
            this.eventPort = eventPort;
            new Random().NextBytes(runKey);
            runKey[0] |= 1;
            new Thread(PushLoop) { IsBackground = true }.Start();
        }

        protected override int CheckedLength(List<byte> buf) =>
            buf.Count > 4 ? 1 + BaseAc825ProtocolMessage.FillToFrameLen(buf[4] + 6) : -1;

        /// <summary>
        /// Deciphers the frame under the run key (once given) or the base key: the one that gives srcSys = srcId = 1 and
        /// zero padding. Returns the plain part destSys destId srcSys srcId ver cmd data, and the key that fitted.
        /// </summary>
        private byte[] Decipher(byte[] f, out byte[] key)
        {
            int len = f[4];
            key = null;
            byte[] cipher = Frames.Slice(f, 5, BaseAc825ProtocolMessage.FillToFrameLen(len + 6));
            foreach (byte[] k in keyGiven ? new[] { runKey, null } : new byte[][] { null })
            {
                byte[] p = Crypt(cipher, k, false);
                key = k;
                if (p.Length >= len + 5 && p[2] == 1 && p[3] == 1 && p.Skip(len + 5).All(b => b == 0)) return p;
            }
            return null;
        }

        private static byte[] Crypt(byte[] data, byte[] key, bool encipher)
        {
            var r = new byte[data.Length];
            for (int i = 0; i + 16 <= data.Length; i += 16)
            {
                byte[] block = Frames.Slice(data, i, 16);
                (encipher ? BaseAc825ProtocolMessage.EncipherBlock(block, key) : BaseAc825ProtocolMessage.DecipherBlock(block, key)).CopyTo(r, i);
            }
            return r;
        }

        /// <summary>FF FF FF 55 LEN E(1 1 srcSys srcId ver cmd data, zero padded) check, as BaseAc825ProtocolMessage.GetMessage builds.</summary>
        private static byte[] Build(byte[] key, byte srcSys, byte srcId, byte ver, byte cmd, byte[] data, bool crc)
        {
            var plain = new byte[BaseAc825ProtocolMessage.FillToFrameLen(data.Length + 7)];
            new byte[] { 1, 1, srcSys, srcId, ver, cmd }.CopyTo(plain, 0);
            data.CopyTo(plain, 6);
            var f = new List<byte> { 0xFF, 0xFF, 0xFF, 0x55, (byte)(data.Length + 1) };
            f.AddRange(Crypt(plain, key, true));
            return Frames.Seal(f, crc);
        }

        public override byte[] Answer(byte[] f, bool crc)
        {
            byte[] p = Decipher(f, out byte[] key);
            if (p == null) { Log.Line($"RX ac825 cannot decipher, no answer | {Frames.Hex(f)}"); return null; }
            byte destSys = p[0], destId = p[1], ver = p[4], cmd = p[5];
            byte[] d = Frames.Slice(p, 6, f[4] - 1);
            string keyName = key == null ? "base" : "run";
            Log.Line($"RX ac825 panel {destId} type {destSys} ver {ver:X2} cmd {cmd:X2} {(crc ? "crc" : "sum")} key {keyName} plain {Frames.Hex(p, 0, d.Length + 6)} | {Frames.Hex(f)}");
            AC215Commands rsp;
            byte[] data;
            bool push = false;
            lock (s.Lock)
            {
                (lastSys, lastId, lastCrc) = (destSys, destId, crc);
                switch ((AC215Commands)cmd)
                {
                    case AC215Commands.GET_FIRM_VERSION:
                        // [0..15] firmware, [16..31] bootloader, [32..34] event number, [35] board (825 two doors), [36..51] run key
                        (rsp, data) = (AC215Commands.GET_FIRM_VERSION_RESPONSE, new byte[52]);
                        Frames.PutAscii(data, 0, FIRMWARE);
                        Frames.PutAscii(data, 16, BOOTLOADER);
                        Frames.PutBe(data, 32, s.Delivered, 3);
                        runKey.CopyTo(data, 36);
                        keyGiven = push = true;
                        break;
                    default:
                        (rsp, data) = (AC215Commands)cmd switch
                        {
                            AC215Commands.REQUEST_TIME_DATE => (AC215Commands.GET_TIME_DATE_RESPONSE, s.ClockBytes()),
                            AC215Commands.REQUEST_USER_STATUS => (AC215Commands.GET_USERS_STATUS, PanelState.UsersStatus(d)),
                            AC215Commands.REQUEST_PANEL_PASSWORD => (AC215Commands.CURRENT_PASSWORD, s.PasswordBytes()),
                            AC215Commands.C825_GET_STATUS => (AC215Commands.GET_EVENT_BUFF, s.Status825()),
                            AC215Commands.C825_FULL_UPLOAD => (AC215Commands.GET_EVENT_BUFF, s.Status825()),
                            AC215Commands.DOWNLOAD_FIRMWARE_BLOCK => (AC215Commands.DOWNLOAD_DATA_BLOCK, new[] { (byte)eFirmwareAck.Accepted }),
                            _ => (Ac215StandIn.Apply(s, (AC215Commands)cmd, d), new byte[0]),
                        };
                        push = keyGiven && cmd >= 0x37 && cmd <= 0x3A; // manual commands change the status
                        break;
                }
            }
            byte[] a = Build(key, destSys, destId, ver, (byte)rsp, data, crc);
            Log.Line($"TX ac825 panel {destId} type {destSys} ver {ver:X2} cmd {(byte)rsp:X2} key {keyName} plain {Frames.Hex(data)} | {Frames.Hex(a)}");
            if (push) pushWanted.Set();
            return a;
        }

        /// <summary>Pushes the status and the events not taken yet to the server's listener after each wake-up.</summary>
        private void PushLoop()
        {
            while (true)
            {
                pushWanted.WaitOne();
                Thread.Sleep(300); // the server reads the run key from the answer first
                while (PushOnce()) { }
            }
        }

        /// <summary>One GET_EVENT_BUFF: [0..31] status, then up to 4 records [number BE24][0][16-byte event]. True when more events wait.</summary>
        private bool PushOnce()
        {
            if (!LinkUp()) return false;
            byte[] frame;
            int last;
            lock (s.Lock)
            {
                int first = s.Delivered + 1, count = Math.Max(0, Math.Min(4, PanelState.EVENTS - s.Delivered));
                var d = new byte[32 + 20 * count];
                s.Status825().CopyTo(d, 0);
                for (int k = 0; k < count; k++)
                {
                    Frames.PutBe(d, 32 + 20 * k, first + k, 3);
                    s.EventRecord(first + k).CopyTo(d, 36 + 20 * k);
                }
                last = first + count - 1;
                ackFor = ++pushVer;
                frame = Build(runKey, lastSys, lastId, ackFor, (byte)AC215Commands.GET_EVENT_BUFF, d, lastCrc);
                Log.Line($"TX ac825-events panel {lastId} type {lastSys} ver {ackFor:X2} cmd {(byte)AC215Commands.GET_EVENT_BUFF:X2} key run events {count} plain {Frames.Hex(d)} | {Frames.Hex(frame)}");
            }
            acked.Reset();
            try { link.GetStream().Write(frame, 0, frame.Length); }
            catch (Exception ex) { Log.Line("-- ac825 event link lost: " + ex.Message); link = null; return false; }
            if (!acked.WaitOne(3000)) { Log.Line($"-- ac825 no acknowledgement of push {ackFor:X2}"); return false; }
            lock (s.Lock)
            {
                s.Delivered = Math.Max(s.Delivered, last);
                return s.Delivered < PanelState.EVENTS;
            }
        }

        private bool LinkUp()
        {
            for (int i = 0; link == null && i < 5; i++)
            {
                try
                {
                    var c = new TcpClient();
                    c.Connect("127.0.0.1", eventPort);
                    link = c;
                    Log.Line($"-- ac825 event link connected to 127.0.0.1:{eventPort}");
                    new Thread(() => ReadAcks(c)) { IsBackground = true }.Start();
                }
                catch (SocketException ex) { Thread.Sleep(1000); Log.Line($"-- ac825 event link to 127.0.0.1:{eventPort}: {ex.Message}"); }
            }
            return link != null;
        }

        /// <summary>Reads and logs the server's acknowledgements (AcknowledgeMessage, under the run key) on the event link.</summary>
        private void ReadAcks(TcpClient c)
        {
            var buf = new List<byte>();
            var chunk = new byte[4096];
            try
            {
                int n;
                while ((n = c.GetStream().Read(chunk, 0, chunk.Length)) > 0)
                {
                    buf.AddRange(chunk.Take(n));
                    byte[] f;
                    while ((f = Cut(buf, out bool crc)) != null)
                    {
                        byte[] p = Crypt(Frames.Slice(f, 5, BaseAc825ProtocolMessage.FillToFrameLen(f[4] + 6)), runKey, false);
                        Log.Line($"RX ac825-events ver {p[4]:X2} cmd {p[5]:X2} {(crc ? "crc" : "sum")} plain {Frames.Hex(p, 0, f[4] + 5)} | {Frames.Hex(f)}");
                        if (p[5] == (byte)AC215Commands.ACK && p[4] == ackFor) acked.Set();
                    }
                }
            }
            catch (Exception ex) { Log.Line("-- ac825 event link: " + ex.Message); }
            Log.Line("-- ac825 event link closed");
            link = link == c ? null : link;
        }
    }
}
