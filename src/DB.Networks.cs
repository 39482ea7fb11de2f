/*
 * Exposes network records and network daylight records through this remotable DB facade. Each
 * public method first sets thread priority and culture, then forwards to the NetworksDB or
 * NetworksDaylightDB singleton. Reads catch any exception, log it, may retry by calling
 * themselves, and otherwise return null, or false for IsAddressUnique. Writes call the data layer
 * while holding the shared objUpdateLock, then raise an entity-changed notification with the
 * affected record after the lock is released. The modem calls and the panel-search calls only
 * raise events, which subscribers reach through custom accessors over private delegate fields.
 */
using System;
using RILShared = Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;


namespace Brarenix.Musketeer.Server
{
    internal sealed partial class DB : MarshalByRefObject,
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
        IGeneralCComm,
        IReportAuto,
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
        IACComm,
        IHlxPanel,
        IHlxAutomationSettings,
        IHlxMessage,
        IHlxZone,
        IHlxEnrollment,
        IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent,
        IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation,IHLXReaderRemoteActivation, IUserGroupCarParking,
        IExtraAction,ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails,
        IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign,IUserStatus,
        IHikVisionServer, IHikVisionCamera,IInterlink,ICardDesignField,
        ITimeKeeper,ISite,ILprServer,IVehicle,IVehicleManufactor,IVehicleType,
        IVehicleAccessGroup,IVehicleAccessGrpCameraTZ,IInputLprPanel,ILPROutput
    {
        #region INetworks methods

        // Returns whatever NetworksDB gives for the id and adds no not-found handling of its own,
        // so any miss behaviour comes from the data layer.
        public BaseNetworkInfo GetNetworkById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return NetworksDB.Instance.GetNetworkById(id);
            }
            catch (Exception e)
            {
                // The failure is logged before any retry, so each failed attempt leaves its own
                // log entry.
                RILShared.RILCommonDebug.ErrorLog(e);
                // Retries by calling itself only while the two caller lookups differ. A nested
                // attempt for which they compare equal falls through to null, so a lasting failure
                // ends in null instead of an exception reaching the remote caller.
                if (RILShared.RILCommonDebug.GetCallerFunction(1) != RILShared.RILCommonDebug.GetCallerFunction(2))
                    return GetNetworkById(id);

                return null;
            }
        }

        public NetworkInfo GetNetworkByCamera(int cam)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return NetworksDB.Instance.GetNetworkByCamera(cam);
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
                if (RILShared.RILCommonDebug.GetCallerFunction(1) != RILShared.RILCommonDebug.GetCallerFunction(2))
                    return GetNetworkByCamera(cam);

                return null;
            }
        }

        // Uses the same log-and-retry pattern as GetNetworkById. A caller must treat null as
        // failure, which is different from an empty array.
        public BaseNetworkInfo[] GetNetworks()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return NetworksDB.Instance.GetNetworks();
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
                if (RILShared.RILCommonDebug.GetCallerFunction(1) != RILShared.RILCommonDebug.GetCallerFunction(2))
                    return GetNetworks();

                return null;
            }
        }

        // Forwards to NetworksDB.GetFullNetworks. It differs from GetNetworks only in which
        // data-layer query runs, and this wrapper adds no filtering.
        public BaseNetworkInfo[] GetFullNetworks()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return NetworksDB.Instance.GetFullNetworks();
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
                if (RILShared.RILCommonDebug.GetCallerFunction(1) != RILShared.RILCommonDebug.GetCallerFunction(2))
                    return GetFullNetworks();

                return null;
            }
        }

        // Any filtering by enabled state is done by NetworksDB. This wrapper only adds the
        // priority setup and the error handling.
        public BaseNetworkInfo[] GetNetworksEnabled()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return NetworksDB.Instance.GetNetworksEnabled();
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
                if (RILShared.RILCommonDebug.GetCallerFunction(1) != RILShared.RILCommonDebug.GetCallerFunction(2))
                    return GetNetworksEnabled();

                return null;
            }
        }

        // Passes the type filter t through unchanged. The enabled-only variant below follows the
        // same path.
        public BaseNetworkInfo[] GetNetworksByType(eNetworkType t)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return NetworksDB.Instance.GetNetworksByType(t);
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
                if (RILShared.RILCommonDebug.GetCallerFunction(1) != RILShared.RILCommonDebug.GetCallerFunction(2))
                    return GetNetworksByType(t);

                return null;
            }
        }

        public BaseNetworkInfo[] GetNetworksByTypeEnabled(eNetworkType t)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return NetworksDB.Instance.GetNetworksByTypeEnabled(t);
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
                if (RILShared.RILCommonDebug.GetCallerFunction(1) != RILShared.RILCommonDebug.GetCallerFunction(2))
                    return GetNetworksByTypeEnabled(t);

                return null;
            }
        }

        // On an exception that is not retried, control leaves the catch and reaches the final
        // return, so a failed check reports the address as not unique.
        public bool IsAddressUnique(BaseNetworkInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return NetworksDB.Instance.IsAddressUnique(info);
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
                if (RILShared.RILCommonDebug.GetCallerFunction(1) != RILShared.RILCommonDebug.GetCallerFunction(2))
                    return IsAddressUnique(info);
            }

            // Falls back to false, which keeps a failed lookup from being read as permission to
            // use the address.
            return false;
        }

        public void DeleteNetwork(BaseNetworkInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Deletes are serialized with every other insert, update and status change in this
                // class that takes objUpdateLock.
                lock (objUpdateLock)
                {
                    NetworksDB.Instance.DeleteNetwork(info);
                }
                // The notification is raised after the lock is released, so subscribers never run
                // while objUpdateLock is held. Writes are not retried. Any exception, including
                // one thrown by a handler, is only logged.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.NETWORK, EntityAction.DELETE, false, false));
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
            }
        }

        public void DeleteNetwork(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The record is read before deletion because, once deleted, the id can no longer
                // be turned into the entity that the DELETE notification must carry.
                BaseNetworkInfo info;
                lock (objUpdateLock)
                {
                    // The read and the delete share one lock section, so no other locked write in
                    // this class can change the record between them.
                    info = NetworksDB.Instance.GetNetworkById(id);
                    NetworksDB.Instance.DeleteNetwork(id);
                }
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.NETWORK, EntityAction.DELETE, false, false));
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
            }
        }

        // Returns the record produced by the data layer, not the argument. The notification sends
        // that same returned object to listeners.
        public BaseNetworkInfo InsertNetwork(BaseNetworkInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                BaseNetworkInfo ret;
                lock (objUpdateLock)
                {
                    ret = NetworksDB.Instance.InsertNetwork(info);
                }
                // The notification is raised only when InsertNetwork returned without throwing. An
                // exception skips it and the method returns null.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { ret }, EntityType.NETWORK, EntityAction.NEW, false, false));
                return ret;
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
                return null;
            }
        }

        // No storage is touched here. The network is wrapped in an EntityEventArgs and passed to
        // the ModemInitialize subscribers.
        public void ModemInitialization(NetworkInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                RaiseModemInitialize(this, new EntityEventArgs(info));
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
            }
        }

        // Works like ModemInitialization, but notifies ModemConnect subscribers.
        public void ModemConnecting(NetworkInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                RaiseModemConnect(this, new EntityEventArgs(info));
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
            }
        }

        // Works like ModemInitialization, but notifies ModemDisconnect subscribers.
        public void ModemDisconnecting(NetworkInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                RaiseModemDisconnect(this, new EntityEventArgs(info));
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
            }
        }

        // Delegates with hidden set to false. The inner overload catches its own exceptions, so
        // this catch and the trailing null rarely matter.
        public BaseNetworkInfo UpdateNetwork(BaseNetworkInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return UpdateNetwork(info, false);
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
            }
            return null;
        }

        // The hidden flag goes both to the data layer and into the event args, so listeners can
        // tell hidden updates from normal ones.
        public BaseNetworkInfo UpdateNetwork(BaseNetworkInfo info, bool hidden)
        {
            SetThreadPriorityAndCulture();
            try
            {
                BaseNetworkInfo ret;
                lock (objUpdateLock)
                {
                    ret = NetworksDB.Instance.UpdateNetwork(info, hidden);
                }
                // Sends the object returned by the data layer, not the caller's argument, as the
                // UPD entity.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { ret }, EntityType.NETWORK, EntityAction.UPD, hidden, false));
                return ret;
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
            }
            return null;
        }

        // A status change takes the write lock but raises no entity-changed notification, so
        // listeners do not learn of status updates through that event.
        public void UpdateNetworkStatus(int id, eNetworkStatus status)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    NetworksDB.Instance.UpdateNetworkStatus(id, status);
                }
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
            }
        }

        public void StartFindPanel(NetworkInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The event carries the result of NetworksDB.StartFindPanel, not the argument, so
                // subscribers see whatever object the data layer returned.
                RaiseStartedFindPanel(this, new EntityEventArgs(NetworksDB.Instance.StartFindPanel(info)));
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
            }
        }

        public void StopFindPanel(NetworkInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Works like StartFindPanel, using the result of NetworksDB.StopFindPanel.
                RaiseStoppedFindPanel(this, new EntityEventArgs(NetworksDB.Instance.StopFindPanel(info)));
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
            }
        }

        // Custom accessors store handlers in the startedFindPanel field. The Raise helpers below
        // invoke that field directly.
        public event EventHandler<EntityEventArgs> StartedFindPanel
        {
            add { startedFindPanel += value; }
            remove { startedFindPanel -= value; }
        }

        public event EventHandler<EntityEventArgs> StoppedFindPanel
        {
            add { stoppedFindPanel += value; }
            remove { stoppedFindPanel -= value; }
        }

        public event EventHandler<EntityEventArgs> ModemInitialize
        {
            add { modemInitialize += value; }
            remove { modemInitialize -= value; }
        }

        public event EventHandler<EntityEventArgs> ModemConnect
        {
            add { modemConnect += value; }
            remove { modemConnect -= value; }
        }

        public event EventHandler<EntityEventArgs> ModemDisconnect
        {
            add { modemDisconnect += value; }
            remove { modemDisconnect -= value; }
        }

        // The null-conditional Invoke reads the delegate field once, so a handler removed between
        // the check and the call cannot cause a null dereference.
        void RaiseStartedFindPanel(object sender, EntityEventArgs args)
        {
            startedFindPanel?.Invoke(sender, args);
        }

        void RaiseStoppedFindPanel(object sender, EntityEventArgs args)
        {
            stoppedFindPanel?.Invoke(sender, args);
        }

        void RaiseModemConnect(object sender, EntityEventArgs args)
        {
            modemConnect?.Invoke(sender, args);
        }

        void RaiseModemDisconnect(object sender, EntityEventArgs args)
        {
            modemDisconnect?.Invoke(sender, args);
        }

        void RaiseModemInitialize(object sender, EntityEventArgs args)
        {
            modemInitialize?.Invoke(sender, args);
        }

        #endregion

        #region INetworksDaylight methods

        // Uses the same log-and-retry read pattern as the network lookups, but reads from
        // NetworksDaylightDB.
        public NetworksDaylightInfo[] GetNetworksDaylights()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return NetworksDaylightDB.Instance.GetNetworksDaylights();
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
                if (RILShared.RILCommonDebug.GetCallerFunction(1) != RILShared.RILCommonDebug.GetCallerFunction(2))
                    return GetNetworksDaylights();

                return null;
            }
        }

        // Returns null after a failure that is not retried. Any handling of an unknown id is left
        // to NetworksDaylightDB.
        public NetworksDaylightInfo GetNetworksDaylightById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return NetworksDaylightDB.Instance.GetNetworksDaylightById(id);
            }
            catch (Exception e)
            {
                RILShared.RILCommonDebug.ErrorLog(e);
                if (RILShared.RILCommonDebug.GetCallerFunction(1) != RILShared.RILCommonDebug.GetCallerFunction(2))
                    return GetNetworksDaylightById(id);

                return null;
            }
        }
        #endregion
    }
}
