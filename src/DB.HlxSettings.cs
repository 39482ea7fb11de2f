/*
 * Exposes stored settings sections, HLX event records and door remote activation links to remote
 * callers as part of the DB class, forwarding each call to the matching singleton data object such
 * as HlxDelaysDB.Instance. Every method first calls SetThreadPriorityAndCulture on the calling
 * thread and then makes one forwarded call. Writes are serialized on the shared objUpdateLock, so
 * they never overlap with writes made elsewhere in DB under the same lock. Settings updates then
 * raise an EntitiesChangedEventArgs notification unless noevents is set. Failures are logged and
 * swallowed: reads may call themselves again, and anything returning a value gives null.
 */
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;
using System;

namespace Brarenix.Musketeer.Server
{
    sealed internal partial class DB : MarshalByRefObject,
     IAccessGrp, ICards, IDepartment, IDoors, IEmployees, IEvent, IHoliday, IMessage, INetworks,
        IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IReports, IAreaReader, IAccessArea, IStatusMap, ISiteCode,
        IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot,
        IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm,IViTraxServer, ICameraViTrax,
        ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning,  INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings,
        IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption,
        IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation,
        IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails,
        IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera,
        IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, IInputLprPanel, IGeneralCComm, ILPROutput, IReportAuto, IACComm

    {
        #region IHlxAutomationSettings Members

        // Fetches the automation settings record for the given id; the result comes straight from
        // HlxAutomationSettingsDB, so any lookup rules belong to that layer.
        public HlxAutomationSettingsInfo GetHlxAutomationSettingsInfo(Int32 id)
        {
            // Runs before the try block, so an exception thrown here reaches the remote caller
            // instead of being logged and turned into null.
            this.SetThreadPriorityAndCulture();
            try
            {
                return HlxAutomationSettingsDB.Instance.GetHlxAutomationSettingsInfo(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                // Retries by calling itself only when the two caller frames reported by
                // GetCallerFunction differ. The retry is the only bound on this recursion, so if
                // every attempt throws, the number of attempts depends on what those frames
                // report.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHlxAutomationSettingsInfo(id);
                // Reached when the retry condition fails, so callers must treat null as a failed
                // read, not as a missing record.
                return null;
            }
        }
        // Internal form of the update. The noevents flag is passed to the DB layer and also stops
        // the change notification, letting server-side code save quietly.
        internal void UpdateHlxAutomationSettingsInfo(HlxAutomationSettingsInfo info, bool noevents)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                // The lock covers only the DB write, because a lock statement without braces
                // guards just the next statement. The change event is therefore raised after
                // objUpdateLock is released, and handlers run without holding it.
                lock (objUpdateLock)
                    HlxAutomationSettingsDB.Instance.UpdateHlxAutomationSettingsInfo(info, noevents);
                // Sends a one-element entity array tagged HLX_AUTO_SETTINGS with action UPD. If
                // the DB write throws, control jumps to the catch and no event is raised, so
                // listeners only hear about writes that returned normally.
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_AUTO_SETTINGS, EntityAction.UPD, false, false));
            }
            catch (Exception exc)
            {
                // The exception is swallowed and the method returns normally, so a caller cannot
                // tell a failed update from a successful one.
                RILCommonDebug.ErrorLog(exc);
            }
        }
        // Public form used through the interface; it always passes noevents as false, so every
        // remote update produces a change notification.
        public void UpdateHlxAutomationSettingsInfo(HlxAutomationSettingsInfo info)
        {
            this.UpdateHlxAutomationSettingsInfo(info, false);
        }
        #endregion

        #region IHlxCentralStation Members

        // Central station settings are read the same way as the other sections: log on exception,
        // retry under the caller-frame check, otherwise null.
        public HlxCentralStationInfo GetHlxCentralStationInfo(Int32 id)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                return HlxCentralStationDB.Instance.GetHlxCentralStationInfo(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHlxCentralStationInfo(id);
                return null;
            }
        }
        // Unlike the other sections in this file, the two-argument update is public here, so the
        // noevents flag can be chosen directly on a DB reference.
        public void UpdateHlxCentralStationInfo(HlxCentralStationInfo info, bool noevents)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    HlxCentralStationDB.Instance.UpdateHlxCentralStationInfo(info, noevents);
                // Uses HLX_CENTRAL_STATION as the entity type; listeners tell sections apart by
                // this value, not by the info class.
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_CENTRAL_STATION, EntityAction.UPD, false, false));
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }
        public void UpdateHlxCentralStationInfo(HlxCentralStationInfo info)
        {
            this.UpdateHlxCentralStationInfo(info, false);
        }
        #endregion

        #region IHlxCommunication Members

        // Returns the communication section typed as AbstractHlxCommunicationInfo; the concrete
        // object is whatever HlxCommunicationDB produces for the id.
        public AbstractHlxCommunicationInfo GetHlxCommunicationInfo(Int32 id)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                return HlxCommunicationDB.Instance.GetHlxCommunicationInfo(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHlxCommunicationInfo(id);
                return null;
            }
        }
        // Same write-then-notify sequence as the other settings sections, with the entity type
        // HLX_COMMUNICATION.
        internal void UpdateHlxCommunicationInfo(AbstractHlxCommunicationInfo info, bool noevents)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    HlxCommunicationDB.Instance.UpdateHlxCommunicationInfo(info, noevents);
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_COMMUNICATION, EntityAction.UPD, false, false));
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // Public entry that always raises the HLX_COMMUNICATION change event after a successful
        // write.
        public void UpdateHlxCommunicationInfo(AbstractHlxCommunicationInfo info)
        {
            this.UpdateHlxCommunicationInfo(info, false);
        }

        #endregion

        #region IHlxDelays Members

        // Reads the delays section for the id and follows the shared read-failure path.
        public HlxDelaysInfo GetHlxDelaysInfo(Int32 id)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                return HlxDelaysDB.Instance.GetHlxDelaysInfo(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHlxDelaysInfo(id);
                return null;
            }
        }
        // Writes the delays section under objUpdateLock and, unless noevents is set, raises
        // HLX_DELAYS / UPD.
        internal void UpdateHlxDelaysInfo(HlxDelaysInfo info, bool noevents)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    HlxDelaysDB.Instance.UpdateHlxDelaysInfo(info, noevents);
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_DELAYS, EntityAction.UPD, false, false));
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }
        // Passes noevents as false, so a remote delays update is always announced.
        public void UpdateHlxDelaysInfo(HlxDelaysInfo info)
        {
            this.UpdateHlxDelaysInfo(info, false);
        }
        #endregion
        #region HLXDoorRemoteActivation Members

        // Returns every remote activation link attached to the HLX id as an array; on a failure
        // that is not retried, the result is null rather than an empty array.
        public HLXDoorRemoteActivationInfo[] GetHLXDoorRemoteActivationInfoByHLX(Int32 id)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                return HLXDoorRemoteActivationDB.Instance.GetHLXDoorRemoteActivationInfoByHLX(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHLXDoorRemoteActivationInfoByHLX(id);
                return null;
            }
        }

        // Same lookup keyed by door id instead of HLX id, giving the links that point at one door.
        public HLXDoorRemoteActivationInfo[] GetHLXDoorRemoteActivationInfoLinkByDoor(Int32 id)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                return HLXDoorRemoteActivationDB.Instance.GetHLXDoorRemoteActivationInfoLinkByDoor(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHLXDoorRemoteActivationInfoLinkByDoor(id);
                return null;
            }
        }

        // Fetches a single link by its own id, so this id space differs from the door and HLX ids
        // used by the array lookups.
        public HLXDoorRemoteActivationInfo GetHLXDoorRemoteActivationInfoLinkByID(Int32 id)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                return HLXDoorRemoteActivationDB.Instance.GetHLXDoorRemoteActivationInfoLinkByID(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHLXDoorRemoteActivationInfoLinkByID(id);
                return null;
            }
        }

        // Returns the object handed back by the DB layer, not the argument, because info is
        // reassigned inside the lock. Any values that layer fills in, such as a new key, only
        // reach the caller through this return. Insert failures are not retried; they return null.
        public HLXDoorRemoteActivationInfo InsertHLXDoorRemoteActivationInfo(HLXDoorRemoteActivationInfo info)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    info = HLXDoorRemoteActivationDB.Instance.InsertHLXDoorRemoteActivationInfo(info);
                return info;
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return null;
            }
        }

        // Batch insert with no return value, so the caller gets back neither the inserted records
        // nor a sign of failure.
        public void InsertHLXDoorRemoteActivationInfos(HLXDoorRemoteActivationInfo[] infos)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    HLXDoorRemoteActivationDB.Instance.InsertHLXDoorRemoteActivationInfos(infos);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // Unlike the settings updates, link changes raise no EntitiesChangedEventArgs, so
        // listeners are not told about them.
        public void UpdateHLXDoorRemoteActivationInfo(HLXDoorRemoteActivationInfo info)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    HLXDoorRemoteActivationDB.Instance.UpdateHLXDoorRemoteActivationInfo(info);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // Removes the links for one door id; together with the HLX-id delete below, this clears
        // links from either end.
        public void DeleteHLXDoorRemoteActivationInfoDoorId(Int32 id)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    HLXDoorRemoteActivationDB.Instance.DeleteHLXDoorRemoteActivationInfoDoorId(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // Removes every link belonging to the HLX id; failures are logged and swallowed like the
        // other writes.
        public void DeleteHLXDoorRemoteActivationInfoHLXId(Int32 id)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    HLXDoorRemoteActivationDB.Instance.DeleteHLXDoorRemoteActivationInfoHLXId(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }
        // Removes one link by its own id, the same id used by
        // GetHLXDoorRemoteActivationInfoLinkByID.
        public void DeleteHLXDoorRemoteActivationInfoById(Int32 id)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    HLXDoorRemoteActivationDB.Instance.DeleteHLXDoorRemoteActivationInfoById(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }


        #endregion

        #region IHlxEnrollment Members

        // Reads the enrollment section and follows the shared log-and-retry path on failure.
        public HlxEnrollmentInfo GetHlxEnrollmentInfo(Int32 id)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                return HlxEnrollmentDB.Instance.GetHlxEnrollmentInfo(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHlxEnrollmentInfo(id);
                return null;
            }
        }
        // Writes enrollment settings under objUpdateLock and raises HLX_ENROLLMENT / UPD unless
        // noevents is set.
        internal void UpdateHlxEnrollmentInfo(HlxEnrollmentInfo info, bool noevents)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    HlxEnrollmentDB.Instance.UpdateHlxEnrollmentInfo(info, noevents);
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_ENROLLMENT, EntityAction.UPD, false, false));
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }
        // Remote entry that always announces the enrollment change.
        public void UpdateHlxEnrollmentInfo(HlxEnrollmentInfo info)
        {
            this.UpdateHlxEnrollmentInfo(info, false);
        }
        #endregion

        #region IHlxEvents Members

        // Returns all stored HLX events in one array; the size is whatever HlxEventDB returns,
        // with no paging here.
        public HlxEventInfo[] GetHlxEvents()
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                return HlxEventDB.Instance.GetHlxEvents();
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHlxEvents();
                return null;
            }
        }
        // Single event by id; a failed read that is not retried yields null, just like a lookup
        // that found nothing.
        public HlxEventInfo GetHlxEvent(Int32 id)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                return HlxEventDB.Instance.GetHlxEvent(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHlxEvent(id);
                return null;
            }
        }

        // Passes both bounds unchanged, so whether the ends of the range are inclusive, and how
        // DateTime kinds are compared, is decided by HlxEventDB.
        public HlxEventInfo[] GetHlxEventsByDate(DateTime dtFrom, DateTime dtTo)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                return HlxEventDB.Instance.GetHlxEventsByDate(dtFrom, dtTo);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHlxEventsByDate(dtFrom, dtTo);
                return null;
            }
        }
        // Filters events by panel id; the retry call passes the same pnlid.
        public HlxEventInfo[] GetHlxEventsByPanel(Int32 pnlid)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                return HlxEventDB.Instance.GetHlxEventsByPanel(pnlid);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHlxEventsByPanel(pnlid);
                return null;
            }
        }

        // Inserts a batch of events and returns the array produced by the DB layer. The return
        // happens inside the lock statement, which still releases objUpdateLock on exit. No change
        // event is raised, and any failure returns null without a retry.
        public HlxEventInfo[] InsertHlxEvent(HlxEventInfo[] infos)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    return HlxEventDB.Instance.InsertHlxEvent(infos);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return null;
            }
        }
        #endregion

        #region IHlxExtendedOption Members

        // Reads the extended options section using the shared read pattern.
        public HlxExtendedOptionInfo GetHlxExtendedOptionInfo(Int32 id)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                return HlxExtendedOptionDB.Instance.GetHlxExtendedOptionInfo(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHlxExtendedOptionInfo(id);
                return null;
            }
        }
        // Writes extended options under objUpdateLock and raises HLX_EXTENDED_OPTION / UPD only
        // when noevents is false and the write did not throw.
        internal void UpdateHlxExtendedOptionInfo(HlxExtendedOptionInfo info, bool noevents)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    HlxExtendedOptionDB.Instance.UpdateHlxExtendedOptionInfo(info, noevents);
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_EXTENDED_OPTION, EntityAction.UPD, false, false));
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }
        // Remote entry that always raises the change event.
        public void UpdateHlxExtendedOptionInfo(HlxExtendedOptionInfo info)
        {
            this.UpdateHlxExtendedOptionInfo(info, false);
        }
        #endregion

        #region IHlxGeneralSecurity Members

        // Reads the general security section; on a failure that is not retried, it returns null.
        public HlxGeneralSecurityInfo GetHlxGeneralSecurityInfo(Int32 id)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                return HlxGeneralSecurityDB.Instance.GetHlxGeneralSecurityInfo(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHlxGeneralSecurityInfo(id);
                return null;
            }
        }
        // Writes general security under objUpdateLock, then raises HLX_GENERAL_SECURITY / UPD
        // outside the lock unless noevents is set.
        internal void UpdateHlxGeneralSecurityInfo(HlxGeneralSecurityInfo info, bool noevents)
        {
            this.SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    HlxGeneralSecurityDB.Instance.UpdateHlxGeneralSecurityInfo(info, noevents);
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_GENERAL_SECURITY, EntityAction.UPD, false, false));
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }
        // Passes noevents as false, so every remote general security update is announced.
        public void UpdateHlxGeneralSecurityInfo(HlxGeneralSecurityInfo info)
        {
            this.UpdateHlxGeneralSecurityInfo(info, false);
        }
        #endregion
    }
}
