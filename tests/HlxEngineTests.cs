using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>
    /// An HLX panel on the running engine. A client asks through DB (the remote interfaces) to read and write the
    /// panel's configuration, read its status, send it a command, read its events, update its firmware and search its baud
    /// rate; the HLX network does it with the HLX stand-in, and the results reach the database and the client. The panel's
    /// own events, read at the start, trigger their AC output and camera links.
    /// </summary>
    [Collection("running engine")]
    public sealed class HlxEngineTests : EngineTest
    {

        public HlxEngineTests(RunningEngine engine) : base(engine)
        {
        }

        private int Hlx => engine.HlxPanel.ID;

        /// <summary>
        /// The wait target is one more than a count taken before the request, so only a frame sent
        /// after the request can satisfy it, not one already logged.
        /// </summary>
        private bool StandInGot(string cmd, int before) =>
            engine.Hlx.WaitLines(l => l.Contains(" RX hlx ") && l.Contains(" cmd " + cmd + " "), before + 1, WAIT);

        /// <summary>
        /// The spaces around the code make the match exact, so a code cannot also match a longer
        /// code that starts with it.
        /// </summary>
        private int StandInCount(string cmd) => engine.Hlx.Lines.Count(l => l.Contains(" RX hlx ") && l.Contains(" cmd " + cmd + " "));

        [Fact]
        public void ClientReadsAndWritesThePanelsConfiguration()
        {
            // Client waits below start from this mark, so events left by earlier steps or other
            // tests are not taken.
            int mark = engine.Client.Count;
            DB.Instance.SendRequest(Hlx, new[] { eHlxActions.ZoneInformation, eHlxActions.PanelInformation });

            HLXDeviceEventArgs zones = engine.Client.Wait<HLXDeviceEventArgs>("HlxZoneInformationReceived", e => e.Entity.ID == Hlx, WAIT, mark);
            Assert.NotNull(zones);
            Assert.Equal(40, ((AbstractHlxPanelInfo)zones.Entity).Zones.Length);
            HLXDeviceEventArgs info = engine.Client.Wait<HLXDeviceEventArgs>("HlxPanelInformationReceived", e => e.Entity.ID == Hlx, WAIT, mark);
            Assert.NotNull(info);
            Assert.Equal("HLX40 V2.80", ((AbstractHlxPanelInfo)info.Entity).tFWVersion);
            Assert.Equal("HLX40 V2.80", DB.Instance.GetHlxPanelInfo(Hlx).tFWVersion);   // the panel's version is stored

            // Counted before the update so the later wait needs a download that this update sent.
            int downloads = StandInCount("21");
            AbstractHlxPanelInfo panel = DB.Instance.GetHlxPanelInfo(Hlx);
            panel.Communication.tPanelPhone = "035551234";
            panel.Communication.CentralStation.CSPrimary.tAccountCode = "1234";
            // The mark moves past the read's events, so the acknowledgements must come from the
            // update.
            mark = engine.Client.Count;
            DB.Instance.SendUpdate(panel, new[] { eHlxActions.ZoneInformation, eHlxActions.Communication });

            Assert.True(StandInGot("21", downloads), "the zones are written to the panel");
            Assert.NotNull(engine.Client.Wait<HlxCommandResponseEventArgs>("HlxAcknowledgeReceived",
                e => e.Command == eHlxCommands.ZONE_INFORMATION_DOWNLOAD && e.Acknowledge == eHlxAcknowledgeResponse.ACK, WAIT, mark));
            Assert.NotNull(engine.Client.Wait<HlxCommandResponseEventArgs>("HlxAcknowledgeReceived",
                e => e.Command == eHlxCommands.CommunicationNumbersAndCodesDownload && e.Acknowledge == eHlxAcknowledgeResponse.ACK, WAIT, mark));
            Assert.Contains(engine.Hlx.Lines, l => l.Contains(" cmd 09 ") && l.Contains(" 21 43 FF "));   // the account code, nibbles flipped
        }

        [Fact]
        public void ClientReadsTheSystemStatusSetsTheClockAndSendsACommand()
        {
            int requests = StandInCount("1D");
            int mark = engine.Client.Count;
            DB.Instance.RequestSystemStatus(Hlx);

            Assert.True(StandInGot("1D", requests), "the status is asked of the panel");
            HLXDeviceEventArgs status = engine.Client.Wait<HLXDeviceEventArgs>("HlxSystemStatusReceived", e => true, WAIT, mark);
            Assert.NotNull(status);
            Assert.All(((HlxSystemStatusInfo)status.Entity).Partitions, p => Assert.True(p.Ready));

            mark = engine.Client.Count;
            DB.Instance.SendSystemStatus(Hlx, TimeSpan.FromHours(2));
            Assert.NotNull(engine.Client.Wait<HlxCommandResponseEventArgs>("HlxAcknowledgeReceived", e => e.Command == eHlxCommands.SystemStatusDownload, WAIT, mark));

            mark = engine.Client.Count;
            DB.Instance.SendRemotePCActivation(Hlx, eRemoteActivationType.BypassZoneMode, 3, 1);
            HlxCommandResponseEventArgs ack = engine.Client.Wait<HlxCommandResponseEventArgs>("HlxAcknowledgeReceived",
                e => e.Command == eHlxCommands.SystemStatusRemotePcActivationRequest, WAIT, mark);
            Assert.NotNull(ack);
            Assert.Equal(eHlxAcknowledgeResponse.ACK, ack.Acknowledge);
        }

        [Fact]
        public void ClientReadsTheEventsLogAndUpdatesTheFirmware()
        {
            int mark = engine.Client.Count;
            DB.Instance.StartReceiveEvents(Hlx);

            // Pooling is false only for the log read that this call starts. Events read by polling
            // arrive with Pooling set.
            HlxEventsReceivedEventArgs log = engine.Client.Wait<HlxEventsReceivedEventArgs>("HlxEventsReceived", e => !e.Pooling, WAIT, mark);
            Assert.NotNull(log);
            Assert.Equal(new[] { 1, 2, 3 }, log.Events.Select(e => (int)e.EventReporter));
            Assert.Equal(3, DB.Instance.GetHlxEventsByPanel(Hlx).Length);   // stored once, from the start

            // Blocks may be logged under either code, so both are counted, as in the check after
            // the upgrade.
            int blocks = StandInCount("32") + StandInCount("31");
            mark = engine.Client.Count;
            int starts = StandInCount("30");
            // 128 bytes of 0..127 in blocks of 32 make exactly 4 blocks.
            DB.Instance.StartFirmwareUpgrade(Hlx, Enumerable.Range(0, 128).Select(i => (byte)i).ToArray(), 32);

            // This waits longer than the other steps because the upgrade runs as a chain of linked
            // messages.
            HlxLinkedMessageFinishedEventArgs done = engine.Client.Wait<HlxLinkedMessageFinishedEventArgs>("HlxLinkedMessageFinished",
                e => e.Command == eHlxCommands.FirmwareUpgrade_D, 30000, mark);
            Assert.NotNull(done);
            Assert.True(done.Success, "the firmware is taken; the client had " + engine.Client.Names(mark));
            Assert.True(engine.Hlx.Lines.Count(l => l.Contains(" RX hlx ") && (l.Contains(" cmd 31 ") || l.Contains(" cmd 32 "))) >= blocks + 4, "4 blocks sent");
            // The logged frame's hex bytes follow the '|'. Skip(starts) takes the first start
            // frame this upgrade sent.
            string[] start = engine.Hlx.Lines.Where(l => l.Contains(" RX hlx ") && l.Contains(" cmd 30 ")).Skip(starts).First().Split('|')[1].Trim().Split(' ');
            Assert.Equal(4, Convert.ToInt32(start[14] + start[15], 16));   // the blocks announced: 128 bytes in blocks of 32
            // Built directly, without the engine, with a length that is not a multiple of the
            // block length, to check that the count rounds up.
            var partLast = new Messages.HlxProtocol.FullFirmwareUpgradeMessage(1, HlxSample.Auth, new byte[100], 32).PopLinkedMessage();
            Assert.Equal(4, (partLast.Data[3] << 8) | partLast.Data[4]);   // 100 bytes: three full blocks and a part
            Assert.NotEmpty(engine.Client.All<ServerEventArgs>("HlxDownloadStatusChanged", mark));
        }

        [Fact]
        public void BaudRateSearchOfAPanelOnTcpEndsAtOnceAndThePanelGoesOn()
        {
            int mark = engine.Client.Count;
            int polls = StandInCount("0C");
            DB.Instance.StartSearchBaudrate(Hlx);

            // Two new polls rather than one, so polling is seen to go on after the search has
            // ended.
            Assert.True(engine.Hlx.WaitLines(l => l.Contains(" RX hlx ") && l.Contains(" cmd 0C "), polls + 2, WAIT), "the panel is polled on");
            // a baud rate belongs to a serial line: on TCP the search ends without a status (HlxNetwork.Pooling)
            Assert.Empty(engine.Client.All<HlxSearchStatusEventArgs>("HlxSearchStatusChanged", mark));
            // The search leaves the panel's stored status as it was.
            Assert.Equal((byte)eHlxStatus.Connected, DB.Instance.GetHlxPanelInfo(Hlx).wStatus);
        }

        [Fact]
        public void PanelsStatusReachesTheDatabaseAndTheClients()
        {
            // This runs with no mark, so a status change from the engine's start counts.
            Assert.NotNull(engine.Client.Wait<HLXDeviceEventArgs>("HlxStatusChanged", e => e.Entity.ID == Hlx && ((AbstractHlxPanelInfo)e.Entity).wStatus == (byte)eHlxStatus.Connected, WAIT));
            Assert.Equal((byte)eHlxStatus.Connected, DB.Instance.GetHlxPanelInfo(Hlx).wStatus);
            Assert.NotNull(engine.Client.Wait<ServerEventArgs>("SystemStatus", e => e.Counts[2][(int)eHlxStatus.Connected] == 1, WAIT));
        }

        [Fact]
        public void PanelEventsTriggerTheirOutputAndCameraLinks()
        {
            // at the start the network read the panel's three events (zones 1, 2, 3); zone 1 is linked to output 1 of the
            // AC-215 panel, zone 2 to a snapshot of the ViTrax camera
            Assert.True(engine.Ac215.WaitLine(l => l.Contains(" RX ac215 panel 1 ") && l.Contains(" cmd 38 ") && OutputOp(l, RunningEngine.HLX_OUTPUT) == 3, WAIT),
                "the AC-215 panel's output is operated");
            // Zone 2 is the event with the camera link.
            HlxCameraLinkEventArgs link = engine.Client.Wait<HlxCameraLinkEventArgs>("HlxCameraLinkReceived", e => e.Event.EventReporter == 2, WAIT);
            Assert.NotNull(link);
            Assert.Equal(engine.Camera.ID, link.Camera.ID);
            Assert.NotNull(link.Snapshot);
            Assert.True(System.IO.File.Exists(link.Snapshot.tSnapLocation));
            // Only one of the three events has a camera link, so exactly one link is raised.
            Assert.Equal(1, engine.Client.All<HlxCameraLinkEventArgs>("HlxCameraLinkReceived").Length);
            // The polled read also sees the same three events.
            Assert.NotNull(engine.Client.Wait<HlxEventsReceivedEventArgs>("HlxEventsReceived", e => e.Pooling && e.Events.Length == 3, WAIT));
        }

        /// <summary>The operation of output <paramref name="output"/> in a logged OutputManual frame: 4 bytes per output from data byte 0.</summary>
        internal static int OutputOp(string line, int output)
        {
            string[] hex = line.Substring(line.IndexOf('|') + 1).Trim().Split(' ');
            // Data byte 0 is hex word 11 of the line. Output 1 reads word 11 and output 2 reads
            // word 15.
            return Convert.ToInt32(hex[11 + (output - 1) * 4], 16);
        }

        /// <summary>An HLX panel a client adds, enables and deletes while the server runs: its network comes up and goes.</summary>
        [Fact]
        public void PanelAddedAndEnabledByAClientComesUpAndADeleteStopsIt()
        {
            using (var stand = new StandIn("hlx"))
            {
                var hlxs = RunningEngine.Get<Dictionary<int, HlxNetwork>>("dctHlxNetworks");
                // Inserted disabled, so its network can only come up through the update that
                // enables it.
                AbstractHlxPanelInfo panel = DB.Instance.InsertHlxPanelInfo(new HLX40PanelInfo
                {
                    tDesc = "Added HLX", wType = eHlxNetworkType.TCPIP, wIp = new byte[] { 127, 0, 0, 1 }, iPort = stand.Port, bEnabled = false,
                });
                panel.bEnabled = true;
                DB.Instance.UpdateHlxPanelInfo(panel);

                Assert.True(RunningEngine.Until(() => hlxs.TryGetValue(panel.ID, out HlxNetwork n) && n.Info.wStatus == (byte)eHlxStatus.Connected, WAIT), "the panel comes up");
                Assert.True(stand.WaitLine(l => l.Contains(" RX hlx "), WAIT), "the enabled panel is polled");

                DB.Instance.DeleteHlxPanelInfo(panel.ID);
                Assert.True(RunningEngine.Until(() => !hlxs.ContainsKey(panel.ID), WAIT), "the deleted panel's network goes");
                // If no poll arrives within 2 s after the delete, the network has stopped and not
                // just left the dictionary.
                int polls = stand.Lines.Count(l => l.Contains(" RX hlx "));
                System.Threading.Thread.Sleep(2000);
                Assert.Equal(polls, stand.Lines.Count(l => l.Contains(" RX hlx ")));
            }
        }

        /// <summary>
        /// A link to an HLX panel that does not exist, and the delete of an unknown link and panel, reach no handler (the server
        /// logs no error); a real link after them reaches the panel's network, and its delete takes it away.
        /// </summary>
        [Fact]
        public void OnlyALinkThatWasStoredOrFoundReachesTheEngine()
        {
            HlxNetwork network = RunningEngine.Get<Dictionary<int, HlxNetwork>>("dctHlxNetworks")[Hlx];
            // No panel has this ID, so the insert is refused and returns null.
            Assert.Null(DB.Instance.InsertHLXACLinkInfo(new HLXACLinkInfo { HLXPanelId = Hlx + 100 }));
            // Deletes of an unknown link and an unknown panel must pass without raising.
            DB.Instance.DeleteHLXACLinkInfo(999);
            DB.Instance.DeleteHlxPanelInfo(Hlx + 100);

            HLXACLinkInfo link = DB.Instance.InsertHLXACLinkInfo(new HLXACLinkInfo { HLXPanelId = Hlx, EventCode = 99 });
            // The links are read anew on each check, since the engine changes them on its own
            // side.
            Assert.True(RunningEngine.Until(() => network.Links.ToArray().Any(l => l.ID == link.ID), WAIT), "the real link reaches the network");
            DB.Instance.DeleteHLXACLinkInfo(link.ID);
            Assert.True(RunningEngine.Until(() => network.Links.ToArray().All(l => l.ID != link.ID), WAIT), "its delete takes it away");
        }
    }
}
