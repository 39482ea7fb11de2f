/*
 * Passes HLX panel requests to whatever handlers are attached to the class's events, and wraps the
 * database layer for HLX reader remote activation links, security settings, sirens and zones. Each
 * command method builds an event-args object and raises the matching event only when a handler is
 * attached, so with no subscriber the call does nothing. Database wrappers call
 * SetThreadPriorityAndCulture first, then the BaseDB singleton, and log any exception; the getters
 * may then call themselves again. Writes run the BaseDB call inside a lock on objUpdateLock and,
 * unless noevents is set, afterwards raise RaiseEntityChanged with the changed entities.
 */
using System;
using System.Windows.Forms;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server.ACDAL;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class DB : MarshalByRefObject, IAccessGrp, ICards, IDepartment, IDoors, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IReports, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, IInputLprPanel, IGeneralCComm, ILPROutput, IReportAuto, IACComm
    {
        // The class only raises these events; what happens with a request depends entirely on the
        // subscribers.
        public event EventHandler<HlxFirmwareUpgradeEventArgs> StartFirmwareUpgradeHlx;
        public event EventHandler<HlxCommandEventArgs> HlxCommand;
        public event EventHandler<HlxSystemStatusEventArgs> HlxSystemStatusUpdate;
        public event EventHandler<HlxRemotePCActivationEventArgs> HlxRemotePCActivation;
        public event EventHandler<HlxRestoreDefaultSettingsEventArgs> HlxRestoreDefaultSettings;

        // Hands the panel id and the action list to the hlxRequest handler; nothing is queued, so
        // if no handler is attached the request is dropped without error.
        public void SendRequest(int hlxid, eHlxActions[] actions)
        {
            if (hlxRequest != null)
                hlxRequest(this, new HlxRequestEventArgs(hlxid, actions));
        }

        // Same pattern as SendRequest, but it carries a whole panel info object through the
        // hlxUpdate handler instead of just an id.
        public void SendUpdate(AbstractHlxPanelInfo hlx, eHlxActions[] actions)
        {
            if (hlxUpdate != null)
                hlxUpdate(this, new HlxUpdateEventArgs(hlx, actions));
        }

        // Only the panel id travels, wrapped in DeviceIdEventArgs; StartReceiveEvents uses the
        // same args type on a different handler.
        public void StartSearchBaudrate(int hlxid)
        {
            if (startSearchHlx != null)
                startSearchHlx(this, new DeviceIdEventArgs(hlxid));
        }


        // The zone and partition numbers are not checked here and reach the handler exactly as
        // given, together with the activation type.
        public void SendRemotePCActivation(int hlxid, eRemoteActivationType type, int zonenum, int partnumber)
        {
            if (this.HlxRemotePCActivation != null)
                HlxRemotePCActivation(this, new HlxRemotePCActivationEventArgs(hlxid, type, zonenum, partnumber));
        }
        public void RestoreDefaultSettings(int hlxid, eHlxDefault defmode)
        {
            if (this.HlxRestoreDefaultSettings != null)
                HlxRestoreDefaultSettings(this, new HlxRestoreDefaultSettingsEventArgs(hlxid, defmode));
        }

        public void StartReceiveEvents(int hlxid)
        {
            if(startReceiveEventsHlx != null)
                startReceiveEventsHlx(this, new DeviceIdEventArgs(hlxid));
        }

        // The firmware bytes and block length go into the args unchanged, so an empty array or a
        // block length of zero still reaches the handler.
        public void StartFirmwareUpgrade(int hlxid, byte[] firmware, byte blocklen)
        {
            if (StartFirmwareUpgradeHlx != null)
                this.StartFirmwareUpgradeHlx(this, new HlxFirmwareUpgradeEventArgs(hlxid, firmware, blocklen));
        }

        #region SystemStatus
        // Publishes a status time span to HlxSystemStatusUpdate subscribers, while
        // RequestSystemStatus asks for status through the generic HlxCommand event.
        public void SendSystemStatus(int hlxid, TimeSpan ts)
        {
           if (this.HlxSystemStatusUpdate != null)
                HlxSystemStatusUpdate(this, new HlxSystemStatusEventArgs(hlxid, ts));
        }
        public void RequestSystemStatus(int hlxid)
        {
            // HlxCommand subscribers tell this request apart from other commands only by the
            // command value.
            RaiseHlxCommand(hlxid, eHlxCommands.e_Hlx_Cmd_Sys_Status);
        }

        #endregion

        #region Private_method

        // Shared by the command-style requests; the args constructor takes the command first and
        // the panel id second, the reverse of this method's parameters.
        private void RaiseHlxCommand(int hlxid, eHlxCommands cmd)
        {
            if (this.HlxCommand != null)
                HlxCommand(this, new HlxCommandEventArgs(cmd, hlxid));
        }


        #endregion

        #region Hlx

        public HLXReaderRemoteActivationInfo[] GetHLXReaderRemoteActivationInfoByHLX(int id)
        {
            // Every wrapper in this region starts by setting thread priority and culture before it
            // touches the database.
            SetThreadPriorityAndCulture();
            HLXReaderRemoteActivationInfo[] res = null;
            try
            {
                res = BaseDB<HLXReaderRemoteActivationDB>.Instance.GetHLXReaderRemoteActivationInfoByHLX(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // After logging, the method calls itself again with the same id when
                // RILCommonDebug reports different caller functions at levels 1 and 2; when they
                // match, execution continues and res is returned.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return (GetHLXReaderRemoteActivationInfoByHLX(id));
            }
            // Holds the database result, or null when the call threw and no retry was made.
            return res;
        }

        public HLXReaderRemoteActivationInfo[] GetHLXReaderRemoteActivationInfoLinkByReader(int id)
        {
            // Same read-log-retry pattern as the lookup by HLX id, but filtered by reader id.
            SetThreadPriorityAndCulture();
            HLXReaderRemoteActivationInfo[] res = null;
            try
            {
                res = BaseDB<HLXReaderRemoteActivationDB>.Instance.GetHLXReaderRemoteActivationInfoLinkByReader(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return (GetHLXReaderRemoteActivationInfoLinkByReader(id));
            }
            return res;
        }

        public HLXReaderRemoteActivationInfo GetHLXReaderRemoteActivationInfoLinkByID(int id)
        {
            // Returns a single link row by its own id instead of an array.
            SetThreadPriorityAndCulture();
            HLXReaderRemoteActivationInfo res = null;
            try
            {
                res = BaseDB<HLXReaderRemoteActivationDB>.Instance.GetHLXReaderRemoteActivationInfoLinkByID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return (GetHLXReaderRemoteActivationInfoLinkByID(id));
            }
            return res;
        }

        public HLXReaderRemoteActivationInfo InsertHLXReaderRemoteActivationInfo(HLXReaderRemoteActivationInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The insert runs under objUpdateLock, so it cannot interleave with any other
                // write in this class that takes the same lock.
                lock (objUpdateLock)
                   info = BaseDB<HLXReaderRemoteActivationDB>.Instance.InsertHLXReaderRemoteActivationInfo(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // On failure the method returns null instead of the argument, so a null result is
                // the caller's only sign that nothing was inserted.
                return null;
            }
            // Returns the object handed back by the database layer, which replaced the argument
            // inside the lock.
            return info;
        }

        public void InsertHLXReaderRemoteActivationInfos(HLXReaderRemoteActivationInfo[] infos)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                   BaseDB<HLXReaderRemoteActivationDB>.Instance.InsertHLXReaderRemoteActivationInfos(infos);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the caller gets no signal that the batch insert
                // failed.
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void UpdateHLXReaderRemoteActivationInfo(HLXReaderRemoteActivationInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    BaseDB<HLXReaderRemoteActivationDB>.Instance.UpdateHLXReaderRemoteActivationInfo(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Removes links by reader id; the two deletes below do the same by row id and by HLX id,
        // each under the same write lock.
        public void DeleteHLXReaderRemoteActivationInfoReaderId(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    BaseDB<HLXReaderRemoteActivationDB>.Instance.DeleteHLXReaderRemoteActivationInfoReaderId(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteHLXReaderRemoteActivationInfoById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    BaseDB<HLXReaderRemoteActivationDB>.Instance.DeleteHLXReaderRemoteActivationInfoById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteHLXReaderRemoteActivationInfoHLXId(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    BaseDB<HLXReaderRemoteActivationDB>.Instance.DeleteHLXReaderRemoteActivationInfoHLXId(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }


        // The new() constraint lets the database layer create an instance of whichever security
        // subtype the caller asks for.
        public SecurityType GetHlxSecurityInfo<SecurityType>(int id) where SecurityType : AbstractHlxSecurityInfo, new()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<HlxSecurityDB>.Instance.GetHlxSecurityInfo<SecurityType>(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetHlxSecurityInfo<SecurityType>(id);
                // Reached only when the retry is skipped; because SecurityType is constrained to a
                // class, this default is null.
                return default(SecurityType);
            }
        }

        public void UpdateHlxSecurityInfo<SecurityType>(SecurityType info, bool noevents) where SecurityType : AbstractHlxSecurityInfo
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    BaseDB<HlxSecurityDB>.Instance.UpdateHlxSecurityInfo<SecurityType>(info, noevents);
                // The notification is raised after the lock is released and only when the write
                // did not throw, so a failed update sends no event.
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_SECURITY, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Public overload that always notifies listeners; the two-argument form can suppress the
        // event.
        public void UpdateHlxSecurityInfo<SecurityType>(SecurityType info) where SecurityType : AbstractHlxSecurityInfo
        {
            UpdateHlxSecurityInfo(info, false);
        }

        public HlxSirensInfo GetHlxSirensInfo(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<HlxSirensDB>.Instance.GetHlxSirensInfo(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Same retry rule as the other getters; when it is skipped, null is returned.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetHlxSirensInfo(id);
                return (null);
            }
        }

        // The internal overload lets server code write sirens without raising an entity-changed
        // event, and also passes noevents down to the database layer.
        internal void UpdateHlxSirensInfo(HlxSirensInfo info, bool noevents)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    BaseDB<HlxSirensDB>.Instance.UpdateHlxSirensInfo(info, noevents);
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_SIRENS, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        public void UpdateHlxSirensInfo(HlxSirensInfo info)
        {
            UpdateHlxSirensInfo(info, false);
        }

        // Both the panel id and size go straight to the database layer; the new() constraint lets
        // it build instances of the requested zone subtype.
        public HlxZoneType[] GetHlxZoneInfosByPanelId<HlxZoneType>(int pnlid, int size) where HlxZoneType : Shared.ACEntities.HlxZoneInfo, new()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<HlxZoneDB>.Instance.GetHlxZoneInfosByPanelId<HlxZoneType>(pnlid, size);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetHlxZoneInfosByPanelId<HlxZoneType>(pnlid, size);
                return (null);
            }
        }

        public HlxZoneInfo GetHlxZoneInfo(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                 // The lookup returns straight from inside the try block.
                 return BaseDB<HlxZoneDB>.Instance.GetHlxZoneInfo(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetHlxZoneInfo(id);
            }
            // Unlike the other getters, a failed lookup with no retry falls through the catch to
            // this null.
            return null;
        }

        // The zone number is passed to the database layer with the zone; the notification carries
        // only the zone object.
        internal void UpdateHlxZoneInfo(HlxZoneInfo zone, int num, bool noevents)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                   BaseDB<HlxZoneDB>.Instance.UpdateHlxZoneInfo(zone, num, noevents);
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { zone }, EntityType.HLX_ZONE, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void UpdateHlxZoneInfo(HlxZoneInfo zone, int num)
        {
            UpdateHlxZoneInfo(zone, num, false);
        }

        internal void UpdateHlxZoneInfos(HlxZoneInfo[] zone, bool noevents)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                   BaseDB<HlxZoneDB>.Instance.UpdateHlxZoneInfos(zone, noevents);
                // The whole array goes out as a single notification rather than one event per
                // zone.
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(zone, EntityType.HLX_ZONE, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Public form that always raises the change event after a successful batch update.
        public void UpdateHlxZoneInfos(HlxZoneInfo[] zone)
        {
            UpdateHlxZoneInfos(zone, false);
        }
        #endregion Hlx

    }
}
