/*
 * Declares the IACComm contracts for video and vehicles: ViTrax servers and cameras, per-camera
 * options and snapshots keyed by eCameraType, HikVision servers and cameras, interlinks, a
 * plate-recognition server, vehicles with their types, manufacturers and access groups, LPR panels
 * and outputs, and Dahua recorders and cameras. Most interfaces are typed CRUD sets. The Dahua and
 * LPR camera contracts instead expose generic members in which the caller picks the entity type.
 * Some members pass BaseEntityInfo, so callers must cast to the concrete camera type.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    public interface IViTraxServer : IACComm
    {
        ViTraxServerInfo[] GetTraxServers();
        ViTraxServerInfo GetTraxServerByID(int IdServer);
        /// <summary>
        /// Looks up a server by a string address rather than an id.
        /// </summary>
        ViTraxServerInfo GetTraxServerByIPAdress(String IPAdress);
        int InsertVitraxServer(ViTraxServerInfo VitraxServer);
        void UpdateVitraxServer(ViTraxServerInfo VitraxServer);
        void DeleteVitraxServer(int IdServer);
    }

    public interface ICameraViTrax : IACComm
    {
        /// <summary>
        /// Camera inserts return the stored object, whereas server inserts return an int.
        /// </summary>
        CameraViTraxInfo InsertCameraViTrax(CameraViTraxInfo CameraViTrax);
        void UpdateCameraViTrax(CameraViTraxInfo CameraViTrax);
        void DeleteCameraViTrax(int IdCamera);
        void DeleteCameraViTraxByPanel(int PanelNum);
        void DeleteCameraViTraxByVitraxServer(int ServerVitraxId);
        CameraViTraxInfo[] GetCameraViTraxs();
        CameraViTraxInfo[] GetFreeLPRCamerasForAccessGroup(int idGRP);
        bool HasCamerasVitrax();
        bool IfFreeCamerasExist();
        int GetCamerasLPRCount();
        CameraViTraxInfo[] GetCameraViTraxsByOperator(int operID);
        CameraViTraxInfo[] GetCameraViTraxsByOperatorRenewed(int operID);
        CameraViTraxInfo GetCameraViTraxById(int IdCamera);
        CameraViTraxInfo[] GetCameraViTraxByNetworkId(int IdNetwork);
        /// <summary>
        /// The channel is chosen by a bool, so this lookup can address only two channels per
        /// network id.
        /// </summary>
        CameraViTraxInfo GetCameraViTraxByNetworkIdAndChanel(int IdNetwork, bool bChanel);
        CameraViTraxInfo[] GetCameraViTraxByReaderId(int IdReader);
        CameraViTraxInfo[] GetCamerasLPR();
        CameraViTraxInfo[] GetCameraViTraxByPanelId(int PanelId);
        CameraViTraxInfo[] GetCameraViTraxByVitraxServerId(int IdServer);
        void SendRecordStatus(CameraViTraxInfo cam, bool stat, string compname);
    }

    public interface ICameraOptions : IACComm
    {
        CameraOptionsInfo[] GetCameraOptions();
        CameraOptionsInfo GetCameraOptionsById(int id);
        /// <summary>
        /// Options are keyed by camera id together with eCameraType. The same id under a different
        /// type refers to a different camera, and the same applies to the snapshot and delete
        /// members.
        /// </summary>
        CameraOptionsInfo[] GetCameraOptionsByCamera(int camid, eCameraType eCameraType);
        CameraOptionsInfo GetCameraOptionsByCameraAndPC(int camid, string pcname, eCameraType eCameraType);
        void DeleteCameraOptionsByCamera(int camid, eCameraType eCameraType);
        void DeleteCameraOptions(int camopid);
        void UpdateCameraOptions(CameraOptionsInfo info);
        int InsertCameraOptions(CameraOptionsInfo info);
        /// <summary>
        /// Returns the base type, so callers must cast to the concrete camera class for the given
        /// eCameraType.
        /// </summary>
        BaseEntityInfo GetCameraByTypeAndID(eCameraType eCameraType, int cameraId);
    }

    public interface ICameraSnapshots : IACComm
    {
        CameraSnapshotsInfo[] GetCameraSnapshots();
        CameraSnapshotsInfo[] GetCameraSnapshotsByCamera(int camid, eCameraType eCameraType);
        CameraSnapshotsInfo[] GetCameraSnapshotsByCameraAndDate(int camid, DateTime dfrom, DateTime dto, eCameraType eCameraType);
        CameraSnapshotsInfo GetCameraSnapshotsById(int id);
        CameraSnapshotsInfo[] GetCameraSnapshotsByEventId(int evntid);
        CameraSnapshotsInfo GetFirstCameraSnapshotByEventId(int evntid);
        CameraSnapshotsInfo GetCameraSnapshotsByEventIdAndPcName(int evntid, string pcname);
        void DeleteCameraSnapshots(int camopid);
        void InsertCameraSnapshots(CameraSnapshotsInfo info);
        /// <summary>
        /// Takes the image as raw bytes, the camera as BaseEntityInfo, a server timestamp and a
        /// computer name.
        /// </summary>
        void SaveSnapshot(byte[] arr, BaseEntityInfo camera, DateTime servtime, string compname);
    }

    public interface IHikVisionServer : IACComm
    {
        HikVisionServerInfo GetHikVisionServerById(int id);
        void DeleteHikVisionServer(int camopid);
        void UpdateHikVisionServer(HikVisionServerInfo info);
        bool IsAddressUnique(HikVisionServerInfo info);
        HikVisionServerInfo InsertHikVisionServer(HikVisionServerInfo info);
        HikVisionServerInfo[] GetHikVisionServers();
        int GetHikVisionServersCount();
        /// <summary>
        /// Both CanAdd members return an int rather than a bool.
        /// </summary>
        int CanAddHikVisionServers();
    }

    public interface IHikVisionCamera : IACComm
    {
        HikVisionCameraInfo[] GetHikVisionCameras();
        int GetHikVisionCamerasCount();
        HikVisionCameraInfo GetHikVisionCameraById(int id);
        bool HasHikVisionCameras();
        HikVisionCameraInfo[] GetHikVisionCameraByIdHikVisionServer(int IdHikVisionServer);
        void DeleteHikVisionCamera(int camopid);
        void UpdateHikVisionCamera(HikVisionCameraInfo info);
        int InsertHikVisionCamera(HikVisionCameraInfo info);
        /// <summary>
        /// The global:: prefix resolves the command enum from the root namespace. This avoids a
        /// clash with any like-named type nearer to this namespace.
        /// </summary>
        void DoHikVisionCommand(HikVisionCameraInfo info, global::Brarenix.Musketeer.Server.eHikVisionCommand cmd, TimeSpan dur);
        EventPanelInfo InsertEventHikVisionRecording(EventPanelInfo info);
        int CanAddHikVisionCameras();
    }

    public interface IInterlink : IACComm
    {
        InterlinkInfo[] GetInterlinks();
        InterlinkInfo GetInterlinkById(int id);
        void DeleteInterlink(int camopid);
        void UpdateInterlink(InterlinkInfo info);
        int InsertInterlink(InterlinkInfo info);
    }

    public interface ILprServer : IACComm
    {
        /// <summary>
        /// The LPR server is read without an id, while insert, update and delete work per record.
        /// </summary>
        LPRServerInfo GetLPRServer();
        int InsertLPRServer(LPRServerInfo info);
        void UpdateLPRServer(LPRServerInfo info);
        void DeleteLPRServer(int id);
    }

    public interface IVehicle : IACComm
    {
        int GetVehiclesByVehicleAccessGroup(int id);
        int GetFreeIDSecond();
        VehicleInfo[] GetVehicles();
        VehicleInfo GetVehicleById(int vehicle);
        VehicleInfo GetVehicleByPlateNumber(string plate);
        VehicleInfo[] GetVehicleByType(int vehicleType);
        int InsertVehicle(VehicleInfo info);
        void UpdateVehicle(VehicleInfo info);
        void DeleteVehicle(int id);
    }

    public interface IVehicleManufactor : IACComm
    {
        string[] GetManufactorsName();
        /// <summary>
        /// Manufacturers are keyed by name: lookup and delete take a string, and the name list
        /// returns strings only.
        /// </summary>
        VehicleManufactorInfo GetManufactorByName(string pName);
        void InsertMaufactor(VehicleManufactorInfo pManufactor);
        void DeleteManufactor(string pName);
        void UpdateManufactor(VehicleManufactorInfo pManufactor);
    }

    public interface IVehicleType : IACComm
    {
        VehicleTypeInfo[] GetVehicleType();
        VehicleTypeInfo GetVehicleTypeById(int id);
        int InsertVehicleType(VehicleTypeInfo info);
        void UpdateVehicleType(VehicleTypeInfo info);
        void DeleteVehicleType(int id);
    }

    public interface IVehicleAccessGroup : IACComm
    {
        VehicleAccessGroupInfo[] GetVehicleAccessGroup();
        VehicleAccessGroupInfo GetVehicleAccessGroupById(int IdAccGrp);
        int InsertVehicleAccessGroup(VehicleAccessGroupInfo wAccGrp);
        void UpdateVehicleAccessGroup(VehicleAccessGroupInfo wAccGrp);
        void DeleteVehicleAccessGroup(int wAccGrpID);
    }

    public interface IVehicleAccessGrpCameraTZ : IACComm
    {
        VehicleAccessGrpCameraTZInfo[] GetVehicleAccessGrpCameraTZ();
        VehicleAccessGrpCameraTZInfo[] GetCameraTZByAcc(int IdAccGrp);
        VehicleAccessGrpCameraTZInfo[] GetCameraTZByAccTZ(int IdAccGrp, int IdTZ);
        VehicleAccessGrpCameraTZInfo[] GetAccCameraNotNeverByAccTZ(int IdAccGrp);
        VehicleAccessGrpCameraTZInfo[] GetCameraTZByAllParam(int IdAccGrp, int IdTZ, int IdCamera);
        VehicleAccessGrpCameraTZInfo[] GetCameraTZByID(int ID);
        int InsertVehicleAccessGrpCameraTZ(VehicleAccessGrpCameraTZInfo wVehicleAccessGrpCameraTZ);
        VehicleAccessGrpCameraTZInfo[] InsertMassVehicleAccessGrpCameraTZ(VehicleAccessGrpCameraTZInfo[] artz);
        void UpdateVehicleAccessGrpCameraTZ(VehicleAccessGrpCameraTZInfo wAccGrp);
        void DeleteVehicleAccessGrpCameraTZ(int id);
        /// <summary>
        /// Delete is overloaded to take either an id or the whole record.
        /// </summary>
        void DeleteVehicleAccessGrpCameraTZ(VehicleAccessGrpCameraTZInfo wVehicleAccessGrpCameraTZ);
    }

    public interface IInputLprPanel : IACComm
    {
        InOutLprInfo[] GetLprPanels();
        int InsertLprPanel(InOutLprInfo info);
        void UpdateLprPanel(InOutLprInfo info);
        void DeleteLprPanel(int id);
    }

    public interface ILPROutput : IACComm
    {
        LPROutputInfo[] GetLPROutputByLPRCameraId(int LPRCameraId);
        void InsertLPROutput(LPROutputInfo[] LPROutput);
        void DeleteLPROutputByPanelId(int outnum);
        void DeleteLPROutputbyCameraId(int outnum);
    }

    /// <summary>Dahua recorders as RemotingServer hands them to clients (DB.DahuaServer, the data layer's DaServerDB): the table's generic members.</summary>
    public interface IDahuaServer : IACComm
    {
        /// <summary>
        /// The caller chooses TInfo. The new() constraint lets the implementation construct it, and
        /// BaseEntityInfo is the only base required. The Dahua camera and LPR camera contracts
        /// repeat the same four members without a shared interface, so a change to one does not
        /// carry over to the others.
        /// </summary>
        TInfo[] GetEntitys<TInfo>() where TInfo : BaseEntityInfo, new();
        TInfo GetEntityById<TInfo>(int id) where TInfo : BaseEntityInfo, new();
        int GetEntityCount();
        int GetFreeID();
    }

    /// <summary>
    /// Dahua cameras as RemotingServer hands them to clients (DB.DahuaCamera, the data layer's DaCameraDB): the table's generic
    /// members, and the commands and recordings that the engine, subscribed to DaCameraDB's events, carries out.
    /// </summary>
    public interface IDahuaCamera : IACComm
    {
        TInfo[] GetEntitys<TInfo>() where TInfo : BaseEntityInfo, new();
        TInfo GetEntityById<TInfo>(int id) where TInfo : BaseEntityInfo, new();
        int GetEntityCount();
        int GetFreeID();
        /// <summary>
        /// The command and its TimeSpan duration travel with the whole camera object.
        /// </summary>
        void DoDahuaCommand(DahuaCameraInfo info, eDahuaCommand command, TimeSpan duration);
        /// <summary>
        /// Takes the triggering record as BaseEntityInfo, so any entity type compiles.
        /// </summary>
        void RaiseDahuaRecording(BaseEntityInfo evnt);
    }

    /// <summary>Cameras of the plate-recognition server as RemotingServer hands them out (DB.LPRCamera, the data layer's LprCameraDB).</summary>
    public interface ILprCamera : IACComm
    {
        TInfo[] GetEntitys<TInfo>() where TInfo : BaseEntityInfo, new();
        TInfo GetEntityById<TInfo>(int id) where TInfo : BaseEntityInfo, new();
        int GetEntityCount();
        int GetFreeID();
    }
}
