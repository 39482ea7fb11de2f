using System;
using System.Collections.Generic;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    [Serializable]
    public class Ac825PanelInfo : BaseEntityInfo
    {
        public eACIODOBoardExist wIODOBoardExist;
    }

    [Serializable]
    public class BasePanelInfo : BaseEntityInfo
    {
        public bool bDoublePanel;
    }

    [Serializable]
    public class DoorInfo : BaseEntityInfo
    {
        public bool bRex;
        public bool bPolarity;
        public byte wDoorNumber;
        public byte wAutoRelock;
        public bool bFirstDelay;
        public DateTime dtStrikeExtended;
        public DateTime dtHeldAlert;
        public DateTime dtStrike;
        public DateTime dtForced;
        public bool bHeldAlert;
        public bool bForced;
        public bool Input425Monitor;
    }

    [Serializable]
    public class InOutInfo : BaseEntityInfo
    {
        public eInputFunction eType;
        public DateTime dtDelay;
        public int IdInOut;
    }

    [Serializable]
    public class InOutPanelInfo : BaseEntityInfo
    {
        public int IdInOut;
        public int IdInOutGroup;
    }

    [Serializable]
    public class LinksPanelInfo : BaseEntityInfo
    {
        public bool bEnabled;
        public int iPriority;
        public eEvent eEvent;
        public bool bGlobalOutput;
        public eOperationLink eOperation;
        public eLinksDestinationType eDestinationType;
        public byte wDestination;
        public int IdTimeZone;
        public bool bAlarm;
        public byte wPTZPresetPozition;
        public DateTime dtTime;
    }

    [Serializable]
    public class ManualOperaionInfo : BaseEntityInfo
    {
        public int[] arrId;
        public int iType;
        public DateTime dtTime;
        public int iMode;
    }

    [Serializable]
    public class PanelFilterInfo : BaseEntityInfo
    {
        public int BitFilter;
        public int ByteFilter;
    }

    [Serializable]
    public class PanelInfo : BaseEntityInfo
    {
        public int IdHardware;
    }

    [Serializable]
    public class ReaderInfo : BaseEntityInfo
    {
        public byte wReader;
        public byte eReader;
        public eKeypad eKeypad;
        public eReaderOperation eOperation;
        public eOperationMode eOperationTZ;
        public int IdTimezone;
        public bool bReaderOut;
        public bool bOpenDoor;
        public bool bCounter;
        public int IdTimezoneAntipass;
        public bool bAntipassSoft;
        public int iTimeAntipassMinutes;
        public bool bCheckSite;
        public bool bRLed;
        public eCardAndCardUser eCardAndCardUser;
        public ReaderFormatInfo[] ReaderFormats;
        public List<SiteCodeInfo> SiteCodes;
        public bool IsRuleType;
    }

}
