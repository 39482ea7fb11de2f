// Stand-in for the Brarenix HLX alarm panel (a device that cannot be had here): one panel that answers the server's
// HLX requests (HlxNetwork.Received in src/HlxNetwork.cs is the reader).
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Server;

namespace Brarenix.Musketeer.Stubs.PanelStandIn
{
    internal sealed class HlxStandIn : StandIn
    {
        private const int EVENTS_PER_PAGE = 31;

        /// <summary>
        /// Requests whose upload HlxNetwork parses itself (RSSI, bypass) or hands to AbstractHlxPanelInfo.Parse*Upload:
        /// those are answered zero-filled, as long as the matching download without its auth code.
        /// </summary>
        private static readonly Dictionary<eHlxCommands, (eHlxCommands Rsp, int Len)> Uploads = new Dictionary<eHlxCommands, (eHlxCommands, int)>
        {
            [eHlxCommands.RSSIRequest] = (eHlxCommands.RSSIUpload, 51),
            [eHlxCommands.SystemBypassInfoRequest] = (eHlxCommands.SystemByPassStatus, 12),
            [eHlxCommands.AutomationConfigurationRequest] = (eHlxCommands.AutomationConfigurationUpload, 58),
            [eHlxCommands.KEY_OPTION_REQUEST] = (eHlxCommands.AutomationKeyOptionUpload, 1),
            [eHlxCommands.CommunicationNumbersAndCodesRequest] = (eHlxCommands.CommunicationSettingsUpload, 79),
            [eHlxCommands.EnrollingRequest] = (eHlxCommands.EnrollingUpload, 101),
            [eHlxCommands.GPRSSettingsRequest] = (eHlxCommands.GPRSSettingsUpload, 56),
            [eHlxCommands.GlobalCommunicationSettingsRequest] = (eHlxCommands.GlobalCommSettingsUpload, 29),
            [eHlxCommands.InstallerCodeRequest] = (eHlxCommands.InstallerCodeUpload, 4),
            [eHlxCommands.MaintenanceConfigurationRequest] = (eHlxCommands.KeepAliveSettingsUpload, 8),
            [eHlxCommands.MessagesConfigurationRequest] = (eHlxCommands.MessageUpload, 97),
            [eHlxCommands.SecurityConfigurationRequest] = (eHlxCommands.SecurityConfigurationUpload, 55),
            [eHlxCommands.ZoneInformationRequest] = (eHlxCommands.ZoneInformationUpload, 200),
        };

        private readonly PanelState s = new PanelState();

        protected override int CheckedLength(List<byte> buf) => buf.Count > 9 ? 6 + buf[9] : -1;

        public override byte[] Answer(byte[] f, bool crc)
        {
            byte ver = f[8];
            var cmd = (eHlxCommands)f[10];
            byte[] d = Frames.Slice(f, 11, f[9] - 1);
            Log.Line($"RX hlx ver {ver:X2} cmd {f[10]:X2} {(crc ? "crc" : "sum")} | {Frames.Hex(f)}");
            eHlxCommands rsp;
            byte[] data;
            lock (s.Lock)
            {
                if (cmd == eHlxCommands.SystemStatusDownload) SetClock(d);
                (rsp, data) = cmd switch
                {
                    // as AbstractHlxPanelInfo.ParsePanelInfoUpload reads it: [0] time and date format, [1] zones (40),
                    // [2..3] database version 2.8 (the one MainEngine accepts for HLX-40), [4..19] firmware name
                    eHlxCommands.PanelInformationRequest => (eHlxCommands.PanelInfoUpload, PanelInfo()),
                    // as AbstractHlxPanelInfo.ParseSystemStatusUpload reads it: [0..4] the clock as SystemStatusDownload
                    // sends it, then 4 partitions of 2 status bytes (the first 2 of a KeepAlive partition)
                    eHlxCommands.SystemStatusRequest => (eHlxCommands.SystemStatusUpload, ClockBytes().Concat(Partitions().Where((b, i) => i % 4 < 2)).ToArray()),
                    eHlxCommands.EventsLogIndexRequest => (eHlxCommands.EventsLogIndexUpload, new byte[] { 0, PanelState.EVENTS }),
                    eHlxCommands.EventsLogRequest => (eHlxCommands.EventsLogUpload, EventsPage(d.Length > 2 ? d[2] : 0)),
                    eHlxCommands.KeepAliveRequest => (eHlxCommands.KeepAlive, Partitions()),
                    _ when Uploads.TryGetValue(cmd, out var u) => (u.Rsp, new byte[u.Len]),
                    _ => (eHlxCommands.StatusResponse, new byte[] { 0 }), // eHlxAcknowledgeResponse.Success
                };
            }
            byte[] a = Frames.Build(f[6], f[7], f[4], f[5], ver, (byte)rsp, data, crc);
            Log.Line($"TX hlx ver {ver:X2} cmd {(byte)rsp:X2} | {Frames.Hex(a)}");
            return a;
        }

        private static byte[] PanelInfo()
        {
            var data = new byte[20];
            data[1] = 40;
            data[2] = 2;
            data[3] = 8;
            Frames.PutAscii(data, 4, "HLX40 V2.80");
            return data;
        }

        /// <summary>4 partitions x [ready, 0, 0, 0]: ready, disarmed, no trouble.</summary>
        private static byte[] Partitions()
        {
            var p = new byte[16];
            for (int j = 0; j < 4; j++) p[j * 4] = 0x01;
            return p;
        }

        /// <summary>[minute, hour, day of year low, day of year high | day of week << 4, year - 2000].</summary>
        private byte[] ClockBytes()
        {
            DateTime c = s.Clock;
            return new[] { (byte)c.Minute, (byte)c.Hour, (byte)c.DayOfYear, (byte)(c.DayOfYear >> 8 | (int)c.DayOfWeek << 4), (byte)(c.Year - 2000) };
        }

        /// <summary>SystemStatusDownloadMessage: [auth 2][minute, hour, day of year low, high | dow << 4, year - 2000].</summary>
        private void SetClock(byte[] d)
        {
            if (d.Length < 7) return;
            try { s.ClockOffset = new DateTime(2000 + d[6], 1, 1, d[3], d[2], 0).AddDays((d[4] | (d[5] & 0x0F) << 8) - 1) - DateTime.Now; }
            catch (Exception) { Log.Line("-- invalid date " + Frames.Hex(d)); }
        }

        /// <summary>
        /// EventsLogUpload for a page of 31 events: [0] unused, [1] page, then 8-byte records
        /// [type, reporter (zone), minute, hour, day of year LE16, year - 2008, 0].
        /// </summary>
        private byte[] EventsPage(int page)
        {
            var records = new List<byte> { 0, (byte)page };
            for (int k = page * EVENTS_PER_PAGE; k < PanelState.EVENTS && k < (page + 1) * EVENTS_PER_PAGE; k++)
            {
                DateTime t = s.Events[k];
                records.AddRange(new[] { (byte)1, (byte)(k + 1), (byte)t.Minute, (byte)t.Hour, (byte)t.DayOfYear, (byte)(t.DayOfYear >> 8), (byte)(t.Year - 2008), (byte)0 });
            }
            return records.ToArray();
        }
    }
}
