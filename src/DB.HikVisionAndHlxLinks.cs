/*
 * Gives callers of the DB object access to HikVision servers and cameras, HLX panel to
 * access-control links, their per-PC video popup settings and HLX auto-arming records, with each
 * method passing straight through to a DAL singleton. Each method that reaches the DAL first calls
 * SetThreadPriorityAndCulture and then wraps the DAL call in a try block. Writes run under the
 * shared objUpdateLock. Camera, link and auto-arming writes then call RaiseEntityChanged outside
 * the lock so listeners learn of the change. Failures are logged through RILCommonDebug and turned
 * into a fallback return value, and most reads first retry by calling themselves.
 */
using System;
using System.Windows.Forms;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server {
    sealed partial class DB : MarshalByRefObject, IAccessGrp, ICards, IDepartment, IDoors, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels,
        IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IReports, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput,
        IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload,
        IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer,
        ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel,
        IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity,
        IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity,
        IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction,
        ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat,
        IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, IInputLprPanel, IGeneralCComm, ILPROutput, IReportAuto, IACComm
 {
       // Reads do not take objUpdateLock, so they can run while a write holds it. When the DAL
       // call throws, the error is logged and a guarded retry may run; if no retry happens, null
       // is returned, so callers must treat null as "not found or failed".
       public Shared.ACEntities.HikVisionServerInfo GetHikVisionServerById(int id)
        {
            // This call sits outside the try block, so anything it throws reaches the caller
            // without being logged here.
            SetThreadPriorityAndCulture();
            try
            {
                return ACDAL.HikVisionServerDB.Instance.GetHikVisionServerById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // The retry is a recursive call made only when RILCommonDebug.GetCallerFunction
                // reports different functions at depths 1 and 2. The same test runs again in the
                // retry's own catch block, and once it does not pass, execution falls through to
                // the fallback return.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetHikVisionServerById(id);
                }
            }
            return null;
        }
        public void DeleteHikVisionServer(int camopid)
        {
            SetThreadPriorityAndCulture();
            try
            {lock (objUpdateLock)
                {
                    // Unlike DeleteHikVisionCamera, this delete raises no RaiseEntityChanged
                    // event, so listeners are not told that a server was removed.
                    ACDAL.HikVisionServerDB.Instance.DeleteHikVisionServer(camopid);
                }
            }
            catch (Exception ex)
            {
                // Write failures are only logged. The caller gets no exception and no status, so a
                // failed delete cannot be told apart from a successful one.
                RILCommonDebug.ErrorLog(ex);
            }
        }
        public void UpdateHikVisionServer(HikVisionServerInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Writes in this file that take objUpdateLock run one at a time against the DAL.
                // The lock covers only the DAL call.
                lock (objUpdateLock)
                {
                    HikVisionServerDB.Instance.UpdateHikVisionServer(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        public bool IsAddressUnique(HikVisionServerInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // There is no retry here.
                return ACDAL.HikVisionServerDB.Instance.IsAddressUnique(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            // Reached only after an exception, so a failed uniqueness check looks to the caller
            // the same as a duplicate address.
            return false;
        }
        public HikVisionServerInfo InsertHikVisionServer(HikVisionServerInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // Returning inside the lock releases it as control leaves the block. No
                    // entity-changed event is raised for server inserts.
                    return ACDAL.HikVisionServerDB.Instance.InsertHikVisionServer(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            // On failure this returns a new default HikVisionServerInfo rather than null, so a
            // null test cannot detect a failed insert.
            return new HikVisionServerInfo();
        }
       public HikVisionCameraInfo[] GetHikVisionCameras()
            {
            SetThreadPriorityAndCulture();
            try
            {
                // Camera reads go through BaseDB<HikVisionCameraDB>.Instance, while camera writes
                // below call HikVisionCameraDB.Instance.
                HikVisionCameraInfo[] ans = BaseDB<HikVisionCameraDB>.Instance.GetHikVisionCameras();
                // The Hasp check runs once per call, and its result overwrites the two fields on
                // every camera returned. For example, with a valid Hasp each camera gets bEnabled
                // = true and wStatus = 0, and without one bEnabled = false and wStatus = 1,
                // whatever the DAL had loaded.
                bool bHasHaspExist = HaspObject.ValidHaspExist();
                foreach (HikVisionCameraInfo info in ans)
                {
                    info.bEnabled = bHasHaspExist;
                    // The conditional yields an int, so the cast narrows 0 or 1 to the byte field.
                    info.wStatus = (byte)(bHasHaspExist ? 0 : 1);
                }
                return ans;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetHikVisionCameras();
                }
            }
            return null;
        }
        public int GetHikVisionCamerasCount()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<HikVisionCameraDB>.Instance.GetHikVisionCamerasCount();
            }
            catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetHikVisionCamerasCount();
                }
            }
            // Reached only after a failed call with no retry, so a failure reads as an empty
            // camera table.
            return 0;
        }
        public HikVisionCameraInfo GetHikVisionCameraById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                HikVisionCameraInfo info = BaseDB<HikVisionCameraDB>.Instance.GetHikVisionCameraById(id);
                // This applies the same Hasp stamping as GetHikVisionCameras, here to a single
                // camera.
                bool bHasHaspExist = HaspObject.ValidHaspExist();
                info.bEnabled = bHasHaspExist;
                info.wStatus = (byte)(bHasHaspExist ? 0 : 1);
                return info;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetHikVisionCameraById(id);
                }
            }
            return null;
        }
        public bool HasHikVisionCameras() { 
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<HikVisionCameraDB>.Instance.HasHikVisionCameras();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return HasHikVisionCameras();
                }
            }
            // Reached only after a failed call with no retry, so a failure reads as "no cameras".
            return false;
        }
        public HikVisionCameraInfo[] GetHikVisionCameraByIdHikVisionServer(int IdHikVisionServer)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Fetches the cameras of one server id. They get the same Hasp-derived bEnabled
                // and wStatus as the full list.
                HikVisionCameraInfo[] ans = BaseDB<HikVisionCameraDB>.Instance.GetHikVisionCameraByIdHikVisionServer(IdHikVisionServer);
                bool bHasHaspExist = HaspObject.ValidHaspExist();
                foreach (HikVisionCameraInfo info in ans)
                {
                    info.bEnabled = bHasHaspExist;
                    info.wStatus = (byte)(bHasHaspExist ? 0 : 1);
                }
                return ans;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetHikVisionCameraByIdHikVisionServer(IdHikVisionServer);
                }
            }
            return null;
        }
        public void DeleteHikVisionCamera(int camopid)
        {
            SetThreadPriorityAndCulture();
            try
            {lock (objUpdateLock)
                {
                    ACDAL.HikVisionCameraDB.Instance.DeleteHikVisionCamera(camopid);
                }
                // The event is raised after the lock is released and carries a new
                // HikVisionCameraInfo with only ID set, because the row is not read before
                // deletion. Listeners can rely only on ID, unlike DeleteHLXACLinkInfo, which reads
                // the full record first.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { new HikVisionCameraInfo { ID = camopid } }, EntityType.HIK_VISION_CAMERAS, EntityAction.DELETE, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        public void UpdateHikVisionCamera(HikVisionCameraInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    HikVisionCameraDB.Instance.UpdateHikVisionCamera(info);
                }
                // Runs only if the DAL update returned normally, since a throw jumps to the catch
                // block. The event carries the caller's info object as passed in.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HIK_VISION_CAMERAS, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        public int InsertHikVisionCamera(HikVisionCameraInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                int ret;
                lock (objUpdateLock)
                {
                    // ret keeps the DAL result so it can be returned after the event is raised
                    // outside the lock.
                    ret = HikVisionCameraDB.Instance.InsertHikVisionCamera(info);
                }
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HIK_VISION_CAMERAS, EntityAction.NEW, false, false));
                return ret;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            // Returned when the DAL call or RaiseEntityChanged throws, so 0 marks a failed call to
            // the caller.
            return 0;
        }


        // Fetches the links for an HLX panel id; GetHLXACLinkInfoByPanel below passes a panel id
        // to a separate DAL method. Both log a failure, may retry, and end in null.
        public HLXACLinkInfo[] GetHLXACLinkInfoByHlxPanel(int panelid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return HLXACLinkDB.Instance.GetHLXACLinkInfoByHlxPanel(panelid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHLXACLinkInfoByHlxPanel(panelid);
            }
            return null;
        }
        public HLXACLinkInfo[] GetHLXACLinkInfoByPanel(int panelid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return HLXACLinkDB.Instance.GetHLXACLinkInfoByPanel(panelid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHLXACLinkInfoByPanel(panelid);
            }
            return null;
        }
        public HLXACLinkInfo[] GetHLXACLinkInfos()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return HLXACLinkDB.Instance.GetHLXACLinkInfos();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHLXACLinkInfos();
            }
            return null;
        }
        public HLXACLinkInfo GetHLXACLinkInfoByID(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return HLXACLinkDB.Instance.GetHLXACLinkInfoByID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHLXACLinkInfoByID(id);
            }
            return null;
        }
        public HLXACLinkInfo InsertHLXACLinkInfo(HLXACLinkInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // info is replaced by the object the DAL returns, and both the event and the
                    // return value use that object.
                    info = HLXACLinkDB.Instance.InsertHLXACLinkInfo(info);
                }
                // A null from the DAL suppresses the NEW event and goes back to the caller. It is
                // the same value returned when an exception is caught, so null covers both cases.
                if (info != null) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_ACLINK, EntityAction.NEW, false, false));
                return info;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            return null;
        }
        public HLXACLinkInfo UpdateHLXACLinkInfo(HLXACLinkInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // As with insert, the caller receives the DAL's returned object, not
                    // necessarily the one passed in, and a null result raises no UPD event.
                    info = HLXACLinkDB.Instance.UpdateHLXACLinkInfo(info);
                }
                if (info != null) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_ACLINK, EntityAction.UPD, false, false));
                return info;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            return null;
        }
        public void DeleteHLXACLinkInfo(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The record is read outside the lock before the delete, so the DELETE event can
                // carry the full entity. If nothing is found, info is null and no event is raised,
                // but the delete call still runs.
                HLXACLinkInfo info = HLXACLinkDB.Instance.GetHLXACLinkInfoByID(id);
                lock (objUpdateLock)
                {
                    HLXACLinkDB.Instance.DeleteHLXACLinkInfo(id);
                }
                if (info != null) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.HLX_ACLINK, EntityAction.DELETE, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        public HLXACLinkVideoPopupInfo[] GetHLXACLinkVideoPopupInfoLinkId(int linkid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Fetches the video popup entries stored for a link id. The PC variant below
                // narrows the lookup to one entry for a link id and pc string.
                return HLXACLinkVideoPopupDB.Instance.GetHLXACLinkVideoPopupInfoLinkId(linkid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHLXACLinkVideoPopupInfoLinkId(linkid);
            }
            return null;
        }
        public HLXACLinkVideoPopupInfo GetHLXACLinkVideoPopupInfoLinkIdPC(int linkid, string pc)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return HLXACLinkVideoPopupDB.Instance.GetHLXACLinkVideoPopupInfoLinkIdPC(linkid, pc);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHLXACLinkVideoPopupInfoLinkIdPC(linkid, pc);
            }
            return null;
        }
        public HLXACLinkVideoPopupInfo InsertHLXACLinkVideoPopupInfo(HLXACLinkVideoPopupInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // Video popup writes raise no entity-changed events, unlike the link writes
                    // above.
                    info = HLXACLinkVideoPopupDB.Instance.InsertHLXACLinkVideoPopupInfo(info);
                }
                return info;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            return null;
        }
        public void UpdateHLXACLinkVideoPopupInfo(HLXACLinkVideoPopupInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    HLXACLinkVideoPopupDB.Instance.UpdateHLXACLinkVideoPopupInfo(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        public void DeleteHLXACLinkVideoPopupInfoLinkId(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // Passes id straight to the DAL; the PC variant below also passes the pc
                    // string.
                    HLXACLinkVideoPopupDB.Instance.DeleteHLXACLinkVideoPopupInfoLinkId(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        public void DeleteHLXACLinkVideoPopupInfoLinkIdPC(int id, string pc)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    HLXACLinkVideoPopupDB.Instance.DeleteHLXACLinkVideoPopupInfoLinkIdPC(id, pc);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        public HlxAutoArmingInfo[] GetHlxAutoArmingInfos(int pnlid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Fetches the auto-arming records for one panel id, with the same log, retry and
                // null fallback as the other reads.
                return HlxAutoArmingDB.Instance.GetHlxAutoArmingInfos(pnlid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetHlxAutoArmingInfos(pnlid);
            }
            return null;
        }
    // The noevents flag goes both to the DAL and to the event check below, so true suppresses the
    // HLX_AUTO_ARMING update event. Being internal, this overload can be called only from code in
    // the same assembly.
    internal void UpdateHlxAutoArmingInfos(HlxAutoArmingInfo[] infos, bool noevents)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    HlxAutoArmingDB.Instance.UpdateHlxAutoArmingInfos(infos, noevents);
                }
                // The whole infos array is sent as one event; for example, updating three records
                // raises a single UPD event that lists all three.
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(infos, EntityType.HLX_AUTO_ARMING, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        public void UpdateHlxAutoArmingInfos(HlxAutoArmingInfo[] infos)
        {
            // Public callers use this overload, which passes false, so every update that returns
            // without throwing raises an event.
            UpdateHlxAutoArmingInfos(infos, false);
        }
    }
}
