/*
 * Exposes the HLX panel, GPRS, message, miscellaneous and private-reporting settings through the
 * server's DB object, which derives from MarshalByRefObject and so can be called through a
 * remoting proxy. Each method hands the work to a per-entity singleton such as HlxPanelDB.Instance
 * and wraps that call in the same way. It first calls SetThreadPriorityAndCulture, then runs the
 * data call inside a try block that logs any exception through RILCommonDebug.ErrorLog. Failed
 * reads may call themselves again, guarded by a caller comparison. Writes run under the shared
 * objUpdateLock and then announce the change through RaiseEntityChanged after the lock is
 * released. The last region forwards subscriptions for four HLX communication events to backing
 * delegate fields.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Security.Cryptography;

using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    #region ACCommInterface

    internal sealed partial class DB : MarshalByRefObject
        , IAccessGrp
        , ICards
        , IDepartment
        , IDoors
        , IEmployees
        , IEvent
        , IHoliday
        , IMessage
        , INetworks
        , IPanels
        , IReaders
        , ITimeZone
        , IOperator
        , IAccReaderTZ
        , IProtocol
        , IReports
        , IAreaReader
        , IAccessArea
        , IStatusMap
        , ISiteCode
        , IInput
        , IOutput
        , IInputGroup
        , IOutputGroup
        , IInputPanel
        , IOutputPanel
        , ILinksPanel
        , ILinkAlarmPC
        , IAntipReader
        , IGlobalAp
        , ISlot
        , IDownload
        , IEmployeeUserField
        , IBackup
        , IRun
        , IColor
        , IUserField
        , IUserFieldList
        , ICompanyDetails
        , IPanelFilter
        , IAlarm
        , IViTraxServer
        , ICameraViTrax
        , ICameraOptions
        , ICameraSnapshots
        , IReaderAccess
        , IDoorWarning
        , INetworksDaylight
        , IEventFilter
        , IHlxPanel
        , IHlxAutomationSettings
        , IHlxMessage
        , IHlxZone
        , IHlxEnrollment
        , IHlxDelays
        , IHlxAutoArming
        , IHlxSirens
        , IHlxGeneralSecurity
        , IHlxExtendedOption
        , IHlxCommunication
        , IHlxGprs
        , IHlxPrivateReporting
        , IHlxCentralStation
        , IHlxMiscellaneous
        , IHlxProtocol
        , IHlxSecurity
        , IHlxEvent
        , IHLXACLink
        , IHLXACLinkVideoPopup
        , IHLXDoorRemoteActivation
        , IHLXReaderRemoteActivation
        , IUserGroupCarParking
        , IExtraAction
        , ITASchedule
        , ITAPayment
        , ITABreak
        , ITATimegroup
        , ITAReaders
        , ITAReport
        , ITAPreview
        , ITAEvents
        , ITADetails
        , IReaderRuleData
        , IReaderFormat
        , IReaderFormatRules
        , IUserCardAndCardGroup
        , ICardAutomations
        , ICardClubDesign
        , IUserStatus
        , IHikVisionServer
        , IHikVisionCamera
        , IInterlink
        , ICardDesignField
        , ITimeKeeper
        , ISite
        , ILprServer
        , IVehicle
        , IVehicleManufactor
        , IVehicleType
        , IVehicleAccessGroup
        , IVehicleAccessGrpCameraTZ
        , IInputLprPanel
        , IGeneralCComm
        , ILPROutput
        , IReportAuto
        , IACComm
    {
        #region IHlxGprs Members

        /// <summary>
        /// Get HlxGprsInfo from database by ID
        /// </summary>
        /// <param name="id">Key ID</param>
        /// <returns>HlxGprsInfo</returns>
        public HlxGprsInfo GetHlxGprsInfo(int id)
        {
            // Called before the try block, so it runs on every call, including each recursive
            // retry made from the catch below.
            SetThreadPriorityAndCulture();

            try
            {
                // Returns whatever the singleton data layer returns for this id; no null or range
                // check on id is made here.
                return HlxGprsDB.Instance.GetHlxGprsInfo(id);
            }
            catch (System.Exception ex)
            {
                // The exception is logged before any retry is attempted, so a failure that repeats
                // is logged once per attempt.
                RILCommonDebug.ErrorLog(ex);
                // Compares the caller names RILCommonDebug reports at depths 1 and 2. When they
                // match, the method gives up and returns null; otherwise it calls itself with the
                // same id. Whether a retry happens therefore depends on what those two calls
                // report for the current stack, and callers must be ready for a null result.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHlxGprsInfo(id);
            }
        }

        /// <summary>
        /// Updates HlxGprsInfo
        /// </summary>
        /// <param name="info">HlxGprsInfo object</param>
        /// <param name="noevents">No events</param>
        internal void UpdateHlxGprsInfo(HlxGprsInfo info, bool noevents)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // objUpdateLock is held only around the data-layer write, so updates made through
                // this object are serialised, while the getters in this class take no lock.
                lock (objUpdateLock)
                {
                    // noevents is also handed to the data layer, not just used for the event
                    // decision below.
                    HlxGprsDB.Instance.UpdateHlxGprsInfo(info, noevents);
                }
                // Raised after the lock is released, so subscribers do not run while holding
                // objUpdateLock. If the write throws, control jumps to the catch and no event is
                // raised. The event carries the same info object the caller passed in, tagged
                // HLX_GPRS and UPD.
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_GPRS, EntityAction.UPD, false, false));
            }
            catch (System.Exception ex)
            {
                // Update failures are logged and swallowed, so the caller gets no error. Unlike
                // the getters, the update is not retried.
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Updates HlxGprsInfo
        /// </summary>
        /// <param name="info">HlxGprsInfo object</param>
        public void UpdateHlxGprsInfo(HlxGprsInfo info)
        {
            // This public overload always raises the change event because it passes noevents as
            // false.
            UpdateHlxGprsInfo(info, false);
        }

        /// <summary>
        /// Get HlxMessageInfo from database by ID
        /// </summary>
        /// <param name="id">Key ID</param>
        /// <returns>HlxMessageInfo</returns>
        public HlxMessageInfo GetHlxMessageInfo(int id)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // Follows the same pattern as GetHlxGprsInfo: a direct pass-through to the message
                // data layer.
                return HlxMessageDB.Instance.GetHlxMessageInfo(id);
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Returns null when the caller comparison matches; otherwise it repeats the call
                // with the same id.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHlxMessageInfo(id);
            }
        }

        /// <summary>
        /// Updates HlxMessageInfo
        /// </summary>
        /// <param name="msg">HlxMessageInfo object</param>
        /// <param name="noevents">No events</param>
        internal void UpdateHlxMessageInfo(HlxMessageInfo msg, bool noevents)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // Uses the same order as UpdateHlxGprsInfo: a locked write first, then the
                // notification outside the lock.
                lock (objUpdateLock)
                {
                    HlxMessageDB.Instance.UpdateHlxMessageInfo(msg, noevents);
                }
                // Tagged HLX_MESSAGE; the event holds the caller's msg object.
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { msg }, EntityType.HLX_MESSAGE, EntityAction.UPD, false, false));
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Updates HlxMessageInfo
        /// </summary>
        /// <param name="msg">HlxMessageInfo object</param>
        public void UpdateHlxMessageInfo(HlxMessageInfo msg)
        {
            // Passes noevents as false, so the HLX_MESSAGE change event is raised.
            UpdateHlxMessageInfo(msg, false);
        }

        /// <summary>
        /// Get HlxMiscellaneousInfo from database by ID
        /// </summary>
        /// <param name="id">Key ID</param>
        /// <returns>HlxMiscellaneousInfo</returns>
        public HlxMiscellaneousInfo GetHlxMiscellaneousInfo(int id)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return HlxMiscellaneousDB.Instance.GetHlxMiscellaneousInfo(id);
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Uses the same caller-comparison retry as the other getters, returning null when
                // it gives up.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHlxMiscellaneousInfo(id);
            }
        }

        /// <summary>
        /// Updates HlxMiscellanousInfo
        /// </summary>
        /// <param name="info">HlxMiscellanousInfo object</param>
        public void UpdateHlxMiscellaneousInfo(HlxMiscellaneousInfo info, bool noevents)
        {
            // Unlike the GPRS and message versions, this noevents overload is public, so any
            // caller of this object can suppress the HLX_MISCELLANEOUS change event.
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    HlxMiscellaneousDB.Instance.UpdateHlxMiscellaneousInfo(info, noevents);
                }
                // The event is skipped when noevents is true or when the locked write above threw.
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_MISCELLANEOUS, EntityAction.UPD, false, false));
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Updates HlxMiscellanousInfo
        /// </summary>
        /// <param name="info">HlxMiscellanousInfo object</param>
        public void UpdateHlxMiscellaneousInfo(HlxMiscellaneousInfo info)
        {
            // Passes noevents as false, so the change event is raised.
            UpdateHlxMiscellaneousInfo(info, false);
        }

        /// <summary>
        /// Get all HLX HlxPanelInfos from database
        /// </summary>
        /// <returns>Array of HlxPanelInfos</returns>
        public AbstractHlxPanelInfo[] GetHlxPanelInfos()
        {
            SetThreadPriorityAndCulture();

            try
            {
                // Returns the data layer's array unchanged. On a failure that is not retried, the
                // fallback is null rather than an empty array, so callers must check for null
                // before iterating.
                return HlxPanelDB.Instance.GetHlxPanelInfos();
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHlxPanelInfos();
            }
        }

        /// <summary>
        /// Get if any HLX panels available in database
        /// </summary>
        /// <returns>bool</returns>
        public bool GetIfHLXPanels()
        {
            SetThreadPriorityAndCulture();

            try
            {
                return HlxPanelDB.Instance.GetIfHLXPanels();
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // The false fallback makes a failed lookup look the same as a database with no HLX
                // panels.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? false : GetIfHLXPanels();
            }
        }

        /// <summary>
        /// Get a HLX HlxPanelInfo from database by ID
        /// </summary>
        /// <param name="id">Key ID</param>
        /// <returns>HlxPanelInfo</returns>
        public AbstractHlxPanelInfo GetHlxPanelInfo(int id)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return HlxPanelDB.Instance.GetHlxPanelInfo(id);
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Returns null either when no panel is found by the data layer or when the retry
                // guard stops after an exception.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHlxPanelInfo(id);
            }
        }

        /// <summary>
        /// Updates HlxPanelInfo (Insert)
        /// </summary>
        /// <param name="pnl">HlxPanelInfo object</param>
        public AbstractHlxPanelInfo InsertHlxPanelInfo(AbstractHlxPanelInfo pnl)
        {
            SetThreadPriorityAndCulture();

            try
            {
                AbstractHlxPanelInfo retVal;
                lock (objUpdateLock)
                {
                    // The insert runs under the same lock as the updates, so it cannot interleave
                    // with them.
                    retVal = HlxPanelDB.Instance.InsertHlxPanelInfo(pnl);
                }
                // The event carries retVal, the object returned by the data layer, rather than
                // pnl, so subscribers see what the insert produced. It is always raised on
                // success, because this method has no noevents flag.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { retVal }, EntityType.HLX_PANEL, EntityAction.NEW, false, false));
                return retVal;
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // The insert is never retried. Any exception yields null and no NEW event is
                // raised.
                return null;
            }
        }

        /// <summary>
        /// Check if Address is unique
        /// </summary>
        /// <param name="info">Panel info</param>
        /// <returns>True if unique</returns>
        public bool IsAddressUnique(AbstractHlxPanelInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return HlxPanelDB.Instance.IsAddressUnique(info);
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // A repeated failure reports false, meaning not unique, so a lookup error makes
                // the address count as taken.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? false : IsAddressUnique(info);
            }
        }

        /// <summary>
        /// Updates HlxPanelInfo
        /// </summary>
        /// <param name="pnl">HlxPanelInfo object</param>
        /// <param name="noevent">No events</param>
        private AbstractHlxPanelInfo UpdateHlxPanelInfo(AbstractHlxPanelInfo pnl, bool noevent)
        {
            // This overload is private, so only members of this class can suppress the HLX_PANEL
            // update event; outside callers go through the overload that passes false.
            SetThreadPriorityAndCulture();

            try
            {
                AbstractHlxPanelInfo retVal;
                lock (objUpdateLock)
                {
                    retVal = HlxPanelDB.Instance.UpdateHlxPanelInfo(pnl, noevent);
                }
                // Unlike InsertHlxPanelInfo, the event carries the input pnl while the method
                // returns the data layer's result retVal, and these need not be the same object.
                if (!noevent) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { pnl }, EntityType.HLX_PANEL, EntityAction.UPD, false, false));
                return retVal;
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Returns null on any failure, with no retry and no event.
                return null;
            }
        }

        /// <summary>
        /// HlxPanelInfoStatus
        /// </summary>
        /// <param name="pnl">HlxPanelInfo object</param>
        public void UpdateHlxPanelInfoStatus(AbstractHlxPanelInfo pnl)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // The status write takes the same lock as full updates but raises no change event,
                // so RaiseEntityChanged subscribers are not told of status changes.
                lock (objUpdateLock)
                {
                    HlxPanelDB.Instance.UpdateHlxPanelInfoStatus(pnl);
                }
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Update HlxPanelInfoVersion
        /// </summary>
        /// <param name="pnl">HlxPanelInfo object</param>
        public void UpdateHlxPanelInfoVersion(AbstractHlxPanelInfo pnl)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // The version write is likewise locked and raises no event.
                    HlxPanelDB.Instance.UpdateHlxPanelInfoVersion(pnl);
                }
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Update HlxPanelInfoInstallerOld
        /// </summary>
        /// <param name="pnl">HlxPanelInfo object</param>
        public void UpdateHlxPanelInfoInstallerCodeOld(AbstractHlxPanelInfo pnl)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // The old installer-code write is locked and silent, like the status and
                    // version writes; exceptions are only logged.
                    HlxPanelDB.Instance.UpdateHlxPanelInfoInstallerCodeOld(pnl);
                }
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Updates HlxPanelInfo
        /// </summary>
        /// <param name="pnl">HlxPanelInfo object</param>
        public AbstractHlxPanelInfo UpdateHlxPanelInfo(AbstractHlxPanelInfo pnl)
        {
            // Passes false, so a successful update raises the HLX_PANEL UPD event.
            return UpdateHlxPanelInfo(pnl, false);
        }

        /// <summary>
        /// Deletes HlxPanelInfo
        /// </summary>
        /// <param name="id">Key ID</param>
        public void DeleteHlxPanelInfo(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The panel is read before it is removed, and outside the lock, so the DELETE
                // event can carry the entity as it was before removal.
                AbstractHlxPanelInfo info = HlxPanelDB.Instance.GetHlxPanelInfo(id);
                lock (objUpdateLock)
                {
                    // The delete runs even when the read above returned null.
                    HlxPanelDB.Instance.DeleteHlxPanelInfo(id);
                }
                // No event is raised when the id matched no panel, that is, when the earlier read
                // returned null.
                if (info != null) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_PANEL, EntityAction.DELETE, false, false));
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Get HlxPrivateReportingInfo from database by ID
        /// </summary>
        /// <param name="id">Key ID</param>
        /// <param name="type">Reporting type</param>
        /// <returns>HlxPrivateReportingInfo</returns>
        public HlxPrivateReportingInfo GetHlxPrivateReportingInfo(int id, eHlxReportingType type)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The reporting type is passed along with id, so the lookup is keyed by both
                // values.
                return HlxPrivateReportingDB.Instance.GetHlxPrivateReportingInfo(id, type);
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // On a stopped retry the result is null for this id and type pair.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHlxPrivateReportingInfo(id, type);
            }
        }

        /// <summary>
        /// Updates HlxPrivateReportingInfo
        /// </summary>
        /// <param name="info">HlxPrivateReportingInfo object</param>
        /// <param name="type">Reporting type</param>
        /// <param name="noevents">No events</param>
        public void UpdateHlxPrivateReportingInfo(HlxPrivateReportingInfo info, eHlxReportingType type, bool noevents)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // type is needed by the data layer to choose the record to write.
                    HlxPrivateReportingDB.Instance.UpdateHlxPrivateReportingInfo(info, type, noevents);
                }
                // The event carries info but not type; subscribers get only the entity, tagged
                // HLX_PRIVATE_REPORTING.
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_PRIVATE_REPORTING, EntityAction.UPD, false, false));
            }
            catch (System.Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Updates HlxPrivateReportingInfo
        /// </summary>
        /// <param name="info">HlxPrivateReportingInfo object</param>
        /// <param name="type">Reporting type</param>
        public void UpdateHlxPrivateReportingInfo(HlxPrivateReportingInfo info, eHlxReportingType type)
        {
            // Passes noevents as false, so the private-reporting change event is raised.
            UpdateHlxPrivateReportingInfo(info, type, false);
        }

        #endregion

        #region IACComm

        // The explicit add and remove accessors forward subscriptions to the hlxRequest delegate
        // field, which this class can then invoke directly. The accessors add no locking of their
        // own.
        public event EventHandler<HlxRequestEventArgs> HlxRequest
        {
            add { hlxRequest += value; }
            remove { hlxRequest -= value; }
        }

        // Forwards subscriptions to the hlxUpdate delegate field in the same way.
        public event EventHandler<HlxUpdateEventArgs> HlxUpdate
        {
            add { hlxUpdate += value; }
            remove { hlxUpdate -= value; }
        }

        // Forwards subscriptions to the startSearchHlx field; handlers receive a
        // DeviceIdEventArgs.
        public event EventHandler<DeviceIdEventArgs> StartSearchHlx
        {
            add { startSearchHlx += value; }
            remove { startSearchHlx -= value; }
        }

        // Forwards subscriptions to the startReceiveEventsHlx field; it uses the same
        // DeviceIdEventArgs as StartSearchHlx.
        public event EventHandler<DeviceIdEventArgs> StartReceiveEventsHlx
        {
            add { startReceiveEventsHlx += value; }
            remove { startReceiveEventsHlx -= value; }
        }
        #endregion
    }

    #endregion
}
