/*
 * Runs the AC-215, AC-825 and HLX network classes end to end. Each test builds a test database, a
 * panel listening on loopback and a started network, then pushes one job through the network's
 * Add… methods. It then checks the events the network raised, which Raised collects by name,
 * against what the panel logged or recorded. The helpers OnAc215, OnAc825 and OnHlx handle setup
 * and teardown, so each test body only acts and asserts. Every wait has a time limit, and the
 * tests treat a null from Raised.Wait as the event not arriving in time.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>
    /// The panel networks as MainEngine makes and starts them from the database, each talking to the panel stand-in
    /// (or, for the answer-matching rule, to a scripted panel) on loopback: one test per job, then the rules they rest on.
    /// </summary>
    [Collection("database")]
    public class NetworksTests
    {
        /// <summary>
        /// Default limit, in milliseconds, for a single wait; tests that wait on retries, detection
        /// or a bootloader restart pass their own longer limits, up to 25000.
        /// </summary>
        private const int WAIT = 8000;

        /// <summary>Runs <paramref name="test"/> on a started AC-215 network of the stand-in's panels; stops it after.</summary>
        private static void OnAc215(string panels, Action<NetworkInfo> setup, Action<Network, Raised, StandIn> test)
        {
            // The using blocks nest so that the network, stopped in the finally below, goes down
            // before the panel's listener and then the test database are disposed.
            using (new TestDatabase(true))
            using (var standin = new StandIn("ac215", panels))
            {
                // The network record points at the StandIn's port, the only panel listening; setup
                // then adds this test's panels to the record before Start is called.
                NetworkInfo ni = Engine.Ac215Network(standin.Port);
                setup(ni);
                var raised = new Raised();
                Network net = Engine.Start(ni, raised);
                // On failure, the names of the events raised so far and the StandIn's traffic log
                // go to the console, and the bare throw rethrows the original exception with its
                // stack trace intact.
                try { test(net, raised, standin); }
                catch (Exception) { Console.WriteLine("raised: " + raised.Names + Environment.NewLine + standin.Log); throw; }
                finally { net.StopNetwork(); }
            }
        }

        /// <summary>
        /// Reads the event number as a big-endian 16-bit value from bytes 12 and 13 of a raw event
        /// record; shift binds tighter than |, so bytes 0x01 and 0x02 give 256 + 2 = 258.
        /// </summary>
        private static int EventNumber(byte[] ev) => ev[12] << 8 | ev[13];

        [Fact]
        public void Ac215NetworkPollsThePanelsEvents()
        {
            // One configured panel at hardware id 1, the single panel listed for the StandIn.
            OnAc215("1", ni => Engine.Ac215Panel(ni, 1), (net, raised, standin) =>
            {
                // Waiting for event 3 first makes sure the polling has reached the last event
                // before the full list is read; null slots in Events are skipped.
                Assert.NotNull(raised.Wait<AnswerEventsEventArgs>("AnswerEvents", e => e.Events.Any(ev => ev != null && EventNumber(ev) == 3), WAIT));
                // Gathers every event from every AnswerEvents raised so far, so the next assertion
                // also proves that no event arrived twice across polls.
                var events = raised.All<AnswerEventsEventArgs>("AnswerEvents").SelectMany(e => e.Events).Where(ev => ev != null).ToArray();
                Assert.Equal(new[] { 1, 2, 3 }, events.Select(EventNumber));
                // Byte 5 of the records must read 0x11 for the first event and 0x20 for the other
                // two, in that order.
                Assert.Equal(new byte[] { 0x11, 0x20, 0x20 }, events.Select(ev => ev[5]));
                // The panel's stored event number follows the last event taken.
                Assert.Equal(3, ((Panel)net[1]).Info.iEventNum);
                Assert.Equal((byte)eNetworkStatus.Network_connected, net.Info.wStatus);
                Assert.Equal((byte)ePanelStatus.Panel_connected, ((Panel)net[1]).Info.wStatus);
            });
        }

        [Fact]
        public void Ac215NetworkDeliversManualOperations()
        {
            OnAc215("1", ni => Engine.Ac215Panel(ni, 1), (net, raised, standin) =>
            {
                // Queues the operations only after the initial event polling has reached event 3.
                Assert.NotNull(raised.Wait<EventNumChangedEventArgs>("EventNumChanged", e => e.EventNum == 3, WAIT));
                // Each of the five device kinds is queued once; the Antipassback entry carries id
                // 0 and type 0xFF, and its acknowledgement is checked below as a
                // ForgiveAntipassbackMessage.
                var ops = new[]
                {
                    new ManualOperaionInfo { ManualType = eManual.Output, arrId = new[] { 1 }, iType = 3 },      // open door 1's relay
                    new ManualOperaionInfo { ManualType = eManual.Reader, arrId = new[] { 1 }, iType = 4, iMode = 2 },
                    new ManualOperaionInfo { ManualType = eManual.Input, arrId = new[] { 1 }, iType = 1 },
                    new ManualOperaionInfo { ManualType = eManual.Sounder, iType = 2 },
                    new ManualOperaionInfo { ManualType = eManual.Antipassback, iType = 0xFF, arrId = new[] { 0 } },
                };
                // AddManualOperation returns whether the network accepted the operation for panel
                // 1; the operation's kind names the one that was refused.
                foreach (ManualOperaionInfo op in ops) Assert.True(net.AddManualOperation(op, 1), op.ManualType.ToString());
                // The five command codes, listed in the order the operations were queued, must
                // each appear in a line the StandIn logged as received.
                foreach (string cmd in new[] { "38", "39", "3A", "37", "3B" })
                {
                    Assert.True(standin.WaitLine(l => l.Contains(" RX ") && l.Contains("cmd " + cmd + " "), WAIT), "cmd " + cmd);
                }
                // Waits until five ManualOperationState events have come in marked Received, or
                // until WAIT runs out.
                Assert.True(Engine.Until(() => raised.All<ManualOperationStateEventArgs>("ManualOperationState").Count(e => e.Received) == 5, WAIT), "five manual operations acknowledged");
                Assert.Contains(raised.All<ManualOperationStateEventArgs>("ManualOperationState"), e => e.Message is ForgiveAntipassbackMessage);
                // the panel's status block shows output 1 open and under manual control
                Assert.NotNull(raised.Wait<AnswerEventsEventArgs>("AnswerEvents", e => e.Status != null && (e.Status[0] & 1) == 1 && (e.Status[2] & 1) == 1, WAIT));
            });
        }

        [Fact]
        public void Ac215NetworkSetsAndReadsThePanelsTime()
        {
            // Clock offset stored with the panel; the time read back must carry the same offset.
            TimeSpan shift = TimeSpan.FromHours(2);
            OnAc215("1", ni =>
            {
                PanelInfo pi = Engine.Ac215Panel(ni, 1);
                pi.lTimespanTicks = shift.Ticks;
                // Written to the database inside setup, before Start, so the started network gets
                // the offset with the panel's record.
                DB.Instance.UpdatePanel(pi, null, null, null);
            }, (net, raised, standin) =>
            {
                // Sends the time to panel 1; the ack is picked out by its message type,
                // UpdateTimeDateMessage.
                Assert.True(net.AddUpdateTime(1, false));
                Assert.NotNull(raised.Wait<AnswerAck80EventArgs>("AnswerAck80", e => e.Message is UpdateTimeDateMessage, WAIT));
                Assert.True(net.AddRequestTime(1));
                AnswerTimeEventArgs time = raised.Wait<AnswerTimeEventArgs>("AnswerTime", e => true, WAIT);
                Assert.NotNull(time);
                // Reported time minus now minus the offset must fall within 5 s either way; with
                // now at 10:00:00 and the 2 h shift, an answer of 12:00:03 leaves 3 s and passes.
                Assert.InRange((time.Date - DateTime.Now - shift).TotalSeconds, -5, 5);
            });
        }

        [Fact]
        public void Ac215NetworkReadsFirmwareVersionAndUsersStatus()
        {
            OnAc215("1", ni => Engine.Ac215Panel(ni, 1), (net, raised, standin) =>
            {
                // Queues a firmware version request; the strings expected below are the ones the
                // StandIn reports for its ac215 panel.
                Assert.True(net.AddFirmwareRequest(1, false));
                AnswerFirmVerEventArgs fw = raised.Wait<AnswerFirmVerEventArgs>("AnswerFirmVer", e => true, WAIT);
                Assert.NotNull(fw);
                Assert.Equal("ac215IPv04_05", fw.Info.tFirmware);
                Assert.Equal("btl_ac215IPv3_00", fw.Info.tBootloader);
                Assert.True(fw.Info.bVersionOK);
                // The panel type decoded from the answer must be the one-reader, two-input,
                // two-output model.
                Assert.Equal(eACType.One_reader_2_in_2_out, fw.Info.wACType);

                // Asks for the status of users 1 and 2; only the arrival of an answer tied to a
                // RequestUsersStatusMessage is checked, not its contents.
                Assert.True(net.AddRequestUserStatus(1, new[] { 1, 2 }, false));
                Assert.NotNull(raised.Wait<AnswerUsersStatusEventArgs>("AnswerUsersStatus", e => e.Message is RequestUsersStatusMessage, WAIT));
            });
        }

        [Fact]
        public void Ac215NetworkSendsQueuedDownloadsAndActsOnTheAnswers()
        {
            OnAc215("1", ni => Engine.Ac215Panel(ni, 1), (net, raised, standin) =>
            {
                // The network's one panel as stored in the database; Single also fails the test if
                // setup stored more than one.
                PanelInfo pi = (PanelInfo)DB.Instance.GetPanelsByNet(net.Info.ID).Single();
                var tz = new DownloadInfo(net.Info.ID, pi.ID, AC215Commands.UPDATE_TIMEZONE, 1, 1, 0);
                var pass = new DownloadInfo(net.Info.ID, pi.ID, AC215Commands.REQUEST_PANEL_PASSWORD, 0, 0, 0);
                // Both records are inserted before they are queued, and the answers below are
                // matched to them by ID, so each answer is tied to its own download.
                DB.Instance.InsertDownload(tz);
                DB.Instance.InsertDownload(pass);
                // AddMessages queues both at once; the time-zone download must come back as an
                // ack, the password request as a PanelPassword event.
                Assert.True(net.AddMessages(new[] { tz, pass }));
                Assert.NotNull(raised.Wait<AnswerAck80EventArgs>("AnswerAck80", e => e.Message.MessageId == tz.ID && e.Message is UpdateTimezonesMessage, WAIT));
                PanelPasswordEventArgs pw = raised.Wait<PanelPasswordEventArgs>("PanelPassword", e => e.Message.MessageId == pass.ID, WAIT);
                Assert.NotNull(pw);
                // The panel answers with an empty password, and the last check expects the panel
                // to stay enabled because that matches the network's.
                Assert.Equal("", pw.Password);
                Assert.True(((Panel)net[1]).Info.bEnabled, "the password matches the network's");
            });
        }

        [Fact]
        public void Ac215NetworkDetectsThePanelsOnTheBus()
        {
            // No panels are configured; the StandIn is given the list "1,2:3", and detection alone
            // must find hardware ids 1 and 2.
            OnAc215("1,2:3", ni => { }, (net, raised, standin) =>
            {
                net.DetectPanels = true;
                // The finally turns detection off even when the wait fails, so scanning stops
                // before StopNetwork runs.
                try
                {
                    // Detection gets 15 s, more than WAIT; the wait ends as soon as the panel with
                    // id 2 is reported.
                    Assert.NotNull(raised.Wait<PanelDetectedEventArgs>("PanelDetected", e => e.PanelInfo?.IdHardware == 2, 15000));
                }
                finally { net.DetectPanels = false; }
                // Reports with a null PanelInfo are skipped; the rest must be ids 1 and 2 in that
                // order, only the second flagged as a double panel, both on the same firmware.
                var found = raised.All<PanelDetectedEventArgs>("PanelDetected").Where(e => e.PanelInfo != null).Select(e => e.PanelInfo).ToArray();
                Assert.Equal(new[] { 1, 2 }, found.Select(p => p.IdHardware));
                Assert.Equal(new[] { false, true }, found.Select(p => p.bDoublePanel));
                Assert.All(found, p => Assert.Equal("ac215IPv04_05", p.tFirmware));
            });
        }

        /// <summary>An Intel HEX firmware of <paramref name="lines"/> 16-byte lines.</summary>
        private static string Firmware(int lines)
        {
            // Builds each data record from the byte count 16, a two-byte address of i × 16, record
            // type 0, sixteen data bytes i + k and then the checksum; the text closes with the
            // standard end-of-file record.
            var sb = new StringBuilder();
            for (int i = 0; i < lines; i++)
            {
                byte[] rec = new byte[] { 16, (byte)(i * 16 >> 8), (byte)(i * 16), 0 }.Concat(Enumerable.Range(0, 16).Select(k => (byte)(i + k))).ToArray();
                sb.Append(':').Append(string.Concat(rec.Select(b => b.ToString("X2")))).Append(((byte)-rec.Sum(b => b)).ToString("X2")).Append("\r\n");
            }
            return sb.Append(":00000001FF\r\n").ToString();
        }

        [Fact]
        public void Ac215NetworkUpdatesThePanelsFirmware()
        {
            OnAc215("1", ni => Engine.Ac215Panel(ni, 1), (net, raised, standin) =>
            {
                // Starts the upgrade only after initial polling has reached event 3.
                Assert.NotNull(raised.Wait<EventNumChangedEventArgs>("EventNumChanged", e => e.EventNum == 3, WAIT));
                // Twelve 16-byte lines make 192 bytes of firmware.
                Assert.True(net.AddFirmwareUpgrade(1, Firmware(12)));  // bootloader start, 2 blocks, end block
                // The whole linked upgrade gets 20 s to finish.
                LinkedMessageFinishedEventArgs done = raised.Wait<LinkedMessageFinishedEventArgs>("LinkedMessageFinished", e => e.Message is FirmwareProgrammingMessage, 20000);
                Assert.NotNull(done);
                Assert.True(done.Success);
                // The StandIn must have received command 67 exactly three times during the
                // upgrade.
                Assert.Equal(3, standin.Lines.Count(l => l.Contains(" RX ") && l.Contains("cmd 67")));
                // The firmware status must go from Started straight to Finished, and every
                // firmware acknowledgement the panel sent must be Accepted.
                Assert.Equal(new[] { eDownloadFirmwareStatus.Started, eDownloadFirmwareStatus.Finished },
                    raised.All<FirmwareProgrammingEventArgs>("FirmwareProgrammingStatus").Select(e => e.Status).ToArray());
                Assert.All(raised.All<AnswerFirmwareEventArgs>("AnswerFirmwareAck"), e => Assert.Equal(eFirmwareAck.Accepted, e.Acknowledge));
            });
        }
    

        /// <summary>Runs <paramref name="test"/> on a started AC-825 network of the stand-in's panel; stops it after.</summary>
        private static void OnAc825(Action<Ac825Network, Raised, StandIn> test)
        {
            // Same nesting as OnAc215: the network stops before the listener and the database are
            // disposed.
            using (new TestDatabase(true))
            using (var standin = new StandIn("ac825"))
            {
                Ac825NetworkInfo ni = Engine.Ac825Network(standin.Port);
                // Ac825Panel takes only the network record, and the StandIn is given no panel
                // list.
                Engine.Ac825Panel(ni);
                var raised = new Raised();
                Ac825Network net = Engine.Start(ni, raised);
                try { test(net, raised, standin); }
                catch (Exception) { Console.WriteLine("raised: " + raised.Names + Environment.NewLine + standin.Log); throw; }
                finally { net.StopNetwork(); }
            }
        }

        [Fact]
        public void Ac825NetworkTakesTheEventsThePanelPushes()
        {
            OnAc825((net, raised, standin) =>
            {
                // The firmware version must arrive without the test asking for it, and it is the
                // one the StandIn's ac825 panel reports.
                AnswerFirmVerEventArgs fw = raised.Wait<AnswerFirmVerEventArgs>("AnswerFirmVer", e => true, WAIT);
                Assert.NotNull(fw);
                Assert.Equal("ac825v00_01_05", fw.Info.tFirmware);
                Assert.NotNull(raised.Wait<EventNumChangedEventArgs>("EventNumChanged", e => e.EventNum == 3, WAIT));
                Assert.NotNull(raised.Wait<AnswerEventsEventArgs>("AnswerEvents", e => e.Events.Any(ev => ev != null && EventNumber(ev) == 3), WAIT));
                var events = raised.All<AnswerEventsEventArgs>("AnswerEvents").SelectMany(e => e.Events).Where(ev => ev != null).ToArray();
                Assert.Equal(new[] { 1, 2, 3 }, events.Select(EventNumber));
                // The StandIn must log command 80 as received on the channel it names
                // ac825-events.
                Assert.True(standin.WaitLine(l => l.Contains("RX ac825-events") && l.Contains("cmd 80"), WAIT), "the network acknowledges the push");
                // The AC-825 network indexes its panel by HW_ID_GLOBAL_PANEL, not by a bus address
                // like net[1] in the AC-215 tests.
                Ac825Panel pnl = (Ac825Panel)net[(int)eIdHardware.HW_ID_GLOBAL_PANEL];
                Assert.Equal(3, pnl.Info.iEventNum);
                // AC-825 reports a healthy network with STATUS_OK, where AC-215 uses
                // Network_connected.
                Assert.Equal((byte)eNetworkStatus.STATUS_OK, net.Info.wStatus);
            });
        }

        [Fact]
        public void Ac825NetworkDeliversManualOperations()
        {
            OnAc825((net, raised, standin) =>
            {
                Assert.NotNull(raised.Wait<EventNumChangedEventArgs>("EventNumChanged", e => e.EventNum == 3, WAIT));
                // Relay 1 with type 3 and the sounder with type 2, both for panel 1; each
                // acknowledgement is matched by the AC-215 command code its message carries.
                Assert.True(net.AddManualOperation(new ManualOperaionInfo { ManualType = eManual.MANUAL_RELAY, arrId = new[] { 1 }, iType = 3 }, 1));
                Assert.True(net.AddManualOperation(new ManualOperaionInfo { ManualType = eManual.MANUAL_SOUNDER, iType = 2 }, 1));
                Assert.NotNull(raised.Wait<ManualOperationStateEventArgs>("ManualOperationState", e => e.Received && e.Message.Command == AC215Commands.AC215_MANUAL_OUTPUT, WAIT));
                Assert.NotNull(raised.Wait<ManualOperationStateEventArgs>("ManualOperationState", e => e.Received && e.Message.Command == AC215Commands.AC215_MANUAL_SOUND, WAIT));
                // the panel pushes its new status: output 1 open and manual, the sounder on
                Assert.NotNull(raised.Wait<AnswerEventsEventArgs>("AnswerEvents", e => e.Status != null && (e.Status[0] & 1) == 1 && (e.Status[4] & 1) == 1 && (e.Status[30] & 1) == 1, WAIT));
            });
        }

        [Fact]
        public void Ac825NetworkSetsAndReadsThePanelsTime()
        {
            OnAc825((net, raised, standin) =>
            {
                // Waiting for the firmware version ensures the panel is known before its offset is
                // changed.
                Assert.NotNull(raised.Wait<AnswerFirmVerEventArgs>("AnswerFirmVer", e => true, WAIT));
                Ac825Panel pnl = (Ac825Panel)net[(int)eIdHardware.HW_ID_GLOBAL_PANEL];
                // Sets the offset on the live panel info rather than in the database, and the
                // read-back below expects the network to use −3 h without a restart.
                pnl.Info.lTimespanTicks = TimeSpan.FromHours(-3).Ticks;
                Assert.True(net.AddUpdateTime(1, false));
                // Only the ack of an UPDATE_TIME message whose Automatic flag is false ends this
                // wait, so an automatic time setting cannot satisfy it.
                Assert.NotNull(raised.Wait<AnswerAck80EventArgs>("AnswerAck80", e => e.Message.Command == AC215Commands.UPDATE_TIME && !((IUpdateTimeDateMessage)e.Message).Automatic, WAIT));
                Assert.True(net.AddRequestTime(1));
                AnswerTimeEventArgs time = raised.Wait<AnswerTimeEventArgs>("AnswerTime", e => true, WAIT);
                Assert.NotNull(time);
                // Same ±5 s window as the AC-215 test; with now at 10:00:00 the panel must answer
                // about 07:00:00.
                Assert.InRange((time.Date - DateTime.Now - TimeSpan.FromHours(-3)).TotalSeconds, -5, 5);
            });
        }

        [Fact]
        public void Ac825NetworkUpdatesThePanelsFirmware()
        {
            OnAc825((net, raised, standin) =>
            {
                Assert.NotNull(raised.Wait<EventNumChangedEventArgs>("EventNumChanged", e => e.EventNum == 3, WAIT));
                Assert.True(net.AddFirmwareUpgrade(1, Firmware(12)));  // bootloader start, 2 blocks, end block
                // after the bootloader starts the network waits 20 ticks (10 s) and connects again
                LinkedMessageFinishedEventArgs done = raised.Wait<LinkedMessageFinishedEventArgs>("LinkedMessageFinished", e => e.Message is Messages.Protocol825.FirmwareProgrammingMessage, 25000);
                Assert.NotNull(done);
                Assert.True(done.Success);
                // Only frames the StandIn logged on the plain ac825 channel count: three of
                // command 67, as with AC-215.
                Assert.Equal(3, standin.Lines.Count(l => l.Contains(" RX ac825 ") && l.Contains("cmd 67")));
                Assert.Equal(new[] { eDownloadFirmwareStatus.Started, eDownloadFirmwareStatus.Finished },
                    raised.All<FirmwareProgrammingEventArgs>("FirmwareProgrammingStatus").Select(e => e.Status).ToArray());
                Assert.All(raised.All<AnswerFirmwareEventArgs>("AnswerFirmwareAck"), e => Assert.Equal(eFirmwareAck.Accepted, e.Acknowledge));
            });
        }

        /// <summary>Runs <paramref name="test"/> on a started HLX network of the stand-in's panel, once it knows the panel; stops it after.</summary>
        private static void OnHlx(Action<HlxNetwork, Raised, StandIn> test)
        {
            using (new TestDatabase(true))
            using (var standin = new StandIn("hlx"))
            {
                // HLX has no separate network record: the panel info carries the port and is what
                // Start takes.
                AbstractHlxPanelInfo hpi = Engine.HlxPanel(standin.Port);
                var raised = new Raised();
                HlxNetwork net = Engine.Start(hpi, raised);
                try
                {
                    Assert.NotNull(raised.Wait<HLXDeviceEventArgs>("PanelInformationReceived", e => true, WAIT));
                    // HlxNetwork.Received raises PanelInformationReceived first and only then takes the version and
                    // firmware into Info (on its receiving thread); until it has, AddMessage refuses all but that request
                    Assert.True(Engine.Until(() => net.Info.IsVersionValid && !string.IsNullOrEmpty(net.Info.tFWVersion), WAIT), "the network takes the panel's version");
                    // The version taken from the panel must be 2.8 to three decimal places, with
                    // the firmware text HLX40 V2.80.
                    Assert.Equal(2.8, net.Info.fDBVersion, 3);
                    Assert.Equal("HLX40 V2.80", net.Info.tFWVersion);
                    // The test body runs only once the version is taken, so its AddMessage calls
                    // are not refused.
                    test(net, raised, standin);
                }
                catch (Exception) { Console.WriteLine("raised: " + raised.Names + Environment.NewLine + standin.Log); throw; }
                finally { net.StopNetwork(); }
            }
        }

        [Fact]
        public void HlxNetworkReadsTheEventsLog()
        {
            OnHlx((net, raised, standin) =>
            {
                // Waits for the first non-empty batch of log entries; an empty batch does not end
                // the wait.
                HlxEventsReceivedEventArgs log = raised.Wait<HlxEventsReceivedEventArgs>("EventsReceived", e => e.Events.Length > 0, WAIT);
                Assert.NotNull(log);
                // Reporters 1 to 3 pair with event numbers 0 to 2, so numbering here starts at 0,
                // unlike the AC-215 events, which start at 1.
                Assert.Equal(new[] { 1, 2, 3 }, log.Events.Select(e => (int)e.EventReporter));
                Assert.Equal(new[] { 0, 1, 2 }, log.Events.Select(e => e.EventNum));
                // Each event date must lie between five minutes ago and now.
                Assert.All(log.Events, e => Assert.InRange((DateTime.Now - e.EventDate).TotalMinutes, 0, 5));
                Assert.Equal((byte)eHlxStatus.Connected, net.Info.wStatus);
            });
        }

        [Fact]
        public void HlxNetworkSetsAndReadsThePanelsTimeAndStatus()
        {
            OnHlx((net, raised, standin) =>
            {
                // The clock setting goes out without a queue call, and the StandIn must log
                // command 1E for it.
                net.UpdateTimeDate();  // MainEngine's hourly clock setting
                Assert.True(standin.WaitLine(l => l.Contains("RX hlx") && l.Contains("cmd 1E"), WAIT));
                // 05:06:00 on 4 March next year; a year ahead lets the status filter below tell
                // the downloaded clock from the panel's own.
                var date = new DateTime(DateTime.Now.Year + 1, 3, 4, 5, 6, 0);
                Assert.True(net.AddMessage(new SystemStatusDownloadMessage(net.Info.ID, net.Info.AuthCode, date)));
                Assert.NotNull(raised.Wait<HlxCommandResponseEventArgs>("AcknowledgeReceived", e => e.Command == eHlxCommands.SystemStatusDownload, WAIT));
                Assert.True(net.AddMessage(new SystemStatusRequestMessage(net.Info.ID, net.Info.AuthCode)));
                // Skips status reports until one carries the downloaded year, ignoring any sent
                // before the download took effect.
                HLXDeviceEventArgs st = raised.Wait<HLXDeviceEventArgs>("SystemStatusReceived", e => ((HlxSystemStatusInfo)e.Entity).PanelTime.Year == date.Year, WAIT);
                Assert.NotNull(st);
                var status = (HlxSystemStatusInfo)st.Entity;
                // The panel time may run up to two minutes past the downloaded date, but never
                // behind it.
                Assert.InRange((status.PanelTime - date).TotalMinutes, 0, 2);
                Assert.All(status.Partitions, p => Assert.True(p.Ready));
            });
        }

        [Fact]
        public void HlxNetworkSendsCommands()
        {
            OnHlx((net, raised, standin) =>
            {
                // Asks for bypass zone mode with argument 3; the ack must be a plain ACK, and the
                // StandIn must log command 1F.
                Assert.True(net.AddMessage(new SystemStatusRemotePcActivationMessage(net.Info.ID, net.Info.AuthCode, eRemoteActivationType.BypassZoneMode, 3)));
                HlxCommandResponseEventArgs ack = raised.Wait<HlxCommandResponseEventArgs>("AcknowledgeReceived", e => e.Command == eHlxCommands.SystemStatusRemotePcActivationRequest, WAIT);
                Assert.NotNull(ack);
                Assert.Equal(eHlxAcknowledgeResponse.ACK, ack.Acknowledge);
                Assert.True(standin.WaitLine(l => l.Contains("RX hlx") && l.Contains("cmd 1F"), WAIT));
            });
        }

        [Fact]
        public void HlxNetworkRequestsAndUpdatesConfiguration()
        {
            OnHlx((net, raised, standin) =>
            {
                Assert.True(net.AddMessage(new ZoneInformationRequestMessage(net.Info.ID, net.Info.AuthCode)));
                HLXDeviceEventArgs zones = raised.Wait<HLXDeviceEventArgs>("ZoneInformationReceived", e => true, WAIT);
                Assert.NotNull(zones);
                // The zone information answer must list 40 zones.
                Assert.Equal(40, ((AbstractHlxPanelInfo)zones.Entity).Zones.Length);
                // The cast expects the network's info to be an HLX40PanelInfo once version HLX40
                // V2.80 is taken; otherwise the test fails here.
                var hlx40 = (HLX40PanelInfo)net.Info;
                // Sends back the zone table the network holds and waits for an ACK to that
                // download.
                Assert.True(net.AddMessage(new ZoneInformationDownloadMessage(net.Info.ID, net.Info.AuthCode, hlx40.ZoneInfo)));
                Assert.NotNull(raised.Wait<HlxCommandResponseEventArgs>("AcknowledgeReceived", e => e.Command == eHlxCommands.ZONE_INFORMATION_DOWNLOAD && e.Acknowledge == eHlxAcknowledgeResponse.ACK, WAIT));
            });
        }

        /// <summary>
        /// Seven-byte clock payload: year minus 2000, month, day of week with Sunday as 0, day,
        /// hour, minute and second; 2032-02-02 02:02:02 starts with 32 and 2.
        /// </summary>
        private static byte[] ClockOf(DateTime d) =>
            new[] { (byte)(d.Year - 2000), (byte)d.Month, (byte)d.DayOfWeek, (byte)d.Day, (byte)d.Hour, (byte)d.Minute, (byte)d.Second };

        [Fact]
        public void Ac215NetworkTakesOnlyTheAnswerOfItsRequestsNumberAndPanel()
        {
            // Four distinct years show which scripted answer a raised AnswerTime came from.
            DateTime wrongPanel = new DateTime(2031, 1, 1, 1, 1, 1), first = new DateTime(2032, 2, 2, 2, 2, 2),
                     stale = new DateTime(2033, 3, 3, 3, 3, 3), anyNumber = new DateTime(2034, 4, 4, 4, 4, 4);
            using (new TestDatabase(true))
            using (var panel = new ScriptedPanel((req, earlier) =>
            {
                // Each answer echoes request byte 8 as its message number, and the reply is chosen
                // by the command in byte 10.
                byte ver = req[8];
                switch ((AC215Commands)req[10])
                {
                    case AC215Commands.REQUEST_TIME_DATE:
                        // Time requests are answered by the value of earlier: 0 gives the
                        // wrongPanel answer, which differs in Frame's second argument, 1 the
                        // expected one, 2 one numbered one below the request, and anything higher
                        // one numbered 0.
                        switch (earlier)
                        {
                            case 0: return new[] { ScriptedPanel.Frame(2, 2, ver, AC215Commands.TIME_DATE_INFO, ClockOf(wrongPanel)) };
                            case 1: return new[] { ScriptedPanel.Frame(2, 1, ver, AC215Commands.TIME_DATE_INFO, ClockOf(first)) };
                            // (byte)(ver - 1) wraps, so a request numbered 0 would get 255.
                            case 2: return new[] { ScriptedPanel.Frame(2, 1, (byte)(ver - 1), AC215Commands.TIME_DATE_INFO, ClockOf(stale)) };
                            default: return new[] { ScriptedPanel.Frame(2, 1, 0, AC215Commands.TIME_DATE_INFO, ClockOf(anyNumber)) };
                        }
                    case AC215Commands.DoorEvent: return new[] { ScriptedPanel.Frame(2, 1, ver, AC215Commands.EVENT_LIST, new byte[54]) };
                    default: return new[] { ScriptedPanel.Frame(2, 1, ver, AC215Commands.ACK, new byte[0]) };
                }
            }))
            {
                // Same start as OnAc215, but against the ScriptedPanel and without the failure
                // logging.
                NetworkInfo ni = Engine.Ac215Network(panel.Port);
                Engine.Ac215Panel(ni, 1);
                var raised = new Raised();
                Network net = Engine.Start(ni, raised);
                try
                {
                    // an answer from another panel is a receive fault: the same request goes again
                    Assert.True(net.AddRequestTime(1));
                    Assert.NotNull(raised.Wait<AnswerTimeEventArgs>("AnswerTime", e => true, WAIT));
                    // Time requests the ScriptedPanel recorded: exactly two, byte for byte the
                    // same, means the network resent the very frame, number included, after the
                    // wrong-panel answer.
                    byte[][] asked = panel.Requests.Where(r => r[10] == (byte)AC215Commands.REQUEST_TIME_DATE).ToArray();
                    Assert.Equal(2, asked.Length);
                    Assert.Equal(asked[0], asked[1]);
                    // an answer with another message number is not taken; number 0 stands for any
                    Assert.True(net.AddRequestTime(1));
                    // Of these later requests, the script answers the first with the stale,
                    // one-lower number and every one after it with number 0.
                    Assert.True(net.AddRequestTime(1));
                    Assert.NotNull(raised.Wait<AnswerTimeEventArgs>("AnswerTime", e => e.Date == anyNumber, WAIT));
                    // Only the first and anyNumber answers may raise AnswerTime, in that order;
                    // the wrong-panel and stale answers never reach it.
                    Assert.Equal(new[] { first, anyNumber }, raised.All<AnswerTimeEventArgs>("AnswerTime").Select(e => e.Date).ToArray());
                }
                finally { net.StopNetwork(); }
            }
        }

        [Fact]
        public void Ac215PanelThatDoesNotAnswerFailsAfterSixUnansweredMessages()
        {
            // Panel 5 is configured but the StandIn lists only panel 1, so every message to panel
            // 5 goes unanswered.
            OnAc215("1", ni => { Engine.Ac215Panel(ni, 1); Engine.Ac215Panel(ni, 5); }, (net, raised, standin) =>
            {
                var missing = (Panel)net[5];
                // each message goes three times, 3 s apart, before it counts as a time-out
                TimeOutNowEventArgs timeout = raised.Wait<TimeOutNowEventArgs>("TimeOutNow", e => true, 12000);
                Assert.NotNull(timeout);
                Assert.Equal(5, ((BaseAcProtocolMessage)timeout.Message).PanelId);
                // Takes six characters starting at "ver" from each line logged for panel 5; a
                // single distinct value means every retry carried the same message number.
                string[] tries = standin.Lines.Where(l => l.Contains("RX ac215 panel 5 ")).Select(l => l.Substring(l.IndexOf("ver", StringComparison.Ordinal), 6)).ToArray();
                Assert.Equal(3, tries.Length);
                Assert.Single(tries.Distinct());
                // Timeouts is read and written under PanelLock, so the network's thread cannot
                // change it between the check and the write.
                lock (missing.PanelLock)
                {
                    Assert.Equal(1, missing.Timeouts);
                    missing.Timeouts = 4;  // as if it had failed three times more: no 30-tick pause to wait out
                }
                // From 4, two more time-outs of about 9 s each bring the count to 6; 25 s leaves
                // room for the roughly 18 s.
                PanelFailedEventArgs failed = raised.Wait<PanelFailedEventArgs>("PanelFailed", e => true, 25000);
                Assert.NotNull(failed);
                // FirstTime must be true: this is the panel's first failure in the test.
                Assert.True(failed.FirstTime);
                Assert.True(Engine.Until(() => missing.Info.wStatus == (byte)ePanelStatus.Failed, WAIT), "the panel's status is Failed");
                // the pooling thread raises PanelFailed from inside the Timeouts setter, before it stores the count, and
                // sets the statuses after: all of it under the panel's lock, so read them once it lets go of it
                lock (missing.PanelLock)
                {
                    // After the failure the count stands at 6, and the network reports failover
                    // detected.
                    Assert.Equal(6, missing.Timeouts);
                    Assert.Equal((byte)eNetworkStatus.Network_failover_detected, net.Info.wStatus);
                }
                // Panel 1 keeps answering, so its status stays connected while panel 5 fails.
                Assert.Equal((byte)ePanelStatus.Panel_connected, ((Panel)net[1]).Info.wStatus);
                // Three TimeOutNow events in all: the first, then the two that took the count from
                // 4 to 6.
                Assert.Equal(3, raised.All<TimeOutNowEventArgs>("TimeOutNow").Length);
            });
        }

        [Fact]
        public void Ac215NetworkAsksEachPanelForTheEventsAfterItsEventNumber()
        {
            // Panel 1 starts at event number 2 and panel 2 at the default; the StandIn lists both.
            OnAc215("1,2", ni => { Engine.Ac215Panel(ni, 1, eventnum: 2); Engine.Ac215Panel(ni, 2); }, (net, raised, standin) =>
            {
                // SenderOf gives the panel that raised the event, so this waits for panel 2 in
                // particular to reach event 3.
                Assert.NotNull(raised.Wait<EventNumChangedEventArgs>("EventNumChanged", e => e.EventNum == 3 && ((Panel)raised.SenderOf(e)).Info.IdHardware == 2, WAIT));
                // Network.Received raises EventNumChanged before AnswerEvents of the same answer
                Assert.NotNull(raised.Wait<AnswerEventsEventArgs>("AnswerEvents", e => ((Panel)raised.SenderOf(e)).Info.IdHardware == 2 && e.Events.Any(ev => ev != null && EventNumber(ev) == 3), WAIT));
                // The bytes 00 04 carry the requested number high byte first, as EventNumber reads
                // it, showing that panel 1 has moved on to 4.
                Assert.True(standin.WaitLine(l => l.Contains("RX ac215 panel 1 ") && l.Contains(" 20 00 04 "), WAIT), "panel 1 is asked for event 4 next");
                // Panel 1 receives only event 3, while panel 2, starting from the beginning,
                // receives 1 to 3.
                Assert.Equal(new[] { 3 }, EventsOf(raised, 1));
                Assert.Equal(new[] { 1, 2, 3 }, EventsOf(raised, 2));
                // Panel 1 was asked from 3, one past its stored 2, and never from 1.
                Assert.Contains(standin.Lines, l => l.Contains("RX ac215 panel 1 ") && l.Contains(" 20 00 03 "));
                Assert.DoesNotContain(standin.Lines, l => l.Contains("RX ac215 panel 1 ") && l.Contains(" 20 00 01 "));
                Assert.Equal(3, ((Panel)net[1]).Info.iEventNum);
                Assert.Equal(3, ((Panel)net[2]).Info.iEventNum);
            });
        }

        /// <summary>
        /// Event numbers from all AnswerEvents raised by the panel with the given hardware id, null
        /// slots skipped, in the order they were raised.
        /// </summary>
        private static int[] EventsOf(Raised raised, int panel) =>
            raised.All<AnswerEventsEventArgs>("AnswerEvents").Where(e => ((Panel)raised.SenderOf(e)).Info.IdHardware == panel)
                .SelectMany(e => e.Events).Where(ev => ev != null).Select(EventNumber).ToArray();
    }
}
