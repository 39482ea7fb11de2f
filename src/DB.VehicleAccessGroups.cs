/*
 * Serves vehicle access groups, the camera and time-zone rows linked to them, and LPR panel
 * records by passing each request to the Instance singleton of a matching data-access class and
 * returning its result. DB derives from MarshalByRefObject, so remoting clients call these methods
 * through a proxy and the work runs in the server process. Most methods first call
 * SetThreadPriorityAndCulture and then make a single data-layer call inside a try block. When a
 * query or insert fails, the method logs the exception and may call itself again with the same
 * arguments; when it stops, it returns null or 0. Update and delete methods only log the
 * exception.
 */
using System;
using System.Timers;
using System.Net.Sockets;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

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
                                                                                                                                                                                                                                                                                                                                                                                                                            ICardDesignField,
                                                                                                                                                                                                                                                                                                                                                                                                                                ITimeKeeper,
                                                                                                                                                                                                                                                                                                                                                                                                                                    ISite,
ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, IInputLprPanel, IGeneralCComm, ILPROutput, IReportAuto, IACComm
    {
        #region Data Members

        // Handlers receive EntityEventArgs. Because this is a field-like event, C# adds and
        // removes handlers atomically. A client that subscribes through the remoting proxy must be
        // reachable from the server for the callback to arrive.
        public event EventHandler<EntityEventArgs> VitraxServerUpdated;

        #endregion

        #region Properties
        // Gives holders of a DB reference access to the camera data-access singleton. Nothing is
        // stored in DB: every get reads DaCameraDB.Instance again.
        public DaCameraDB DahuaCamera
        {
            // Returns the singleton directly, so a caller sees the same shared object as every
            // other caller, not a copy owned by this DB instance.
            get{ return DaCameraDB.Instance; }
        }
        // Gives access to the server data-access singleton in the same way as the camera property
        // above. Each read goes to DaServerDB.Instance.
        public DaServerDB DahuaServer
        {
            // No field is cached here, so if Instance could change, this getter would follow the
            // change.
            get { return DaServerDB.Instance; }
        }
        #endregion

        #region VehicleAccessGrpCameraTZ

        #region Select
        // Returns every vehicle access group camera/time-zone row that
        // VehicleAccessGrpCameraTZDB.Instance produces, unfiltered. The result is null only when
        // the catch path gives up.
        public VehicleAccessGrpCameraTZInfo[] GetVehicleAccessGrpCameraTZ()
        {
            // This call sits before the try block. An exception thrown here is not logged or
            // retried by this method and goes straight to the caller. Each retry repeats this step
            // because it re-enters the method from the top.
            SetThreadPriorityAndCulture();
            // The try wraps only the data-layer call, so the catch below handles database
            // failures, not setup failures.
            try
            {
                // Whatever the data layer returns is handed back unchanged, whether that is an
                // empty array or null.
                return VehicleAccessGrpCameraTZDB.Instance.GetVehicleAccessGrpCameraTZ();
            }
            catch (Exception ex)
            {
                // Logging happens before the retry decision. A call that fails twice therefore
                // leaves two log entries, one from each nested catch.
                RILCommonDebug.ErrorLog(ex);
                // The method calls itself again only when GetCallerFunction(1) and
                // GetCallerFunction(2) return different values. When they are equal it gives up.
                // The retry runs inside this catch, so if it fails, its own catch logs and applies
                // the same test. The recursion ends only when a call succeeds or the two values
                // match.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetVehicleAccessGrpCameraTZ();
                // null here means failure. Callers must check for it before using the array,
                // because a failed read looks like any null the data layer might return.
                return null;
            }
        }

        // Returns the camera/time-zone rows for one vehicle access group, chosen by IdAccGrp. The
        // id is not checked here, so zero or negative values go to the data layer as they are.
        public VehicleAccessGrpCameraTZInfo[] GetCameraTZByAcc(int IdAccGrp)
        {
            // Runs outside the try block, so a failure in setup reaches the caller without logging
            // or retry.
            SetThreadPriorityAndCulture();
            try
            {
                // The filtering by IdAccGrp happens in VehicleAccessGrpCameraTZDB. This method
                // only forwards the id.
                return VehicleAccessGrpCameraTZDB.Instance.GetCameraTZByAcc(IdAccGrp);
            }
            catch (Exception ex)
            {
                // Each failed attempt is logged before the retry test, so repeated failures show
                // up as repeated entries.
                RILCommonDebug.ErrorLog(ex);
                // Example: GetCameraTZByAcc(4) throws and the caller values differ, so
                // GetCameraTZByAcc(4) runs again with the same id. If that call throws and the
                // values are equal, it logs and returns null, and that null passes back through
                // the outer call.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetCameraTZByAcc(IdAccGrp);
                // Returned only from the catch path. Callers cannot tell it apart from a null that
                // the data layer returns on success.
                return null;
            }
        }

        // Returns rows matching both an access group and a time zone. Unlike most methods here, it
        // never calls SetThreadPriorityAndCulture, so it runs with the thread priority and culture
        // the calling thread already has.
        public VehicleAccessGrpCameraTZInfo[] GetCameraTZByAccTZ(int IdAccGrp,int IdTZ)
        {
            // The try is the first statement, so the catch covers the whole method body.
            try
            {
                // Both ids go to the data layer unchanged. Any combination with no matching rows
                // is handled by VehicleAccessGrpCameraTZDB, not here.
                return VehicleAccessGrpCameraTZDB.Instance.GetCameraTZByAccTZ(IdAccGrp, IdTZ);
            }
            catch (Exception ex)
            {
                // Logs the failure. There is no setup step before the try, so every exception in
                // this method comes from the data-layer call.
                RILCommonDebug.ErrorLog(ex);
                // The retry passes IdAccGrp and IdTZ unchanged. For example, a failure for (2, 6)
                // retries (2, 6) under the same caller-value test as the other methods.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetCameraTZByAccTZ( IdAccGrp,  IdTZ);
                // When the caller values match, the method gives up with null. Callers must handle
                // it like an empty or missing result.
                return null;
            }
        }

        // Takes only IdAccGrp even though its name also mentions TZ. Any time-zone condition is
        // applied inside VehicleAccessGrpCameraTZDB.GetAccCameraNotNeverByAccTZ, not in this
        // method.
        public VehicleAccessGrpCameraTZInfo[] GetAccCameraNotNeverByAccTZ(int IdAccGrp)
        {
            // Setup runs before the try, as in the other query methods, so only the data-layer
            // call below is retried.
            SetThreadPriorityAndCulture();
            try
            {
                // The result array comes straight from the data layer with no extra filtering or
                // copying here.
                return VehicleAccessGrpCameraTZDB.Instance.GetAccCameraNotNeverByAccTZ(IdAccGrp);
            }
            catch (Exception ex)
            {
                // Logged before the retry test, so each nested failed attempt adds its own entry.
                RILCommonDebug.ErrorLog(ex);
                // The recursive call uses the same IdAccGrp. The retry stops only on success or
                // when the two caller values are equal.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAccCameraNotNeverByAccTZ(IdAccGrp);
                // null tells the caller that the retry sequence ended without a result.
                return null;
            }
        }

        // Looks up rows by access group, time zone and camera together, for example to find
        // whether one specific link already exists. All three ids are forwarded without checks.
        public VehicleAccessGrpCameraTZInfo[] GetCameraTZByAllParam(int IdAccGrp, int IdTZ, int IdCamera)
        {
            // Outside the try block, so an exception here reaches the caller directly without a
            // log entry from this method.
            SetThreadPriorityAndCulture();
            try
            {
                // How the three ids are matched, including any treatment of zero, is decided by
                // VehicleAccessGrpCameraTZDB.GetCameraTZByAllParam.
                return VehicleAccessGrpCameraTZDB.Instance.GetCameraTZByAllParam(IdAccGrp, IdTZ, IdCamera);
            }
            catch (Exception ex)
            {
                // Records the exception before deciding whether to try again.
                RILCommonDebug.ErrorLog(ex);
                // Example: GetCameraTZByAllParam(3, 5, 7) throws and the caller values differ, so
                // the same call with (3, 5, 7) runs again. If the second attempt succeeds, its
                // array passes back through the first call's catch block as the final result.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetCameraTZByAllParam(IdAccGrp, IdTZ, IdCamera);
                // Reached when the retry test fails. Callers get null, not an empty array.
                return null;
            }
        }

        // Looks up rows by a single ID but still returns an array. Callers should expect zero, one
        // or more entries, or null after a failure.
        public VehicleAccessGrpCameraTZInfo[] GetCameraTZByID(int ID)
        {
            // Setup before the try, which the retry repeats on re-entry.
            SetThreadPriorityAndCulture();
            try
            {
                // The ID is passed as given. This layer applies no lookup or range check.
                return VehicleAccessGrpCameraTZDB.Instance.GetCameraTZByID(ID);
            }
            catch (Exception ex)
            {
                // Each failure is logged once per attempt.
                RILCommonDebug.ErrorLog(ex);
                // The retry re-enters with the same ID under the caller-value test used throughout
                // the file.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetCameraTZByID(ID);
                // null means the lookup ended in the catch path.
                return null;
            }
        }
        #endregion

        #region Insert
        // Inserts one camera/time-zone row and returns the int the data layer produces. It returns
        // 0 when the catch path gives up, so callers cannot tell a data-layer result of 0 from a
        // failure.
        public int InsertVehicleAccessGrpCameraTZ(VehicleAccessGrpCameraTZInfo wVehicleAccessGrpCameraTZ)
        {
            // Outside the try block, so a setup failure escapes to the caller before anything is
            // written.
            SetThreadPriorityAndCulture();
            try
            {
                // The object is passed to the data layer unchanged. This method does no validation
                // or defaulting.
                return VehicleAccessGrpCameraTZDB.Instance.InsertVehicleAccessGrpCameraTZ(wVehicleAccessGrpCameraTZ);
            }
            catch (Exception ex)
            {
                // Logged before the retry decision, so each failed insert attempt leaves its own
                // entry.
                RILCommonDebug.ErrorLog(ex);
                // A retry sends the same wVehicleAccessGrpCameraTZ reference to the data layer
                // again, under the same caller-value test as the queries.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return InsertVehicleAccessGrpCameraTZ(wVehicleAccessGrpCameraTZ);
                // 0 is this method's failure value. Callers that treat the result as a key should
                // check for it.
                return 0;
            }
        }

        // Inserts a whole array of camera/time-zone rows in one data-layer call and returns the
        // array that call produces. It returns null when the catch path gives up.
        public VehicleAccessGrpCameraTZInfo[] InsertMassVehicleAccessGrpCameraTZ(VehicleAccessGrpCameraTZInfo[] artz)
        {
            // Runs once per attempt, including on each recursive retry.
            SetThreadPriorityAndCulture();
            try
            {
                // All of artz goes to the data layer in a single call. Whether the rows are
                // written one by one or together is decided by VehicleAccessGrpCameraTZDB.
                return VehicleAccessGrpCameraTZDB.Instance.InsertMassVehicleAccessGrpCameraTZ(artz);
            }
            catch (Exception ex)
            {
                // Logs the failure of the bulk call as one exception; this method does not report
                // which row was involved.
                RILCommonDebug.ErrorLog(ex);
                // The retry passes the same artz array reference, not a new array, and is subject
                // to the usual caller-value test.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return InsertMassVehicleAccessGrpCameraTZ(artz);
                // null on failure, so callers should check it before reading the returned array.
                return null;
            }
        }

        #endregion

        #region Update

        // Saves changes to one camera/time-zone row. The method returns void and catches every
        // exception, so it cannot report success or failure.
        public void UpdateVehicleAccessGrpCameraTZ(VehicleAccessGrpCameraTZInfo wAccGrp)
        {
            // Outside the try block, so only a setup failure can reach the caller as an exception.
            SetThreadPriorityAndCulture();
            try
            {
                // wAccGrp is passed to the data layer unchanged. Which row is updated is decided
                // by VehicleAccessGrpCameraTZDB.
                VehicleAccessGrpCameraTZDB.Instance.UpdateVehicleAccessGrpCameraTZ(wAccGrp);
            }
            catch (Exception ex)
            {
                // Unlike the query and insert methods, there is no retry. The exception is logged
                // and swallowed, and the method returns normally.
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region Delete

        // Deletes a camera/time-zone row by id. C# picks this overload when an int is passed; the
        // overload below takes the whole info object.
        public void DeleteVehicleAccessGrpCameraTZ(int id)
        {
            // Setup before the try, as elsewhere in this file.
            SetThreadPriorityAndCulture();
            try
            {
                // The id goes straight to the data layer. What happens when no row has this id is
                // decided there.
                VehicleAccessGrpCameraTZDB.Instance.DeleteVehicleAccessGrpCameraTZ(id);
            }
            catch (Exception ex)
            {
                // The failure is logged only. It is neither retried nor rethrown, so callers get
                // no signal.
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Deletes using a full VehicleAccessGrpCameraTZInfo. It is chosen by overload resolution
        // when an info object is passed, and the data layer decides which of its fields identify
        // the row.
        public void DeleteVehicleAccessGrpCameraTZ(VehicleAccessGrpCameraTZInfo wVehicleAccessGrpCameraTZ)
        {
            // Outside the try block, so an exception here reaches the caller even though
            // data-layer failures never do.
            SetThreadPriorityAndCulture();
            try
            {
                // Forwards the same object reference to the delete overload of
                // VehicleAccessGrpCameraTZDB that takes an info object.
                VehicleAccessGrpCameraTZDB.Instance.DeleteVehicleAccessGrpCameraTZ( wVehicleAccessGrpCameraTZ);
            }
            catch (Exception ex)
            {
                // Logged and swallowed with no retry, so the method returns normally whether or
                // not anything was deleted.
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #endregion

        #endregion

        #region VehicleAccessGroup
        #region Select

        // Returns all vehicle access groups from VehicleAccessGroupDB.Instance. Like
        // GetCameraTZByAccTZ, it skips SetThreadPriorityAndCulture and keeps the caller thread's
        // priority and culture.
        public VehicleAccessGroupInfo[] GetVehicleAccessGroup()
        {
            // With no setup call before it, the try covers the whole body.
            try
            {
                // The array from the data layer is returned unchanged.
                return VehicleAccessGroupDB.Instance.GetVehicleAccessGroup();
            }
            catch (Exception ex)
            {
                // Logs each failed attempt before the retry test.
                RILCommonDebug.ErrorLog(ex);
                // Re-enters with no arguments under the same caller-value test, so a repeated
                // failure ends in null once the two values match.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetVehicleAccessGroup();
                // null on failure. Callers iterating the result must check for it first.
                return null;
            }
        }

        // Fetches a single vehicle access group by id and returns one object, not an array. The
        // result is null after a failed retry sequence.
        public VehicleAccessGroupInfo GetVehicleAccessGroupById(int IdAccGrp)
        {
            // Setup outside the try block, repeated on each retry.
            SetThreadPriorityAndCulture();
            try
            {
                // The id is forwarded as given. What is returned for an unknown id is decided by
                // VehicleAccessGroupDB.
                return VehicleAccessGroupDB.Instance.GetVehicleAccessGroupById(IdAccGrp);
            }
            catch (Exception ex)
            {
                // Logs the exception before the retry decision.
                RILCommonDebug.ErrorLog(ex);
                // Retries with the same IdAccGrp when the caller values differ.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetVehicleAccessGroupById(IdAccGrp);
                // A null here cannot be told apart from a not-found result the data layer might
                // report as null.
                return null;
            }
        }

        #endregion

        #region Insert
        // Inserts a vehicle access group and returns the data layer's int result. It returns 0
        // when the catch path gives up.
        public int InsertVehicleAccessGroup( VehicleAccessGroupInfo wAccGrp)
        {
            // Runs before the try block and again on any recursive retry.
            SetThreadPriorityAndCulture();
            try
            {
                // wAccGrp is forwarded unchanged. This method sets no fields on it.
                return VehicleAccessGroupDB.Instance.InsertVehicleAccessGroup(wAccGrp);
            }
            catch (Exception ex)
            {
                // Each failed insert attempt is logged.
                RILCommonDebug.ErrorLog(ex);
                // Retries with the same object reference under the caller-value test used
                // throughout the file.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return InsertVehicleAccessGroup(wAccGrp);
                // 0 is the failure value. Callers must check for it before using the result.
                return 0;
            }
        }

        #endregion

        #region Update
        // Saves changes to a vehicle access group. There is no return value and no retry, so a
        // failed update is visible only in the log.
        public void UpdateVehicleAccessGroup( VehicleAccessGroupInfo wAccGrp)
        {
            // Outside the try block, so this is the only step whose exceptions reach the caller.
            SetThreadPriorityAndCulture();
            try
            {
                // The data layer decides how wAccGrp is matched to a stored group.
                VehicleAccessGroupDB.Instance.UpdateVehicleAccessGroup(wAccGrp);
            }
            catch (Exception ex)
            {
                // Swallows the exception after logging, and the method returns as if it had
                // succeeded.
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region Delete

        // Deletes a vehicle access group by id. Whether linked camera/time-zone rows are affected
        // is decided by VehicleAccessGroupDB, not here.
        public void DeleteVehicleAccessGroup(int wAccGrpID)
        {
            // Setup before the try, as in every other mutating method in this file.
            SetThreadPriorityAndCulture();
            try
            {
                // Forwards wAccGrpID unchanged. This method does not check whether the group
                // exists.
                VehicleAccessGroupDB.Instance.DeleteVehicleAccessGroup( wAccGrpID);
            }
            catch (Exception ex)
            {
                // Logged and swallowed, with no retry and no signal to the caller.
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #endregion
        #endregion

        #region LPR Panel
        // Returns all LPR panel records as InOutLprInfo from InputLprDB.Instance. The result is
        // null once the catch path gives up.
        public InOutLprInfo[] GetLprPanels()
        {
            // Outside the try block, so a setup failure escapes without logging from this method.
            SetThreadPriorityAndCulture();
            try
            {
                // The array from InputLprDB is returned as is, with no filtering here.
                return InputLprDB.Instance.GetLprPanels();
            }
            catch (Exception ex)
            {
                // Logs every failed attempt, including nested retries.
                RILCommonDebug.ErrorLog(ex);
                // Re-enters with no arguments when the caller values differ. Otherwise it falls
                // through to null.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetLprPanels();
                // null on failure. Callers must check for it before reading the panels.
                return null;
            }
        }

        // Inserts an LPR panel record and returns the int from InputLprDB. It returns 0 when the
        // catch path gives up.
        public int InsertLprPanel(InOutLprInfo info)
        {
            // Runs before the try block and again on each recursive retry.
            SetThreadPriorityAndCulture();
            try
            {
                // info is forwarded unchanged. This method does no field checks.
                return InputLprDB.Instance.InsertLprPanel(info);
            }
            catch (Exception ex)
            {
                // Each failed attempt is logged before the retry test.
                RILCommonDebug.ErrorLog(ex);
                // Retries with the same info reference under the usual caller-value test.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return InsertLprPanel(info);
                // 0 is the failure value, so a caller treating the result as an id should check
                // it.
                return 0;
            }
        }

        // Saves changes to an LPR panel record. The method is void, with no retry, and the log is
        // the only trace of a failure.
        public void UpdateLprPanel(InOutLprInfo info)
        {
            // Outside the try block, so only setup failures reach the caller.
            SetThreadPriorityAndCulture();
            try
            {
                // InputLprDB decides how info is matched to a stored panel.
                InputLprDB.Instance.UpdateLprPanel(info);
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so the method returns normally after a failed update.
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Deletes an LPR panel record by id. The id is forwarded without checks, and the data
        // layer handles unknown ids.
        public void DeleteLprPanel(int id)
        {
            // Setup before the try, the same as every other method in this file that calls it.
            SetThreadPriorityAndCulture();
            try
            {
                // A single data-layer call. No related records are touched by this method itself.
                InputLprDB.Instance.DeleteLprPanel(id);
            }
            catch (Exception ex)
            {
                // Logged only, with no retry or rethrow, so the caller cannot tell whether the
                // delete took effect.
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

    }
}
