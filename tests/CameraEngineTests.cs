/*
 * Checks ViTrax, Dahua and HikVision cameras on the shared running engine from EngineTest. Each
 * test fetches an engine camera dictionary by field name through RunningEngine.Get and drives a
 * camera object from it. Where events are expected, the test records the client's event count
 * first, then waits up to WAIT for a matching MotionStatus or RecordStatus event after that mark.
 * The Dahua test sends its record commands through DB.Instance and polls the camera with
 * RunningEngine.Until. The HikVision test checks that, without a dongle, no camera is loaded and
 * none may be added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.VitraxLib;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>
    /// The ViTrax, HikVision and Dahua cameras of the database on the running engine, through the camera stand-ins:
    /// loaded at the start (HikVision with the dongle that licenses it), snapshots and recordings on the events that call
    /// for them, and their status to the clients.
    /// </summary>
    [Collection("running engine")]
    public sealed class CameraEngineTests : EngineTest
    {

        /// <summary>
        /// The running engine fixture is passed to the EngineTest base, which keeps it in the
        /// engine field.
        /// </summary>
        public CameraEngineTests(RunningEngine engine) : base(engine)
        {
        }

        [Fact]
        public void ViTraxServerOfTheDatabaseConnectsAtTheStartAndReportsMotionWithASnapshotAndRecording()
        {
            // The dictionary is keyed by server ID, and the engine is expected to have connected
            // this server already.
            VitraxServerObject server = RunningEngine.Get<Dictionary<int, VitraxServerObject>>("dctVitrax")[engine.VitraxServer];
            Assert.True(server.Connected);
            // Taking the event count before the motion lets Wait skip events from earlier tests.
            int mark = engine.Client.Count;

            server.Motion(engine.Camera.tCameraIdent, true);

            MotionStatusReceivedEventArgs motion = engine.Client.Wait<MotionStatusReceivedEventArgs>("MotionStatus", e => e.Camera.ID == engine.Camera.ID, WAIT, mark);
            Assert.NotNull(motion);
            Assert.True(motion.Motion);
            Assert.True(motion.Event.ID > 0, "the motion is stored as an event");
            // The stored snapshot file must exist on disk, not only as a record.
            Assert.NotNull(motion.Snapshot);   // the camera takes a snapshot on motion
            Assert.True(File.Exists(motion.Snapshot.tSnapLocation));

            // The start of recording is awaited first. After the stop, a RecordStatus with
            // Recording false is awaited, both after the same mark.
            server.Record(engine.Camera.tCameraIdent, true, "");
            RecordStatusReceivedEventArgs record = engine.Client.Wait<RecordStatusReceivedEventArgs>("RecordStatus", e => e.Camera.ID == engine.Camera.ID && e.Recording, WAIT, mark);
            Assert.NotNull(record);
            Assert.True(record.Event.ID > 0);
            server.Record(engine.Camera.tCameraIdent, false, "");
            Assert.NotNull(engine.Client.Wait<RecordStatusReceivedEventArgs>("RecordStatus", e => e.Camera.ID == engine.Camera.ID && !e.Recording, WAIT, mark));
        }

        [Fact]
        public void DahuaCameraOfTheDatabaseReportsMotionWithASnapshotAndRecordsOnCommand()
        {
            DahuaCameraObject camera = RunningEngine.Get<Dictionary<int, DahuaCameraObject>>("dctDahuaCameras")[engine.DahuaCamera];
            // Motion detection is already on before Connect is called here.
            Assert.True(camera.MotionDetection, "motion detection is started as the camera's settings say");
            camera.Connect();
            int mark = engine.Client.Count;

            camera.Motion(true);

            // The wait matches any Dahua camera's motion event, and the snapshot's camera ID then
            // ties it to this camera.
            MotionStatusReceivedEventArgs motion = engine.Client.Wait<MotionStatusReceivedEventArgs>("MotionStatus", e => e.Camera is DahuaCameraInfo, WAIT, mark);
            Assert.NotNull(motion);
            Assert.NotNull(motion.Snapshot);
            Assert.Equal(engine.DahuaCamera, motion.Snapshot.CameraId);

            var info = (DahuaCameraInfo)DB.Instance.GetCameraByTypeAndID(eCameraType.Dahua, engine.DahuaCamera);
            // Start is sent with a one-minute span and stop with zero. Each time, the camera
            // object's Recording flag is polled until it changes or WAIT runs out.
            DB.Instance.DahuaCamera.DoDahuaCommand(info, eDahuaCommand.StartRecording, TimeSpan.FromMinutes(1));
            Assert.True(RunningEngine.Until(() => camera.Recording, WAIT), "the camera records");
            DB.Instance.DahuaCamera.DoDahuaCommand(info, eDahuaCommand.StopRecording, TimeSpan.Zero);
            Assert.True(RunningEngine.Until(() => !camera.Recording, WAIT));
        }

        [Fact]
        public void HikVisionCamerasStayUnlicensedWithoutADongle()
        {
            var cameras = RunningEngine.Get<Dictionary<int, HikVisionCameraObject>>("dctHikVisionCameras");
            // After a Tick, the HikVision dictionary is still empty and the allowance is 0.
            RunningEngine.Tick();
            Assert.Empty(cameras);   // no dongle, no HikVision camera: the licence check holds
            Assert.Equal(0, HaspObject.HikVisionCamerasCanBeAdded());
        }
    }
}
