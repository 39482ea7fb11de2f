using System;
using System.Collections.Generic;
using Brarenix.Musketeer.Server;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    // Networks, panels, readers, doors, inputs, outputs, links and downloads. The public fields of simple types are the
    // columns of their tables; wStatus and bEnabled of networks and panels are properties over the columns bytStatus
    // and bytEnabled, because the networks and panels follow their changes through StatusChanged and EnabledChanged.

    /// <summary>A panel network (table Networks); NetworkInfo (AC-215) and Ac825NetworkInfo derive from it.</summary>
    [Serializable]
    public class BaseNetworkInfo : StatusEntityInfo
    {
        /// <summary>dtConnected of a network that is not connected.</summary>
        public static readonly DateTime NOT_CONNECTED = new DateTime(0);

        public bool b825;
        public eNetworkType wType;
        public byte wIp1;
        public byte wIp2;
        public byte wIp3;
        public byte wIp4;
        public int iPort;
        public int iComPort;
        public int iSpeed;
        public string tPassword = "";
        public int IdNetworksDaylight;
        public DateTime dtConnected = NOT_CONNECTED;
        /// <summary>Daylight setting of the network (IdNetworksDaylight), filled by the full reads.</summary>
        public NetworksDaylightInfo NetworkDaylight;

        public bool IsTCP
        {
            get { return wType == eNetworkType.TCPIP; }
        }

        public string IPAddress()
        {
            return wIp1 + "." + wIp2 + "." + wIp3 + "." + wIp4;
        }

        /// <summary>A copy without the event subscribers.</summary>
        public BaseNetworkInfo Clone()
        {
            return (BaseNetworkInfo)CloneWithoutSubscribers();
        }
    }

    [Serializable]
    public class NetworkInfo : BaseNetworkInfo
    {
        public int wTimeZone;
        public eNetworkModemCommand eModemCommand;
        public string tInitStrPC = "";
        public string tInitStrPanel = "";
        public string tNetModDialStr = "";
        public string tNumPCModem = "";
        public byte wModDisc;
        public byte wModRetr;
        public byte wNetRetr;

        public bool IsModemNetwork
        {
            get { return wType == eNetworkType.Modem; }
        }
    }

    [Serializable]
    public class Ac825NetworkInfo : BaseNetworkInfo
    {
        public Ac825NetworkInfo()
        {
            b825 = true;
        }
    }

    /// <summary>Daylight-saving shift of networks (table NetworksDaylight); the year of the dates is not used.</summary>
    [Serializable]
    public class NetworksDaylightInfo : BaseEntityInfo
    {
        public DateTime dtStart;
        public DateTime dtEnd;
        public int iShiftMinutes;

        /// <summary>The shift now: iShiftMinutes between dtStart and dtEnd of this year (the range may wrap the year end), else none.</summary>
        public TimeSpan GetTimespan()
        {
            DateTime now = DateTime.Now;
            DateTime start = InYear(dtStart, now.Year), end = InYear(dtEnd, now.Year);
            bool inside = start <= end ? now >= start && now < end : now >= start || now < end;
            return inside ? TimeSpan.FromMinutes(iShiftMinutes) : TimeSpan.Zero;
        }

        private static DateTime InYear(DateTime d, int year)
        {
            return new DateTime(year, d.Month, Math.Min(d.Day, DateTime.DaysInMonth(year, d.Month)), d.Hour, d.Minute, 0);
        }
    }

    /// <summary>A panel (table Panels); PanelInfo (AC-215) and Ac825PanelInfo derive from it.</summary>
    [Serializable]
    public class BasePanelInfo : StatusEntityInfo
    {
        public bool b825;
        public int IdNetwork;
        public int IdHardware;
        public eACType wACType;
        public eACIODOBoardExist wIODOBoardExist;
        public bool bDoublePanel;
        public bool bAnalog;
        public int iEventNum;
        public int iFullUploadNum;
        public bool bFWUpdating;
        public bool bVersionOK;
        public string tFirmware = "";
        public string tBootloader = "";
        public DateTime dtLastDate;
        public DateTime dtPanelClock;
        public long lTimespanTicks;
        public bool bAntipassSoft;
        public int IdTimezoneAntipass;
        public byte wEventFilter;
        public byte wUSBAlarmRange;
        public int iTimeZoneLocation;
        public bool bDayLight;
        public byte bPTZpresetCamera1;
        public byte bPTZpresetCamera2;
        public DateTime dtCommunicationTimeout;
        public bool bCurrentUserCount;
        public byte wSounder;
        public byte wSounderManual;

        /// <summary>Whether the panel type is one of the AC-825 types.</summary>
        public static bool Is825Type(eACType type)
        {
            return type >= eACType.AC_TYPE_825_2;
        }

        /// <summary>An event number brought into the panel's counter range (16 bits on AC-215 panels, 24 bits on AC-825 panels).</summary>
        public static int ValidEventNum(int num, eACType type)
        {
            int range = Is825Type(type) ? 0x1000000 : 0x10000;
            return (num % range + range) % range;
        }

        public int ValidEventNum(int num)
        {
            return ValidEventNum(num, b825 && wACType == eACType.Unknown ? eACType.AC_TYPE_825_2 : wACType);
        }

        /// <summary>
        /// The panel's relays in relay order: a door's relay (as an output with the door's ID and description) at its
        /// door's IdOutput, the outputs in the other places.
        /// </summary>
        public InOutInfo[] PanelOutputsAndDoorArrray(InOutInfo[] outputs, DoorInfo[] doors)
        {
            outputs = outputs ?? new InOutInfo[0];
            doors = doors ?? new DoorInfo[0];
            var res = new List<InOutInfo>();
            for (int i = 0, d = 0, o = 0; i < doors.Length + outputs.Length; i++)
            {
                if (d < doors.Length && doors[d].IdOutput == i + 1)
                {
                    DoorInfo door = doors[d++];
                    res.Add(new InOutInfo
                    {
                        ID = door.ID, tDesc = door.tDesc, IdPanel = door.IdPanel, IdInOut = i + 1, DoorId = door.ID,
                        wStatus = door.wStatus, wStatusManual = door.wStatusManual
                    });
                }
                else if (o < outputs.Length)
                {
                    res.Add(outputs[o++]);
                }
            }
            return res.ToArray();
        }

        /// <summary>A copy without the event subscribers.</summary>
        public BasePanelInfo Clone()
        {
            return (BasePanelInfo)CloneWithoutSubscribers();
        }
    }

    [Serializable]
    public class PanelInfo : BasePanelInfo
    {
    }

    [Serializable]
    public class Ac825PanelInfo : BasePanelInfo
    {
        public byte bytVoltageStatus;
        public bool bCaseTamper;
        public bool bVOutStatus;
        public bool bVInStatus;
        public bool bBatteryStatus;
        public bool bAuxStatus;
        public bool bReadersVoltage;

        public Ac825PanelInfo()
        {
            b825 = true;
        }
    }

    /// <summary>Event filter of a panel (table PanelFilter).</summary>
    [Serializable]
    public class PanelFilterInfo : BaseEntityInfo
    {
        public int IdPanel;
        public int BitFilter;
        public int ByteFilter;
    }

    /// <summary>A door of a panel (table Doors): wDoorNumber is its number on the panel, IdOutput the number of its relay.</summary>
    [Serializable]
    public class DoorInfo : BaseEntityInfo
    {
        public int IdPanel;
        public byte wDoorNumber;
        public int IdOutput;
        public bool bRex;
        public bool bPolarity;
        public byte wAutoRelock;
        public bool bFirstDelay;
        public DateTime dtStrikeExtended;
        public DateTime dtHeldAlert;
        public DateTime dtStrike;
        public DateTime dtForced;
        public bool bHeldAlert;
        public bool bForced;
        public bool Input425Monitor;
        public bool bInterlock;
        public eCameraType eCameraType;
        public int iCamera;
        public int iCameraOption;
        public DateTime dtVitraxRecording;
        public byte wStatus;
        public byte wStatusManual;
    }

    /// <summary>An input (table Input) or output (table Output) of a panel: IdInOut is its number on the panel.</summary>
    [Serializable]
    public class InOutInfo : BaseEntityInfo
    {
        public int IdPanel;
        public int IdInOut;
        public eInOutType eIOType;
        public eInputFunction eType;
        public DateTime dtDelay;
        public int DoorId;
        public int iRelaySlot;
        public byte wInputArmed;
        public byte wStatus;
        public byte wStatusManual;

        public InOutInfo Clone()
        {
            return (InOutInfo)MemberwiseClone();
        }
    }

    /// <summary>An input group or output group (tables InputGroup, OutputGroup).</summary>
    [Serializable]
    public class GroupInfo : BaseEntityInfo
    {
    }

    /// <summary>Membership of an input or output (number IdInOut on panel IdPanel) in a group (tables InputPanel, OutputPanel).</summary>
    [Serializable]
    public class InOutPanelInfo : BaseEntityInfo
    {
        public int IdPanel;
        public int IdInOut;
        public int IdInOutGroup;
    }

    /// <summary>A reader of a panel (table Reader): wReader is its number on the panel.</summary>
    [Serializable]
    public class ReaderInfo : BaseEntityInfo
    {
        public int IdPanel;
        public byte wReader;
        public int IdDoor;
        public int IdReaderFormat;
        public byte eReader;
        public byte eReader2;
        public eKeypad eKeypad;
        public eReaderOperation eOperation;
        public eOperationMode eOperationTZ;
        public int IdTimezone;
        public bool bReaderOut;
        public bool bOpenDoor;
        public bool bCounter;
        public bool bAntipassEnabled;
        public int IdTimezoneAntipass;
        public bool bAntipassSoft;
        public int iTimeAntipassMinutes;
        public bool bCheckSite;
        public bool bRLed;
        public eCardAndCardUser eCardAndCardUser;
        public bool IsRuleType;
        public eCameraType eCameraType;
        public int iCamera;
        public int iCameraOption;
        public DateTime dtVitraxRecording;
        public bool bCameraLogged;
        public bool bCameraGranted;
        public bool bCameraDenied;
        public bool bCameraRecorded;
        public byte wStatus;
        public byte wStatusManual;
        public ReaderFormatInfo[] ReaderFormats = new ReaderFormatInfo[0];
        public List<SiteCodeInfo> SiteCodes = new List<SiteCodeInfo>();
    }

    /// <summary>
    /// A link of a panel (table LinksPanel): when event eEvent comes from source number wSource (of kind eSourceType)
    /// of panel IdPanel, the operation on the destination; bAlarm links raise an alarm.
    /// </summary>
    [Serializable]
    public class LinksPanelInfo : BaseEntityInfo
    {
        public int IdPanel;
        public byte wSource;
        public eLinkSorce eSourceType;
        public bool bEnabled;
        public int iPriority;
        public eEventType eEvent;
        public bool bGlobalOutput;
        public eOperationLink eOperation;
        public eLinksDestinationType eDestinationType;
        public byte wDestination;
        public int IdTimeZone;
        public bool bAlarm;
        public byte wPTZPresetPozition;
        public DateTime dtTime;
        public bool ToggleClose;
        public string tEventDesc = "";
        public int iCamera;
        public eCameraType eCameraType;
        public eCameraPopupOption eCameraPopupOption;
        public DateTime dtVitraxRecording;
    }

    /// <summary>The computers that pop up a link's alarm (table LinkAlarmPC).</summary>
    [Serializable]
    public class LinkAlarmPCInfo : BaseEntityInfo
    {
        public int IdLink;
        public string tPCName = "";
        public bool bPopup;
    }

    /// <summary>An element of a panel that an HLX link can use (read from the panel's readers, doors, inputs and outputs).</summary>
    [Serializable]
    public class ACHLXLinkInfo : BaseEntityInfo
    {
        public int IdPanel;
        public eLinkSorce eSourceType;
        public int IdSource;
        public int iNumber;
    }

    /// <summary>A manual operation on a panel's inputs, outputs, readers or sounder.</summary>
    [Serializable]
    public class ManualOperaionInfo : BaseEntityInfo
    {
        public int IdPanel;
        public eManual ManualType;
        public int[] arrId;
        public int iType;
        public DateTime dtTime;
        public int iMode;
        public int iUserSlot;
    }

    /// <summary>
    /// A queued download to a panel (table Download), read back in ID order: eCommand says which data, IdRecord which
    /// record (a door, reader, link...), iTemp1/iTemp2 extra numbers, MassIds the ids of a mass download. Failed
    /// downloads keep their row with bFailed set.
    /// </summary>
    [Serializable]
    public class DownloadInfo : BaseEntityInfo
    {
        public int IdNetwork;
        public int IdPanel;
        public AC215Commands eCommand;
        public int IdRecord;
        public int iTemp1;
        public int iTemp2;
        public bool bFailed;
        public string tMassIds = "";

        public DownloadInfo()
        {
        }

        public DownloadInfo(int idNetwork, int idPanel, AC215Commands command, int idRecord, int temp1, int temp2)
        {
            IdNetwork = idNetwork;
            IdPanel = idPanel;
            eCommand = command;
            IdRecord = idRecord;
            iTemp1 = temp1;
            iTemp2 = temp2;
        }

        /// <summary>The ids of a mass download (users or cards), kept in column tMassIds.</summary>
        public int[] MassIds
        {
            get
            {
                return string.IsNullOrEmpty(tMassIds) ? new int[0] :
                    Array.ConvertAll(tMassIds.Split(','), s => int.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
            }
            set { tMassIds = value == null ? "" : string.Join(",", Array.ConvertAll(value, i => i.ToString(System.Globalization.CultureInfo.InvariantCulture))); }
        }
    }

    /// <summary>A status map (table StatusMaps): a picture with items; maps nest by IdMapParent; IdOperator 0 is for every operator.</summary>
    [Serializable]
    public class StatusMapInfo : BaseEntityInfo
    {
        public int IdMapParent;
        public int IdOperator;
        public byte[] arrImage;

        /// <summary>The items of the map, filled by the reads with details.</summary>
        public StatusMapItemInfo[] Items;
    }

    /// <summary>An item of a status map (table StatusMapItems): an input, output, door, reader, panel or map at a place.</summary>
    [Serializable]
    public class StatusMapItemInfo : BaseEntityInfo
    {
        public int IdStatusMap;
        public eStatusMapItemType eItemType;
        public int IdItem;
        public int iX;
        public int iY;
    }

    public enum eStatusMapItemType : byte
    {
        Input = 0,
        Output = 1,
        Reader = 2,
        Door = 3,
        Panel = 4,
        Map = 5,
    }

    public enum eNetworkType : byte
    {
        TCPIP = 0, Ethernet = TCPIP,
        Serial = 1,
        Modem = 2, MODEM = Modem,
    }

    public enum eNetworkModemCommand : byte
    {
        Off = 0,
        On = 1,
    }

    /// <summary>Kind of an input or output.</summary>
    public enum eInOutType : byte
    {
        Regular = 0,
        DoorRelay = 1,
        DoorMonitor = 2,
        DoorRex = 3,
        Tamper = 4,
        Auxiliary = 5,
    }

    public enum eInOutStatus : byte
    {
        SECURE = 0, InOutStatusClosed = SECURE,
        ALARM = 1, InOutStatusOpen = ALARM,
        InOutStatusShort = 2,
        MASKED = 3,
    }

    /// <summary>Panel type: the AC-215 types by readers and I/O boards, then the AC-825 types.</summary>
    public enum eACType : byte
    {
        Unknown = 0,
        One_reader = 1,
        One_reader_2_in_2_out = 2,
        Two_readers_by_Two_IO = 4,
        Four_readers_by_One_IO = 5,
        Four_readers_by_Two_IO = 6,
        USB = 8,
        Two_readers_by_Two_IO_By_One = 9,
        Two_readers_by_Two_IO_By_Can = 10,
        Four_reader_by_One_IO_By_One = 11,
        Four_reader_by_One_IO_By_Can = 12,
        Four_reader_by_Two_IO_By_One = 13,
        Four_reader_by_Two_IO_By_Can = 14,
        AC_TYPE_825_2 = 20,
        AC_TYPE_825_4_IO = 21,
        AC_TYPE_825_2_RELAY = 22,
        AC_TYPE_825_4_IO_PDU = 23,
    }
}
