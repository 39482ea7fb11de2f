using System;
using System.Collections.Generic;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    [Serializable]
    public class GlobalAntipReaderInfo : BaseEntityInfo
    {
        public bool bSoft;
        public int IdTimeZone;
    }

    [Serializable]
    public class GlobalAntipUserSlotInfo : BaseEntityInfo
    {
        public int UserSlot;
        public int ReaderNum;
        public int Blocked;
    }

    [Serializable]
    public class HolidayInfo : BaseEntityInfo
    {
        public DateTime dtDate;
        public bool bEvery;
    }

    [Serializable]
    public class ReaderFormatInfo : BaseEntityInfo
    {
        public ReaderRuleDataInfo[] Rules;
        public ReaderFormatRuleInfo[] Formats;
        public byte wNumberOfBytes;
        public eAuxTypeReaderFormat eAuxType;
    }

    [Serializable]
    public class ReaderFormatRuleInfo : BaseEntityInfo
    {
    }

    [Serializable]
    public class ReaderRuleDataInfo : BaseEntityInfo
    {
        public eRuleType eRuleType;
        public byte[] wByte;
    }

    [Serializable]
    public class TimezoneDayInfo : BaseEntityInfo
    {
        public DayOfWeek eDay;
        public DateTime tStart;
        public DateTime tEnd;
    }

    [Serializable]
    public class TimezoneInfo : BaseEntityInfo
    {
        public List<TimezoneDayInfo> arrDays;
    }

}
