/*
 * Server-side facade over singleton data-access classes for link panels, the LPR server and its
 * cameras, vehicles and manufacturers, logon servers, system messages and networks. Each public
 * method first calls SetThreadPriorityAndCulture, then delegates to the matching singleton's
 * Instance. Exceptions are logged through RILCommonDebug.ErrorLog and never rethrown, so callers
 * get 0, null or nothing instead. Link-panel and logon-server writes run under the shared
 * objUpdateLock. Link-panel changes raise linkChanged and message inserts raise MessageInserted,
 * both after the database call has returned.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System.Threading;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class DB : MarshalByRefObject, IAccessGrp, ICards, IDepartment, IDoors, IEmployees,IEvent, IHoliday, IMessage,
        INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ,IProtocol, IReports, IAreaReader,
        IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel,
        ILinksPanel, ILinkAlarmPC, IAntipReader,IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor,
        IUserField, IUserFieldList,ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer,ICameraViTrax, ICameraOptions,ICameraSnapshots,IReaderAccess,
        IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings,IHlxMessage,IHlxZone,IHlxEnrollment,
        IHlxDelays, IHlxAutoArming,IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs,
        IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous,IHlxProtocol,IHlxSecurity,IHlxEvent,IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation,
        IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview,ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules,IUserCardAndCardGroup,ICardAutomations,ICardClubDesign,IUserStatus,
        IHikVisionServer,IHikVisionCamera, IInterlink,ICardDesignField, ITimeKeeper, ISite,ILprServer,IVehicle,IVehicleManufactor,
        IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, IInputLprPanel, IGeneralCComm, ILPROutput, IReportAuto, IACComm

    {
        #region IACComm
        // Handlers run synchronously on the thread that made the change, and nothing happens when
        // no handler is attached.
        private void RaiseLinkChanged(LinkChangedEventArgs args)
        {
            if (linkChanged != null)
                linkChanged(this, args);
        }

        // If the delete throws, the catch skips the event, so subscribers hear only about deletes
        // that returned normally.
        public void DeleteLinksPanel(LinksPanelInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Only the database call holds objUpdateLock; the event is raised after the lock
                // is released, so handlers never run while holding it.
                lock (objUpdateLock)
                {
                    LinksPanelDB.Instance.DeleteLinksPanel(info);
                }
                RaiseLinkChanged(new LinkChangedEventArgs(info, EntityAction.Delete));
            }
                 
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        // Deletes every link of one panel and announces all of them in a single event.
        public void DeleteLinksPanelByPanel(int pnl)
        {
            SetThreadPriorityAndCulture();     
            try
            {
                LinksPanelInfo[] links;
                // Reading the links and deleting them share one lock, so a writer that also takes
                // objUpdateLock cannot add a link between the two steps that the event would then
                // miss.
                lock (objUpdateLock)
                {
                    // The rows must be read before they are deleted, because afterwards there is
                    // nothing left to put into the event.
                    links = GetLinksPanelByPanel(pnl);
                    LinksPanelDB.Instance.DeleteLinksPanelByPanel(pnl);
                }
                // The array is cast to BaseEntityInfo[] to match the event-args constructor that
                // takes several entities; an empty panel yields an empty array.
                RaiseLinkChanged(new LinkChangedEventArgs(links.Cast<BaseEntityInfo>().ToArray(), EntityAction.Delete));
            }
            
            catch (Exception ex){ RILCommonDebug.ErrorLog(ex); }
        }

        // Returns the id from InsertLinksPanel, or 0 when anything in the try block throws.
        public int InsertLinksPanel(LinksPanelInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                int id;
                lock (objUpdateLock)
                {
                    id = LinksPanelDB.Instance.InsertLinksPanel(info);
                }            
                // The event carries the caller's info object, not a row re-read from the database.
                RaiseLinkChanged(new LinkChangedEventArgs(info, EntityAction.Insert));
                return id;
            }
            
            catch (Exception ex){ RILCommonDebug.ErrorLog(ex); return 0; }
        }

        // Same lock-then-notify order as insert and delete, with EntityAction.Update.
        public void UpdateLinksPanel(LinksPanelInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    LinksPanelDB.Instance.UpdateLinksPanel(info);
                }
                RaiseLinkChanged(new LinkChangedEventArgs(info, EntityAction.Update));
            }
            
            catch (Exception ex){ RILCommonDebug.ErrorLog(ex); } 
        }
         #endregion

        #region ILprServer
        /// <summary>
        /// returns an initialized instance of LprCameraDB
        /// </summary>
        public LprCameraDB LPRCamera
        {
            // Unlike the methods below, this getter does not call SetThreadPriorityAndCulture and
            // has no error handling.
            get { return LprCameraDB.Instance; }
           
        }

        /// <summary>
        /// returns LPR Server and its cameras
        /// </summary>
        public LPRServerInfo GetLPRServer()
        {
            SetThreadPriorityAndCulture();
            // On an exception the catch logs it, then calls GetLPRServer again only when
            // GetCallerFunction(1) and GetCallerFunction(2) return different values; otherwise it
            // returns null.
            try { return LprServerDB.Instance.GetLPRServer(); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetLPRServer() : null); }
        }
        /// <summary>
        /// inserts one LPR server only
        /// </summary>
        public int InsertLPRServer(LPRServerInfo info)
        {
            SetThreadPriorityAndCulture();
            // On failure it uses the same caller comparison to decide between calling
            // InsertLPRServer again with the same info and returning 0.
            try { return LprServerDB.Instance.InsertLPRServer(info); }

            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? InsertLPRServer(info) : 0); }
        }
        // Failures are only logged; the caller cannot tell whether the update took effect.
        public void UpdateLPRServer(LPRServerInfo info)
        {
            SetThreadPriorityAndCulture();
            try { LprServerDB.Instance.UpdateLPRServer(info); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }
        // No caller check and no second attempt here, unlike the read and insert methods above.
        public void DeleteLPRServer(int id)
        {
            SetThreadPriorityAndCulture();
            try { LprServerDB.Instance.DeleteLPRServer(id); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }
        #endregion

        #region IVehicles
        public int GetVehiclesByVehicleAccessGroup(int id)
        {
            SetThreadPriorityAndCulture();
            // Returns the int produced by VehicleDB; the fallback after a failed caller check is
            // 0.
            try { return VehicleDB.Instance.GetVehiclesByVehicleAccessGroup(id); }

            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetVehiclesByVehicleAccessGroup(id) : 0); }
        }

        public int GetFreeIDSecond()
        {
            SetThreadPriorityAndCulture();
            // Same logging and caller-check pattern as the other reads, with 0 as the final
            // fallback.
            try { return VehicleDB.Instance.GetFreeIDSecond(); }

            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFreeIDSecond() : 0); }
        }
        /// <summary>
        /// return array of vehicles
        /// </summary>
        public VehicleInfo[] GetVehicles()
        {
            SetThreadPriorityAndCulture();
            // Returns null when the query throws and the caller check does not lead to another
            // call, so callers must handle a null array.
            try { return VehicleDB.Instance.GetVehicles(); }

            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetVehicles() : null); }
        }
        /// <summary>
        /// return one vehicle
        /// </summary>
        public VehicleInfo GetVehicleById(int vehicle)
        {
            SetThreadPriorityAndCulture();
            // A missing vehicle and a failed query can both reach the caller as null.
            try { return VehicleDB.Instance.GetVehicleById(vehicle); }

            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetVehicleById(vehicle) : null); }
        }
        /// <summary>
        /// returns one vehicle by its plate number
        /// </summary>
        public VehicleInfo GetVehicleByPlateNumber(string plate)
        {
            SetThreadPriorityAndCulture();
            // The plate string goes to VehicleDB unchanged; any normalisation or matching rule is
            // up to that class.
            try { return VehicleDB.Instance.GetVehicleByPlateNumber(plate); }

            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetVehicleByPlateNumber(plate) : null); }
        }
        /// <summary>
        /// returns list of cars by its type
        /// </summary>
        public VehicleInfo[] GetVehicleByType(int vehicleType)
        {
            SetThreadPriorityAndCulture();
            // Same pattern as GetVehicles: an array on success, otherwise another call or null.
            try { return VehicleDB.Instance.GetVehicleByType(vehicleType); }

            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetVehicleByType(vehicleType) : null); }
        }
        /// <summary>
        /// creates a new vehicle
        /// </summary>
        public int InsertVehicle(VehicleInfo info)
        {
            SetThreadPriorityAndCulture();
            // Vehicle writes take no objUpdateLock and raise no event. A failed insert returns 0
            // directly, without the caller check.
            try { return VehicleDB.Instance.InsertVehicle(info); }

            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return 0; }
        }
        /// <summary>
        /// Updates a vehicle
        /// </summary>
        public void UpdateVehicle(VehicleInfo info)
        {
            SetThreadPriorityAndCulture();
            // Failures are logged and swallowed, and no change event follows.
            try { VehicleDB.Instance.UpdateVehicle(info); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }
        /// <summary>
        /// Deletes a vehicle
        /// </summary>
        public void DeleteVehicle(int id)
        {
            SetThreadPriorityAndCulture();
            // The vehicle is deleted by id; an exception is only logged.
            try { VehicleDB.Instance.DeleteVehicle(id); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        public string [] GetManufactorsName()
        {
            SetThreadPriorityAndCulture();
            // Manufacturer calls go to VehicleManufatorDB.Instance; the names are used as they
            // stand.
            try { return VehicleManufatorDB.Instance.GetManufactorsName(); }

            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetManufactorsName() : null); }
        }

        public VehicleManufactorInfo GetManufactorByName(string pName)
        {
            SetThreadPriorityAndCulture();
            // The manufacturer is looked up by its name string, and null is the final fallback.
            try { return VehicleManufatorDB.Instance.GetManufactorByName(pName); }

            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetManufactorByName(pName) : null); }
        }

        public void InsertMaufactor(VehicleManufactorInfo pManufactor)
        {
            SetThreadPriorityAndCulture();
            // Returns nothing, so a failed insert is visible only in the error log.
            try { VehicleManufatorDB.Instance.InsertMaufactor(pManufactor); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        public void DeleteManufactor(string pName)
        {
            SetThreadPriorityAndCulture();
            // The manufacturer is deleted by name rather than by numeric id.
            try { VehicleManufatorDB.Instance.DeleteManufactor(pName); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        public void UpdateManufactor(VehicleManufactorInfo pManufactor)
        {
            SetThreadPriorityAndCulture();
            // Same log-and-continue handling as the other manufacturer writes.
            try { VehicleManufatorDB.Instance.UpdateManufactor(pManufactor); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }
        #endregion

        #region ILogonServer

        public int InsertLogonServer(LogonServerInfo info)
        {
            SetThreadPriorityAndCulture();
            // The return happens inside the lock statement, which releases objUpdateLock on both
            // return and exception; a failure yields 0.
            try { lock (objUpdateLock) return LogonServerDB.Instance.InsertLogonServer(info); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return 0;}
        }
        
        public void UpdateLogonServer(LogonServerInfo info)
        {
            SetThreadPriorityAndCulture();
            // Takes the same objUpdateLock as the link-panel writes, so these updates never
            // overlap them.
            try { lock (objUpdateLock) LogonServerDB.Instance.UpdateLogonServer(info); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }
        #endregion

        #region IMessage

        public void DeleteMessage(bool hasdate, System.DateTime dt)
        {
            SetThreadPriorityAndCulture();
            // Both arguments go straight to MessagesDB; how hasdate limits the delete is decided
            // there. No MessageInserted-style notification is raised.
            try { MessagesDB.Instance.DeleteMessage(hasdate, dt); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        public MessageInfo[] GetSystemEventsByDate(DateTime from, DateTime to)
        {
            SetThreadPriorityAndCulture();
            // Same read pattern as elsewhere: the result from MessagesDB, another call, or null.
            try { return MessagesDB.Instance.GetSystemEventsByDate(from, to); }

            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetSystemEventsByDate(from,to) : null); }
        }

   
        public void InsertMessageDownload(bool success, string act, string acteng, string desc, int pnlid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The insert sits inside the event arguments, so nothing is stored unless
                // bSaveSuccessDownload is set or the download failed. Example: success=true with
                // bSaveSuccessDownload=false writes no row and raises no event, while
                // success=false always does both.
                if(bSaveSuccessDownload || !success)
                   RaiseMessageInserted(this, new SystemEventArgs(MessagesDB.Instance.InsertMessageDownload(success,act,acteng,desc,pnlid)));
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        public void InsertMessage(MessageInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
              // Insert first, then notify; if the insert throws, the event is skipped. A handler
              // that throws is also caught and logged here.
              MessagesDB.Instance.InsertMessage(info);
              RaiseMessageInserted(this, new SystemEventArgs(info));
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

      
        public void InsertMessageForm(string action, string actioneng, string entitiy, string entitiyeng, string desc, string desceng, int pnl, string op, int idop, string location, string details, string detailseng)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The longer overload also records operator name and id, location and details. The
                // event carries the MessageInfo returned by MessagesDB.
                RaiseMessageInserted(this, new SystemEventArgs(MessagesDB.Instance.InsertMessageForm(action, actioneng, entitiy, entitiyeng, desc, desceng, pnl, op, idop, location, details, detailseng)));
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        public void InsertMessageForm(string action, string actioneng, string entitiy, string entitiyeng, string desc, string desceng, int pnl)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The shorter overload without operator, location and details; the event again
                // uses the object MessagesDB returns.
                RaiseMessageInserted(this, new SystemEventArgs(MessagesDB.Instance.InsertMessageForm(action, actioneng, entitiy, entitiyeng, desc, desceng, pnl)));
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }
        #endregion

        #region INetwork
        public event EventHandler<SystemEventArgs> MessageInserted
        {
            add
            {
                // Lock-free subscription. Read the delegate, build the combined list, and publish
                // it only if messageInserted still equals what was read. Example: two threads add
                // at once and one CompareExchange returns a newer value than previous, so that
                // thread loops and combines onto the newer list, and no handler is lost.
                EventHandler<SystemEventArgs> current = messageInserted;
                EventHandler<SystemEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Combine with a null previous returns value itself, so the first
                    // subscriber needs no special case.
                    EventHandler<SystemEventArgs> combined = (EventHandler<SystemEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref messageInserted, combined, previous);
                } while (current != previous);
            }
            remove
            {
                EventHandler<SystemEventArgs> current = messageInserted;
                EventHandler<SystemEventArgs> previous;
                do
                {
                    previous = current;
                    // Removing a handler that is not subscribed leaves the list unchanged; the
                    // exchange then succeeds at once and the loop ends.
                    EventHandler<SystemEventArgs> removed = (EventHandler<SystemEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref messageInserted, removed, previous);
                } while (current != previous);
            }
        }
        // Raised synchronously on the thread that inserted the message; a throwing handler ends up
        // in the calling method's catch.
        private void RaiseMessageInserted(object sender, SystemEventArgs e)
        {
            if (messageInserted != null)
                messageInserted(sender, e);
        }

        public string GetDesc(int id)
        {
            SetThreadPriorityAndCulture();
            // Returns the description string from NetworksDB; the final fallback is null.
            try { return NetworksDB.Instance.GetDesc(id); }

            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetDesc(id) : null); }
        }
        public int GetFreeNetworkSecond()
        {
            SetThreadPriorityAndCulture();
            // Same pattern with an int result and 0 as the final fallback.
            try { return NetworksDB.Instance.GetFreeNetworkSecond(); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); return (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFreeNetworkSecond() : 0); }
                       
        }
        #endregion
    }
}
