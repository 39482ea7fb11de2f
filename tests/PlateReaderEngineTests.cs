using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brarenix.Musketeer.LPR_Server;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>
    /// A plate reported by the plate-reader stand-in of the database's LPR camera, on the running engine: the
    /// vehicle, its access group and the group's time zone at that camera are looked up, the gate (an output of the
    /// AC-215 panel) opens when allowed, and the event is stored and reported to the clients; then the rule that a plate
    /// is refused outside its time zone.
    /// </summary>
    [Collection("running engine")]
    public sealed class PlateReaderEngineTests : EngineTest
    {

        public PlateReaderEngineTests(RunningEngine engine) : base(engine)
        {
        }

        /// <summary>
        /// The engine's plate readers are keyed by camera ID.
        /// </summary>
        private DetectionAgentNetw Reader =>
            (DetectionAgentNetw)RunningEngine.Get<Dictionary<int, IPlateDetectionAgent>>("luxLprCameras")[engine.PlateCamera.ID];

        /// <summary>
        /// This matches an AC-215 panel 1 line with command 38 that shorts the gate output.
        /// </summary>
        private Func<string, bool> GateOpened => l => l.Contains(" RX ac215 panel 1 ") && l.Contains(" cmd 38 ") &&
                                                    HlxEngineTests.OutputOp(l, RunningEngine.GATE_OUTPUT) == (int)eOutput.EOUT_SHORT;

        private EventPanelInfo Report(string plate)
        {
            // Only events after this mark count, so a report of the same plate from an earlier
            // test is not taken.
            int mark = engine.Client.Count;
            Reader.ReportPlate(plate);
            ServerEventArgs e = engine.Client.Wait<ServerEventArgs>("AccessEvent",
                a => a.Command == AC215Commands.LPRPlateDetected && ((EventPanelInfo)a.Entity).tFullName == plate, WAIT, mark);
            Assert.True(e != null, plate + " reported to the client");
            return (EventPanelInfo)e.Entity;
        }

        [Fact]
        public void PlateOfAVehicleInItsTimeZoneOpensTheGateAndIsStoredAndReported()
        {
            Assert.True(Reader.Open, "the plate reader of the database listens from the start");
            // The engine and its panel log are shared across tests, so gate openings are counted
            // from the present number.
            int gates = engine.Ac215.Lines.Count(GateOpened);

            EventPanelInfo evt = Report("STAFF1");

            Assert.Equal((int)EventType.evVehicleGrantedAccessNory, evt.iEventType);
            Assert.Equal(engine.PlateCamera.ID, evt.CameraId);
            Assert.True(evt.ID > 0);
            Assert.Equal("STAFF1", DB.Instance.GetEvent(evt.ID).tFullName);
            Assert.True(engine.Ac215.WaitLines(GateOpened, gates + 1, WAIT), "the gate output opens");

            Assert.Equal((int)EventType.evVehicleGrantedAccessNory, Report("BOSS33").iEventType);   // unlimited access
            Assert.True(engine.Ac215.WaitLines(GateOpened, gates + 2, WAIT), "the gate output opens again");
        }

        /// <summary>The rule: a vehicle whose group's time zone at the camera is not now is refused, and the gate stays shut.</summary>
        [Fact]
        public void PlateOutsideItsTimeZoneIsRefusedAndTheGateStaysShut()
        {
            int gates = engine.Ac215.Lines.Count(GateOpened);

            EventPanelInfo evt = Report("LATE22");

            Assert.Equal((int)EventType.evVehicleDeniedAccess, evt.iEventType);
            Assert.Equal((int)eEventDetailsAccessDenied.NotValidatTimeZone, evt.iEventSubType);
            Assert.True(DB.Instance.GetEvent(evt.ID).ID > 0);
            // The absence of a gate command cannot be waited for. One second gives a wrongly sent
            // one time to show.
            Thread.Sleep(1000);
            Assert.Equal(gates, engine.Ac215.Lines.Count(GateOpened));
        }

        /// <summary>A plate-reader camera a client adds while the server runs (the database's one switched off meanwhile) reports its plates.</summary>
        [Fact]
        public void PlateReaderCameraAddedWhileRunningReportsItsPlates()
        {
            var readers = RunningEngine.Get<Dictionary<int, IPlateDetectionAgent>>("luxLprCameras");
            CameraViTraxInfo gate = DB.Instance.GetCameraViTraxById(engine.PlateCamera.ID);
            // The database's camera is switched off so that only the added one listens. The
            // finally block restores it for the other tests on the shared engine.
            gate.bLPREnabled = false;
            DB.Instance.UpdateCameraViTrax(gate);
            CameraViTraxInfo added = DB.Instance.InsertCameraViTrax(new CameraViTraxInfo
            {
                tDesc = "Back gate", ServerVitraxId = engine.VitraxServer, tCameraIdent = "3", bLPREnabled = true, Type = 2, TransmitTo = 2,
            });
            // This binds the added camera to the panel's gate output.
            DB.Instance.InsertLPROutput(new[] { new LPROutputInfo { LPRCameraId = added.ID, PanelId = engine.Panel.ID, wOtputSlot = RunningEngine.GATE_OUTPUT } });
            try
            {
                // The engine picks up database changes on its own time, so the test polls.
                Assert.True(RunningEngine.Until(() => readers.ContainsKey(added.ID) && !readers.ContainsKey(gate.ID), WAIT), "the added camera's plate reader listens");
                int mark = engine.Client.Count, gates = engine.Ac215.Lines.Count(GateOpened);
                ((DetectionAgentNetw)readers[added.ID]).ReportPlate("BOSS33");
                Assert.NotNull(engine.Client.Wait<ServerEventArgs>("AccessEvent", a => a.Command == AC215Commands.LPRPlateDetected && ((EventPanelInfo)a.Entity).CameraId == added.ID, WAIT, mark));
                Assert.True(engine.Ac215.WaitLines(GateOpened, gates + 1, WAIT), "its gate output opens");
            }
            finally
            {
                DB.Instance.DeleteCameraViTrax(added.ID);
                gate.bLPREnabled = true;
                DB.Instance.UpdateCameraViTrax(gate);
            }
            Assert.True(RunningEngine.Until(() => !readers.ContainsKey(added.ID) && readers.ContainsKey(gate.ID), WAIT), "deleted, and the database's one back");
        }
    }
}
