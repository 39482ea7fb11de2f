using System;
using System.Linq;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    // Events, system messages, reports and alarms.

    /// <summary>
    /// An event: read from a panel (types 17-207 as the panel sends them), or raised by the server and its cameras
    /// (types 1-16). Stored in table Event; the nested entities are filled by the engine and are no columns.
    /// </summary>
    [Serializable]
    public class EventPanelInfo : BaseEntityInfo
    {
        /// <summary>Date of an event, or of a panel's last event, that is not known.</summary>
        public static readonly DateTime UNKNOWN_DATE = new DateTime(1900, 1, 1);

        /// <summary>Event types of the access events (granted, denied, car park entries, plate reader decisions).</summary>
        public static readonly int[] AccessTypes =
        {
            (int)eEventCategory.Access_Granted, (int)eEventCategory.Access_Granted_for_RT_PIN, (int)eEventCategory.Access_Granted_AndDisableAlarm,
            (int)eEventCategory.Access_Denied, (int)eEventCategory.Access_Denied_Card, (int)eEventCategory.Access_Denied_RT_Pin,
            (int)eEventCategory.Access_Denied_Disabled_User, (int)eEventCategory.Intern_allarm_removed,
            (int)eEventCategory.Upload_Car_ALPR, (int)eEventCategory.Upload_Car_SensorEntryCarPark, (int)eEventCategory.Upload_Car_SensorEntry,
            (int)EventType.evVehicleGrantedAccessNory, (int)EventType.evVehicleDeniedAccess,
        };

        /// <summary>Event types of the granted accesses (who is in, attendance, roll call).</summary>
        public static readonly int[] GrantedTypes =
        {
            (int)eEventCategory.Access_Granted, (int)eEventCategory.Access_Granted_for_RT_PIN, (int)eEventCategory.Access_Granted_AndDisableAlarm,
        };

        /// <summary>Event types of the denied accesses.</summary>
        public static readonly int[] DeniedTypes =
        {
            (int)eEventCategory.Access_Denied, (int)eEventCategory.Access_Denied_Card, (int)eEventCategory.Access_Denied_RT_Pin,
            (int)eEventCategory.Access_Denied_Disabled_User,
        };

        /// <summary>Event types that are alarms an operator acknowledges.</summary>
        public static readonly int[] AlarmTypes =
        {
            (int)eEventCategory.AlarmEntry, (int)eEventCategory.Relay_In_Alarm, (int)eEventType.sEventTypeAlarm,
        };

        /// <summary>Event types of the cameras (recording, motion, snapshots, camera alarms).</summary>
        public static readonly int[] CameraTypes =
        {
            (int)EventType.evRecordingStarted, (int)EventType.evRecordingStopped, (int)EventType.evManualSnapshot,
            (int)EventType.evMotionDetected, (int)EventType.evMotionDetectionStopped, (int)EventType.evSnapshot,
            (int)EventType.evCameraAlarm,
        };

        public int iEventType;
        public int iEventSubType;
        public int iEventSource;
        public int iEventNum;
        public int IdPanel;
        public int IdNetwork;
        public int IdReader;
        public int IdEmpNum;
        public int IdEmpSlot;
        public int IdCardSlot;
        public int CameraId;
        public DateTime dtEventUpload;
        public DateTime dtEventReal;
        public string tFullName = "";
        public ulong iCardCode;
        public int iSiteCode;
        public byte wCarParkingSubGroup;
        public int cColor;
        /// <summary>The panel link (LinksPanel) that raised this alarm.</summary>
        public int IdLink;
        /// <summary>Acknowledgement of an alarm or anti-passback event: by whom, when, with what remark.</summary>
        public bool bHandled;
        public DateTime dtHandled;
        public int IdOperator;
        public string tOperator = "";
        public string tHandleDesc = "";

        public ReaderInfo ReaderInfo;
        public DoorInfo Door;
        public DoorWarningInfo[] DoorWarnings;
        public LinksPanelInfo LinksInfo;
        public CameraSnapshotsInfo CameraSnapshot;

        public bool IsAccessEvent()
        {
            return AccessTypes.Contains(iEventType);
        }

        public bool IsAlarmEvent()
        {
            return AlarmTypes.Contains(iEventType);
        }

        /// <summary>An anti-passback denial.</summary>
        public bool IsAntipassEvent()
        {
            return DeniedTypes.Contains(iEventType) && iEventSubType == (int)eEventDetailsAccessDenied.Noacc_Antipas;
        }

        /// <summary>An event of a camera, stored at once (not through the event buffer) so that a snapshot can name it.</summary>
        public bool IsCameraOutputEvent()
        {
            return CameraId > 0 || CameraTypes.Contains(iEventType);
        }

        /// <summary>Names the credential when no user name is known.</summary>
        public void FillFullName()
        {
            if (string.IsNullOrEmpty(tFullName))
            {
                tFullName = iCardCode != 0 || iSiteCode != 0 ? iSiteCode + ", " + iCardCode : "";
            }
        }

        /// <summary>Input slot named by the source byte of an input event.</summary>
        public static int InputSlotByEventSource(byte src)
        {
            return src & 0x1F;
        }

        /// <summary>Output slot named by the source byte of an output event.</summary>
        public static int OutputSlotByEventSource(byte src)
        {
            return src & 0x1F;
        }
    }

    /// <summary>An alarm as the operators see it: the event with the link that raised it, for a PC.</summary>
    [Serializable]
    public class AlarmInfo : BaseEntityInfo
    {
        public EventPanelInfo EventInfo;
        public string tPCName = "";
    }

    /// <summary>Event types a PC hides for one panel (table EventFilter).</summary>
    [Serializable]
    public class EventFilterInfo : BaseEntityInfo
    {
        public int IdPanel;
        public string tPCName = "";
        public int iEventType;
    }

    /// <summary>A system message (table Messages): what was done, by whom, where, with what result.</summary>
    [Serializable]
    public class MessageInfo : BaseEntityInfo
    {
        public enum eMessageTypes
        {
            SystemMessage = 0,
            EventMessage = 1,
            DownloadMessage = 2,
            FormMessage = 3,
        }

        public eMessageTypes eMessageType;
        public DateTime dtDate;
        public bool bSuccess = true;
        public string tAction = "";
        public string tActionEng = "";
        public string tEntity = "";
        public string tEntityEng = "";
        public string tDescEng = "";
        public int IdPanel;
        public string tOperator = "";
        public int IdOperator;
        public string tLocation = "";
        public string tDetails = "";
        public string tDetailsEng = "";

        public MessageInfo() { }

        public MessageInfo(string action, string actionEng, string entity, string entityEng, string desc, string descEng, int pnl,
                           string op, int idop, string location)
        {
            eMessageType = eMessageTypes.SystemMessage;
            dtDate = DateTime.Now;
            tAction = action; tActionEng = actionEng; tEntity = entity; tEntityEng = entityEng; tDesc = desc; tDescEng = descEng;
            IdPanel = pnl; tOperator = op; IdOperator = idop; tLocation = location;
        }

        public MessageInfo(string action, string actionEng, int pnl, bool success, string details, string detailsEng, string op, string location)
        {
            eMessageType = eMessageTypes.SystemMessage;
            dtDate = DateTime.Now;
            tAction = action; tActionEng = actionEng; IdPanel = pnl; bSuccess = success; tDetails = details; tDetailsEng = detailsEng;
            tOperator = op; tLocation = location;
        }

        public MessageInfo(string action, string actionEng, byte type, bool success, string details, string entity, string desc, string op)
        {
            eMessageType = (eMessageTypes)type;
            dtDate = DateTime.Now;
            tAction = action; tActionEng = actionEng; bSuccess = success; tDetails = details; tDetailsEng = details; tEntity = entity;
            tEntityEng = entity; tDesc = desc; tOperator = op;
        }
    }

    /// <summary>
    /// A row of a report, computed from the events, messages and configuration (each report fills the fields it
    /// has); also a saved report row of table Report.
    /// </summary>
    [Serializable]
    public class ReportInfo : BaseEntityInfo
    {
        public DateTime dtDate;
        public DateTime dtFirst;
        public DateTime dtLast;
        public TimeSpan tsTotal;
        public int iCount;
        public int IdEmpNum;
        public string tFullName = "";
        public string tDepartment = "";
        public string tAccessGroup = "";
        public DateTime dtStartDate;
        public DateTime dtStopDate;
        public int IdReader;
        public string tReader = "";
        public int IdPanel;
        public string tPanel = "";
        public int IdArea;
        public string tArea = "";
        public bool bExit;
        public int iEventType;
        public int iEventSubType;
        public ulong iCardCode;
        public int iSiteCode;
        public int IdOperator;
        public string tOperator = "";
        public string tAction = "";
        public string tDetails = "";
        public int IdTimezone;
        public string tTimezone = "";
    }

    /// <summary>A report the operators defined (table ReportObject), with its automatic schedule if it has one.</summary>
    [Serializable]
    public class ReportObject : BaseEntityInfo
    {
        public Guid IdReport;
        public string tPath = "";
        public string tComp = "";
        public string tReportType = "";
        public string tObj = "";
        public int iType;
        public int iReportNumber;
        public ReportAutoInfo ReportAuto;
    }

    /// <summary>When a defined report runs by itself (table ReportAuto): from dtStart every iInterval periods.</summary>
    [Serializable]
    public class ReportAutoInfo : BaseEntityInfo
    {
        public Guid IdReport;
        public bool bEnabled = true;
        public eReportAutoPeriod ePeriod;
        public int iInterval = 1;
        public DateTime dtStart;
        public DateTime dtNextTime;
        public string tEmail = "";
        public string tExportPath = "";
    }

    public enum eReportAutoPeriod
    {
        Once = 0,
        Hourly = 1,
        Daily = 2,
        Weekly = 3,
        Monthly = 4,
    }

    /// <summary>A start of the server (table LogonServer) and the last time it was seen alive.</summary>
    [Serializable]
    public class LogonServerInfo : BaseEntityInfo
    {
        public DateTime LogonTime;
        public DateTime LastInLiveTime;
    }

    /// <summary>Event types of the panels (17-207) as the server stores them.</summary>
    public enum eEventCategory
    {
        Access_Granted = 17,
        Access_Granted_for_RT_PIN = 18,
        Access_Granted_AndDisableAlarm = 19,
        Access_Denied = 20,
        Access_Denied_Card = 21,
        Access_Denied_RT_Pin = 22,
        Access_Denied_Disabled_User = 23,
        Intern_allarm_removed = 24,
        Local_Open = 32,
        Exit_Open = 33,
        Remote_Open = 34,
        Open_Door_with_Emergency_Button = 35,
        Open_Door_with_Remote_Button = 36,
        Relay_In_Alarm = 40,
        Input_Fault = 48,
        Input_Restore = 49,
        Input_Masked = 50,
        Relay_Low = 56,
        Relay_High = 57,
        AlarmEntry = 64,
        Upload_Car_ALPR = 80,
        Upload_Car_SensorEntryCarPark = 81,
        Upload_Car_SensorEntry = 82,
        Car_Entry_With_Group = 83,
        Car_Exit_With_Group = 84,
    }

    /// <summary>Sub-types of the granted accesses and of the input events.</summary>
    public enum eEventSubType
    {
        Access_Granted_Entry = 1,
        Access_Granted_Exit = 2,
        Access_Granted_ArmedReader_Open = 3,
        Access_Granted_With_In_Time_Table = 4,
        Input_Fault = 5,
        Input_Restore = 6,
        Input_Alarm = 7,
        Access_GrantedByPC_1 = 8,
        Access_GrantedByPC_2 = 9,
        Access_Granted_Without_User = 10,
    }

    public enum eEventDetailsAccessGranted
    {
        UnlimitedAccessControl = 11,
    }

    /// <summary>Sub-types of the denied accesses; from 128 on a car park denial, the group being the sub-type less 128.</summary>
    public enum eEventDetailsAccessDenied
    {
        Unknown = 0,
        Noaccx_Level = 1,
        Noacc_Timezone = 2,
        Noacc_Antipas = 3,
        Noacc_Holiday = 4,
        ID_Denial = 5,
        NoCardEntry = 6,
        NoCardExit = 7,
        Upload_Loc_Down = 8,
        Upload_Loc_Up = 9,
        Test_Access = 10,
        RequestToExitButton_Denied = 11,
        Open_request_entry = 12,
        Open_request_ext = 13,
        NotValidatTimeZone = 14,
        Wrong_Card_Key = 15,
        Fingerprint_Read_Failed = 16,
        Fingerprint_Verify_Failed = 17,
        CarParking_Denied = 128,
    }

    /// <summary>Panel codes the server writes into events it completes (types and sub-types).</summary>
    public enum eEventPanelType
    {
        PC_USER_CODE = (int)eEventCategory.Access_Denied_Disabled_User,
        PC_UNKN_USER_CODE = 25,
        PC_UNKN_LOSTCARD_CODE = 26,
        PC_UNKN_DISABLE_CODE = 27,
        PC_UNKN_MISSCARD_CODE = 28,
        PC_GRNT_EXT_TZ = 30,
        PC_DNY_ILLEGAL_GRP = 31,
    }

    /// <summary>Sub-types of the car park link events (AlarmEntry).</summary>
    public enum eLinkEventCarparking
    {
        Enter_with_permit = 1,
        Fixed_car_entry = 2,
        Exit_with_permit = 3,
    }

    /// <summary>Event types of the server and its cameras and plate readers (1-16).</summary>
    public enum EventType
    {
        evRecordingStarted = 1,
        evRecordingStopped = 2,
        evManualSnapshot = 3,
        evMotionDetected = 4,
        evMotionDetectionStopped = 5,
        evSnapshot = 6,
        evCameraAlarm = 7,
        evVehicleGrantedAccessNory = 8,
        evVehicleDeniedAccess = 9,
    }

    /// <summary>
    /// Event types named as the camera code and the link code name them (same values as EventType and eEventCategory).
    /// </summary>
    public enum eEventType : byte
    {
        ManualSnapshot = (byte)EventType.evManualSnapshot,
        sEventTypeSnapshot = (byte)EventType.evSnapshot,
        sEventTypeAlarm = (byte)EventType.evCameraAlarm,
        INPUT_ALARM = (byte)eEventCategory.Input_Fault,
        INPUT_SECURE = (byte)eEventCategory.Input_Restore,
        INPUT_MASKED = (byte)eEventCategory.Input_Masked,
    }

    public enum eEventTypeSnapshot
    {
        eEventTypeSnapshot_Server = 1,
        eEventTypeSnapshot_Client = 2,
    }

    /// <summary>Source of a camera event that no panel raised.</summary>
    public enum eEventLocation : byte
    {
        eEventLocation_HikVisionDC = 201,
        eEventLocation_DahuaDC = 202,
    }

}
