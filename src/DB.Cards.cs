/*
 * Exposes card, colour, company-detail, department and door operations of the server DB object by
 * passing each call to the matching singleton data class, such as CardsDB.Instance or
 * DepartmentDB.Instance. Every method calls SetThreadPriorityAndCulture first and then works
 * inside a try block. A read that throws is logged and retried once by calling itself; if the
 * retry also fails, it returns null or false. A write holds objUpdateLock only around the
 * data-class call, then raises an entity-changed notification outside the lock. Failure handling
 * differs between writes: card deletes rethrow, inserts return 0 or null, and updates and
 * department deletes only log.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACCSInterface;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class DB : MarshalByRefObject, IAccessGrp, ICards, IDepartment, IDoors, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ
        , IProtocol, IReports, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC
        , IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter
        , IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel
        , IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption
        , IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup
        , IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails
        , IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink
        , ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ
        , IInputLprPanel, IGeneralCComm, ILPROutput, IReportAuto, IACComm
    {
		#region ICards
        // Turns the whole array into one CardInfo result as CardsDB decides; the caller gets null
        // when both the first attempt and the retry throw.
        public CardInfo CardsExist(CardInfo[] cards)
        {
            // This runs before the try, so if it throws, the exception reaches the caller with no
            // logging and no retry.
            SetThreadPriorityAndCulture();
            try
            {
                return CardsDB.Instance.CardsExist(cards);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Retries by calling itself only when GetCallerFunction(1) and
                // GetCallerFunction(2) differ. When the retry fails too, both report this same
                // method, so it returns null instead of recursing again.
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? CardsExist(cards): null);
            }
        }

        // Checks card codes from..to for the given card type and site; the meaning of the range
        // bounds, inclusive or not, is decided by CardsDB.
        public bool CardRangeExist(byte card, short site, ulong from, ulong to)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CardsDB.Instance.CardRangeExist(card, site, from, to);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // The && short-circuits. If the caller names match, the result is false without
                // another call, so a repeated failure reads the same as "range does not exist".
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) && CardRangeExist(card, site, from, to));
            }
        }

        public CardInfo GetCardById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CardsDB.Instance.GetCardById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCardById(id): null);
            }
        }

        // Being internal, this is callable only from inside the server assembly, not through a
        // remoted interface; it is looked up by card number within one panel.
        internal CardInfo GetCardByPanel(int cardnum, int pnlid)
        {
			SetThreadPriorityAndCulture();
			try
            {
                return CardsDB.Instance.GetCardByPanel(cardnum, pnlid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Same single-retry pattern as the public reads; a second failure yields null, the
                // same value a caller would see for "no card".
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCardByPanel(cardnum, pnlid): null);
            }
        }

        // The slot id comes first and the panel id second, the reverse of GetCardByPanel's
        // number-then-panel order, so argument order matters when switching between the two.
        internal CardInfo GetCardByPanelAndSlot(int IdSlot, int IdPanel)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CardsDB.Instance.GetCardByPanelAndSlot(IdSlot, IdPanel);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCardByPanelAndSlot(IdSlot, IdPanel) : null);
            }
        }

        // The card type arrives here as a raw byte, while GetFacilityByCardType takes the
        // eCardType enum; callers convert before calling.
        public CardInfo GetCardByCodes(ulong cardcode, int sitecode, byte eCardType)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CardsDB.Instance.GetCardByCodes(cardcode, sitecode, eCardType);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCardByCodes(cardcode, sitecode, eCardType) : null);
            }
        }

        // Asks whether quan consecutive card codes starting at startID are unused for this type
        // and site, e.g. startID 1000 with quan 50 covers the block that begins at 1000.
        public bool GetIfCardsFree(ulong startID, int quan, byte eCardType, int iSiteCode)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CardsDB.Instance.GetIfCardsFree(startID, quan, eCardType, iSiteCode);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // After a repeated failure this returns false, so callers treat a database error
                // as "block not free" rather than risk handing out used codes.
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) && GetIfCardsFree(startID, quan, eCardType, iSiteCode));
            }
        }

        // Returns every card as CardsDB loads it; null, not an empty array, signals that both
        // attempts failed.
        public CardInfo[] GetCards()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CardsDB.Instance.GetCards();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCards(): null);
            }
        }

        public CardInfo[] GetCardsByUser(int usr)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CardsDB.Instance.GetCardsByUser(usr);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCardsByUser(usr): null);
            }
        }

        // Returns a jagged array whose inner arrays are built by CardsDB for the given user;
        // callers must null-check the outer array after a double failure.
        public CardInfo[][] GetCardsFreeAndByUser(int usr)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CardsDB.Instance.GetCardsFreeAndByUser(usr);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCardsFreeAndByUser(usr): null);
            }
        }

        // The CardFlt filter object is passed through unchanged; all filtering happens in CardsDB.
        public CardInfo[] GetCardsByUsers(CardFlt flt)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CardsDB.Instance.GetCardsByUsers(flt);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCardsByUsers(flt): null);
            }
        }

        // Internal lookup of cards tied to a download id on one panel, used only inside the server
        // assembly.
        internal CardInfo[] GetCardsByDownloadId(int dwn, int pnl)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CardsDB.Instance.GetCardsByDownloadId(dwn, pnl);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCardsByDownloadId(dwn, pnl): null);
            }
        }

        // Returns facility (site) numbers for the card type; null on double failure.
        public int[] GetFacilityByCardType(eCardType card)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CardsDB.Instance.GetFacilityByCardType(card);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFacilityByCardType(card): null);
            }
        }

        public CardInfo[] GetFreeCards()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CardsDB.Instance.GetFreeCards();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFreeCards(): null);
            }
        }

        public CardInfo[] GetUsedCards()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CardsDB.Instance.GetUsedCards();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetUsedCards(): null);
            }
        }

        // A failed delete is logged and rethrown, unlike most writes here, so remote callers see
        // the exception; no notification is raised because the raise comes after the delete inside
        // the try.
        public void DeleteCard(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // objUpdateLock serialises this delete with every other write in the class that
                // locks the same object, so two writes never run in the data layer at once.
                lock (objUpdateLock)
                {
                    CardsDB.Instance.DeleteCard(id);
                }
                // The notification is raised after the lock is released and carries only a stub
                // CardInfo holding the deleted ID, since the full record is gone.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { new CardInfo { ID = id } }, EntityType.EMPLOYEECARD, EntityAction.DELETE, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                throw;
            }
        }

        // Deletes all ids in one data-layer call under a single lock, then announces them
        // together.
        public void DeleteCards(int[] ids)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    CardsDB.Instance.DeleteCards(ids);
                }
                // Each id becomes its own stub, so ids {4, 9} give a notification with two
                // CardInfo objects whose IDs are 4 and 9.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(ids.Select(id => new CardInfo { ID = id }).ToArray(), EntityType.EMPLOYEECARD, EntityAction.DELETE, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                throw;
            }
        }

        // Returns the value CardsDB.InsertCard produced, or 0 after any failure; a failure raises
        // no notification.
        public int InsertCard(CardInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                int ret;
                lock (objUpdateLock)
                {
                    ret = CardsDB.Instance.InsertCard(info);
                }
                // The notification carries the same info instance the caller passed in; ret is not
                // copied into it here.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.EMPLOYEECARD, EntityAction.NEW, false, false));
                return ret;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }

        // Inserts the cards along with the access-group id; the notification carries the array
        // CardsDB returned, not the input array.
        public CardInfo[] MassInsertCards(CardInfo[] cards, int accgrp)
        {
            SetThreadPriorityAndCulture();
            try
            {
                CardInfo[] ret;
                lock (objUpdateLock)
                {
                    ret = CardsDB.Instance.MassInsertCards(cards, accgrp);
                }
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(ret, EntityType.EMPLOYEECARD, EntityAction.NEW, false, false));
                return ret;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // On failure the caller gets null and no NEW notification is sent, so listeners
                // are not told about a partial insert.
                return null;
            }
        }

        // Same as the overload above but without an access group; the returned array is both the
        // result and the notification payload.
        public CardInfo[] MassInsertCards(CardInfo[] cards)
        {
            SetThreadPriorityAndCulture();
            try
            {
                CardInfo[] ret;
                lock (objUpdateLock)
                {
                    ret = CardsDB.Instance.MassInsertCards(cards);
                }
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(ret, EntityType.EMPLOYEECARD, EntityAction.NEW, false, false));
                return ret;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return null;
            }
        }

        // Exceptions are logged and swallowed, so a caller cannot tell that the update failed;
        // listeners get no UPD notification in that case.
        public void UpdateCard(CardInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    CardsDB.Instance.UpdateCard(info);
                }
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.EMPLOYEECARD, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Updates the whole batch under one lock and then sends one UPD notification listing every
        // passed-in info.
        public void MassUpdateCards(CardInfo[] infos)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    CardsDB.Instance.MassUpdateCards(infos);
                }
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(infos, EntityType.EMPLOYEECARD, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Records that the cards were shown for the given automation id under the write lock, but
        // raises no entity-changed notification, so listeners are not told of this change.
        public void MarkCardsAsShown(int[] cardids, int automationid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    CardsDB.Instance.MarkCardsAsShown(cardids, automationid);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region IColor Members
        // Unlike the other writes here, this takes no objUpdateLock and raises no notification;
        // failures are only logged.
        public void UpdateColor(ColorInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                ColorDB.Instance.UpdateColor(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Reads the single colour record; null after a failed retry.
        public ColorInfo GetColor()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ColorDB.Instance.GetColor();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetColor() : null);
            }
        }
        #endregion

        #region ICompanyDetails Members
        // Reads the single company-details record, retried once on failure like the other reads.
        public CompanyDetailsInfo GetCompanyDetails()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CompanyDetailsDB.Instance.GetCompanyDetails();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetCompanyDetails() : null);
            }
        }

        // Serialised with the other writes through objUpdateLock, but no entity-changed
        // notification follows.
        public void UpdateCompanyDetails(CompanyDetailsInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    CompanyDetailsDB.Instance.UpdateCompanyDetails(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region IDepartment Members
        // The visitor flag is forwarded unchanged; which departments it selects is decided in
        // DepartmentDB.
        public DepartmentInfo[] GetDepartment(bool bVisitor)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return DepartmentDB.Instance.GetDepartment(bVisitor);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetDepartment(bVisitor): null);
            }
        }

        public DepartmentInfo GetDepartmentById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return DepartmentDB.Instance.GetDepartmentById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetDepartmentById(id) : null);
            }
        }

        // Unlike DeleteCard, a failure here is logged and swallowed, so the caller cannot detect
        // it; the DELETE notification is sent only after a successful delete.
        public void DeleteDepartment(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    DepartmentDB.Instance.DeleteDepartment(id);
                }
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { new DepartmentInfo { ID = id } }, EntityType.DEPARTMENT, EntityAction.DELETE, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Returns the value DepartmentDB.InsertDepartment produced, or 0 after a failure, in which
        // case no NEW notification is raised.
        public int InsertDepartment(DepartmentInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                int ret;
                lock (objUpdateLock)
                {
                    ret = DepartmentDB.Instance.InsertDepartment(info);
                }
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.DEPARTMENT, EntityAction.NEW, false, false));
                return ret;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }

        // Failures are logged only; the UPD notification carrying the passed-in info follows only
        // a successful update.
        public void UpdateDepartment(DepartmentInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    DepartmentDB.Instance.UpdateDepartment(info);
                }
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.DEPARTMENT, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region IDoors Members

        // Single door lookup by id; null when both attempts throw.
        public DoorInfo GetDoorById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return DoorsDB.Instance.GetDoorById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetDoorById(id) : null);
            }
        }
        #endregion
    }
}
