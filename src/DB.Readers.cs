/*
 * Exposes reader data (reader access rows, reader formats, format rules, rule data and readers) as
 * thin wrappers over singleton data-access objects such as ReaderDB.Instance, as one part of the
 * partial DB class that carries the service interfaces listed on its declaration. Every method
 * first calls SetThreadPriorityAndCulture and then delegates to the matching data object. Reads
 * log any exception and may call themselves again depending on a GetCallerFunction comparison;
 * otherwise they return null, or 0 for the count. Writes run the data call while holding the
 * shared objUpdateLock and log and swallow failures. Format, rule and reader edits then raise a
 * change notification, while reader-access and reader-status writes raise none.
 */
using System;
using System.Data.SqlClient;
using Brarenix.Musketeer.Shared.ACCSInterface;
using System.Runtime.Remoting.Lifetime;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server
{
    sealed internal partial class DB : MarshalByRefObject,
        IAccessGrp,
        ICards,
        IDepartment,
        IDoors,
        IEmployees,
        IEvent,
        IHoliday,
        IMessage,
        INetworks,
        IPanels,
        IReaders,
        ITimeZone,
        IOperator,
        IAccReaderTZ,
        IProtocol,
        IReports,
        IAreaReader,
        IAccessArea,
        IStatusMap,
        ISiteCode,
        IInput,
        IOutput,
        IInputGroup,
        IOutputGroup,
        IInputPanel,
        IOutputPanel,
        ILinksPanel,
        ILinkAlarmPC,
        IAntipReader,
        IGlobalAp,
        ISlot,
        IDownload,
        IEmployeeUserField,
        IBackup,
        IRun,
        IColor,
        IUserField,
        IUserFieldList,
        ICompanyDetails,
        IPanelFilter,
        IAlarm,
        IViTraxServer,
        ICameraViTrax,
        ICameraOptions,
        ICameraSnapshots,
        IReaderAccess,
        IDoorWarning,
        INetworksDaylight,
        IEventFilter,
        IHlxPanel,
        IHlxAutomationSettings,
        IHlxMessage,
        IHlxZone,
        IHlxEnrollment,
        IHlxDelays,
        IHlxAutoArming,
        IHlxSirens,
        IHlxGeneralSecurity,
        IHlxExtendedOption,
        IHlxCommunication,
        IHlxGprs,
        IHlxPrivateReporting,
        IHlxCentralStation,
        IHlxMiscellaneous,
        IHlxProtocol,
        IHlxSecurity,
        IHlxEvent,
        IHLXACLink,
        IHLXACLinkVideoPopup,
        IHLXDoorRemoteActivation,
        IHLXReaderRemoteActivation,
        IUserGroupCarParking,
        IExtraAction,
        ITASchedule,
        ITAPayment,
        ITABreak,
        ITATimegroup,
        ITAReaders,
        ITAReport,
        ITAPreview,
        ITAEvents,
        ITADetails,
        IReaderRuleData,
        IReaderFormat,
        IReaderFormatRules,
        IUserCardAndCardGroup,
        ICardAutomations,
        ICardClubDesign,
        IUserStatus,
        IHikVisionServer,
        IHikVisionCamera,
        IInterlink,
        ICardDesignField
        , ITimeKeeper
        ,ISite,
        ILprServer,
       IVehicle,
       IVehicleManufactor,
       IVehicleType,
       IVehicleAccessGroup,
       IVehicleAccessGrpCameraTZ,
       IInputLprPanel,
       IGeneralCComm,
       ILPROutput,
       IReportAuto,
       IACComm
    {
        // Returns the access rows stored for a PC name. On failure it logs and compares
        // GetCallerFunction(1) with GetCallerFunction(2). If they differ, it re-enters itself with
        // the same argument and returns whatever that call returns. The re-entered call runs the
        // same comparison in its own catch block. When the two values match, the method returns
        // null, so callers must handle a null array.
        public ReaderAccessInfo[] GetReaderAccessByPcName(string pcname)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderAccessDB.Instance.GetReaderAccessByPcName(pcname);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // The retry is a plain recursive call with unchanged arguments, so it repeats the
                // same data-layer query from the start.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReaderAccessByPcName(pcname);
                return null;
            }
        }

        // Looks up the access entry for one reader number on one PC and follows the same log,
        // compare and retry path as the method above. It returns null when no retry is made.
        public ReaderAccessInfo GetReaderAccessByReaderAndPcName(int rdr, string pcname)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderAccessDB.Instance.GetReaderAccessByReaderAndPcName(rdr, pcname);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReaderAccessByReaderAndPcName(rdr, pcname);
                return null;
            }
        }

        // Inserts an access row while holding objUpdateLock, so the insert is serialised with
        // every other write here that takes the same lock. It returns the data layer's integer
        // result. No change event is raised for access rows.
        public int InsertReaderAccess(ReaderAccessInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    return ReaderAccessDB.Instance.InsertReaderAccess(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }

            // Reached only when the try block throws. A caller cannot tell this 0 from a
            // data-layer result that is itself 0.
            return 0;
        }

        // Exceptions are logged and swallowed, so the caller gets no signal when the row was not
        // written.
        public void UpdateReaderAccess(ReaderAccessInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    ReaderAccessDB.Instance.UpdateReaderAccess(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Deletes one access row by its id under the same lock. Failures are only logged.
        public void DeleteReaderAccess(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    ReaderAccessDB.Instance.DeleteReaderAccess(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        // Deletes by reader number instead of by row id, under the same lock and with the same
        // silent failure handling.
        public void DeleteReaderAccessByReader(int rdr)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    ReaderAccessDB.Instance.DeleteReaderAccessByReader(rdr);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }


        // Returns every stored reader format, or null once the retry path declines to re-enter.
        public ReaderFormatInfo[] GetReaderFormats()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderFormatDB.Instance.GetReaderFormats();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReaderFormats();
                return null;
            }
        }

        // Fetches one format by ID. A thrown exception leads to the same retry-or-null path as the
        // other reads.
        public ReaderFormatInfo GetReaderFormatByID(int ID)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderFormatDB.Instance.GetReaderFormatByID(ID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReaderFormatByID(ID);
                return null;
            }
        }

        // Inserts a reader format under the lock, then announces it as READER_WIEGAND_FORMAT with
        // action NEW.
        public int InsertReaderFormat(ReaderFormatInfo ReaderFormat)
        {
            SetThreadPriorityAndCulture();
            try
            {
                int ret;
                lock (objUpdateLock)
                {
                    ret = ReaderFormatDB.Instance.InsertReaderFormat(ReaderFormat);
                }
                // The event is raised after the lock is released, and only if the insert did not
                // throw. It carries the caller's own ReaderFormat instance rather than a copy read
                // back from the store.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { ReaderFormat }, EntityType.READER_WIEGAND_FORMAT, EntityAction.NEW, false, false));
                return ret;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }

            // Returned whenever any statement in the try block throws, including the event raise
            // that follows the insert.
            return 0;
        }

        // Updates a format under the lock, then raises an UPD notification for the same instance.
        // If the update throws, no event is raised.
        public void UpdateReaderFormat(ReaderFormatInfo ReaderFormat)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    ReaderFormatDB.Instance.UpdateReaderFormat(ReaderFormat);
                }
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { ReaderFormat }, EntityType.READER_WIEGAND_FORMAT, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Delete Reader Format
        /// </summary>
        /// <param name="idReaderFormat"></param>
        public void DeleteReaderFormat(int idReaderFormat)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    ReaderFormatDB.Instance.DeleteReaderFormat(idReaderFormat);
                }
                // The delete notification carries a new ReaderFormatInfo with only ID set, because
                // this method never loads the deleted record. Listeners should read nothing but ID
                // from it.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { new ReaderFormatInfo { ID = idReaderFormat } }, EntityType.READER_WIEGAND_FORMAT, EntityAction.DELETE, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Returns the rules attached to a reader format id, using the shared log, compare and
        // retry-or-null path.
        public ReaderFormatRuleInfo[] GetReaderFormatRuleByReaderFormatId(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderFormatRulesDB.Instance.GetReaderFormatRuleByReaderFormatId(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReaderFormatRuleByReaderFormatId(id);
                return null;
            }
        }

        // Fetches a single format rule by its own ID.
        public ReaderFormatRuleInfo GetReaderFormatRuleByID(int ID)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderFormatRulesDB.Instance.GetReaderFormatRuleByID(ID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReaderFormatRuleByID(ID);
                return null;
            }
        }
        // Inserts a format rule under the lock and returns the data layer's result, or 0 on any
        // exception.
        public int InsertReaderFormatRule(ReaderFormatRuleInfo ReaderFormatRule)
        {
            SetThreadPriorityAndCulture();
            try
            {
                int ret;
                lock (objUpdateLock)
                {
                    ret = ReaderFormatRulesDB.Instance.InsertReaderFormatRule(ReaderFormatRule);
                }
                // Format rules are announced as READER_WIEGAND_FORMATS_CONTENT. The reader rule
                // data methods below use the same entity type, so listeners receive both kinds of
                // change under one type and must check the entity's runtime class.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { ReaderFormatRule }, EntityType.READER_WIEGAND_FORMATS_CONTENT, EntityAction.NEW, false, false));
                return ret;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }

            return 0;
        }

        // Updates a rule under the lock. The UPD event fires only after the store call returns
        // without throwing.
        public void UpdateReaderFormatRule(ReaderFormatRuleInfo ReaderFormatRule)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    ReaderFormatRulesDB.Instance.UpdateReaderFormatRule(ReaderFormatRule);
                }
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { ReaderFormatRule }, EntityType.READER_WIEGAND_FORMATS_CONTENT, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteReaderFormatRule(int idReaderFormatRule)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    ReaderFormatRulesDB.Instance.DeleteReaderFormatRule(idReaderFormatRule);
                }
                // As with formats, the DELETE event carries a fresh ReaderFormatRuleInfo holding
                // only the deleted ID.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { new ReaderFormatRuleInfo { ID = idReaderFormatRule } }, EntityType.READER_WIEGAND_FORMATS_CONTENT, EntityAction.DELETE, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Returns all reader rule data rows, or null when the retry path gives up.
        public ReaderRuleDataInfo[] GetReaderRules()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderRuleDataDB.Instance.GetReaderRules();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReaderRules();
                return null;
            }
        }

        // Fetches one rule-data row by ID.
        public ReaderRuleDataInfo GetReaderRuleByID(int ID)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderRuleDataDB.Instance.GetReaderRuleByID(ID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReaderRuleByID(ID);
                return null;
            }
        }

        // Returns the rule-data rows linked to one format rule id, so this is the lookup that ties
        // rule data to the rules above.
        public ReaderRuleDataInfo[] GetReaderRuleByFormatRuleId(int iFormatRuleId)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderRuleDataDB.Instance.GetReaderRuleByFormatRuleId(iFormatRuleId);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReaderRuleByFormatRuleId(iFormatRuleId);
                return null;
            }
        }

        // Inserts a whole array of rule data in one data-layer call while holding the lock, so the
        // elements are not interleaved with other locked writes.
        public void InsertReaderRuleData(ReaderRuleDataInfo[] ReaderRule)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    ReaderRuleDataDB.Instance.InsertReaderRuleData(ReaderRule);
                }
                // The array itself becomes the entity list of a single NEW event.
                // ReaderRuleDataInfo is placed in a BaseEntityInfo[] elsewhere in this file, and
                // array covariance lets the typed array stand in for BaseEntityInfo[]. One
                // notification covers every element.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(ReaderRule, EntityType.READER_WIEGAND_FORMATS_CONTENT, EntityAction.NEW, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Updates a single rule-data row and announces it as READER_WIEGAND_FORMATS_CONTENT with
        // UPD.
        public void UpdateReaderRule(ReaderRuleDataInfo ReaderRule)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    ReaderRuleDataDB.Instance.UpdateReaderRule(ReaderRule);
                }
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { ReaderRule }, EntityType.READER_WIEGAND_FORMATS_CONTENT, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteReaderRule(int idReaderRule)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    ReaderRuleDataDB.Instance.DeleteReaderRule(idReaderRule);
                }
                // The DELETE event carries a new ReaderRuleDataInfo with only ID set, like the
                // other delete notifications.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { new ReaderRuleDataInfo { ID = idReaderRule } }, EntityType.READER_WIEGAND_FORMATS_CONTENT, EntityAction.DELETE, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Fetches one reader by id, returning null when a failure is not retried.
        public ReaderInfo GetReaderById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderDB.Instance.GetReaderById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReaderById(id);
                return null;
            }
        }

        // Returns the readers tied to a reader format id. This is the same id that
        // UpdateReadersByReaderFormat takes.
        public ReaderInfo[] GetReadersByReaderFormat(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderDB.Instance.GetReadersByReaderFormat(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReadersByReaderFormat(id);
                return null;
            }
        }

        // Returns every reader through the shared retry-or-null path.
        public ReaderInfo[] GetReaders()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderDB.Instance.GetReaders();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReaders();
                return null;
            }
        }

        // On a final failure this returns 0 rather than null. A caller cannot tell that from a
        // real count of zero readers.
        public int GetReadersNum()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderDB.Instance.GetReadersNum();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReadersNum();
                return 0;
            }
        }


        // Returns the readers attached to a door id.
        public ReaderInfo[] GetReadersByDoor(int door)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderDB.Instance.GetReadersByDoor(door);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReadersByDoor(door);
                return null;
            }
        }

        // Returns the readers belonging to a panel id.
        public ReaderInfo[] GetReadersByPanel(int pnlid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderDB.Instance.GetReadersByPanel(pnlid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReadersByPanel(pnlid);
                return null;
            }
        }

        // Finds a reader by its slot byte together with a panel id. Both values are passed
        // straight to ReaderDB.
        public ReaderInfo GetReaderBySlot(byte rdr, int pnlid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderDB.Instance.GetReaderBySlot(rdr, pnlid);

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReaderBySlot(rdr, pnlid);
                return null;
            }
        }

        // Passes the acc value straight to ReaderDB.GetReadersFreeByAcc and follows the usual
        // retry-or-null path.
        public ReaderInfo[] GetReadersFreeByAcc(int acc)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReaderDB.Instance.GetReadersFreeByAcc(acc);

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReadersFreeByAcc(acc);
                return null;
            }
        }

        // Writes reader status under the lock but raises neither notification, unlike UpdateReader
        // below. Listeners therefore see no event for status-only changes.
        public void UpdateReaderStatus(ReaderInfo rdr)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    ReaderDB.Instance.UpdateReaderStatus(rdr);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Updates a reader under the lock, then raises two notifications outside it.
        public void UpdateReader(ReaderInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    ReaderDB.Instance.UpdateReader(info);
                }
                // First, RaiseReadersUpdated receives the result of GetPanelsById for the reader's
                // IdPanel. Then an EntityChanged for READER with UPD follows. If the panel lookup
                // or the first raise throws, the second event is skipped and the error is only
                // logged.
                RaiseReadersUpdated(GetPanelsById(info.IdPanel));
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.READER, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        //when updating reader format also have to update all the readers that use it.
        public void UpdateReadersByReaderFormat(int id)
        {
            // Calls SetThreadPriorityAndCulture like every other method here, before taking the
            // lock.
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // Unlike the other writes here, the event is raised inside the lock. Handlers
                    // therefore run while objUpdateLock is held, and any other thread that needs
                    // the lock waits until they finish. ReaderDB's return value is wrapped in
                    // EntityEventArgs and announced as DownloadInserted. If the data call throws,
                    // no event is raised.
                    RaiseDownloadInserted(this, new EntityEventArgs(ReaderDB.Instance.UpdateReadersByReaderFormat(id)));
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the caller cannot tell whether the readers
                // were updated or the event was sent.
                RILCommonDebug.ErrorLog(ex);
            }
        }

    }
}
