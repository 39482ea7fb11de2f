// Stand-in for the Brarenix AC-215 panels (devices that cannot be had here): up to 32 panels on one TCP link, each
// answering the requests addressed to its id and type (Network.Received in src/Network.cs is the reader).
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Server;

namespace Brarenix.Musketeer.Stubs.PanelStandIn
{
    internal sealed class Ac215StandIn : StandIn
    {
        /// <summary>Names that match Network's VERSION_CONTROL and BOOTLOADER_CONTROL.</summary>
        private const string FIRMWARE = "ac215IPv04_05", BOOTLOADER = "btl_ac215IPv3_00";

        private readonly Dictionary<int, (byte Type, PanelState State)> panels;

        /// <param name="panels">panel id to panel type (2 single door, 3 two doors)</param>
        public Ac215StandIn(Dictionary<int, byte> panels)
        {
            this.panels = panels.ToDictionary(p => p.Key, p => (p.Value, new PanelState()));
        }

        protected override int CheckedLength(List<byte> buf) => buf.Count > 9 ? 6 + buf[9] : -1;

        public override byte[] Answer(byte[] f, bool crc)
        {
            byte destSys = f[4], destId = f[5], ver = f[8], cmd = f[10];
            byte[] d = Frames.Slice(f, 11, f[9] - 1);
            string head = $"ac215 panel {destId} type {destSys} ver {ver:X2} cmd {cmd:X2} {(crc ? "crc" : "sum")}";
            Log.Line($"RX {head} | {Frames.Hex(f)}");
            if (!panels.TryGetValue(destId, out var p) || p.Type != destSys)
            {
                Log.Line($"-- {head}: no such panel here, no answer");
                return null;
            }
            PanelState s = p.State;
            AC215Commands rsp;
            byte[] data;
            lock (s.Lock)
            {
                (rsp, data) = (AC215Commands)cmd switch
                {
                    AC215Commands.FirmwarePackage => (AC215Commands.FIRMWARE_VERSION, Firmware(s, destSys)),
                    AC215Commands.DoorEvent => (AC215Commands.EVENT_LIST, EventList(s, Frames.Be16(d, 0))),
                    AC215Commands.REQUEST_TIME_DATE => (AC215Commands.TIME_DATE_INFO, s.ClockBytes()),
                    AC215Commands.REQUEST_USER_STATUS => (AC215Commands.USERS_STATUS, PanelState.UsersStatus(d)),
                    AC215Commands.PanelPassword => (AC215Commands.PASSWORD, s.PasswordBytes()),
                    AC215Commands.FirmwareDownloadData => (AC215Commands.DATA_BLOCK_RESPONSE, new[] { (byte)eFirmwareAck.Accepted }),
                    _ => (Apply(s, (AC215Commands)cmd, d), new byte[0]),
                };
            }
            byte[] a = Frames.Build(1, 1, destSys, destId, ver, (byte)rsp, data, crc);
            Log.Line($"TX ac215 panel {destId} type {destSys} ver {ver:X2} cmd {(byte)rsp:X2} | {Frames.Hex(a)}");
            return a;
        }

        /// <summary>What an update or manual command changes in the panel; every such command is acknowledged (ACK 80).</summary>
        public static AC215Commands Apply(PanelState s, AC215Commands cmd, byte[] d)
        {
            switch (cmd)
            {
                case AC215Commands.SET_TIME_DATE: s.SetClock(d); break;
                case AC215Commands.OutputManual: s.SetOutputs(d); break;
                case AC215Commands.ReadersManual: s.SetReaders(d); break;
                case AC215Commands.C37_AC_MANUAL_OPERATIONS_COMMAND: s.SetSounder(d); break;
                case AC215Commands.ETHERNET_SETTINGS: s.SetPassword(d); break;
            }
            return AC215Commands.ACK;
        }

        /// <summary>FIRMWARE_VERSION: [0..15] firmware, [16..31] bootloader, [32..33] event number, [34] hardware, [35] IO boards.</summary>
        private static byte[] Firmware(PanelState s, byte type)
        {
            var data = new byte[36];
            Frames.PutAscii(data, 0, FIRMWARE);
            Frames.PutAscii(data, 16, BOOTLOADER);
            Frames.PutBe(data, 32, s.Delivered, 2);
            data[34] = (byte)(type == 2 ? 2 : 4); // one reader 2 in 2 out, or two readers two IO
            return data;
        }

        /// <summary>
        /// EVENT_LIST for the asked event number n: [0..17] status, [18..33] event n, [34..49] event n+1 (all zero when
        /// there is none: the end of the list), [50..53] the numbers of the two events.
        /// </summary>
        private static byte[] EventList(PanelState s, int n)
        {
            var d = new byte[54];
            s.Status215().CopyTo(d, 0);
            if (n > 0 && n - 1 > s.Delivered) s.Delivered = n - 1;
            for (int k = 0; k < 2 && n + k >= 1 && n + k <= PanelState.EVENTS; k++)
            {
                s.EventRecord(n + k).CopyTo(d, 18 + 16 * k);
                Frames.PutBe(d, 50 + 2 * k, n + k, 2);
            }
            return d;
        }
    }
}
