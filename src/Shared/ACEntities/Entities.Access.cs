using System;
using System.Collections.Generic;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    /// <summary>Access group of users: which time zone each reader grants it lies in AccReaderTZInfo rows.</summary>
    [Serializable]
    public class AccGrpInfo : BaseEntityInfo
    {
    }

    /// <summary>The time zone in which an access group may pass a reader (IdTimeZone 1 is Never, 2 Always).</summary>
    [Serializable]
    public class AccReaderTZInfo : BaseEntityInfo
    {
        public int IdAccGrp;
        public int IdReader;
        public int IdTimeZone;
    }

    /// <summary>Access area (a tree by IdParent, iLevel its depth from 0), possibly a car park counted as a whole or by user group.</summary>
    [Serializable]
    public class AccAreaInfo : BaseEntityInfo
    {
        public int IdParent;
        public int iLevel;
        public bool IsParking;
        public string tDescCarParking = "";
        public bool bCarParkingByGroup;
        public int iCarParkingCurrCounter;
        public int iCarParkingMaxCounter;
        public AccAreaReaderInfo[] AreaReaders = new AccAreaReaderInfo[0];
        public UserGroupCarParkingInfo[] UserGroupCarParkings = new UserGroupCarParkingInfo[0];
    }

    /// <summary>A reader through which one enters an access area, or leaves it (bExit).</summary>
    [Serializable]
    public class AccAreaReaderInfo : BaseEntityInfo
    {
        public int IdAccessArea;
        public int IdReader;
        public int IdPanel;
        public bool bExit;
    }

    /// <summary>Import form of a holiday (the older AxTrax's holiday list).</summary>
    [Serializable]
    public class AxTraxHoliday
    {
        public string tDesc = "";
        public DateTime dtDate;
        public bool bEvery;
    }

    /// <summary>Whether a PC pops up warnings of a door.</summary>
    [Serializable]
    public class DoorWarningInfo : BaseEntityInfo
    {
        public int IdDoor;
        public string tPcName = "";
        public bool bPopupEnabled;
    }

    public enum eExtraAction
    {
        export_visitors = 1,
    }

    /// <summary>A periodic job of the server (export of the visitors to tPath every iPeriodDays days).</summary>
    [Serializable]
    public class ExtraActionInfo : BaseEntityInfo
    {
        public eExtraAction eAction;
        public string tPath = "";
        public int iPeriodDays;
        public DateTime dtLastAction;

        /// <summary>Whether the job is due now.</summary>
        public bool DoAction
        {
            get { return iPeriodDays > 0 && DateTime.Now >= dtLastAction.AddDays(iPeriodDays); }
        }
    }

    /// <summary>Global anti-passback over the readers of an access area, across panels.</summary>
    [Serializable]
    public class GlobalApInfo : BaseEntityInfo
    {
        public int IdAccessArea;
        public bool bSoft;
        public int IdTimeZone;
    }

    /// <summary>Global anti-passback setting of one reader of a panel (ID the reader's).</summary>
    [Serializable]
    public class GlobalAntipReaderInfo : BaseEntityInfo
    {
        public bool bSoft;
        public int IdTimeZone;
    }

    /// <summary>A user's global anti-passback state to send to one reader of a panel (Blocked 2: entered, 1: left).</summary>
    [Serializable]
    public class GlobalAntipUserSlotInfo : BaseEntityInfo
    {
        public int UserSlot;
        public int ReaderNum;
        public int Blocked;
        public int NetworkId;
        public int PanelIdHardware;

        /// <summary>When the server learnt of it: a panel keeps it for a while to send it (not a column).</summary>
        public DateTime Created { get; set; } = DateTime.Now;
    }

    [Serializable]
    public class HolidayInfo : BaseEntityInfo
    {
        public DateTime dtDate;
        public bool bEvery;
    }

    /// <summary>Whether a PC may use a reader (enrolment from the client).</summary>
    [Serializable]
    public class ReaderAccessInfo : BaseEntityInfo
    {
        public int IdReader;
        public string tPcName = "";
    }

    [Serializable]
    public class ReaderFormatInfo : BaseEntityInfo
    {
        public ReaderRuleDataInfo[] Rules;
        public ReaderFormatRuleInfo[] Formats;
        public byte wNumberOfBytes;
        public eAuxTypeReaderFormat eAuxType;
        public bool bFasility;
        public int iMaxFasility;
        public ulong iMaxCardID;
    }

    /// <summary>Bits of a reader format, spelled in tDesc (see Messages.Protocol.Rule), in ID order.</summary>
    [Serializable]
    public class ReaderFormatRuleInfo : BaseEntityInfo
    {
        public int IdReaderFormat;
    }

    /// <summary>Custom reader rule of a reader format, sent to AC-825 readers.</summary>
    [Serializable]
    public class ReaderRuleDataInfo : BaseEntityInfo
    {
        public int IdReaderFormat;
        public eRuleType eRuleType;
        public byte[] wByte;
    }

    /// <summary>Slot a user (IdCard 0) or a card holds in a panel's memory; users and cards number their slots apart.</summary>
    [Serializable]
    public class SlotInfo : BaseEntityInfo
    {
        public int IdPanel;
        public int iSlot;
        public int IdUser;
        public int IdCard;
    }

    /// <summary>One interval of a time zone: eDay 0-6 Sunday-Saturday, 7 holidays; the times of day of tStart and tEnd.</summary>
    [Serializable]
    public class TimezoneDayInfo : BaseEntityInfo
    {
        public int IdTimezone;
        public short eDay;
        public DateTime tStart;
        public DateTime tEnd;
    }

    [Serializable]
    public class TimezoneInfo : BaseEntityInfo
    {
        public List<TimezoneDayInfo> arrDays = new List<TimezoneDayInfo>();
    }

    /// <summary>Car-park counter of one user group (employees whose tCarParking is tDesc) in a car-park access area.</summary>
    [Serializable]
    public class UserGroupCarParkingInfo : BaseEntityInfo
    {
        public int iAccessAreaId;
        public int UserGroupId;
        public int iCarParkingCurrCount;
        public int iCarParkingMaxCount;
    }

}
