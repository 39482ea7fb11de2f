/*
 * Declares the remoting contracts for access rules: access groups, holidays, time zones,
 * reader/time-zone rows, access areas and their readers, global anti-passback, panel slots for
 * users and cards, per-PC reader and door settings, car-park user groups, extra actions and reader
 * formats. Every interface derives from IACComm and fixes only signatures, so what happens on an
 * unknown id or an empty array is decided by the implementing class. Records are tied together
 * only by int parameters such as group, time-zone, reader, area and panel ids.
 */
using System.Collections.Generic;
using System.Data;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    /// <summary>
    /// Offers the groups both as AccGrpInfo objects and as a DataSet from GetAccessGrpDS, so a grid
    /// can bind directly; UpdateAccGrp and DeleteAccGrp return void, so a failed change cannot be
    /// reported through a return value.
    /// </summary>
    public interface IAccessGrp : IACComm
    {
        AccGrpInfo[] GetAccessGrp();
        AccGrpInfo GetAccessGrpById(int id);
        DataSet GetAccessGrpDS();
        int InsertAccGrp(AccGrpInfo info);
        void UpdateAccGrp(AccGrpInfo info);
        void DeleteAccGrp(int id);
    }

    public interface IHoliday : IACComm
    {
        HolidayInfo GetHolidayById(int id);
        HolidayInfo[] GetHolidays();
        HolidayInfo[] GetHolidaysEnabled();
        void DeleteHoliday(int info);
        int InsertHoliday(HolidayInfo info);
        bool InsertHolidayObj(AxTraxHoliday[] list1);
        void UpdateHoliday(HolidayInfo info);
    }

    public interface ITimeZone : IACComm
    {
        TimezoneInfo[] GetTimezones();
        TimezoneInfo GetTimezoneById(int id);
        bool CheckTimeZone(int id);
        void DeleteTimezone(int id);
        int InsertTimezone(TimezoneInfo info);
        void UpdateTimezone(TimezoneInfo info);
    }

    public interface IAccReaderTZ : IACComm
    {
        AccReaderTZInfo[] GetAccReaderTZ();
        AccReaderTZInfo[] GetAccReadresNotNeverByAccTZ(int id);
        /// <summary>
        /// The lookups narrow step by step on their parameters: access group, then group and time
        /// zone, then group, time zone and reader in GetReadresTZByAllParam;
        /// GetReadresTZNumByAccessGroupReader returns a count instead of rows.
        /// </summary>
        AccReaderTZInfo[] GetReadresTZByAcc(int id);
        AccReaderTZInfo[] GetReadresTZByAccTZ(int id, int tz);
        AccReaderTZInfo[] GetReadresTZByAllParam(int id, int tz, int rdr);
        int GetReadresTZNumByAccessGroupReader(int id, int rdr);
        AccReaderTZInfo[] GetReadresTZByID(int id);
        void DeleteAccReaderTZ(AccReaderTZInfo info);
        void DeleteAccReaderTZ(int id);
        int InsertAccReaderTZ(AccReaderTZInfo info);
        /// <summary>
        /// Batch form of InsertAccReaderTZ: one remote call for the whole array, returning an array
        /// instead of a single int.
        /// </summary>
        AccReaderTZInfo[] InsertMassAccReaderTZ(AccReaderTZInfo[] infos);
        void UpdateAccReaderTZ(AccReaderTZInfo info);
    }

    public interface IAreaReader : IACComm
    {
        AccAreaReaderInfo[] GetAreaReader();
        AccAreaReaderInfo[] GetAreaReaderByAreaReader(int accarea, int id);
        AccAreaReaderInfo[] GetAreaReaderByID(int id);
        AccAreaReaderInfo[] GetAreaReaderByIdAccessArea(int area);
        AccAreaReaderInfo[] GetAreaReaderReqursiveByAreaID(int area);
        AccAreaReaderInfo[] GetAvailableEnterByLevel(int lvl, int area);
        AccAreaReaderInfo[] GetAvailableExitByLevel(int lvl, int area);
        /// <summary>
        /// Returns an array of arrays, so one call carries several reader lists where
        /// GetAvailableEnterByLevel and GetAvailableExitByLevel each return one; which inner array
        /// holds which list is fixed by the implementing class.
        /// </summary>
        AccAreaReaderInfo[][] GetAvailableEnterAndExitByLevel(int lvl, int area);
        AccAreaReaderInfo[][] GetEnterAndExitByLevel(int lvl, int area);
        AccAreaReaderInfo[] GetSelectedEnterByAreaId(int area);
        AccAreaReaderInfo[] GetSelectedExitByAreaId(int area);
        bool IsMoveToAvaiable(AccAreaReaderInfo info);
        void DeleteAreaReaderByAreaID(int id);
        /// <summary>
        /// One area id accompanies the whole array; DeleteAreaReaderByAreaID takes the same area
        /// key.
        /// </summary>
        void InsertAreaReaders(AccAreaReaderInfo[] infos, int area);
    }

    public interface IAccessArea : IACComm
    {
        AccAreaInfo[] GetAccessArea();
        AccAreaInfo[] GetCarParkingAccessAreas();
        AccAreaInfo GetAccessAreaByID(int id);
        AccAreaInfo[] GetAccessAreaByParentID(int id);
        AccAreaInfo[] GetAccessAreaReqursiveByParentID(int id);
        AccAreaInfo[] GetAvailableAccessAreasForCarParking();
        bool GetAccessAreaCarParkingExist();
        AccAreaInfo[] GetAccessAreaCarParkingByPanel(int IdPanel);
        bool IsOccupiedByGlobalApOrCarParking(int id);
        void DeleteAccessArea(AccAreaInfo info);
        void DeleteAccessArea(int id);
        int InsertAccessArea(AccAreaInfo info);
        void UpdateAccessArea(AccAreaInfo info);
        /// <summary>
        /// Adds a noevents flag that the one-argument overload lacks; the counter and the maximum
        /// counter have their own methods below.
        /// </summary>
        void UpdateAccessArea(AccAreaInfo info, bool noevents);
        void UpdateAccessAreaCounter(AccAreaInfo info);
        void UpdateAccessAreaMaxCounter(AccAreaInfo info);
    }

    public interface IAntipReader : IACComm
    {
        GlobalAntipReaderInfo[] GetReadersForCommand(int pnl);
    }

    public interface IGlobalAp : IACComm
    {
        AccAreaInfo[] GetAvailbleAccessArea();
        GlobalApInfo[] GetGlobalAp();
        GlobalApInfo GetGlobalApByID(int id);
        /// <summary>
        /// Returns an IEnumerable where the sibling lookups return arrays; a caller that needs
        /// Length, indexing or more than one pass should materialise it, for example with ToArray.
        /// </summary>
        IEnumerable<GlobalAntipUserSlotInfo> CheckGlobalAnitpassback(int idrdr, int idusr);
        void DeleteGlobalAp(int id);
        int InsertGlobalAp(GlobalApInfo info);
        void UpdateGlobalAp(GlobalApInfo info);
    }

    public interface ISlot : IACComm
    {
        /// <summary>
        /// Lookups come in inverse pairs: GetSlotCardById and GetCardIdBySlot convert between a
        /// card and a slot number, GetSlotUserById and GetUserIdBySlot between a user and a slot
        /// number, and each needs the panel id, so a slot number is only looked up together with
        /// its panel.
        /// </summary>
        int GetSlotCardById(int card, int pnlid);
        SlotInfo[] GetSlotCards();
        int GetSlotUserById(int usr, int pnl);
        SlotInfo[] GetSlotUsers();
        int GetUserIdBySlot(int usrslot, int pnlid);
        int GetCardIdBySlot(int slot, int pnlid);
        void DeleteSlotCard(SlotInfo info);
        void DeleteSlotUser(SlotInfo info);
        bool InsertSlotCard(SlotInfo info);
        bool InsertSlotUser(SlotInfo info);
        bool UpdateSlotCard(SlotInfo info);
        bool UpdateSlotUser(SlotInfo info);
        void UpdateAllSlots();
    }

    public interface IReaderAccess : IACComm
    {
        ReaderAccessInfo[] GetReaderAccess();
        ReaderAccessInfo GetReaderAccessById(int id);
        ReaderAccessInfo[] GetReaderAccessByReader(int rdr);
        /// <summary>
        /// The string pcname joins the reader id as a key; GetReaderAccessByReaderAndPcName returns
        /// one record for a reader and PC pair, the other lookups return arrays.
        /// </summary>
        ReaderAccessInfo[] GetReaderAccessByPcName(string pcname);
        ReaderAccessInfo GetReaderAccessByReaderAndPcName(int rdr, string pcname);
        int InsertReaderAccess(ReaderAccessInfo info);
        void UpdateReaderAccess(ReaderAccessInfo info);
        void DeleteReaderAccess(int id);
        void DeleteReaderAccessByReader(int rdr);
    }

    public interface IDoorWarning : IACComm
    {
        DoorWarningInfo[] GetDoorWarning();
        DoorWarningInfo GetDoorWarningById(int id);
        DoorWarningInfo[] GetDoorWarningByDoor(int camid);
        DoorWarningInfo GetDoorWarningByDoorAndPC(int camid, string pcname);
        void DeleteDoorWarningByDoor(int doorid);
        void DeleteDoorWarning(int camopid);
        void UpdateDoorWarning(DoorWarningInfo info);
        int InsertDoorWarning(DoorWarningInfo info);
    }

    public interface IUserGroupCarParking : IACComm
    {
        UserGroupCarParkingInfo[] GetUserGroupCarParking();
        bool GetUsersByCarParking(int IdAccessArea);
        UserGroupCarParkingInfo GetUserGroupCarParkingById(int IdGrp);
        UserGroupCarParkingInfo[] GetUserGroupCarParkingByAccAreaId(int IdGrp);
        int GetUserGroupCarParkingNum();
        void DeleteUserGroupCarParkingById(int grpinfoID);
        void DeleteUserGroupCarParkingByAccArea(int accID);
        int InsertUserGroupCarParking(UserGroupCarParkingInfo grp);
        void UpdateUserGroupCarParking(UserGroupCarParkingInfo grp);
        void UpdateUserGroupCarParkingMaxCounter(UserGroupCarParkingInfo grp);
        void UpdateUserGroupCarParkingCounter(UserGroupCarParkingInfo grp);
    }

    public interface IExtraAction : IACComm
    {
        ExtraActionInfo[] GetExtraActions();
        ExtraActionInfo GetExtraAction(eExtraAction action);
        void UpdateExtraAction(ExtraActionInfo extraact);
    }

    public interface IReaderRuleData : IACComm
    {
        ReaderRuleDataInfo[] GetReaderRules();
        ReaderRuleDataInfo GetReaderRuleByID(int ID);
        /// <summary>
        /// Formats, format rules and rule data form a chain through int ids:
        /// GetReaderFormatRuleByReaderFormatId takes a format id, this method takes a format-rule
        /// id, and IReaders.GetReadersByReaderFormat reaches the readers that use a format.
        /// </summary>
        ReaderRuleDataInfo[] GetReaderRuleByFormatRuleId(int iFormatRuleId);
        /// <summary>
        /// Takes an array and returns void, unlike InsertReaderFormat and InsertReaderFormatRule,
        /// which each return an int for one record.
        /// </summary>
        void InsertReaderRuleData(ReaderRuleDataInfo[] ReaderRule);
        void UpdateReaderRule(ReaderRuleDataInfo ReaderRule);
        void DeleteReaderRule(int idReaderRule);
    }

    public interface IReaderFormat : IACComm
    {
        ReaderFormatInfo[] GetReaderFormats();
        ReaderFormatInfo GetReaderFormatByID(int ID);
        int InsertReaderFormat(ReaderFormatInfo ReaderFormat);
        void UpdateReaderFormat(ReaderFormatInfo ReaderFormat);
        void DeleteReaderFormat(int idReaderFormat);
    }

    public interface IReaderFormatRules : IACComm
    {
        ReaderFormatRuleInfo[] GetReaderFormatRuleByReaderFormatId(int id);
        ReaderFormatRuleInfo GetReaderFormatRuleByID(int ID);
        int InsertReaderFormatRule(ReaderFormatRuleInfo ReaderFormatRule);
        void UpdateReaderFormatRule(ReaderFormatRuleInfo ReaderFormatRule);
        void DeleteReaderFormatRule(int idReaderFormatRule);
    }

}
