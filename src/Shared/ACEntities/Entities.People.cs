using System;
using System.Collections.Generic;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    /// <summary>A card (or code) of the Cards table; IdEmpNum is the employee that holds it, 0 for a free card.</summary>
    [Serializable]
    public class CardInfo : BaseEntityInfo
    {
        public int iSiteCode;
        public int IdCardSlot;
        public int IdUserSlot;
        public byte eCardType;
        public ulong iCardCode;
        public int IdEmpNum;
        /// <summary>An <see cref="eCardStatus"/>.</summary>
        public byte wStatus;
        public DateTime dtSaved;
        /// <summary>The card automation that acted on the card (0: none) and whether a report has shown that.</summary>
        public int IdCardAutomation;
        public bool bShown;

        public CardInfo() { }

        /// <summary>A card known only by its slot in a panel (to delete the slot), for download ID <paramref name="id"/>.</summary>
        public CardInfo(int cardSlot, int id) : base(id)
        {
            IdCardSlot = cardSlot;
        }
    }

    /// <summary>An employee (user or visitor) of the Employees table.</summary>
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
        /// <summary>Counter of the user in each panel (panel ID to counter), from the UserStatus table.</summary>
        public Dictionary<int, int> Counters;
        public string tFirstName;
        public string tLastName;
        public string tIdNumber;
        /// <summary>The number the company gives the employee (unique when above 0).</summary>
        public int EmpNumCompany;
        public int IdDepartment;
        public int IdAccGrp;
        public int IdCarParkingGroup;
        public string tCarParking;
        public bool bHLXArm;
        /// <summary>Colour (ARGB) of the employee's events.</summary>
        public int cColor;
        public eVisitorDisable eVisitorDisable;
        public int iVisitorEnableArea;
        public byte[] arrPicture;
        /// <summary>Filled on reading; on saving, their IDs win over IdDepartment and IdAccGrp.</summary>
        public DepartmentInfo UserDepartment;
        public AccGrpInfo UserAccGrp;
        /// <summary>The cards the employee holds; on saving (when not null) it sets which cards they are.</summary>
        public CardInfo[] UserCards;
        /// <summary>Outputs opened when the employee is granted at one of the readers; not stored, null unless a caller sets it.</summary>
        public EmployeeAutoOpenInfo AutoOpen;
    }

    [Serializable]
    public class EmployeeAutoOpenInfo
    {
        public int[] Readers = new int[0];
        public int TimezoneID;
        public int OutputGroupID;
        public DateTime dtTimer;
    }

    [Serializable]
    public class SiteCodeInfo : BaseEntityInfo
    {
        public int IdSiteCode;
        public int IdReader;
    }

    /// <summary>Status of an employee in a panel (its counter), as the panel reports it.</summary>
    [Serializable]
    public class UserStatusInfo : BaseEntityInfo
    {
        public int PanelId;
        public int IdEmp;
        public bool bCounter;
        public int iCounter;
    }

    [Serializable]
    public class EmployeeUserFieldInfo : BaseEntityInfo
    {
        public int IdUser;
        public int IdField;
        public string tValue;
    }

    [Serializable]
    public class UserFieldInfo : BaseEntityInfo
    {
        /// <summary>0 text, 1 number, 2 date, 3 list (values in UserFieldList).</summary>
        public int iType;
        public int iOrder;
    }

    [Serializable]
    public class UserFieldListInfo : BaseEntityInfo
    {
        public int IdField;
    }

    [Serializable]
    public class UserCardAndCardGroupInfo : BaseEntityInfo
    {
    }

    /// <summary>A rule that acts on cards (sets their status after iDays without use); Cards are the cards it acted on.</summary>
    [Serializable]
    public class CardAutomationInfo : BaseEntityInfo
    {
        public bool bEnabled;
        public int iDays;
        public byte wCardStatus;
        public CardInfo[] Cards;
    }

    [Serializable]
    public class CardClubDesignInfo : BaseEntityInfo
    {
        public bool bLandscape;
        public byte[] arrBackground;
    }

    [Serializable]
    public class CardDesignFieldInfo : BaseEntityInfo
    {
        public int IdCardClubDesign;
        public string tField;
        public int iLeft;
        public int iTop;
        public int iFontSize;
    }

    [Serializable]
    public class DepartmentInfo : BaseEntityInfo
    {
        /// <summary>ID of the visitors' department.</summary>
        public const int VisitorsId = 10000;
    }

    [Serializable]
    public class OperatorInfo : BaseEntityInfo
    {
        /// <summary>Plain on insert and update; the server stores a salted hash and never hands it out.</summary>
        public string tPassword;
    }

    [Serializable]
    public class CompanyDetailsInfo : BaseEntityInfo
    {
        public string tAddress;
        public string tPhone;
        public string tEmail;
        public byte[] arrLogo;
    }

    /// <summary>Colours (ARGB) the clients show events in.</summary>
    [Serializable]
    public class ColorInfo : BaseEntityInfo
    {
        public int cAccessGranted;
        public int cAccessDenied;
        public int cAlarm;
        public int cOther;
    }

    [Serializable]
    public class SiteInfo : BaseEntityInfo
    {
    }

    /// <summary>Which cards GetCardsByUsers returns: those of the employees listed, and the free ones when bFree.</summary>
    [Serializable]
    public class CardFlt
    {
        public int[] arrUsers = new int[0];
        public bool bFree;
    }

    public enum eCardStatus : byte
    {
        Active = 0,
        Lost = 1,
        Disabled = 2,
        MissingOrDamaged = 3,
    }

    public enum eCardType : byte
    {
        None = 0,
        UNIQUE_CARD = 2,
        UNIQUE_PIN = 12,
    }

    /// <summary>What happens when a visitor reaches its disabling area.</summary>
    public enum eVisitorDisable : byte
    {
        None = 0,
        DisableUser = 1, ByAccessGroup = DisableUser,
        DisableCard = 2, ByCards = DisableCard,
    }

    public enum eUserFilter
    {
        All = 0,
        Users = 1,
        Visitors = 2,
    }
}
