/*
 * Tests the database's camera, plate-reader, vehicle, snapshot and interlink operations through
 * DB.Instance, each on a database of its own. xUnit builds a new VideoTests for every fact, so the
 * TestDatabase field gives each test fresh data, and Dispose ends it afterwards. Most rows go in
 * through DB.Instance insert methods. Rows for tables without one go in through DeviceRows, which
 * runs raw SQL. Each test then checks counts, lookups, rejected duplicates and what a delete takes
 * with it. The snapshot tests also read and write files in the Snapshots subfolder of the
 * database's folder.
 */
using System;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>Cameras, plate readers, vehicles and interlinks through DB.Instance, on a database started as the server starts it.</summary>
    [Collection("database")]
    public sealed class VideoTests : IDisposable
    {
        /// <summary>A 1x1 PNG image.</summary>
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        /// <summary>
        /// xUnit creates this object anew for each fact, so this initializer runs once per test and
        /// no rows carry over between tests.
        /// </summary>
        private readonly TestDatabase db = new TestDatabase(true);

        /// <summary>
        /// Runs after every fact, so the next test never sees this test's rows or snapshot files.
        /// </summary>
        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>Rows of the tables that no server code writes (Dahua recorders and cameras, plate-reader cameras): what their devices' set-up puts there.</summary>
        private sealed class DeviceRows : BaseDB
        {
            public void Run(string sql, params object[] args)
            {
                Execute(sql, args);
            }
        }

        [Fact]
        public void HikVisionServerWithItsCamerasIsCountedAsTheCameraLimitsCountIt()
        {
            // Two servers are set up so that deleting one can be checked against the other's
            // camera, which must survive.
            HikVisionServerInfo a = DB.Instance.InsertHikVisionServer(new HikVisionServerInfo { tIPAddress = "10.0.0.1" });
            HikVisionServerInfo b = DB.Instance.InsertHikVisionServer(new HikVisionServerInfo { tIPAddress = "10.0.0.2" });
            // The inserts return the new camera's ID; the rejection cases in the next test show 0
            // for a refused insert, so greater than 0 means the row went in.
            Assert.True(DB.Instance.InsertHikVisionCamera(new HikVisionCameraInfo { IdHikVisionServer = a.ID, iChannel = 2 }) > 0);
            // Channel 1 goes in after channel 2, so the ordered listing below checks sorting
            // rather than insertion order.
            int a1 = DB.Instance.InsertHikVisionCamera(new HikVisionCameraInfo { IdHikVisionServer = a.ID, iChannel = 1 });
            DB.Instance.InsertHikVisionCamera(new HikVisionCameraInfo { IdHikVisionServer = b.ID, iChannel = 1 });
            // Options tied to camera a1 let the server delete show that camera options go together
            // with the server's cameras.
            DB.Instance.InsertCameraOptions(new CameraOptionsInfo { IdCamera = a1, eCameraType = eCameraType.HikVision, tPCName = "PC1" });

            Assert.Equal(2, DB.Instance.GetHikVisionServersCount());
            Assert.Equal(3, DB.Instance.GetHikVisionCamerasCount());
            Assert.True(DB.Instance.HasHikVisionCameras());
            // The cameras were inserted as channel 2, then channel 1, but are expected back in
            // ascending channel order.
            Assert.Equal(new[] { 1, 2 }, DB.Instance.GetHikVisionCameraByIdHikVisionServer(a.ID).Select(c => c.iChannel));
            Assert.Equal(0, DB.Instance.CanAddHikVisionCameras());

            // Deleting server a is expected to remove its two cameras and a1's options, leaving
            // one server and one camera.
            DB.Instance.DeleteHikVisionServer(a.ID);
            Assert.Equal(1, DB.Instance.GetHikVisionServersCount());
            Assert.Equal(1, DB.Instance.GetHikVisionCamerasCount());
            Assert.Empty(DB.Instance.GetCameraOptions());
        }

        [Fact]
        public void HikVisionAddressAndChannelAreTakenOnceAndACameraNeedsItsServer()
        {
            HikVisionServerInfo a = DB.Instance.InsertHikVisionServer(new HikVisionServerInfo { tIPAddress = "10.0.0.1" });
            DB.Instance.InsertHikVisionCamera(new HikVisionCameraInfo { IdHikVisionServer = a.ID, iChannel = 1 });

            // The server's own row does not count as a clash, so its stored address is unique for
            // itself.
            Assert.True(DB.Instance.IsAddressUnique(a));
            // The same address with a trailing space counts as taken, so addresses are compared
            // without surrounding spaces.
            Assert.False(DB.Instance.IsAddressUnique(new HikVisionServerInfo { tIPAddress = "10.0.0.1 " }));
            // A refused server insert still returns an info object, with ID 0.
            Assert.Equal(0, DB.Instance.InsertHikVisionServer(new HikVisionServerInfo { tIPAddress = "10.0.0.1 " }).ID);
            // A second camera on the same server and channel is refused, and so is a camera whose
            // server ID 99 does not exist. Both return 0.
            Assert.Equal(0, DB.Instance.InsertHikVisionCamera(new HikVisionCameraInfo { IdHikVisionServer = a.ID, iChannel = 1 }));
            Assert.Equal(0, DB.Instance.InsertHikVisionCamera(new HikVisionCameraInfo { IdHikVisionServer = 99, iChannel = 1 }));
            Assert.Equal(1, DB.Instance.GetHikVisionServersCount());
            Assert.Single(DB.Instance.GetHikVisionCameras());
        }

        [Fact]
        public void DahuaCountsAreWhatTheDahuaInterfacesGive()
        {
            // The recorder and camera tables are filled by hand. One camera stores motion
            // detection as 1 and the other as 0.
            new DeviceRows().Run("INSERT INTO DaServer (ID, tDesc) VALUES (1, 'nvr'); INSERT INTO DaCamera (ID, tDesc, IdDahuaServer, iChannel, IsMotionDetection) " +
                                 "VALUES (1, 'd1', 1, 1, 1), (2, 'd2', 1, 2, 0)");

            Shared.ACCSInterface.IDahuaServer servers = DB.Instance.DahuaServer;
            Shared.ACCSInterface.IDahuaCamera cameras = DB.Instance.DahuaCamera;
            Assert.Equal(1, servers.GetEntityCount());
            Assert.Equal(2, cameras.GetEntityCount());
            // The stored 1 is expected to read back as true through the type-and-ID lookup.
            Assert.True(((DahuaCameraInfo)DB.Instance.GetCameraByTypeAndID(eCameraType.Dahua, 1)).IsMotionDetection);
            // With camera IDs 1 and 2 taken, the next free ID is expected to be 3.
            Assert.Equal(3, cameras.GetFreeID());
        }

        [Fact]
        public void VehicleWithItsAccessGroupAndCameraTimeZoneIsFoundByPlate()
        {
            // The time zone is inserted with an explicit ID, and the insert's return value is what
            // the links below use.
            int always = DB.Instance.InsertTimezone(new TimezoneInfo { ID = 3, tDesc = "Office hours" });
            CameraViTraxInfo gate = DB.Instance.InsertCameraViTrax(new CameraViTraxInfo { tDesc = "Gate", bLPREnabled = true, Type = 2, TransmitTo = 2 });
            CameraViTraxInfo back = DB.Instance.InsertCameraViTrax(new CameraViTraxInfo { tDesc = "Back", bLPREnabled = true });
            int group = DB.Instance.InsertVehicleAccessGroup(new VehicleAccessGroupInfo { tDesc = "Staff" });
            Assert.True(DB.Instance.InsertVehicle(new VehicleInfo { VehiclePlateInfo = "12-345-67", AccessGroup = group }) > 0);
            // The gate link appears twice with the same time zone, and the back camera gets the
            // never time zone.
            DB.Instance.InsertMassVehicleAccessGrpCameraTZ(new[]
            {
                new VehicleAccessGrpCameraTZInfo { IdVehicleAccessGroup = group, IdLPRCamera = gate.ID, IdTimeZone = always },
                new VehicleAccessGrpCameraTZInfo { IdVehicleAccessGroup = group, IdLPRCamera = back.ID, IdTimeZone = VehicleAccessGrpCameraTZDB.NeverTimeZone },
                new VehicleAccessGrpCameraTZInfo { IdVehicleAccessGroup = group, IdLPRCamera = gate.ID, IdTimeZone = always },
            });

            // The stored plate has dashes, but the lookup is written without them and still finds
            // the vehicle.
            VehicleInfo car = DB.Instance.GetVehicleByPlateNumber("1234567");
            Assert.Equal(group, car.AccessGroup);
            // The duplicate gate link is expected to yield a single time zone.
            Assert.Equal(new[] { always }, DB.Instance.GetCameraTZByAllParam(car.AccessGroup, 0, gate.ID).Select(t => t.IdTimeZone));
            // The back camera's link uses the never time zone, so it is left out and only the gate
            // remains.
            Assert.Equal(new[] { gate.ID }, DB.Instance.GetAccCameraNotNeverByAccTZ(group).Select(t => t.IdLPRCamera));
            // Two rows are expected for the group's three links, because the duplicate is stored
            // once.
            Assert.Equal(2, DB.Instance.GetCameraTZByAcc(group).Length);
            // Both LPR-enabled cameras are linked to the group, so no LPR camera is free for it.
            Assert.Empty(DB.Instance.GetFreeLPRCamerasForAccessGroup(group));
        }

        [Fact]
        public void PlateIsComparedWithoutCaseSpacesAndDashesAndAVehicleHasAValidPlateOfItsOwn()
        {
            DB.Instance.InsertVehicle(new VehicleInfo { VehiclePlateInfo = "ab 123", AccessGroup = VehicleAccessGroupInfo.Unlimited });

            // A lowercase plate with a space is matched by an uppercase plate with a dash.
            Assert.Equal(VehicleAccessGroupInfo.Unlimited, DB.Instance.GetVehicleByPlateNumber("AB-123").AccessGroup);
            Assert.Null(DB.Instance.GetVehicleByPlateNumber("999"));
            // These three inserts are each expected to return 0. The last one, AB123, equals the
            // stored plate once case and spacing are ignored.
            Assert.Equal(0, DB.Instance.InsertVehicle(new VehicleInfo { VehiclePlateInfo = "1" }));
            Assert.Equal(0, DB.Instance.InsertVehicle(new VehicleInfo { VehiclePlateInfo = "12*34" }));
            Assert.Equal(0, DB.Instance.InsertVehicle(new VehicleInfo { VehiclePlateInfo = "AB123" }));
            // Only the first vehicle is stored, since every later insert was refused.
            Assert.Single(DB.Instance.GetVehicles());
        }

        [Fact]
        public void DeletedGroupsAndTypesLeaveTheirVehiclesWithoutAndManufacturerNamesAreUnique()
        {
            int group = DB.Instance.InsertVehicleAccessGroup(new VehicleAccessGroupInfo());
            int type = DB.Instance.InsertVehicleType(new VehicleTypeInfo { tDesc = "Van" });
            DB.Instance.InsertVehicle(new VehicleInfo { VehiclePlateInfo = "AA11", AccessGroup = group, VehicleType = type });
            // The explicit ID 3 sets the highest vehicle ID, which the free-ID check below builds
            // on.
            DB.Instance.InsertVehicle(new VehicleInfo { ID = 3, VehiclePlateInfo = "BB22", AccessGroup = group });
            // Camera 4 and time zone 2 need no rows of their own for the link to be stored and
            // later removed with its group.
            DB.Instance.InsertVehicleAccessGrpCameraTZ(new VehicleAccessGrpCameraTZInfo { IdVehicleAccessGroup = group, IdLPRCamera = 4, IdTimeZone = 2 });
            DB.Instance.InsertMaufactor(new VehicleManufactorInfo { tDesc = "Volvo" });
            DB.Instance.InsertMaufactor(new VehicleManufactorInfo { tDesc = "Audi" });
            // This name differs from the first only in case and a trailing space, and is expected
            // not to add a third manufacturer.
            DB.Instance.InsertMaufactor(new VehicleManufactorInfo { tDesc = "volvo " });

            // This call returns the number of vehicles in the group, not a list: both vehicles
            // belong to it.
            Assert.Equal(2, DB.Instance.GetVehiclesByVehicleAccessGroup(group));
            // With vehicle ID 3 as the highest, the next free ID is expected to be 4.
            Assert.Equal(4, DB.Instance.GetFreeIDSecond());
            // Names come back in alphabetical order, with the near-duplicate missing.
            Assert.Equal(new[] { "Audi", "Volvo" }, DB.Instance.GetManufactorsName());

            // The name is deleted in uppercase, so deleting matches names regardless of case.
            DB.Instance.DeleteManufactor("VOLVO");
            DB.Instance.DeleteVehicleType(type);
            DB.Instance.DeleteVehicleAccessGroup(group);
            Assert.Null(DB.Instance.GetManufactorByName("Volvo"));
            // Summing the two fields checks in one assertion that every vehicle lost both its
            // group and its type.
            Assert.All(DB.Instance.GetVehicles(), v => Assert.Equal(0, v.AccessGroup + v.VehicleType));
            // Deleting the group also removes its camera time zone links.
            Assert.Empty(DB.Instance.GetVehicleAccessGrpCameraTZ());
        }

        [Fact]
        public void SnapshotRecordIsStoredUnderTheSnapshotFolderWithAnEventOfItsCamera()
        {
            HikVisionServerInfo server = DB.Instance.InsertHikVisionServer(new HikVisionServerInfo { tIPAddress = "10.0.0.1" });
            int id = DB.Instance.InsertHikVisionCamera(new HikVisionCameraInfo { tDesc = "Lobby", IdHikVisionServer = server.ID, iChannel = 1 });
            HikVisionCameraInfo camera = DB.Instance.GetHikVisionCameraById(id);

            // LogWatch collects errors logged while the snapshot is saved. The test expects none,
            // because a failure there might not throw.
            using (var log = new LogWatch())
            {
                // Only the image bytes, the camera, the time and the PC name are given; the file
                // path and the event are created by the call.
                DB.Instance.SaveSnapshot(Png, camera, new DateTime(2024, 1, 1, 8, 0, 0), "PC1");
                Assert.Empty(log.Errors);
            }

            CameraSnapshotsInfo snapshot = DB.Instance.GetCameraSnapshots().Single();
            // The file is expected to sit directly in the Snapshots subfolder of the test
            // database's folder.
            Assert.Equal(Path.Combine(db.Folder, "Snapshots"), Path.GetDirectoryName(snapshot.tSnapLocation));
            Assert.True(File.Exists(snapshot.tSnapLocation));
            EventPanelInfo evt = EventDB.Instance.GetEvent(snapshot.IdEvent);
            // The event's type, camera ID and description are joined into one string. The
            // description is the camera name and the PC name, joined by a dash.
            Assert.Equal((int)eEventType.ManualSnapshot + " " + id + " Lobby-PC1", evt.iEventType + " " + evt.CameraId + " " + evt.tDesc);
            // The PC name is looked up in lowercase and still finds the row stored as PC1.
            Assert.Equal("PC1", DB.Instance.GetCameraSnapshotsByEventIdAndPcName(evt.ID, "pc1").tCompName);
            // The listing by event returns the image bytes, which are read back from the saved
            // file.
            Assert.NotEmpty(DB.Instance.GetFirstCameraSnapshotByEventId(evt.ID).Snapshot);
        }

        [Fact]
        public void SnapshotsAreWrittenToTheirFilesListedPerEventAndDeletedWithThem()
        {
            string folder = Path.Combine(db.Folder, "Snapshots");
            var taken = new DateTime(2024, 1, 1, 8, 0, 0);
            // This row carries bytes, so the insert writes them to snp1.jpg.
            DB.Instance.InsertCameraSnapshots(new CameraSnapshotsInfo { IdEvent = 5, CameraId = 1, eCameraType = eCameraType.HikVision, tCompName = "PC1",
                                                                        tSnapLocation = Path.Combine(folder, "snp1.jpg"), Snapshot = new byte[] { 1, 2 }, dtSnapshot = taken });
            // The second row has no bytes, so its file is written beforehand for reads to find.
            File.WriteAllBytes(Path.Combine(folder, "snp2.jpg"), new byte[] { 3 });
            DB.Instance.InsertCameraSnapshots(new CameraSnapshotsInfo { IdEvent = 5, CameraId = 2, eCameraType = eCameraType.HikVision, tCompName = "PC2",
                                                                        tSnapLocation = Path.Combine(folder, "snp2.jpg"), dtSnapshot = taken.AddMinutes(1) });
            // This row has no snapshot time set, which leaves it outside the time range queried
            // below.
            DB.Instance.InsertCameraSnapshots(new CameraSnapshotsInfo { IdEvent = 6, CameraId = 1, eCameraType = eCameraType.HikVision,
                                                                        tSnapLocation = Path.Combine(folder, "snp3.jpg"), Snapshot = new byte[] { 4 } });

            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(folder, "snp1.jpg")));
            // The general listing returns rows without image bytes, even though files exist for
            // them.
            Assert.All(DB.Instance.GetCameraSnapshots(), s => Assert.Null(s.Snapshot));
            // Listing by event fills in each row's bytes from its file: 1 2 from snp1 and 3 from
            // snp2.
            Assert.Equal(new[] { "1 2", "3" }, DB.Instance.GetCameraSnapshotsByEventId(5).Select(s => string.Join(" ", s.Snapshot)));
            // Camera 1 has rows for events 5 and 6, but only event 5's time falls within the hour
            // after the taken time.
            Assert.Equal(new[] { 5 }, DB.Instance.GetCameraSnapshotsByCameraAndDate(1, taken, taken.AddHours(1), eCameraType.HikVision).Select(s => s.IdEvent));
            Assert.Equal(2, DB.Instance.GetCameraSnapshotsByCamera(1, eCameraType.HikVision).Length);

            CameraSnapshotsInfo first = DB.Instance.GetFirstCameraSnapshotByEventId(5);
            // Deleting the row also deletes its file.
            DB.Instance.DeleteCameraSnapshots(first.ID);
            Assert.False(File.Exists(first.tSnapLocation));
            // A missing row is returned as an info object with ID 0 rather than null.
            Assert.Equal(0, DB.Instance.GetCameraSnapshotsById(first.ID).ID);

            // only files of the snapshot folder are written, handed back or deleted
            string other = Path.Combine(db.Folder, "other.jpg");
            // The path lies outside the Snapshots folder, so the bytes are not written there.
            DB.Instance.InsertCameraSnapshots(new CameraSnapshotsInfo { IdEvent = 7, tSnapLocation = other, Snapshot = new byte[] { 5 } });
            Assert.False(File.Exists(other));
            File.WriteAllBytes(other, new byte[] { 6 });
            // A file now exists at the outside path. The row for it is still expected to come back
            // without bytes.
            DB.Instance.InsertCameraSnapshots(new CameraSnapshotsInfo { IdEvent = 7, tSnapLocation = other });
            CameraSnapshotsInfo outside = DB.Instance.GetFirstCameraSnapshotByEventId(7);
            Assert.Null(outside.Snapshot);
            // Deleting the row leaves the outside file in place.
            DB.Instance.DeleteCameraSnapshots(outside.ID);
            Assert.True(File.Exists(other));
        }

        [Fact]
        public void ViTraxCamerasAreFoundByTheirPanelReaderOperatorAndServerAndGoWithTheirLinks()
        {
            int server = DB.Instance.InsertVitraxServer(new ViTraxServerInfo { tIPAddress = "10.0.0.5" });
            int a = DB.Instance.InsertCameraViTrax(new CameraViTraxInfo { ServerVitraxId = server, NetworkId = 1, PanelId = 2, IdReader = 3, bLPREnabled = true }).ID;
            int b = DB.Instance.InsertCameraViTrax(new CameraViTraxInfo { ServerVitraxId = server, NetworkId = 1, PanelId = 2, bChanelB = true, IdOperator = 7 }).ID;
            // Server 99 does not exist, but the insert is still expected to succeed, since camera
            // c is listed afterwards.
            int c = DB.Instance.InsertCameraViTrax(new CameraViTraxInfo { ServerVitraxId = 99, IdOperator = 8, bLPREnabled = true }).ID;
            // Only camera a is linked to access group 1, which leaves camera c as the free LPR
            // camera below.
            DB.Instance.InsertVehicleAccessGrpCameraTZ(new VehicleAccessGrpCameraTZInfo { IdVehicleAccessGroup = 1, IdLPRCamera = a, IdTimeZone = 2 });
            DB.Instance.InsertLPROutput(new[] { new LPROutputInfo { LPRCameraId = a, PanelId = 2, wOtputSlot = 1 } });
            DB.Instance.InsertCameraOptions(new CameraOptionsInfo { IdCamera = a, eCameraType = eCameraType.ViTrax, tPCName = "PC1" });

            // The IP is passed with surrounding spaces and still matches the stored address.
            Assert.Equal(server, DB.Instance.GetTraxServerByIPAdress(" 10.0.0.5 ").ID);
            // Camera b is the one on network 1 with channel B set.
            Assert.Equal(b, DB.Instance.GetCameraViTraxByNetworkIdAndChanel(1, true).ID);
            Assert.Equal(new[] { a }, DB.Instance.GetCameraViTraxByReaderId(3).Select(i => i.ID));
            // Both cameras on the shared server and panel are expected for operator 7, although
            // only b names that operator.
            Assert.Equal(new[] { a, b }, DB.Instance.GetCameraViTraxsByOperator(7).Select(i => i.ID));
            Assert.Equal(new[] { a }, DB.Instance.GetCameraViTraxsByOperatorRenewed(8).Select(i => i.ID));
            // Cameras a and c are LPR-enabled, so the LPR count is 2.
            Assert.Equal(2, DB.Instance.GetCamerasLPRCount());
            Assert.Equal(new[] { c }, DB.Instance.GetFreeLPRCamerasForAccessGroup(1).Select(i => i.ID));
            Assert.True(DB.Instance.IfFreeCamerasExist());

            // Deleting by panel 2 removes cameras a and b. It also removes a's time zone link, LPR
            // outputs and camera options.
            DB.Instance.DeleteCameraViTraxByPanel(2);
            Assert.Equal(new[] { c }, DB.Instance.GetCameraViTraxs().Select(i => i.ID));
            Assert.Empty(DB.Instance.GetVehicleAccessGrpCameraTZ());
            Assert.Empty(DB.Instance.GetLPROutputByLPRCameraId(a));
            Assert.Empty(DB.Instance.GetCameraOptions());
        }

        [Fact]
        public void CameraOptionsAreOneSetPerCameraAndPC()
        {
            int id = DB.Instance.InsertCameraOptions(new CameraOptionsInfo { IdCamera = 1, eCameraType = eCameraType.HikVision, tPCName = "PC1" });
            Assert.Equal(id, DB.Instance.InsertCameraOptions(new CameraOptionsInfo { IdCamera = 1, eCameraType = eCameraType.HikVision, tPCName = "pc1", bLiveVideo = true }));
            DB.Instance.InsertCameraOptions(new CameraOptionsInfo { IdCamera = 1, eCameraType = eCameraType.HikVision, tPCName = "PC2" });
            DB.Instance.InsertCameraOptions(new CameraOptionsInfo { IdCamera = 1, eCameraType = eCameraType.Dahua, tPCName = "PC1" });

            Assert.True(DB.Instance.GetCameraOptionsByCameraAndPC(1, "Pc1", eCameraType.HikVision).bLiveVideo);
            Assert.Equal(2, DB.Instance.GetCameraOptionsByCamera(1, eCameraType.HikVision).Length);

            DB.Instance.DeleteCameraOptionsByCamera(1, eCameraType.HikVision);
            Assert.Equal(new[] { eCameraType.Dahua.ToString() }, DB.Instance.GetCameraOptions().Select(o => o.eCameraType.ToString()));
        }

        [Fact]
        public void LprServerComesWithItsCamerasAndCamerasOpenEachOutputOnce()
        {
            int server = DB.Instance.InsertLPRServer(new LPRServerInfo { MonitorPath = "/lpr" });
            // Two LPR cameras are inserted by hand: one on the new server and one on server 99,
            // which does not exist.
            new DeviceRows().Run("INSERT INTO LprCamera (IdLPRServer, tCameraIdent) VALUES (@p0, 'gate'), (99, 'other')", server);
            // The first two outputs are identical, and camera 5 shares panel 3 with camera 4.
            DB.Instance.InsertLPROutput(new[]
            {
                new LPROutputInfo { LPRCameraId = 4, PanelId = 1, wOtputSlot = 2 }, new LPROutputInfo { LPRCameraId = 4, PanelId = 1, wOtputSlot = 2 },
                new LPROutputInfo { LPRCameraId = 4, PanelId = 3, wOtputSlot = 1 }, new LPROutputInfo { LPRCameraId = 5, PanelId = 3, wOtputSlot = 1 },
            });
            int input = DB.Instance.InsertLprPanel(new InOutLprInfo { IdPanel = 1, IdCamera = 4, wInputSlot = 3 });
            int link = DB.Instance.InsertInterlink(new InterlinkInfo { IdPanel = 1, iEventType = 7, IdCamera = 4, eCameraType = eCameraType.ViTrax });

            LPRServerInfo lpr = DB.Instance.GetLPRServer();
            // The server comes back with its monitor path and only its own camera, not server
            // 99's.
            Assert.Equal("/lpr gate", lpr.MonitorPath + " " + string.Join(" ", lpr.Cameras.Select(c => c.tCameraIdent)));
            // The duplicate output is expected to be stored once, leaving panel 1 slot 2 and panel
            // 3 slot 1 in that order.
            Assert.Equal(new[] { "1 2", "3 1" }, DB.Instance.GetLPROutputByLPRCameraId(4).Select(o => o.PanelId + " " + o.wOtputSlot));
            Assert.Equal(3, DB.Instance.GetLprPanels().Single(i => i.ID == input).wInputSlot);
            Assert.Equal(7, DB.Instance.GetInterlinkById(link).iEventType);

            // Deleting panel 3's outputs removes those of both cameras 4 and 5, leaving camera 4
            // one output.
            DB.Instance.DeleteLPROutputByPanelId(3);
            DB.Instance.DeleteLPRServer(server);
            Assert.Single(DB.Instance.GetLPROutputByLPRCameraId(4));
            // With the server gone, the lookup returns an info object with ID 0.
            Assert.Equal(0, DB.Instance.GetLPRServer().ID);
            // Server 99's camera is the one left, so the deleted server's camera went with it.
            Assert.Equal(1, DB.Instance.LPRCamera.GetEntityCount());
        }
    }
}
