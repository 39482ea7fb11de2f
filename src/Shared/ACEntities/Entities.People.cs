using System;
using System.Collections.Generic;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    [Serializable]
    public class CardInfo : BaseEntityInfo
    {
        public int iSiteCode;
        public int IdCardSlot;
        public int IdUserSlot;
        public byte eCardType;
        public ulong iCardCode;
    }

    [Serializable]
    public class EmployeeInfo : BaseEntityInfo
    {
        public int iEmpSlot;
        public string tCodePIN;
        public DateTime dtStartDate;
        public DateTime dtStopDate;
        public int IdOutputsGroup;
        public bool bExtended;
        public bool bHandicap;
        public bool bAccessDenied;
        public bool bMasterUser;
        public bool bEnabledCount;
        public byte[] IdTZReader;
        public bool bNewCounter;
        public int iCounter;
        public bool bValidDate;
        public string tCodePINDuress;
        public byte wParkingSubGroup;
        public byte wCardAndCardGroup;
        public int iAntipassbackImmunity;
        public Dictionary<int, int> Counters;
    }

    [Serializable]
    public class SiteCodeInfo : BaseEntityInfo
    {
        public int IdSiteCode;
    }

    [Serializable]
    public class UserStatusInfo : BaseEntityInfo
    {
    }

}
