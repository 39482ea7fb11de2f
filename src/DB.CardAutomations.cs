/*
 * Exposes the server's data operations for ViTrax cameras, card automations, card club designs,
 * card design fields and card existence. Each operation hands the work to a BaseDB<...>.Instance
 * data class after calling SetThreadPriorityAndCulture. Writes hold objUpdateLock, the lock shared
 * with the other DB partials. Any exception is logged through RILCommonDebug.ErrorLog and turned
 * into null, 0, false or a silent return. Camera writes also notify two audiences: CamerasUpdated
 * receives the affected network and ViTrax server infos, and RaiseEntityChanged receives the
 * camera records with the action taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    sealed partial class DB : MarshalByRefObject,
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
        ICardDesignField,
        ITimeKeeper,
        ISite,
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
        /// <summary>
        /// Occurs when [DB Update].
        /// </summary>
        public event EventHandler<EntityEventArgs> CamerasUpdated
        {
            // Subscribes without a lock: it takes a snapshot of the delegate, builds the combined
            // delegate, and publishes it only if the field still holds that snapshot. Otherwise it
            // loops with the newer value, so concurrent subscriptions are not lost.
            add
            {
                var handler = camerasUpdated;
                EventHandler<EntityEventArgs> eventHandler;
                do
                {
                    eventHandler = handler;
                    // Delegate.Combine returns a new immutable delegate; when the current list is
                    // null it simply returns value.
                    var updated = (EventHandler<EntityEventArgs>) Delegate.Combine(eventHandler, value);
                    // CompareExchange returns the field's previous value, so a mismatch with the
                    // snapshot means another thread changed the list in between and this pass must
                    // retry.
                    handler = Interlocked.CompareExchange(ref camerasUpdated, updated, eventHandler);
                }
                while (handler != eventHandler);
            }
            // Unsubscribes with the same compare-and-swap loop as add, so a removal racing with a
            // subscription cannot overwrite it.
            remove
            {
                var handler = camerasUpdated;
                EventHandler<EntityEventArgs> eventHandler;
                do
                {
                    eventHandler = handler;
                    // Delegate.Remove drops the last matching entry; if value is not subscribed,
                    // the list comes back unchanged and the swap still succeeds.
                    var updated = (EventHandler<EntityEventArgs>) Delegate.Remove(handler, value);
                    handler = Interlocked.CompareExchange(ref camerasUpdated, updated, eventHandler);
                }
                while (handler != eventHandler);
            }
        }

        // Invokes subscribers synchronously on the calling thread. An exception thrown by a
        // subscriber propagates into the caller's catch block.
        private void RaiseCamerasUpdated(BaseEntityInfo[] infos)
        {
            // The EntityEventArgs carries the affected networks and servers, with 0 as its second
            // argument.
            if (camerasUpdated != null) camerasUpdated(this, new EntityEventArgs(infos, 0));
        }

        #region CameraViTrax
        /// <summary>Saves the camera vi trax.
        /// </summary>
        /// <param name="CameraViTrax">The ViTrax camera.</param>
        /// <returns>The ViTrax camera with its new DB identifier.</returns>
        public CameraViTraxInfo InsertCameraViTrax(CameraViTraxInfo CameraViTrax)
        {
            // Set thread priority and turn off auto-cultural observance which sometimes cause crushes on diffrent culture systems
            SetThreadPriorityAndCulture();
            // If anything below throws, including a subscriber of either event, the error is
            // logged and null is returned, even if the row was already inserted.
            try
            {
                CameraViTraxInfo info;
                // Only the database insert is serialized; the lookups and notifications that
                // follow run outside the lock.
                lock (objUpdateLock)
                {
                    info = BaseDB<CameraViTraxDB>.Instance.InsertCameraViTrax(CameraViTrax);
                }

                // Two entries, the network linked to the camera and then its ViTrax server, so
                // CamerasUpdated listeners can refresh both.
                var infos = new BaseEntityInfo[2]
                {
                    GetNetworkByCamera(CameraViTrax.ID),
                    GetTraxServerByID(CameraViTrax.ServerVitraxId)
                };

                // CamerasUpdated is raised before the generic entity-changed notification.
                RaiseCamerasUpdated(infos);
                // Listeners receive the record returned by the insert, not the argument object.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.CAMERA_VITRAX, EntityAction.NEW, false, false));

                return info;

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Null tells the caller that the insert, lookup or notification failed.
                return null;
            }
        }

        /// <summary>
        /// Update camera ViTrax
        /// </summary>
        /// <param name="CameraViTrax">The ViTrax camera.</param>
        public void UpdateCameraViTrax(CameraViTraxInfo CameraViTrax)
        {
            // Set thread priority and turn off auto-cultural observance which sometimes cause crushes on diffrent culture systems
            SetThreadPriorityAndCulture();
            try
            {
                // The update is serialized with every other write that holds objUpdateLock.
                lock (objUpdateLock)
                {
                    BaseDB<CameraViTraxDB>.Instance.UpdateCameraViTrax(CameraViTrax);
                }

                // Resolved after the update, so a changed ServerVitraxId reports the new server
                // rather than the old one.
                var infos = new BaseEntityInfo[2]
                {
                    GetNetworkByCamera(CameraViTrax.ID),
                    GetTraxServerByID(CameraViTrax.ServerVitraxId)
                };

                RaiseCamerasUpdated(infos);
                // Unlike insert, the caller's own object is reported as the changed entity.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { CameraViTrax }, EntityType.CAMERA_VITRAX, EntityAction.UPD, false, false));

            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller gets no signal.
                RILCommonDebug.ErrorLog(ex);
            }
        }


        /// <summary>Deletes the camera ViTrax.
        /// </summary>
        /// <param name="IdCamera">The camera identifier.</param>
        public void DeleteCameraViTrax(int IdCamera)
        {
            // Set thread priority and turn off auto-cultural observance which sometimes cause crushes on diffrent culture systems
            SetThreadPriorityAndCulture();
            try
            {
                BaseEntityInfo[] infos;
                lock (objUpdateLock)
                {
                    // The camera is read before deletion so its network and server can still be
                    // resolved. If the lookup yields null, camera.ID throws, the catch logs it,
                    // and nothing is deleted.
                    var camera = BaseDB<CameraViTraxDB>.Instance.GetCameraViTraxById(IdCamera);
                    infos = new BaseEntityInfo[2]
                    {
                        GetNetworkByCamera(camera.ID),
                        GetTraxServerByID(camera.ServerVitraxId)
                    };
                    // Deletion happens only after both related infos are built, inside the same
                    // lock.
                    BaseDB<CameraViTraxDB>.Instance.DeleteCameraViTrax(IdCamera);
                    // Here the entity-changed event fires while objUpdateLock is still held,
                    // unlike insert and update.
                    RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { camera }, EntityType.CAMERA_VITRAX, EntityAction.DELETE, false, false));
                }

                // CamerasUpdated fires after the lock is released.
                RaiseCamerasUpdated(infos);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);

            }
        }

        /// <summary>
        /// Delete Camera By Panels
        /// </summary>
        /// <param name="PanelNum">The panel number.</param>
        public void DeleteCameraViTraxByPanel(int PanelNum)
        {
            // Set thread priority and turn off auto-cultural observance which sometimes cause crashes on diffrent culture systems
            SetThreadPriorityAndCulture();
            try
            {
                // srvs records ViTrax server ids already added, so each server appears in infos
                // only once.
                var infos = new List<BaseEntityInfo>();
                var srvs = new List<int>();
                //Also update linked network of the camera
                lock (objUpdateLock)
                {
                    // The first entry is the network looked up with PanelNum itself.
                    infos.Add(GetNetworkByCamera(PanelNum));
                    var cameras = GetCameraViTraxByPanelId(PanelNum);
                    // The Where filter is evaluated lazily per item, so it sees servers added in
                    // earlier iterations. For cameras on servers 3, 3 and 5, infos becomes
                    // network, server 3, server 5.
                    foreach (var camera in cameras.Where(camera => !srvs.Contains(camera.ServerVitraxId)))
                    {
                        srvs.Add(camera.ServerVitraxId);
                        infos.Add(GetTraxServerByID(camera.ServerVitraxId));
                    }

                    // Rows are deleted only after every camera has been read, because the cameras
                    // array is needed for the notification.
                    BaseDB<CameraViTraxDB>.Instance.DeleteCameraViTraxByPanel(PanelNum);
                    // The whole cameras array is reported as deleted, one entity per removed
                    // camera.
                    RaiseEntityChanged(this, new EntitiesChangedEventArgs(cameras, EntityType.CAMERA_VITRAX, EntityAction.DELETE, false, false));
                }

                RaiseCamerasUpdated(infos.ToArray());
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Delete Camera By ViTrax Server
        /// </summary>
        /// <param name="ServerVitraxId">The identifier of the ViTrax server</param>
        public void DeleteCameraViTraxByVitraxServer(int ServerVitraxId)
        {
            // Set thread priority and turn off auto-cultural observance which sometimes cause crushes on diffrent culture systems
            SetThreadPriorityAndCulture();
            try
            {
                CameraViTraxInfo[] cameras;
                lock (objUpdateLock)
                {
                    // The cameras are captured before the bulk delete so they can be reported and
                    // mapped to networks afterwards. Both steps share one lock, so no write can
                    // interleave between them.
                    cameras = BaseDB<CameraViTraxDB>.Instance.GetCameraViTraxByVitraxServerId(ServerVitraxId);
                    BaseDB<CameraViTraxDB>.Instance.DeleteCameraViTraxByVitraxServer(ServerVitraxId);
                }
                // panels holds network IDs already added, keeping each network once in infos.
                var panels = new List<int>();
                // The ViTrax server always comes first, followed by the distinct networks.
                var infos = new List<BaseEntityInfo>() { GetTraxServerByID(ServerVitraxId) };
                // For three cameras on networks 1, 1 and 2, infos becomes server, network 1,
                // network 2. The lazy filter observes the IDs added inside the loop.
                foreach (var panel in cameras.Select(camera => GetNetworkByCamera(camera.ID)).Where(panel => !panels.Contains(panel.ID)))
                {
                    panels.Add(panel.ID);
                    infos.Add(panel);
                }
                RaiseCamerasUpdated(infos.ToArray());
                // Raised outside the lock, after CamerasUpdated.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(cameras, EntityType.CAMERA_VITRAX, EntityAction.DELETE, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region CardAutomations
        #region Get
        /// <summary>
        /// Gets the card automation by id old method used by Access
        /// </summary>
        public CardAutomationInfo GetCardAutomationById(int id)
        {
            SetThreadPriorityAndCulture();
            // Reads take no lock; only writes hold objUpdateLock.
            try
            {
                return BaseDB<CardAutomationsDB>.Instance.GetCardAutomationById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // After logging, the method calls itself again when
                // RILCommonDebug.GetCallerFunction(1) and GetCallerFunction(2) differ; when they
                // match, it returns null.
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    ? GetCardAutomationById(id)
                    : null;
            }
        }

        /// <summary>
        /// Gets the card automations.
        /// </summary>
        public CardAutomationInfo[] GetCardAutomations()
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Returns the data layer's array as is.
                return BaseDB<CardAutomationsDB>.Instance.GetCardAutomations();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Same conditional recursive retry as GetCardAutomationById, with null as the
                // fallback.
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    ? GetCardAutomations()
                    : null;
            }
        }

        /// <summary>
        /// Method used by Reports
        /// </summary>
        public CardAutomationInfo[] GetCardAutomationsWithCards(bool exceptShown)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // exceptShown is passed unchanged to the data layer, which decides which
                // automations are included.
                return BaseDB<CardAutomationsDB>.Instance.GetCardAutomationsWithCards(exceptShown);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // The retry keeps the same exceptShown value; null is returned when the caller
                // frames match.
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    ? GetCardAutomationsWithCards(exceptShown)
                    : null;
            }
        }
        #endregion

        #region Delete
        // Deletes a card automation under the update lock. No events are raised, unlike camera
        // deletes, and failures are only logged.
        public void DeleteCardAutomation(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Serialized with all other writers that hold objUpdateLock.
                lock (objUpdateLock)
                {
                    BaseDB<CardAutomationsDB>.Instance.DeleteCardAutomation(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region Insert
        // Returns whatever the data layer's insert returns; 0 is returned on any exception.
        public int InsertCardAutomation(CardAutomationInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // Returning inside the lock is fine: the lock is released as the method exits.
                    return BaseDB<CardAutomationsDB>.Instance.InsertCardAutomation(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // 0 is the failure value, so callers should not treat it as a stored result.
                return 0;
            }
        }
        #endregion

        #region Update
        // Saves changes to a card automation under the update lock. No notification is raised and
        // errors are only logged.
        public void UpdateCardAutomation(CardAutomationInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<CardAutomationsDB>.Instance.UpdateCardAutomation(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion
        #endregion

        #region ClubCardDesgin
        #region Get
        /// <summary>
        /// Gets the card club design.
        /// </summary>
        public CardClubDesignInfo[] GetCardClubDesign()
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Returns the design list from the data layer; null only after a failed retry
                // path.
                return BaseDB<CardClubDesignDB>.Instance.GetCardClubDesign();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Conditional recursive retry as in the other read methods; null when the caller
                // frames match.
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    ? GetCardClubDesign()
                    : null;
            }
        }

        /// <summary>
        /// Gets the card club design by id.
        /// </summary>
        public CardClubDesignInfo GetCardClubDesignById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Looks up a single design by id through the data layer.
                return BaseDB<CardClubDesignDB>.Instance.GetCardClubDesignById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Retries by recursion when the caller frames differ; otherwise returns null.
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    ? GetCardClubDesignById(id)
                    : null;
            }
        }
         /// <summary>
        /// Gets whether any card design exists
        /// </summary>
        /// <returns></returns>
        public bool GetCardDesignsExist()
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Asks the data layer whether any design exists.
                return BaseDB<CardClubDesignDB>.Instance.GetCardDesignsExist();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // A failure yields false, which callers cannot tell apart from there being no
                // designs.
                return false;
            }
        }
        #endregion

        #region Delete
        // Removes a card club design under the update lock, without notifications; errors are
        // logged and swallowed.
        public void DeleteCardClubDesign(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<CardClubDesignDB>.Instance.DeleteCardClubDesign(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region Insert
        // Inserts a design and returns the data layer's result, or 0 if an exception occurs.
        public int InsertCardClubDesign(CardClubDesignInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // The lock covers only the data-layer call and is released on return.
                    return BaseDB<CardClubDesignDB>.Instance.InsertCardClubDesign(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }
        #endregion

        #region Update
        // Updates a design under the update lock; no events are raised and exceptions are logged
        // only.
        public void UpdateCardClubDesign(CardClubDesignInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<CardClubDesignDB>.Instance.UpdateCardClubDesign(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion
        #endregion

        #region CardDesignField
        #region Get
        /// <summary>
        /// Gets the card design field.
        /// </summary>
        public CardDesignFieldInfo[] GetCardDesignField()
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Returns every card design field from the data layer.
                return BaseDB<CardDesignFieldDB>.Instance.GetCardDesignField();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Conditional recursive retry keyed on the two caller frames, then null.
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    ? GetCardDesignField()
                    : null;
            }
        }

        /// <summary>
        /// Gets the card design field by id.
        /// </summary>
        public CardDesignFieldInfo GetCardDesignFieldById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Looks up one design field by id.
                return BaseDB<CardDesignFieldDB>.Instance.GetCardDesignFieldById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Same retry rule as the list read; null is the final fallback.
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    ? GetCardDesignFieldById(id)
                    : null;
            }
        }
        #endregion
        #region Delete
        // Deletes a design field under the update lock; failures are logged and not reported to
        // the caller.
        public void DeleteCardDesignField(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<CardDesignFieldDB>.Instance.DeleteCardDesignField(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion
        #region Insert
        // Inserts a design field and returns the data layer's result, with 0 on failure.
        public int InsertCardDesignField(CardDesignFieldInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // Held only for the duration of the data-layer insert.
                    return BaseDB<CardDesignFieldDB>.Instance.InsertCardDesignField(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }
        #endregion
        #region Update
        // Updates a design field under the update lock, with no notification and errors only
        // logged.
        public void UpdateCardDesignField(CardDesignFieldInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<CardDesignFieldDB>.Instance.UpdateCardDesignField(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion
        #endregion

        #region Cards
        /// <summary>Card Exists
        /// </summary>
        /// <param name="card">card num</param>
        /// <param name="site">site code</param>
        /// <returns>whether card number of this site code exists</returns>
        public bool CardExist(ulong card, int site)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The existence check is delegated with both the card number and the site code.
                return BaseDB<CardsDB>.Instance.CardExist(card, site);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Because of &&, when the caller frames match, false is returned without retrying;
                // otherwise the answer is the result of the recursive call.
                return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) && CardExist(card, site);
            }
        }
        #endregion
    }
}
