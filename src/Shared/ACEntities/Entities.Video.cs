using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    /// <summary>Kind of a camera, also the event source of a camera event. A ViTrax camera is the AC panel's camera.</summary>
    public enum eCameraType : byte
    {
        ViTrax = 1, Vitrax = ViTrax, AC = ViTrax,
        HikVision = 2, cmHikVision = HikVision,
        Dahua = 3, cmDahua = Dahua,
        TSeriesLR = 4, cmTSeriesLR = TSeriesLR,
    }

    /// <summary>What the engine is asked to do on a Dahua camera.</summary>
    public enum eDahuaCommand
    {
        StartRecording = 0,
        StopRecording = 1,
        StartMotion = 2,
        StopMotion = 3,
    }

    [Serializable]
    public class ViTraxServerInfo : BaseEntityInfo
    {
        public string tIPAddress = "";
        public int iPort;
        public string tUserName = "";
        public string tPassword = "";
        public bool bEnabled = true;
    }

    /// <summary>A camera of a ViTrax server, tied to a panel's channel (A or B) and optionally to a reader; may read plates (LPR).</summary>
    [Serializable]
    public class CameraViTraxInfo : BaseEntityInfo
    {
        public int ServerVitraxId;
        public string tCameraIdent = "";
        public int NetworkId;
        public int PanelId;
        public int IdReader;
        /// <summary>Operator who may see the camera; 0 = every operator.</summary>
        public int IdOperator;
        public bool bChanelB;
        public bool bRecordStatus;
        public bool bMotionSnapshot;
        public bool bLPREnabled;
        /// <summary>Seconds (with tenths) the gate output is opened for a recognised plate.</summary>
        public double dOpenGateDelay;
        /// <summary>LPR device kind; 2 = output device.</summary>
        public int Type;
        /// <summary>Where an LPR camera sends its result; 2 = panel.</summary>
        public int TransmitTo;

        /// <summary>Event source of the camera on its panel: its channel (1 = A, 2 = B).</summary>
        public byte GetEventSource()
        {
            return (byte)(bChanelB ? 2 : 1);
        }
    }

    /// <summary>How a client PC shows a camera.</summary>
    [Serializable]
    public class CameraOptionsInfo : BaseEntityInfo
    {
        public int IdCamera;
        public eCameraType eCameraType;
        public string tPCName = "";
        public bool bLiveVideo;
        public bool bPopupMotion;
    }

    /// <summary>
    /// A snapshot: the image file tSnapLocation (in the server's snapshot folder) of an event (IdEvent or IdHlxEvent).
    /// Snapshot carries the image to and from clients; the database keeps it in the file only.
    /// </summary>
    [Serializable]
    public class CameraSnapshotsInfo : BaseEntityInfo
    {
        public int IdEvent;
        public int IdHlxEvent;
        public int CameraId;
        public eCameraType eCameraType;
        public string tCompName = "";
        public string tSnapLocation = "";
        public DateTime dtSnapshot;
        public byte[] Snapshot;
    }

    [Serializable]
    public class HikVisionServerInfo : BaseEntityInfo
    {
        public string tIPAddress = "";
        public int iPort = 8000;
        public string tUserName = "";
        public string tPassword = "";
    }

    [Serializable]
    public class HikVisionCameraInfo : BaseEntityInfo
    {
        public int IdHikVisionServer;
        public int iChannel;
        public bool bEnabled;
        public byte wStatus;
        public bool bMotionDetector;
        public bool bMotionSnapshot;
    }

    [Serializable]
    public class DahuaServerInfo : BaseEntityInfo
    {
        public string tIPAddress = "";
        public int iPort = 37777;
        public string tUserName = "";
        public string tPassword = "";
    }

    [Serializable]
    public class DahuaCameraInfo : BaseEntityInfo
    {
        public int IdDahuaServer;
        public int iChannel;
        public bool IsMotionDetection;
        public bool SaveSnapshot;
    }

    /// <summary>The plate-recognition server and its cameras.</summary>
    [Serializable]
    public class LPRServerInfo : BaseEntityInfo
    {
        public string tIPAddress = "";
        public int iPort;
        public string MonitorPath = "";
        public string DataPlatePath = "";
        public LprCameraInfo[] Cameras = new LprCameraInfo[0];
    }

    [Serializable]
    public class LprCameraInfo : BaseEntityInfo
    {
        public int IdLPRServer;
        public string tCameraIdent = "";
    }

    /// <summary>A plate-reading camera used as an input of a panel (entry or exit).</summary>
    [Serializable]
    public class InOutLprInfo : BaseEntityInfo
    {
        public int IdPanel;
        public int IdCamera;
        public byte wInputSlot;
        public bool bEntry = true;
    }

    /// <summary>A panel output an LPR camera opens when it grants a plate.</summary>
    [Serializable]
    public class LPROutputInfo : BaseEntityInfo
    {
        public int LPRCameraId;
        public int PanelId;
        public int wOtputSlot;
    }

    [Serializable]
    public class VehicleInfo : BaseEntityInfo
    {
        public string VehiclePlateInfo = "";
        /// <summary>Vehicle access group, or VehicleAccessGroupInfo.Unlimited; 0 = none.</summary>
        public int AccessGroup;
        public int VehicleType;
        public string tManufactor = "";
        public string tModel = "";
        public string tColor = "";
        public int IdEmployee;

        /// <summary>A plate is 2 to 10 letters and digits, which spaces and dashes may separate.</summary>
        public static bool ValidatePlate(string plate)
        {
            if (string.IsNullOrEmpty(plate) || plate.Any(c => !char.IsLetterOrDigit(c) && c != ' ' && c != '-'))
            {
                return false;
            }
            int n = plate.Count(char.IsLetterOrDigit);
            return n >= 2 && n <= 10;
        }
    }

    [Serializable]
    public class VehicleTypeInfo : BaseEntityInfo
    {
    }

    /// <summary>A vehicle manufacturer, named by tDesc.</summary>
    [Serializable]
    public class VehicleManufactorInfo : BaseEntityInfo
    {
    }

    [Serializable]
    public class VehicleAccessGroupInfo : BaseEntityInfo
    {
        /// <summary>AccessGroup of a vehicle that passes every LPR camera at any time.</summary>
        public const int Unlimited = -1;
    }

    /// <summary>A vehicle access group may pass an LPR camera during a time zone.</summary>
    [Serializable]
    public class VehicleAccessGrpCameraTZInfo : BaseEntityInfo
    {
        public int IdVehicleAccessGroup;
        public int IdLPRCamera;
        public int IdTimeZone;
    }

    /// <summary>An interlink: a panel event (type, at a reader) that operates a camera and a panel output.</summary>
    [Serializable]
    public class InterlinkInfo : BaseEntityInfo
    {
        public bool bEnabled = true;
        public int IdPanel;
        public int IdReader;
        public int iEventType;
        public int IdCamera;
        public eCameraType eCameraType;
        public int IdOutputPanel;
        public int wOutputSlot;
    }
}
