/*
 * Declares the IACComm contracts for people and their credentials: cards, employees, departments,
 * operators, site codes, user-defined fields and list values, colours, company details, card
 * automations and designs, user status per panel, and sites. Inserts differ across interfaces:
 * some return an int and others return the stored object or an array. Card type and site code
 * appear with different parameter types from member to member, so callers must match each
 * signature exactly. No shared state or call order is declared.
 */
using System.Collections.Generic;
using System.Data;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    /// <summary>
    /// Card codes are ulong throughout, but site and type parameters vary. CardRangeExist takes a
    /// byte type and a short site, CardExist takes an int site, and GetFacilityByCardType takes the
    /// eCardType enum.
    /// </summary>
    public interface ICards : IACComm
    {
        /// <summary>
        /// An array of cards is checked in one call and a single CardInfo comes back, not a bool or
        /// a list.
        /// </summary>
        CardInfo CardsExist(CardInfo[] cards);
        bool CardRangeExist(byte card, short site, ulong from, ulong to);
        bool CardExist(ulong card, int site);
        CardInfo GetCardById(int id);
        CardInfo GetCardByCodes(ulong cardcode, int sitecode, byte eCardType);
        /// <summary>
        /// Asks about a run of quan cards beginning at startID for one card type and site code.
        /// With startID 1000 and quan 5, that run covers codes 1000 through 1004.
        /// </summary>
        bool GetIfCardsFree(ulong startID, int quan, byte eCardType, int iSiteCode);
        CardInfo[] GetCards();
        CardInfo[] GetCardsByUser(int usr);
        /// <summary>
        /// Returns an array of arrays, so callers index the outer array before reaching cards. What
        /// each inner array holds is determined by the implementation.
        /// </summary>
        CardInfo[][] GetCardsFreeAndByUser(int usr);
        CardInfo[] GetCardsByUsers(CardFlt flt);
        int[] GetFacilityByCardType(eCardType card);
        CardInfo[] GetFreeCards();
        CardInfo[] GetUsedCards();
        void DeleteCard(int id);
        void DeleteCards(int[] ids);
        int InsertCard(CardInfo info);
        /// <summary>
        /// The overload with accgrp adds an access-group id for the whole batch. Both overloads
        /// return an array of cards.
        /// </summary>
        CardInfo[] MassInsertCards(CardInfo[] cards, int accgrp);
        CardInfo[] MassInsertCards(CardInfo[] cards);
        void UpdateCard(CardInfo info);
        void MassUpdateCards(CardInfo[] infos);
        void MarkCardsAsShown(int[] cardids, int automationid);
    }

    public interface IDepartment : IACComm
    {
        DepartmentInfo[] GetDepartment(bool bVisitor);
        DepartmentInfo GetDepartmentById(int id);
        void DeleteDepartment(int id);
        int InsertDepartment(DepartmentInfo info);
        void UpdateDepartment(DepartmentInfo info);
    }

    public interface IEmployees : IACComm
    {
        bool IsFreeEmpCompany(int com);
        /// <summary>
        /// Returns an ADO.NET DataSet rather than entity objects. Callers read its tables and
        /// columns by name.
        /// </summary>
        DataSet GetEmployeesDSForExport();
        bool IsValidDate(int date);
        bool ExportPhotos();
        void ExportVisitors(string path);
        bool PinCodeRangeExist(long from, long to);
        void DeleteEmployee(int id);
        int InsertEmployee(EmployeeInfo info);
        int[] MassInsertEmployees(EmployeeInfo[] employees, int accgrp);
        /// <summary>
        /// Takes five related lists in one call, covering employees, departments, access groups,
        /// cards and card-and-card groups, and returns only a bool for the whole import.
        /// </summary>
        bool ImportEmloyees(List<EmployeeInfo> lstEmployees, List<DepartmentInfo> lstDepartments, List<AccGrpInfo> lstAccessGroups,
                            List<CardInfo> lstCardInfo, List<UserCardAndCardGroupInfo> lstCardCard);
        void UpdateEmployee(EmployeeInfo info);
        /// <summary>
        /// The pic flag is passed with every lookup by employee number.
        /// </summary>
        EmployeeInfo GetEmployeeByNumber(int empnum, bool pic);
        /// <summary>
        /// These three take a group id and return an int, not the employees themselves.
        /// </summary>
        int GetEmployeesByAccessGroup(int agID);
        int GetEmployeesByCarParkingGroup(int agID);
        int GetEmployeesByCardAndCardGroup(int agID);
        EmployeeInfo[] GetEmployeesColor();
        EmployeeInfo GetEmployeeByPIN(string pin);
        byte[] GetEmployeePictureByID(int UserId);
        void UpdateEmployeePictureById(int UserId, byte[] bytePic);
        bool EmpNumRangeExist(long from, long to);
        EmployeeInfo GetEmployeeByCardNum(ulong card, short site);
        EmployeeInfo GetEmployeeByCompanyNum(int com);
        EmployeeInfo[] GetEmployees();
        /// <summary>
        /// This overload adds sort controls, so a last-name flag and a descending flag choose the
        /// order of the result.
        /// </summary>
        EmployeeInfo[] GetEmployees(bool orderByLastName, bool desc);
        /// <summary>
        /// A single filter call carries every criterion, with byand combining them and eUserFilter
        /// as a further selector. Callers must supply every argument, even for criteria they do not
        /// use.
        /// </summary>
        EmployeeInfo[] GetEmployeesByFilter(string firstname, string lastname, int usernumber, ulong cardnumber, string pincode,
            int accessgroup, int reader, bool byand, string iden, int cardandcard, int carpark, eUserFilter UserFilter);
        EmployeeInfo[] GetEmployeesByDep(int dep);
        /// <summary>
        /// This member returns IEnumerable instead of an array like its neighbours. A caller that
        /// needs a count or repeated passes should materialise the result.
        /// </summary>
        IEnumerable<EmployeeInfo> GetEmployeesByDownloadId(int dwn, int pnl);
        int GetFreeEmpCompany();
        int GetFreeEmpCompanySecond();
        int GetMinEmpCompanyFree(int start);
    }

    public interface IOperator : IACComm
    {
        OperatorInfo CheckPassword(string pass, int id);
        OperatorInfo GetOperatorById(int id);
        OperatorInfo[] GetOperators();
        void DeleteOperator(int id);
        int InsertOperator(OperatorInfo info);
        /// <summary>
        /// The pass flag accompanies every operator update, so the caller must state it on each
        /// call.
        /// </summary>
        void UpdateOperator(OperatorInfo info, bool pass);
    }

    public interface ISiteCode : IACComm
    {
        SiteCodeInfo[] GetSiteByReader(int rdr);
        int[] GetSiteCodesListByReaderType(eCardType crdtype);
        void DeleteSiteByReader(int rdr);
        void InsertSiteCode(SiteCodeInfo info);
    }

    public interface IEmployeeUserField : IACComm
    {
        EmployeeUserFieldInfo[] GetEmployeeUserFieldByUserId(int IdUser);
        EmployeeUserFieldInfo[] InsertEmployeeUserFields(EmployeeUserFieldInfo[] field);
        int InsertEmployeeUserField(EmployeeUserFieldInfo field);
        void UpdateEmployeeUserField(EmployeeUserFieldInfo field);
        void DeleteEmployeeUserFieldByFieldId(int FieldId);
    }

    public interface IColor : IACComm
    {
        void UpdateColor(ColorInfo info);
        ColorInfo GetColor();
    }

    public interface IUserField : IACComm
    {
        UserFieldInfo[] GetUserFields();
        UserFieldInfo GetUserFieldByFieldID(int id);
        void DeleteUserFields();
        void DeleteUserFieldByID(int id);
        void UpdateUserField(UserFieldInfo info);
        /// <summary>
        /// Inserts, updates and deletes are passed as three separate arrays in one call.
        /// </summary>
        void MassUpdateUserFields(UserFieldInfo[] toinsert, UserFieldInfo[] toupdate, UserFieldInfo[] todelete);
        int InsertUserField(UserFieldInfo info);
    }

    public interface IUserFieldList : IACComm
    {
        UserFieldListInfo[] GetUserFieldListByField(int field);
        UserFieldListInfo[] GetUserFieldList();
        void DeleteUserFieldList();
        void DeleteUserFieldListByID(int id);
        void DeleteUserFieldListByFieldId(int id);
        int InsertUserFieldList(UserFieldListInfo info);
        /// <summary>
        /// The list insert returns an array of infos, whereas the single insert returns an int.
        /// </summary>
        UserFieldListInfo[] InsertUserFieldListList(UserFieldListInfo[] infos);
        void UpdateUserFieldList(UserFieldListInfo info);
    }

    public interface ICompanyDetails : IACComm
    {
        CompanyDetailsInfo GetCompanyDetails();
        void UpdateCompanyDetails(CompanyDetailsInfo info);
    }

    public interface IUserCardAndCardGroup : IACComm
    {
        UserCardAndCardGroupInfo[] GetUserCardAndCardGroups();
        int InsertUserCardAndCardGroup(UserCardAndCardGroupInfo UserCardAndCardGroup);
        void UpdateUserCardAndCardGroup(UserCardAndCardGroupInfo UserCardAndCardGroup);
        void DeleteUserCardAndCardGroup(int idUserCardAndCardGroup);
    }

    public interface ICardAutomations : IACComm
    {
        CardAutomationInfo GetCardAutomationById(int id);
        CardAutomationInfo[] GetCardAutomations();
        /// <summary>
        /// exceptShown narrows which automations are returned. MarkCardsAsShown on ICards takes
        /// card ids and an automation id.
        /// </summary>
        CardAutomationInfo[] GetCardAutomationsWithCards(bool exceptShown);
        void DeleteCardAutomation(int id);
        int InsertCardAutomation(CardAutomationInfo info);
        void UpdateCardAutomation(CardAutomationInfo info);
    }

    public interface ICardClubDesign : IACComm
    {
        CardClubDesignInfo[] GetCardClubDesign();
        CardClubDesignInfo GetCardClubDesignById(int id);
        bool GetCardDesignsExist();
        void DeleteCardClubDesign(int id);
        int InsertCardClubDesign(CardClubDesignInfo info);
        void UpdateCardClubDesign(CardClubDesignInfo info);
    }

    public interface IUserStatus : IACComm
    {
        UserStatusInfo[] GetUserStatus();
        UserStatusInfo[] GetUserStatusByPanel(int pnlid);
        UserStatusInfo[] GetUserStatusByUser(int empid);
        void InsertUserStatus(UserStatusInfo des);
        void UpdateUserStatus(UserStatusInfo des);
        void UpdateUserStatuses(UserStatusInfo[] des);
        /// <summary>
        /// Single deletes take the whole status object, while the bulk deletes take a panel id or
        /// an employee id.
        /// </summary>
        void DeleteUserStatus(UserStatusInfo info);
        void DeleteUserStatusByPanel(int pnlid);
        void DeleteUserStatusByUser(int empid);
    }

    public interface ICardDesignField : IACComm
    {
        CardDesignFieldInfo[] GetCardDesignField();
        CardDesignFieldInfo GetCardDesignFieldById(int id);
        void DeleteCardDesignField(int id);
        int InsertCardDesignField(CardDesignFieldInfo info);
        void UpdateCardDesignField(CardDesignFieldInfo info);
    }

    public interface ISite : IACComm
    {
        SiteInfo[] GetSites();
        SiteInfo GetSiteById(int id);
        void DeleteSite(int id);
        int InsertSite(SiteInfo info);
        void UpdateSite(SiteInfo info);
    }

}
