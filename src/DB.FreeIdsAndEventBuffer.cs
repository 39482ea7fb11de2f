/*
 * Routes two generic requests, getting a free id and checking for alarms, to the per-entity
 * singleton data-access object chosen by the current LastInterface value. It also exposes an
 * EntitiesChanged event that is backed by a private delegate field. EventBuffer is a process-wide
 * singleton that collects panel event messages and the latest event number per panel under one
 * shared lock. Producers push items one at a time, and a consumer pops whole batches. A pop
 * empties what it returns, so each buffered item is handed out once. PopEventNums hands over the
 * live dictionary itself and installs a new one, rather than copying it.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ServiceModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.SharedResources;
using Brarenix.Musketeer.Shared.RILShared;
using System.ServiceModel.Channels;
using System.Runtime.CompilerServices;


namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// The class that holds all of the interaction between the AC Server application and the outer world
    /// </summary>
    internal sealed partial class DB : MarshalByRefObject, IAccessGrp, ICards, IDepartment, IDoors, IEmployees, IEvent,
                               IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator,
                               IAccReaderTZ, IProtocol, IReports, IAreaReader, IAccessArea, IStatusMap, ISiteCode,
                               IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel,
                               ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField,
                               IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, 
                               IAlarm, 
                               IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, 
                               INetworksDaylight, IEventFilter,
                               IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays,
                               IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs,
                               IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, 
                               IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation,
                               IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents,
                               ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign,
                               IUserStatus, IHikVisionServer, IHikVisionCamera,

                               IInterlink, ICardDesignField, ITimeKeeper, ISite,

                               ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, IInputLprPanel, IGeneralCComm, 
                               
                               ILPROutput, IReportAuto, IACComm
                               
                               
    {
        // Returns the next free id from the data-access object that matches LastInterface, so the
        // caller must have set that interface context before calling. An interface with no case
        // here and a lookup that throws both end in the final return of 0.
        public int GetFreeID()
        {
            // Sets thread priority and culture before any data-access call, the same preparation
            // HasAlarms does.
            SetThreadPriorityAndCulture();
            try
            {
                // Interfaces the class implements but that are not listed here, for example
                // IInput, IOutput or IEvent, fall out of the switch and reach the return of 0.
                switch (this.LastInterface)
                {
                    case Interface.IAccessArea:
                        return BaseDB<AccAreaDB>.Instance.GetFreeID();
                    case Interface.IAccessGrp:
                        return BaseDB<AccGrpDB>.Instance.GetFreeID();
                    case Interface.ICards:
                        return BaseDB<CardsDB>.Instance.GetFreeID();
                    case Interface.IDepartment:
                        return BaseDB<DepartmentDB>.Instance.GetFreeID();
                    case Interface.IDoors:
                        return BaseDB<DoorsDB>.Instance.GetFreeID();
                    case Interface.IEmployees:
                        return BaseDB<EmployeesDB>.Instance.GetFreeID();
                    case Interface.IHoliday:
                        return BaseDB<HolidayDB>.Instance.GetFreeID();
                    case Interface.INetworks:
                        return BaseDB<NetworksDB>.Instance.GetFreeID();
                    case Interface.IPanels:
                        return BaseDB<PanelsDB>.Instance.GetFreeID();
                    case Interface.IReaders:
                        return BaseDB<ReaderDB>.Instance.GetFreeID();
                    case Interface.ILprServer:
                        return BaseDB<LprServerDB>.Instance.GetFreeID();
                    case Interface.IVehicle:
                        return BaseDB<VehicleDB>.Instance.GetFreeID();
                    case Interface.IVehicleManufactor:
                        return BaseDB<VehicleManufatorDB>.Instance.GetFreeID();
                    case Interface.IVehicleType:
                        return BaseDB<VehiclTypeDB>.Instance.GetFreeID();
                    case Interface.IDahuaCamera:
                        return BaseDB<DaCameraDB>.Instance.GetFreeID();
                    case Interface.IDahuaServer:
                        return BaseDB<DaServerDB>.Instance.GetFreeID();
                    case Interface.ITimeZone:
                        return BaseDB<TimezonesDB>.Instance.GetFreeID();
                    case Interface.IOperator:
                        return BaseDB<OperatorsDB>.Instance.GetFreeID();
                    case Interface.IReports:
                        return BaseDB<ReportDB>.Instance.GetFreeID();
                    case Interface.IInputGroup:
                        return BaseDB<InputGroupDB>.Instance.GetFreeID();
                    case Interface.IOutputGroup:
                        return BaseDB<OutputGroupDB>.Instance.GetFreeID();
                    case Interface.ILinksPanel:
                        return BaseDB<LinksPanelDB>.Instance.GetFreeID();
                    case Interface.ILinkAlarmPC:
                        return BaseDB<LinkAlarmPCDB>.Instance.GetFreeID();
                    case Interface.IGlobalAp:
                        return BaseDB<GlobalApDB>.Instance.GetFreeID();
                    case Interface.IEmployeeUserField:
                        return BaseDB<EmployeeUserFieldDB>.Instance.GetFreeID();
                    case Interface.IUserField:
                        return BaseDB<UserFieldDB>.Instance.GetFreeID();
                    case Interface.IUserFieldList:
                        return BaseDB<UserFieldListDB>.Instance.GetFreeID();
                    case Interface.IPanelFilter:
                        return BaseDB<PanelFilterDB>.Instance.GetFreeID();
                    case Interface.IViTraxServer:
                        return BaseDB<ViTraxServerDB>.Instance.GetFreeID();
                    case Interface.ICameraViTrax:
                        return BaseDB<CameraViTraxDB>.Instance.GetFreeID();
                    case Interface.ICameraOptions:
                        return BaseDB<CameraOptionsDB>.Instance.GetFreeID();
                    case Interface.IStatusMap:
                        // Status maps are the one case that uses GetFreeIdStatusMap instead of the
                        // common GetFreeID.
                        return BaseDB<StatusMapsDB>.Instance.GetFreeIdStatusMap();
                        
                    case Interface.IHlxPanel: return BaseDB<HlxPanelDB>.Instance.GetFreeID();

                    case Interface.IHLXACLink: return BaseDB<HLXACLinkDB>.Instance.GetFreeID();
                    case Interface.IHLXACLinkVideoPopup: return BaseDB<HLXACLinkVideoPopupDB>.Instance.GetFreeID();
                    case Interface.IHLXDoorRemoteActivation: return BaseDB<HLXDoorRemoteActivationDB>.Instance.GetFreeID();
                    case Interface.IHLXReaderRemoteActivation: return BaseDB<HLXReaderRemoteActivationDB>.Instance.GetFreeID();

                    case Interface.IUserGroupCarParking: return BaseDB<UserGroupCarParkingDB>.Instance.GetFreeID();
                    
                    case Interface.ITABreak: return BaseDB<TABreakDB>.Instance.GetFreeID();
                    case Interface.ITAPayment: return BaseDB<TAPaymentDB>.Instance.GetFreeID();
                    case Interface.ITAPreview: return BaseDB<TAPreviewDB>.Instance.GetFreeID();
                    case Interface.ITAReaders:return BaseDB<TAReadersDB>.Instance.GetFreeID();
                    case Interface.ITAReport: return BaseDB<TAReportDB>.Instance.GetFreeID();
                    case Interface.ITASchedule: return BaseDB<TAScheduleDB>.Instance.GetFreeID();
                    case Interface.ITATimegroup: return BaseDB<TATimegroupDB>.Instance.GetFreeID();

                    case Interface.IReaderRuleData: return BaseDB<ReaderRuleDataDB>.Instance.GetFreeID();

                    case Interface.IReaderFormat: return BaseDB<ReaderFormatDB>.Instance.GetFreeID();
                    case Interface.IReaderFormatRules: return BaseDB<ReaderFormatRulesDB>.Instance.GetFreeID();

                    case Interface.IUserCardAndCardGroup: return BaseDB<UserCardAndCardGroupDB>.Instance.GetFreeID();

                    case Interface.ICardClubDesign: return BaseDB<CardClubDesignDB>.Instance.GetFreeID();

                    case Interface.IHikVisionServer: return BaseDB<HikVisionServerDB>.Instance.GetFreeID();
                    case Interface.IHikVisionCamera: return BaseDB<HikVisionCameraDB>.Instance.GetFreeID();


                    case Interface.IInterlink: return BaseDB<InterlinkDB>.Instance.GetFreeID();

                    case Interface.ICardDesignField: return BaseDB<CardDesignFieldDB>.Instance.GetFreeID();
                    case Interface.ISite: return BaseDB<SiteDB>.Instance.GetFreeID();

                    case Interface.IVehicleAccessGroup: return BaseDB<VehicleAccessGroupDB>.Instance.GetFreeID();

                    case Interface.IInputLprPanel: return BaseDB<InputLprDB>.Instance.GetFreeID();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the caller gets 0 rather than an
                // error.
                RILCommonDebug.ErrorLog(ex);
            }
            return 0;
        }

        // Checks the given id for alarms, but only for inputs, outputs, doors, readers and panels.
        // Any other LastInterface falls through to false, and so does an exception after it is
        // logged, so false means either no alarms or no answer.
        public bool HasAlarms(long id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                switch (this.LastInterface)
                {
                    case Interface.IInput:
                        // Each case passes the id unchanged to the matching singleton, so the id
                        // must belong to the entity kind LastInterface selects.
                        return BaseDB<InputDB>.Instance.HasAlarms(id);
                    case Interface.IOutput:
                        return BaseDB<OutputDB>.Instance.HasAlarms(id);
                    case Interface.IDoors:
                        return BaseDB<DoorsDB>.Instance.HasAlarms(id);
                    case Interface.IReaders:
                        return BaseDB<ReaderDB>.Instance.HasAlarms(id);
                    case Interface.IPanels:
                        return BaseDB<PanelsDB>.Instance.HasAlarms(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            return false;
        }
        
        // Custom accessors forward subscribe and unsubscribe to the entitiesChanged delegate
        // field, which RaiseEntityChanged invokes.
        public event EventHandler<EntitiesChangedEventArgs> EntitiesChanged
        {
            add { entitiesChanged += value; }
            remove { entitiesChanged -= value; }
        }

        // Calls every subscriber synchronously on the calling thread and does nothing when there
        // are no subscribers. Any exception a handler throws reaches the caller.
        private void RaiseEntityChanged(object sender, EntitiesChangedEventArgs args)
        {
            if (entitiesChanged != null)
                entitiesChanged(sender, args);
        }
    
    }

    /// <summary>
    /// This class holds all the events that where read from the controllers but are yet to be written to the 
    /// database. This is done asynchronously by the EventsBufferTask, which calls this class to get the list
    /// of events to be written.
    /// </summary>
    public sealed class EventBuffer
    {
        // Locker is used to prevent race conditions when using the buffer
        private readonly object objBufferLock = new object();

        // Contains event messages from panels that were not yet written to the database 
        private readonly List<EventPanelInfo> lstPanelEvents;

        // Contains event codes of unread panel logs (key is the panel id, value is the event number)
        private Dictionary<int, int> dctPanelEventNums;

        /// <summary>
        /// Backing field for the singleton; only the static constructor assigns it, through the
        /// private setter.
        /// </summary>
        private static EventBuffer _instance;
        public static EventBuffer Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        /// <summary>
        /// The runtime runs the static constructor once, before Instance is first read, so Instance
        /// already holds the buffer when callers use it.
        /// </summary>
        static EventBuffer()
        {
            Instance = new EventBuffer();
        }

        // Private constructor to prevent new allocations
        private EventBuffer()
        {
            // Both collections start empty, so pops made before any push return an empty array or
            // an empty dictionary, never null.
            lstPanelEvents = new List<EventPanelInfo>();
            dctPanelEventNums = new Dictionary<int, int>();
        }

        /// <summary>
        /// Appends under the shared lock, so events are kept in arrival order across threads.
        /// </summary>
        public void PushEvent(EventPanelInfo info)
        {
            lock (objBufferLock)
                lstPanelEvents.Add(info);
        }

        /// <summary>
        /// Copies and clears inside one lock, so an event pushed by another thread cannot slip in
        /// between the copy and the clear and be lost. An empty buffer gives an empty array.
        /// </summary>
        public EventPanelInfo[] PopEvents()
        {
            EventPanelInfo[] result;
            lock (objBufferLock)
            {
                result = lstPanelEvents.ToArray();
                lstPanelEvents.Clear();
                return result;
            }
        }

        /// <summary>
        /// Removes and returns only the events of one panel and leaves the rest in their original
        /// order. For example, with buffered events for panels 1, 2 and 1, PopEvents(1) returns
        /// both panel-1 events and leaves only the panel-2 event.
        /// </summary>
        public EventPanelInfo[] PopEvents(int pnlid)
        {
            EventPanelInfo[] result;
            lock (objBufferLock)
            {
                // The filter and RemoveAll use the same predicate inside the same lock, so the
                // returned events are exactly the removed ones.
                result = lstPanelEvents.Where(evt => evt.IdPanel == pnlid).ToArray();
                lstPanelEvents.RemoveAll(evt => evt.IdPanel == pnlid);
                return result;
            }
        }

        /// <summary>
        /// Keeps only the latest event number per panel; a second push for the same panel
        /// overwrites the first. For example, PushEventNum(3, 10) followed by PushEventNum(3, 12)
        /// leaves {3: 12}.
        /// </summary>
        public void PushEventNum(int pnlid, int evntnum)
        {
            lock (objBufferLock)
            {
                // Insert or overwrite, the same result as assigning through the indexer directly.
                if (!dctPanelEventNums.ContainsKey(pnlid))
                {
                    dctPanelEventNums.Add(pnlid, evntnum);
                }
                else
                {
                    dctPanelEventNums[pnlid] = evntnum;
                }
            }
        }

        /// <summary>
        /// Forgets the stored event number for one panel. A panel with no entry is left as it is,
        /// with no exception.
        /// </summary>
        public void ClearEventNum(int pnlid)
        {
            lock (objBufferLock)
            {
                // The ContainsKey check keeps the call harmless for unknown panel ids.
                if (dctPanelEventNums.ContainsKey(pnlid))
                {
                    dctPanelEventNums.Remove(pnlid);
                }
            }
        }

        /// <summary>
        /// Hands over every stored panel event number at once and starts a fresh set. The caller
        /// gets the dictionary the buffer was using.
        /// </summary>
        public Dictionary<int, int> PopEventNums()
        {
            Dictionary<int, int> result;
            lock (objBufferLock)
            {
                // Swapping instead of copying makes the pop cheap. After this point the buffer no
                // longer refers to the returned dictionary, so later PushEventNum or ClearEventNum
                // calls go into the new dictionary and do not change what the caller received.
                result = dctPanelEventNums;
                // This reassignment is why dctPanelEventNums is not readonly, unlike the event
                // list.
                dctPanelEventNums = new Dictionary<int, int>();
                return result;
            }
        }
    }
}
