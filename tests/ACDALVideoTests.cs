using System;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    [Collection("database")]
    public class ACDALVideoTests
    {
        [Fact]
        public void ViTraxCamerasAreFoundByTheirPanelReaderOperatorAndServerAndGoWithTheirLinks()
        {
            using (new TestDatabase())
            {
                int server = ViTraxServerDB.Instance.InsertVitraxServer(new ViTraxServerInfo { tIPAddress = "10.0.0.5" });
                CameraViTraxDB cams = CameraViTraxDB.Instance;
                int a = cams.InsertCameraViTrax(new CameraViTraxInfo { ServerVitraxId = server, NetworkId = 1, PanelId = 2, IdReader = 3, bLPREnabled = true }).ID;
                int b = cams.InsertCameraViTrax(new CameraViTraxInfo { ServerVitraxId = server, NetworkId = 1, PanelId = 2, bChanelB = true, IdOperator = 7 }).ID;
                int c = cams.InsertCameraViTrax(new CameraViTraxInfo { ServerVitraxId = 99, IdOperator = 8, bLPREnabled = true }).ID;
                VehicleAccessGrpCameraTZDB.Instance.InsertVehicleAccessGrpCameraTZ(new VehicleAccessGrpCameraTZInfo { IdVehicleAccessGroup = 1, IdLPRCamera = a, IdTimeZone = 2 });
                LPROutputDB.Instance.InsertLPROutput(new[] { new LPROutputInfo { LPRCameraId = a, PanelId = 2, wOtputSlot = 1 } });
                CameraOptionsDB.Instance.InsertCameraOptions(new CameraOptionsInfo { IdCamera = a, eCameraType = eCameraType.ViTrax, tPCName = "PC1" });

                Assert.Equal(server, ViTraxServerDB.Instance.GetViTraxServerByIPAdress(" 10.0.0.5 ").ID);
                Assert.Equal(b, cams.GetCameraViTraxByNetworkIdAndChanel(1, true).ID);
                Assert.Equal(new[] { a }, cams.GetCameraViTraxByReaderId(3).Select(i => i.ID));
                Assert.Equal(new[] { a, b }, cams.GetCameraViTraxsByOperator(7).Select(i => i.ID));
                Assert.Equal(new[] { a, c }, cams.GetCameraViTraxsByOperator(8).Select(i => i.ID));
                Assert.Equal(new[] { a }, cams.GetCameraViTraxsByOperatorRenewed(8).Select(i => i.ID));
                Assert.Equal(2, cams.GetCamerasLPRCount());
                Assert.Equal(new[] { c }, cams.GetFreeLPRCamerasForAccessGroup(1).Select(i => i.ID));
                Assert.True(cams.IfFreeCamerasExist());

                cams.DeleteCameraViTraxByPanel(2);
                Assert.Equal(new[] { c }, cams.GetCameraViTraxs().Select(i => i.ID));
                Assert.Equal(0, TaVideoSql.Main.Int("SELECT (SELECT COUNT(*) FROM VehicleAccessGrpCameraTZ) + (SELECT COUNT(*) FROM LPROutput) + (SELECT COUNT(*) FROM CameraOptions)"));
            }
        }

        [Fact]
        public void CameraOptionsAreOneSetPerCameraAndPC()
        {
            using (new TestDatabase())
            {
                CameraOptionsDB options = CameraOptionsDB.Instance;
                int id = options.InsertCameraOptions(new CameraOptionsInfo { IdCamera = 1, eCameraType = eCameraType.HikVision, tPCName = "PC1" });
                Assert.Equal(id, options.InsertCameraOptions(new CameraOptionsInfo { IdCamera = 1, eCameraType = eCameraType.HikVision, tPCName = "pc1", bLiveVideo = true }));
                options.InsertCameraOptions(new CameraOptionsInfo { IdCamera = 1, eCameraType = eCameraType.HikVision, tPCName = "PC2" });
                options.InsertCameraOptions(new CameraOptionsInfo { IdCamera = 1, eCameraType = eCameraType.Dahua, tPCName = "PC1" });

                Assert.True(options.GetCameraOptionsByCameraAndPC(1, "Pc1", eCameraType.HikVision).bLiveVideo);
                Assert.Equal(2, options.GetCameraOptionsByCamera(1, eCameraType.HikVision).Length);

                options.DeleteCameraOptionsByCamera(1, eCameraType.HikVision);
                Assert.Equal(new[] { eCameraType.Dahua.ToString() }, options.GetCameraOptions().Select(o => o.eCameraType.ToString()));
            }
        }

        [Fact]
        public void SnapshotsAreStoredInTheSnapshotFolderAndListedPerEvent()
        {
            using (var db = new TestDatabase())
            {
                string folder = Path.Combine(db.Folder, "Snapshots");
                CameraSnapshotsDB snapshots = CameraSnapshotsDB.Instance;
                var taken = new DateTime(2024, 1, 1, 8, 0, 0);
                snapshots.InsertCameraSnapshots(new CameraSnapshotsInfo { IdEvent = 5, CameraId = 1, eCameraType = eCameraType.HikVision, tCompName = "PC1",
                                                                           tSnapLocation = Path.Combine(folder, "snp1.jpg"), Snapshot = new byte[] { 1, 2 }, dtSnapshot = taken });
                File.WriteAllBytes(Path.Combine(folder, "snp2.jpg"), new byte[] { 3 });
                snapshots.InsertCameraSnapshots(new CameraSnapshotsInfo { IdEvent = 5, CameraId = 2, eCameraType = eCameraType.HikVision, tCompName = "PC2",
                                                                           tSnapLocation = Path.Combine(folder, "snp2.jpg"), dtSnapshot = taken.AddMinutes(1) });
                snapshots.InsertCameraSnapshots(new CameraSnapshotsInfo { IdEvent = 6, CameraId = 1, eCameraType = eCameraType.HikVision,
                                                                           tSnapLocation = Path.Combine(folder, "snp3.jpg"), Snapshot = new byte[] { 4 } });

                Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(folder, "snp1.jpg")));
                Assert.Equal(0, TaVideoSql.Main.Int("SELECT COUNT(*) FROM CameraSnapshots WHERE Snapshot IS NOT NULL"));
                Assert.Equal(new[] { "1 2", "3" }, snapshots.GetCameraSnapshotsByEventId(5).Select(s => string.Join(" ", s.Snapshot)));
                Assert.Equal("PC1", snapshots.GetFirstCameraSnapshotByEventId(5).tCompName);
                Assert.Equal(new byte[] { 3 }, snapshots.GetCameraSnapshotsByEventIdAndPcName(5, "pc2").Snapshot);
                Assert.Equal(new[] { 5 }, snapshots.GetCameraSnapshotsByCameraAndDate(1, taken, taken.AddHours(1), eCameraType.HikVision).Select(s => s.IdEvent));
                Assert.Equal(2, snapshots.GetCameraSnapshotsByCamera(1, eCameraType.HikVision).Length);

                CameraSnapshotsInfo first = snapshots.GetFirstCameraSnapshotByEventId(5);
                snapshots.DeleteCameraSnapshots(first.ID);
                Assert.False(File.Exists(first.tSnapLocation));
                Assert.Equal(0, snapshots.GetCameraSnapshotsById(first.ID).ID);
            }
        }

        [Fact]
        public void HikVisionCamerasAreCountedPerServerOnChannelsOfTheirOwn()
        {
            using (new TestDatabase())
            {
                HikVisionServerDB servers = HikVisionServerDB.Instance;
                HikVisionCameraDB cameras = HikVisionCameraDB.Instance;
                HikVisionServerInfo a = servers.InsertHikVisionServer(new HikVisionServerInfo { tIPAddress = "10.0.0.1" });
                HikVisionServerInfo b = servers.InsertHikVisionServer(new HikVisionServerInfo { tIPAddress = "10.0.0.2" });
                cameras.InsertHikVisionCamera(new HikVisionCameraInfo { IdHikVisionServer = a.ID, iChannel = 1 });
                int a2 = cameras.InsertHikVisionCamera(new HikVisionCameraInfo { IdHikVisionServer = a.ID, iChannel = 2 });
                cameras.InsertHikVisionCamera(new HikVisionCameraInfo { IdHikVisionServer = b.ID, iChannel = 1 });
                CameraOptionsDB.Instance.InsertCameraOptions(new CameraOptionsInfo { IdCamera = a2, eCameraType = eCameraType.HikVision });

                Assert.True(servers.IsAddressUnique(a));
                Assert.Throws<ArgumentException>(() => servers.InsertHikVisionServer(new HikVisionServerInfo { tIPAddress = "10.0.0.1 " }));
                Assert.Throws<ArgumentException>(() => cameras.InsertHikVisionCamera(new HikVisionCameraInfo { IdHikVisionServer = b.ID, iChannel = 1 }));
                Assert.Throws<ArgumentException>(() => cameras.InsertHikVisionCamera(new HikVisionCameraInfo { IdHikVisionServer = 99, iChannel = 1 }));
                Assert.Equal(2, servers.GetHikVisionServersCount());
                Assert.Equal(3, cameras.GetHikVisionCamerasCount());
                Assert.Equal(new[] { 1, 2 }, cameras.GetHikVisionCameraByIdHikVisionServer(a.ID).Select(c => c.iChannel));

                servers.DeleteHikVisionServer(a.ID);
                Assert.Equal(1, servers.GetHikVisionServersCount());
                Assert.Equal(1, cameras.GetHikVisionCamerasCount());
                Assert.Equal(0, CameraOptionsDB.Instance.GetEntityCount());

                TaVideoSql.Main.Run("INSERT INTO DaServer (ID, tDesc) VALUES (1, 'nvr'); INSERT INTO DaCamera (ID, tDesc, IdDahuaServer, iChannel, IsMotionDetection) " +
                                 "VALUES (1, 'd1', 1, 1, 1), (2, 'd2', 1, 2, 0)");
                Assert.Equal(1, DaServerDB.Instance.GetEntityCount());
                Assert.Equal(2, DaCameraDB.Instance.GetEntityCount());
                Assert.True(DaCameraDB.Instance.GetEntityById<DahuaCameraInfo>(1).IsMotionDetection);
            }
        }

        [Fact]
        public void PlateFindsTheVehicleAndItsGroupsTimeZoneAtTheCamera()
        {
            using (new TestDatabase())
            {
                int group = VehicleAccessGroupDB.Instance.InsertVehicleAccessGroup(new VehicleAccessGroupInfo { tDesc = "Staff" });
                VehicleDB.Instance.InsertVehicle(new VehicleInfo { VehiclePlateInfo = "12-345-67", AccessGroup = group });
                VehicleDB.Instance.InsertVehicle(new VehicleInfo { VehiclePlateInfo = "ab 123", AccessGroup = VehicleAccessGroupInfo.Unlimited });
                VehicleAccessGrpCameraTZDB.Instance.InsertMassVehicleAccessGrpCameraTZ(new[]
                {
                    new VehicleAccessGrpCameraTZInfo { IdVehicleAccessGroup = group, IdLPRCamera = 4, IdTimeZone = 5 },
                    new VehicleAccessGrpCameraTZInfo { IdVehicleAccessGroup = group, IdLPRCamera = 6, IdTimeZone = 1 },
                    new VehicleAccessGrpCameraTZInfo { IdVehicleAccessGroup = group, IdLPRCamera = 4, IdTimeZone = 5 },
                });

                VehicleInfo car = VehicleDB.Instance.GetVehicleByPlateNumber("1234567");
                Assert.Equal(new[] { 5 }, VehicleAccessGrpCameraTZDB.Instance.GetCameraTZByAllParam(car.AccessGroup, 0, 4).Select(t => t.IdTimeZone));
                Assert.Empty(VehicleAccessGrpCameraTZDB.Instance.GetCameraTZByAllParam(car.AccessGroup, 0, 9));
                Assert.Equal(new[] { 4 }, VehicleAccessGrpCameraTZDB.Instance.GetAccCameraNotNeverByAccTZ(group).Select(t => t.IdLPRCamera));
                Assert.Equal(2, VehicleAccessGrpCameraTZDB.Instance.GetCameraTZByAcc(group).Length);
                Assert.Equal(VehicleAccessGroupInfo.Unlimited, VehicleDB.Instance.GetVehicleByPlateNumber("AB-123").AccessGroup);
                Assert.Null(VehicleDB.Instance.GetVehicleByPlateNumber("999"));
                Assert.False(VehicleInfo.ValidatePlate("12*34"));
                Assert.Throws<ArgumentException>(() => VehicleDB.Instance.InsertVehicle(new VehicleInfo { VehiclePlateInfo = "1" }));
                Assert.Throws<ArgumentException>(() => VehicleDB.Instance.InsertVehicle(new VehicleInfo { VehiclePlateInfo = "12 345 67" }));
            }
        }

        [Fact]
        public void DeletedGroupsAndTypesLeaveTheirVehiclesWithoutAndManufacturerNamesAreUnique()
        {
            using (new TestDatabase())
            {
                int group = VehicleAccessGroupDB.Instance.InsertVehicleAccessGroup(new VehicleAccessGroupInfo());
                int type = VehiclTypeDB.Instance.InsertVehicleType(new VehicleTypeInfo { tDesc = "Van" });
                VehicleDB.Instance.InsertVehicle(new VehicleInfo { VehiclePlateInfo = "AA11", AccessGroup = group, VehicleType = type });
                VehicleDB.Instance.InsertVehicle(new VehicleInfo { ID = 3, VehiclePlateInfo = "BB22", AccessGroup = group });
                VehicleAccessGrpCameraTZDB.Instance.InsertVehicleAccessGrpCameraTZ(new VehicleAccessGrpCameraTZInfo { IdVehicleAccessGroup = group, IdLPRCamera = 4, IdTimeZone = 2 });
                VehicleManufatorDB.Instance.InsertMaufactor(new VehicleManufactorInfo { tDesc = "Volvo" });
                VehicleManufatorDB.Instance.InsertMaufactor(new VehicleManufactorInfo { tDesc = "Audi" });

                Assert.Equal(2, VehicleDB.Instance.GetVehiclesByVehicleAccessGroup(group));
                Assert.Equal(4, VehicleDB.Instance.GetFreeIDSecond());
                Assert.Equal(new[] { "Audi", "Volvo" }, VehicleManufatorDB.Instance.GetManufactorsName());
                Assert.Throws<ArgumentException>(() => VehicleManufatorDB.Instance.InsertMaufactor(new VehicleManufactorInfo { tDesc = "volvo " }));

                VehicleManufatorDB.Instance.DeleteManufactor("VOLVO");
                VehiclTypeDB.Instance.DeleteVehicleType(type);
                VehicleAccessGroupDB.Instance.DeleteVehicleAccessGroup(group);
                Assert.Null(VehicleManufatorDB.Instance.GetManufactorByName("Volvo"));
                Assert.All(VehicleDB.Instance.GetVehicles(), v => Assert.Equal(0, v.AccessGroup + v.VehicleType));
                Assert.Empty(VehicleAccessGrpCameraTZDB.Instance.GetVehicleAccessGrpCameraTZ());
            }
        }

        [Fact]
        public void LprServerComesWithItsCamerasAndCamerasOpenEachOutputOnce()
        {
            using (new TestDatabase())
            {
                int server = LprServerDB.Instance.InsertLPRServer(new LPRServerInfo { MonitorPath = "/lpr" });
                TaVideoSql.Main.Run("INSERT INTO LprCamera (IdLPRServer, tCameraIdent) VALUES (@p0, 'gate'), (99, 'other')", server);
                LPROutputDB.Instance.InsertLPROutput(new[]
                {
                    new LPROutputInfo { LPRCameraId = 4, PanelId = 1, wOtputSlot = 2 }, new LPROutputInfo { LPRCameraId = 4, PanelId = 1, wOtputSlot = 2 },
                    new LPROutputInfo { LPRCameraId = 4, PanelId = 3, wOtputSlot = 1 }, new LPROutputInfo { LPRCameraId = 5, PanelId = 3, wOtputSlot = 1 },
                });
                int input = InputLprDB.Instance.InsertLprPanel(new InOutLprInfo { IdPanel = 1, IdCamera = 4, wInputSlot = 3 });
                int link = InterlinkDB.Instance.InsertInterlink(new InterlinkInfo { IdPanel = 1, iEventType = 7, IdCamera = 4, eCameraType = eCameraType.ViTrax });

                LPRServerInfo lpr = LprServerDB.Instance.GetLPRServer();
                Assert.Equal("/lpr gate", lpr.MonitorPath + " " + string.Join(" ", lpr.Cameras.Select(c => c.tCameraIdent)));
                Assert.Equal(new[] { "1 2", "3 1" }, LPROutputDB.Instance.GetLPROutputByLPRCameraId(4).Select(o => o.PanelId + " " + o.wOtputSlot));
                Assert.Equal(3, InputLprDB.Instance.GetLprPanels().Single(i => i.ID == input).wInputSlot);
                Assert.Equal(7, InterlinkDB.Instance.GetInterlinkById(link).iEventType);

                LPROutputDB.Instance.DeleteLPROutputByPanelId(3);
                LprServerDB.Instance.DeleteLPRServer(server);
                Assert.Single(LPROutputDB.Instance.GetLPROutputByLPRCameraId(4));
                Assert.Equal(0, LprServerDB.Instance.GetLPRServer().ID);
                Assert.Equal(1, LprCameraDB.Instance.GetEntityCount());
            }
        }
    }
}
