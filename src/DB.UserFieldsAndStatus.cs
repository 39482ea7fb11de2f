/*
 * Exposes user fields, user statuses, vehicle types and ViTrax servers through the partial DB
 * class. Each call is forwarded to the singleton data-access object for that entity: UserFieldDB,
 * UserStatusDB, VehiclTypeDB or ViTraxServerDB. DB derives from MarshalByRefObject, so remote
 * callers reach one server-side instance by reference instead of receiving a copy. Every method
 * first calls SetThreadPriorityAndCulture. Reads run without a lock, while writes hold
 * objUpdateLock, and errors are logged rather than rethrown. Inserts, updates and deletes of
 * ViTrax servers also raise events to subscribers after the lock is released.
 */
using System;
using System.ServiceModel;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using System.Windows.Forms;
using Brarenix.Musketeer.Shared.RILShared;
using System.Windows;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class DB : MarshalByRefObject, IAccessGrp, ICards, IDepartment, IDoors, IEmployees, IEvent, IHoliday,
        IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IReports, IAreaReader,
        IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel,
        ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload,
        IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots,
        IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings,
        IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption,
        IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol,
        IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation,
        IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction,
        ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents,
        ITADetails,IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer,
        IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup,IVehicleAccessGrpCameraTZ,
        IInputLprPanel, IGeneralCComm,IReportAuto, IACComm, ILPROutput
    {
        #region Events
        // Handlers added here are stored in the vitraxServerDeleted delegate, which
        // DeleteVitraxServer invokes with only the removed server's ID.
        public event EventHandler<Shared.ACCSInterface.EntityEventArgs> VitraxServerDeleted
        {
            add { vitraxServerDeleted += value; }
            remove { vitraxServerDeleted -= value; }
        }

        // Handlers added here are stored in the vitraxServerInserted delegate, which
        // InsertVitraxServer invokes with the inserted server info and the ID the database
        // returned.
        public event EventHandler<Shared.ACCSInterface.EntityEventArgs> VitraxServerInserted
        {
            add { vitraxServerInserted += value; }
            remove { vitraxServerInserted -= value; }
        }
        #endregion

        #region User FIeld
        // Reads the whole user field list without taking objUpdateLock, so it can run at the same
        // time as a write that holds the lock.
        public UserFieldInfo[] GetUserFields()
        {
            // This call sits before the try block in every method of the file, so an exception
            // thrown by it is neither logged nor turned into null or 0; it propagates to the
            // caller.
            SetThreadPriorityAndCulture();
            try
            {
                return UserFieldDB.Instance.GetUserFields();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // On failure the two caller-function values from RILCommonDebug are compared. If
                // they differ, the method calls itself again with the same arguments and returns
                // that result; if they match, it returns null. Callers of every read method in
                // this file must therefore handle a null result.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetUserFields();
                else return null;
            }
        }

        public UserFieldInfo GetUserFieldByFieldID(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return UserFieldDB.Instance.GetUserFieldByFieldID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetUserFieldByFieldID(id);
                else return null;
            }
        }

        // Removes all user fields in one call to UserFieldDB; like the other void writes here it
        // returns nothing, so a failure is visible only in the error log.
        public void DeleteUserFields()
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Holding objUpdateLock serializes this write with every other write in this file
                // and any other code that locks the same object, so two clients cannot change data
                // at once through these methods.
                lock (objUpdateLock)
                {
                    UserFieldDB.Instance.DeleteUserFields();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteUserFieldByID(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    UserFieldDB.Instance.DeleteUserFieldByID(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void UpdateUserField(UserFieldInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    UserFieldDB.Instance.UpdateUserField(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Passes the insert, update and delete sets to UserFieldDB in one call while the lock is
        // held, so no other locked write can run between the three sets. How empty or null arrays
        // are treated is decided by UserFieldDB.MassUpdateUserFields.
        public void MassUpdateUserFields(UserFieldInfo[] toinsert, UserFieldInfo[] toupdate, UserFieldInfo[] todelete)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    UserFieldDB.Instance.MassUpdateUserFields(toinsert, toupdate, todelete);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Returns the value produced by UserFieldDB.InsertUserField, or 0 if any exception occurs,
        // so 0 is the failure value callers should test for.
        public Int32 InsertUserField(UserFieldInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // Returning from inside the lock block still releases objUpdateLock, both on a
                    // normal return and when an exception leaves the block.
                    return UserFieldDB.Instance.InsertUserField(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }
        #endregion

        #region User Status
        // Returns every user status row; the panel and user variants below read the same data
        // narrowed by panel ID or employee ID.
        public UserStatusInfo[] GetUserStatus()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return UserStatusDB.Instance.GetUserStatus();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Same retry-or-null handling as GetUserFields, so an empty result and a failed
                // read are told apart only by null.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetUserStatus();
                else return null;
            }
        }

        public UserStatusInfo[] GetUserStatusByPanel(Int32 pnlid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return UserStatusDB.Instance.GetUserStatusByPanel(pnlid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetUserStatusByPanel(pnlid);
                else return null;
            }
        }

        public UserStatusInfo[] GetUserStatusByUser(Int32 empid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return UserStatusDB.Instance.GetUserStatusByUser(empid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetUserStatusByUser(empid);
                else return null;
            }
        }

        // Unlike InsertUserField and InsertVehicleType, this insert returns nothing, so the caller
        // gets no new ID and cannot tell success from a logged failure.
        public void InsertUserStatus(UserStatusInfo des)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    UserStatusDB.Instance.InsertUserStatus(des);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void UpdateUserStatus(UserStatusInfo des)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    UserStatusDB.Instance.UpdateUserStatus(des);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Hands the whole array to UserStatusDB under a single lock acquisition, so other locked
        // writes cannot interleave with the batch.
        public void UpdateUserStatuses(UserStatusInfo[] des)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    UserStatusDB.Instance.UpdateUserStatuses(des);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Deletes by the status object passed in; which of its fields identify the row is decided
        // by UserStatusDB.DeleteUserStatus.
        public void DeleteUserStatus(UserStatusInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    UserStatusDB.Instance.DeleteUserStatus(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Removes status rows keyed by panel ID, the same key GetUserStatusByPanel reads by;
        // DeleteUserStatusByUser does the same keyed by employee ID.
        public void DeleteUserStatusByPanel(Int32 pnlid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    UserStatusDB.Instance.DeleteUserStatusByPanel(pnlid);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteUserStatusByUser(Int32 empid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    UserStatusDB.Instance.DeleteUserStatusByUser(empid);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #endregion User Status

        #region VehicleType
        // Vehicle types are read through VehiclTypeDB with the same log-then-retry-or-null
        // handling as the user field reads.
        public VehicleTypeInfo[] GetVehicleType()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return VehiclTypeDB.Instance.GetVehicleType();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetVehicleType();
                else return null;
            }
        }

        public VehicleTypeInfo GetVehicleTypeById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return VehiclTypeDB.Instance.GetVehicleTypeById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetVehicleTypeById(id);
                else return null;
            }
        }

        // The ID is stored in a local inside the lock and returned after the lock is released; any
        // exception yields 0 instead.
        public int InsertVehicleType(VehicleTypeInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                int id;
                lock (objUpdateLock)
                {
                    id = VehiclTypeDB.Instance.InsertVehicleType(info);
                }
                return id;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }

        public void UpdateVehicleType(VehicleTypeInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    VehiclTypeDB.Instance.UpdateVehicleType(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }

        }
        // Deletes by ID without raising any event; only the ViTrax server writes below notify
        // subscribers.
        public void DeleteVehicleType(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    VehiclTypeDB.Instance.DeleteVehicleType(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #endregion

        #region Vitrax Server Methods
        
        // returns all servers
        public ViTraxServerInfo[] GetTraxServers()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ViTraxServerDB.Instance.GetTraxServers();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetTraxServers();
                else return null;
            }
        }

        // returns a specific server
        public ViTraxServerInfo GetTraxServerByID(int IdServer)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The lookup is forwarded to GetViTraxServerByID, whose name differs from this
                // method's name.
                return ViTraxServerDB.Instance.GetViTraxServerByID(IdServer);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetTraxServerByID(IdServer);
                else return null;
            }
        }

        // The address string is passed through unchanged, so any matching or normalizing rule
        // lives in ViTraxServerDB.
        public ViTraxServerInfo GetTraxServerByIPAdress(String IPAdress)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ViTraxServerDB.Instance.GetViTraxServerByIPAdress(IPAdress);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetTraxServerByIPAdress(IPAdress);
                else return null;
            }
        }

        // Add VitraxServer
        public int InsertVitraxServer(ViTraxServerInfo VitraxServer)
        {
            SetThreadPriorityAndCulture();
            
            try
            {
                int id;
                // Only the database insert runs under the lock; the event below is raised after
                // the lock is released, so handlers never run while objUpdateLock is held.
                lock (objUpdateLock)
                {
                    id = ViTraxServerDB.Instance.InsertVitraxServer(VitraxServer);
                }
                
                // The event is skipped when the insert returned 0, the same value this method
                // returns on failure. Handlers run synchronously on this thread, and an exception
                // from one is caught below, logged, and makes the method return 0 even though the
                // row was already inserted. For example, if the insert returns 7 and a handler
                // throws, the caller receives 0.
                if (id != 0 && vitraxServerInserted != null)
                    vitraxServerInserted(this, 
                        new Shared.ACCSInterface.EntityEventArgs(VitraxServer, id));

                return id;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }

        }

        // update Vitrax server
        public void UpdateVitraxServer(ViTraxServerInfo VitraxServer)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // After the update, VitraxServerUpdated is raised with the server info and its own
                // ID field. The info passed in must therefore already carry the stored server's
                // ID, and the event fires whenever UpdateVitraxServer does not throw.
                lock (objUpdateLock)
                {
                    ViTraxServerDB.Instance.UpdateVitraxServer(VitraxServer);
                }

                // Notify change
                if (VitraxServerUpdated != null)
                    VitraxServerUpdated(this, 
                        new Shared.ACCSInterface.EntityEventArgs(VitraxServer, VitraxServer.ID));
            }
            catch (Exception ex)
            {
                // An exception from the update or from a handler is only logged, so the caller
                // cannot tell whether subscribers were notified.
                RILCommonDebug.ErrorLog(ex);
            }

        }

        // Erase Vitrax server
        public void DeleteVitraxServer(int IdServer)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // The delete returns no result to check, so the deleted event fires whenever
                    // this call does not throw, whether or not a server with that ID existed. The
                    // event carries only the ID, not the server info.
                    ViTraxServerDB.Instance.DeleteVitraxServer(IdServer);
                }

                // Notify change
                if (vitraxServerDeleted != null)
                    vitraxServerDeleted(this,
                        new Shared.ACCSInterface.EntityEventArgs(IdServer));   
            }
            catch (Exception ex)
            {
                // A handler that throws ends up here as well; handlers subscribed later in the
                // delegate chain are then not called, and the error is only logged.
                RILCommonDebug.ErrorLog(ex);
            }

        }

        #endregion
    }  
}
