/*
 * Serves camera options, camera snapshots and camera records for the DB server object by
 * forwarding each call to the matching data singleton: CameraOptionsDB, CameraSnapshotsDB or
 * CameraViTraxDB. Every method first calls SetThreadPriorityAndCulture and then calls the data
 * layer inside a try/catch. Deletes, updates and snapshot inserts hold objUpdateLock, so they run
 * one at a time with any other code in the class that takes that lock; their failures are logged
 * and swallowed. Reads log a failure and then either return null, false or 0, or call themselves
 * again, depending on a comparison of two GetCallerFunction frames. A successful snapshot insert
 * also notifies subscribers of SnapshotAdded.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.SharedResources;
using Brarenix.Musketeer.Server.ACDAL;
using ACEntities = Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class DB : MarshalByRefObject
        , IAccessGrp, ICards, IDepartment, IDoors, IEmployees, IEvent, IHoliday, IMessage
        , INetworks, IPanels, IReaders, ITimeZone, IOperator
        , IAccReaderTZ, IProtocol, IReports, IAreaReader
        , IAccessArea, IStatusMap, ISiteCode
        , IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel
        , ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload
        , IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm
        , IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight
        , IEventFilter, IHlxPanel, IHlxAutomationSettings
        , IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens
        , IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs
        , IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol
        , IHlxSecurity, IHlxEvent
        , IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation
        , IUserGroupCarParking
        , IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport
        , ITAPreview, ITAEvents, ITADetails
        , IReaderRuleData, IReaderFormat, IReaderFormatRules
        , IUserCardAndCardGroup, ICardAutomations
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
        // Returns the options stored for one camera, PC name and camera type, straight from
        // CameraOptionsDB, with no lock taken because it only reads.
        public ACEntities.CameraOptionsInfo GetCameraOptionsByCameraAndPC(int camid, string pcname, eCameraType eCameraType)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraOptionsDB.Instance.GetCameraOptionsByCameraAndPC(camid, pcname, eCameraType);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // The data-layer exception never reaches the caller. When GetCallerFunction(1) and
                // GetCallerFunction(2) return equal values the method gives up with null;
                // otherwise it calls itself again with the same arguments, and that call makes the
                // same check if it fails too. Every read below uses this fallback, so callers must
                // handle a null result.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraOptionsByCameraAndPC(camid, pcname,eCameraType);
            }
        }

        // Removes the options of one camera of the given type while holding objUpdateLock. A
        // failure is only logged, so the caller gets no signal that nothing was deleted.
        public void DeleteCameraOptionsByCamera(int camid, eCameraType eCameraType)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    CameraOptionsDB.Instance.DeleteCameraOptionsByCamera(camid, eCameraType);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        // Same locked, log-only pattern as DeleteCameraOptionsByCamera, but it deletes by a single
        // camopid value instead of by camera and type.
        public void DeleteCameraOptions(int camopid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    CameraOptionsDB.Instance.DeleteCameraOptions(camopid);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Writes the whole info record through CameraOptionsDB under objUpdateLock. An exception
        // is logged and swallowed, so a failed update returns normally.
        public void UpdateCameraOptions(ACEntities.CameraOptionsInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    CameraOptionsDB.Instance.UpdateCameraOptions(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Returns whatever CameraOptionsDB.InsertCameraOptions returns. The call runs without
        // objUpdateLock, unlike the delete and update methods above.
        public int InsertCameraOptions(ACEntities.CameraOptionsInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraOptionsDB.Instance.InsertCameraOptions(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // On any exception the caller gets 0 instead of an error, so callers should treat
                // 0 as a failed insert.
                return 0;
            }
        }

        // Returns all snapshot records from CameraSnapshotsDB. It uses the null-or-retry fallback
        // described at GetCameraOptionsByCameraAndPC.
        public ACEntities.CameraSnapshotsInfo[] GetCameraSnapshots()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraSnapshotsDB.Instance.GetCameraSnapshots();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraSnapshots();
            }
        }
        // Limits snapshots to one camera id of one camera type. The filtering itself is done by
        // CameraSnapshotsDB.
        public ACEntities.CameraSnapshotsInfo[] GetCameraSnapshotsByCamera(int camid, eCameraType eCameraType)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraSnapshotsDB.Instance.GetCameraSnapshotsByCamera(camid, eCameraType);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraSnapshotsByCamera(camid, eCameraType);
            }
        }
        // Passes dfrom and dto through unchecked. A dfrom later than dto reaches the data layer as
        // it is, and so do the arguments of a retry.
        public ACEntities.CameraSnapshotsInfo[] GetCameraSnapshotsByCameraAndDate(int camid, DateTime dfrom, DateTime dto, eCameraType eCameraType)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraSnapshotsDB.Instance.GetCameraSnapshotsByCameraAndDate(camid, dfrom, dto, eCameraType);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraSnapshotsByCameraAndDate(camid,dfrom,dto, eCameraType);
            }
        }
        // Looks up a single snapshot by id. A failure that ends the retry chain yields null, the
        // same value a caller would get for a record that is not found.
        public ACEntities.CameraSnapshotsInfo GetCameraSnapshotsById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraSnapshotsDB.Instance.GetCameraSnapshotsById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraSnapshotsById(id);
            }
        }

        // Returns every snapshot tied to one event id.
        public ACEntities.CameraSnapshotsInfo[] GetCameraSnapshotsByEventId(int evntid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraSnapshotsDB.Instance.GetCameraSnapshotsByEventId(evntid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraSnapshotsByEventId(evntid);
            }
        }

        // Returns a single snapshot for the event as CameraSnapshotsDB picks it, rather than the
        // full array from GetCameraSnapshotsByEventId.
        public ACEntities.CameraSnapshotsInfo GetFirstCameraSnapshotByEventId(int evntid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraSnapshotsDB.Instance.GetFirstCameraSnapshotByEventId(evntid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetFirstCameraSnapshotByEventId(evntid);
            }
        }

        public ACEntities.CameraSnapshotsInfo GetCameraSnapshotsByEventIdAndPcName(int evntid, string pcname)
        {
            SetThreadPriorityAndCulture();
            try {
                // Only an exactly empty string is swapped for the fixed server name; a null pcname
                // passes through unchanged. Because the swap writes to the parameter, a retry
                // after a failure reuses the substituted name.
                if (pcname == string.Empty) { pcname = "AxtraxNGServer"; }
                return CameraSnapshotsDB.Instance.GetCameraSnapshotsByEventIdAndPcName(evntid, pcname);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraSnapshotsByEventIdAndPcName(evntid, pcname);
            }
        }

        // Deletes snapshots by the camopid value under objUpdateLock. A failure is logged and
        // swallowed.
        public void DeleteCameraSnapshots(int camopid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    CameraSnapshotsDB.Instance.DeleteCameraSnapshots(camopid);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Stores the snapshot under objUpdateLock and then notifies SnapshotAdded subscribers with
        // the same info object.
        public void InsertCameraSnapshots(ACEntities.CameraSnapshotsInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    CameraSnapshotsDB.Instance.InsertCameraSnapshots(info);
                }
                // The event is raised only after the insert returned without throwing, and outside
                // the lock, so handlers do not run while objUpdateLock is held. The second
                // EntityEventArgs argument is always 0 here. If a handler throws, the catch below
                // logs it and any handlers later in the invocation list are not called.
                snapshotAdded?.Invoke(this, new EntityEventArgs(info, 0));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        // Custom accessors keep the backing snapshotAdded delegate up to date without a lock, so
        // InsertCameraSnapshots can read it at any time.
        public event EventHandler<EntityEventArgs> SnapshotAdded
        {
            add
            {
                EventHandler<EntityEventArgs> current;
                // Compare-and-swap loop: it builds a new combined delegate from the value it just
                // read and stores it only if snapshotAdded still holds that value. If another
                // thread changed the field in between, the loop reads it again. For example, when
                // two adds race, one swap fails and repeats on the updated list, so neither
                // handler is lost. Combine with a null current yields just the new handler.
                do { current = snapshotAdded; }
                while (Interlocked.CompareExchange(ref snapshotAdded, (EventHandler<EntityEventArgs>)Delegate.Combine(current, value), current) != current);
            }
            remove
            {
                EventHandler<EntityEventArgs> current;
                // Same loop for removal. Delegate.Remove drops the last matching entry, and it
                // returns the list unchanged when the handler was never added, so that swap
                // succeeds at once. Removing the only handler leaves the field null, which the
                // ?.Invoke in InsertCameraSnapshots handles.
                do { current = snapshotAdded; }
                while (Interlocked.CompareExchange(ref snapshotAdded, (EventHandler<EntityEventArgs>)Delegate.Remove(current, value), current) != current);
            }
        }

        // Returns every camera record held by CameraViTraxDB. It uses the same null-or-retry
        // fallback as the other reads.
        public ACEntities.CameraViTraxInfo[] GetCameraViTraxs()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraViTraxDB.Instance.GetCameraViTraxs();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraViTraxs();
            }
        }
        // Asks CameraViTraxDB for the LPR cameras it reports as free for access group idGRP.
        public ACEntities.CameraViTraxInfo[] GetFreeLPRCamerasForAccessGroup(int idGRP)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraViTraxDB.Instance.GetFreeLPRCamerasForAccessGroup(idGRP);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetFreeLPRCamerasForAccessGroup(idGRP);
            }
        }
        // Returns what CameraViTraxDB reports for the existence check.
        public bool HasCamerasVitrax()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraViTraxDB.Instance.HasCamerasVitrax();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Boolean form of the fallback: false when the two caller frames match, otherwise
                // the result of calling the method again.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) && HasCamerasVitrax();
            }
        }
        // Same check-and-fallback shape as HasCamerasVitrax: a failure that ends the retry chain
        // reads as false.
        public bool IfFreeCamerasExist()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraViTraxDB.Instance.IfFreeCamerasExist();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) && IfFreeCamerasExist();
            }
        }
        // Returns the LPR camera count from CameraViTraxDB.
        public int GetCamerasLPRCount()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraViTraxDB.Instance.GetCamerasLPRCount();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // A failure that stops retrying returns 0, the same value as a genuine count of
                // zero.
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? 0 : GetCamerasLPRCount();
            }
        }

        // Returns the cameras linked to operID as CameraViTraxDB selects them.
        public ACEntities.CameraViTraxInfo[] GetCameraViTraxsByOperator(int operID)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraViTraxDB.Instance.GetCameraViTraxsByOperator(operID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraViTraxsByOperator(operID);
            }
        }

        // Same operator filter routed to CameraViTraxDB's GetCameraViTraxsByOperatorRenewed query.
        // The data layer alone decides how it differs from GetCameraViTraxsByOperator.
        public ACEntities.CameraViTraxInfo[] GetCameraViTraxsByOperatorRenewed(int operID)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraViTraxDB.Instance.GetCameraViTraxsByOperatorRenewed(operID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraViTraxsByOperatorRenewed(operID);
            }
        }

        // Returns one camera by IdCamera, or null when the retry chain ends after a failure.
        public ACEntities.CameraViTraxInfo GetCameraViTraxById(int IdCamera)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraViTraxDB.Instance.GetCameraViTraxById(IdCamera);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraViTraxById(IdCamera);
            }
        }

        // Returns all cameras attached to network IdNetwork.
        public ACEntities.CameraViTraxInfo[] GetCameraViTraxByNetworkId(int IdNetwork)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraViTraxDB.Instance.GetCameraViTraxByNetworkId(IdNetwork);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraViTraxByNetworkId(IdNetwork);
            }
        }
        // Returns a single camera for the network, chosen by the bChanel flag, which is passed
        // through unchanged.
        public ACEntities.CameraViTraxInfo GetCameraViTraxByNetworkIdAndChanel(int IdNetwork,bool bChanel)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraViTraxDB.Instance.GetCameraViTraxByNetworkIdAndChanel(IdNetwork,bChanel);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)?null: GetCameraViTraxByNetworkIdAndChanel(IdNetwork,bChanel);
            }
        }

        // Returns the cameras linked to reader IdReader.
        public ACEntities.CameraViTraxInfo[] GetCameraViTraxByReaderId(int IdReader)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraViTraxDB.Instance.GetCameraViTraxByReaderId(IdReader);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraViTraxByReaderId(IdReader);
            }
        }

        // Returns the camera records CameraViTraxDB treats as LPR. GetCamerasLPRCount asks the
        // data layer for its own count instead of counting this array.
        public ACEntities.CameraViTraxInfo[] GetCamerasLPR()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraViTraxDB.Instance.GetCamerasLPR();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCamerasLPR();
            }
        }
        // Returns the cameras linked to panel PanelId.
        public ACEntities.CameraViTraxInfo[] GetCameraViTraxByPanelId(int PanelId)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraViTraxDB.Instance.GetCameraViTraxByPanelId(PanelId);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraViTraxByPanelId(PanelId);
            }
        }
        // Returns the cameras served by server IdServer. It follows the same null-or-retry
        // fallback as the reads above.
        public ACEntities.CameraViTraxInfo[] GetCameraViTraxByVitraxServerId(int IdServer)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraViTraxDB.Instance.GetCameraViTraxByVitraxServerId(IdServer);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetCameraViTraxByVitraxServerId(IdServer);
            }
        }
    }
}
