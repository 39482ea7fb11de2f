/*
 * Builds the server object that exposes the access-control data interfaces through one CommServer,
 * with almost every interface backed by the shared DB singleton and a few by objects the singleton
 * hands out. The private constructor fills every interface property, then uses reflection to log
 * any IACComm-typed property still left null, names the current thread and routes the debug log's
 * error and message events into this server. Every overridden getter below writes its matching
 * Interface value into DB.Instance.LastInterface before returning the stored object. That marker
 * is one field on the singleton, so each getter call replaces the previous value, whichever caller
 * made it.
 */
using System;
using System.Linq;
using System.Threading;

using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Serializable and sealed. The assignments in the constructor go through setters inherited
    /// from CommServer, because the overrides in this class only redefine get; every override reads
    /// the stored value back through base.
    /// </summary>
    [Serializable]
    internal sealed class RemotingServer : CommServer
    {
        /// <summary>
        /// Private, so no code outside this class can create an instance with new. All assignments
        /// run before the reflection scan so that the scan sees final values; if the scan came
        /// first, every interface would be logged as missing.
        /// </summary>
        private RemotingServer()
        {
            // DB.Instance converts to each of these interface types, or the assignments would not
            // compile, so one database object serves nearly all of them and every property read
            // returns that same instance.
            AccessGrp = DB.Instance;
            Cards = DB.Instance;
            Departments = DB.Instance;
            Doors = DB.Instance;
            Download = DB.Instance;
            Employees = DB.Instance;
            Events = DB.Instance;
            Holiday = DB.Instance;
            Message = DB.Instance;
            Networks = DB.Instance;
            Panels = DB.Instance;
            Readers = DB.Instance;
            StatusMaps = DB.Instance;
            TimeZone = DB.Instance;
            Operators = DB.Instance;
            AccReaderTZ = DB.Instance;
            mProtocol = DB.Instance;
            Reports = DB.Instance;
            AreaRead = DB.Instance;
            AccessArea = DB.Instance;
            Input = DB.Instance;
            Output = DB.Instance;
            InputGroup = DB.Instance;
            OutputGroup = DB.Instance;
            InputPanel = DB.Instance;
            OutputPanel = DB.Instance;
            Links = DB.Instance;
            LinkAlarmPC = DB.Instance;
            SiteCode = DB.Instance;
            GlobalAp = DB.Instance;
            AntipReader = DB.Instance;
            Slot = DB.Instance;
            EmployeeUserField = DB.Instance;
            Backup = DB.Instance;
            Run = DB.Instance;
            UserFieldList = DB.Instance;
            UserField = DB.Instance;
            Color = DB.Instance;
            CompanyDetails = DB.Instance;
            EmployeeUserField = DB.Instance;
            PanelFilter = DB.Instance;
            ViTraxServers = DB.Instance;
            CameraViTraxs = DB.Instance;
            CameraOptions = DB.Instance;
            CameraSnapshots = DB.Instance;
            
            ReaderAccess = DB.Instance;
            DoorWarning = DB.Instance;
            NetworksDaylight = DB.Instance;
            EventFilter = DB.Instance;
            Alarms = DB.Instance;
            
            HlxPanel = DB.Instance;
            HlxAutomationSettings = DB.Instance;
            HlxMessage = DB.Instance;
            HlxZone = DB.Instance;
            HlxEnrollment = DB.Instance;
            HlxDelays = DB.Instance;
            HlxAutoArming = DB.Instance;
            HlxSirens = DB.Instance;
            HlxGeneralSecurity = DB.Instance;
            HlxExtendedOption = DB.Instance;
            HlxCommunication = DB.Instance;
            HlxGprs = DB.Instance;
            HlxPrivateReporting = DB.Instance;
            HlxCentralStation = DB.Instance;
            HlxMiscellaneous = DB.Instance;
            HlxProtocol = DB.Instance;
            HlxSecurity = DB.Instance;
            HlxEvent = DB.Instance;
            HLXACLink = DB.Instance;
            HLXACLinkVideoPopup = DB.Instance;
            HLXDoorRemoteActivation = DB.Instance;
            HLXReaderRemoteActivation = DB.Instance;
            
            UserGroupCarParking = DB.Instance;

            ExtraAction = DB.Instance;
            TASchedule = DB.Instance;
            TAPayment = DB.Instance;
            TABreak = DB.Instance;
            TATimegroup = DB.Instance;
            TAReaders = DB.Instance;
            TAReport = DB.Instance;
            TAPreview = DB.Instance;
            TAEvents = DB.Instance;
            TADetails = DB.Instance;
            ReaderFormat = DB.Instance;
            ReaderFormatRules = DB.Instance;
            ReaderRuleData = DB.Instance;
            UserCardAndCardGroup = DB.Instance;
            CardAutomations = DB.Instance;
            CardClubDesigns = DB.Instance;
            UserStatus = DB.Instance;
            HikVisionServer = DB.Instance;
            HikVisionCamera = DB.Instance;
            Interlink = DB.Instance;
            CardDesignField = DB.Instance;
            TimeKeeper = DB.Instance;
            Site = DB.Instance;

            // Lpr is the one LPR entry that takes a member object, DB.Instance.LPRCamera, instead
            // of the database itself; LprServer on the next line still takes DB.Instance.
            Lpr = DB.Instance.LPRCamera;
            LprServer = DB.Instance;
            Vehicle = DB.Instance;
            VehicleManufactor = DB.Instance;
            VehicleType = DB.Instance;

            // The two Dahua entries likewise take the separate DahuaCamera and DahuaServer objects
            // exposed by the database, while the vehicle entries after them go back to
            // DB.Instance.
            DahuaCamera = DB.Instance.DahuaCamera;
            DahuaServer = DB.Instance.DahuaServer;
            VehicleAccessGroup = DB.Instance;
            VehicleAccessGrpCameraTZ = DB.Instance;
            // InputLprPanel, LPROutput and ReportAuto, like CardDesignField above, are stored here
            // but have no override in this class, so reading them leaves LastInterface as it was.
            InputLprPanel = DB.Instance;
            LPROutput = DB.Instance;
            ReportAuto = DB.Instance;

            // Because the class is sealed, GetType always yields RemotingServer, so the scan
            // covers the overrides declared below as well as the properties inherited from
            // CommServer.
            var clsType = GetType();

            // With no arguments, GetProperties returns only public properties, so a non-public
            // interface property is never checked. The order of the returned array is not fixed.
            var props = clsType.GetProperties();

            var iaccomm = typeof(IACComm).Name;

            // A property is reported when its declared type implements an interface named IACComm
            // and its current value is null. GetValue runs the getter, so every matching
            // overridden property also writes DB.Instance.LastInterface during the scan. After the
            // loop, the marker holds whatever the last getter examined wrote, which depends on the
            // order GetProperties returned.
            foreach (var pr in props.Where(pr => pr.PropertyType.GetInterface(iaccomm) != null && pr.GetValue(this, null) == null))
            {
                try
                {
                    // Throwing and catching at once gives the exception a stack trace before it
                    // reaches the log. The catch also stops a missing interface from halting
                    // construction. For example, if Slot were null, one entry with the message
                    // "Slot isn't implemented" would be logged, the loop would go on to the next
                    // property, and the server would still be built.
                    throw new NotImplementedException(pr.Name + " isn't implemented");
                }
                catch (Exception e)
                {
                    RILCommonDebug.ErrorLog(e);
                }
            }

            // This names whichever thread happens to be running the constructor, not a thread that
            // the server creates itself.
            Thread.CurrentThread.Name = "RemotingServer";

            // From here on, each error or message added to the RILCommonDebug singleton is also
            // handed to FireError or FireMessage. The handlers are attached after the scan, so any
            // ErrorAdded event raised while logging missing interfaces above fired before they
            // existed. While subscribed, the event delegates hold a reference to this server,
            // which keeps it reachable from the debug singleton.
            RILCommonDebug.Instance.ErrorAdded += FireError;
            RILCommonDebug.Instance.MessageAdded += FireMessage;

            // This is the constructor's final step, taken after the handlers are attached. It
            // passes the method name returned by GetCallerMethod(1) to DBG, with false as the
            // second argument.
            RILCommonDebug.DBG(RILCommonDebug.GetCallerMethod(1).Name, false);
        }

        /// <summary>
        /// Both conditions must hold: the static DbBlocked flag must be clear and the singleton
        /// must report Started. For example, a started database with DbBlocked set gives false.
        /// Unlike the interface getters, reading this property does not touch LastInterface.
        /// </summary>
        public override bool IsDbReady => !DB.DbBlocked && DB.Instance.Started;
    
        /// <summary>
        /// Every getter below follows this pattern. The marker is written before the object is
        /// handed back, so it is already in place when the caller calls a method on the returned
        /// interface. The returned object is whatever the constructor stored, which here is
        /// DB.Instance.
        /// </summary>
        public override IAccessArea AccessArea
        {
            get
            {
                DB.Instance.LastInterface = Interface.IAccessArea;

                return base.AccessArea;
            }
        }

        /// <summary>
        /// This returns the same DB.Instance object as AccessArea above, so only the LastInterface
        /// value written here tells the two requests apart.
        /// </summary>
        public override IAccessGrp AccessGrp
        {
            get
            {
                DB.Instance.LastInterface = Interface.IAccessGrp;
                
                return base.AccessGrp;
            }
        }

        public override IAccReaderTZ AccReaderTZ
        {
            get
            {
                DB.Instance.LastInterface = Interface.IAccReaderTZ;
                
                return base.AccReaderTZ;
            }
        }

        public override IAntipReader AntipReader
        {
            get
            {
                DB.Instance.LastInterface = Interface.IAntipReader;
                return base.AntipReader;
            }
        }

        /// <summary>
        /// The property is named AreaRead, but the marker written is Interface.IAreaReader; the
        /// enum member, not the property name, is what the database sees.
        /// </summary>
        public override IAreaReader AreaRead
        {
            get
            {
                DB.Instance.LastInterface = Interface.IAreaReader;

                return base.AreaRead;
            }
        }

        /// <summary>
        /// Reading Cards twice in a row writes the same marker twice. The getter keeps no count of
        /// uses and never changes the stored object.
        /// </summary>
        public override ICards Cards
        {
            get
            {
                DB.Instance.LastInterface = Interface.ICards;

                return base.Cards;
            }
        }

        public override IDepartment Departments
        {
            get
            {
                DB.Instance.LastInterface = Interface.IDepartment;

                return base.Departments;
            }
        }

        public override IDoors Doors
        {
            get
            {
                DB.Instance.LastInterface = Interface.IDoors;

                return base.Doors;
            }
        }

        public override IDownload Download
        {
            get
            {
                DB.Instance.LastInterface = Interface.IDownload;

                return base.Download;
            }
        }

        public override IEmployees Employees
        {
            get
            {
                DB.Instance.LastInterface = Interface.IEmployees;

                return base.Employees;
            }
        }

        /// <summary>
        /// Events and Alarms further down both return DB.Instance; only the markers IEvent and
        /// IAlarm tell their requests apart.
        /// </summary>
        public override IEvent Events
        {
            get
            {
                DB.Instance.LastInterface = Interface.IEvent;

                return base.Events;
            }
        }

        public override IGlobalAp GlobalAp
        {
            get
            {
                DB.Instance.LastInterface = Interface.IGlobalAp;

                return base.GlobalAp;
            }
        }

        public override IHoliday Holiday
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHoliday;

                return base.Holiday;
            }
        }

        /// <summary>
        /// If the stored value were null, this getter would still write Interface.IInput and would
        /// then return null to the caller.
        /// </summary>
        public override IInput Input
        {
            get
            {
                DB.Instance.LastInterface = Interface.IInput;

                return base.Input;
            }
        }

        public override IInputGroup InputGroup
        {
            get
            {
                DB.Instance.LastInterface = Interface.IInputGroup;

                return base.InputGroup;
            }
        }

        public override IInputPanel InputPanel
        {
            get
            {
                DB.Instance.LastInterface = Interface.IInputPanel;

                return base.InputPanel;
            }
        }

        public override ILinkAlarmPC LinkAlarmPC
        {
            get
            {
                DB.Instance.LastInterface = Interface.ILinkAlarmPC;

                return base.LinkAlarmPC;
            }
        }

        /// <summary>
        /// The property Links is stamped as Interface.ILinksPanel, which matches its declared type
        /// ILinksPanel rather than its own name.
        /// </summary>
        public override ILinksPanel Links
        {
            get
            {
                DB.Instance.LastInterface = Interface.ILinksPanel;

                return base.Links;
            }
        }

        public override IMessage Message
        {
            get
            {
                DB.Instance.LastInterface = Interface.IMessage;

                return base.Message;
            }
        }

        /// <summary>
        /// For mProtocol, the prefixed property name maps to the plain enum member IProtocol.
        /// </summary>
        public override IProtocol mProtocol
        {
            get
            {
                DB.Instance.LastInterface = Interface.IProtocol;
                
                return base.mProtocol;
            }
        }

        public override INetworks Networks
        {
            get
            {
                DB.Instance.LastInterface = Interface.INetworks;

                return base.Networks;
            }
        }

        public override INetworksDaylight NetworksDaylight
        {
            get
            {
                DB.Instance.LastInterface = Interface.INetworksDaylight;

                return base.NetworksDaylight;
            }
        }

        public override IOperator Operators
        {
            get
            {
                DB.Instance.LastInterface = Interface.IOperator;

                return base.Operators;
            }
        }

        public override IOutput Output
        {
            get
            {
                DB.Instance.LastInterface = Interface.IOutput;

                return base.Output;
            }
        }

        public override IOutputGroup OutputGroup
        {
            get
            {
                DB.Instance.LastInterface = Interface.IOutputGroup;

                return base.OutputGroup;
            }
        }

        public override IOutputPanel OutputPanel
        {
            get
            {
                DB.Instance.LastInterface = Interface.IOutputPanel;

                return base.OutputPanel;
            }
        }

        public override IPanelFilter PanelFilter
        {
            get
            {
                DB.Instance.LastInterface = Interface.IPanelFilter;

                return base.PanelFilter;
            }
        }

        public override IPanels Panels
        {
            get
            {
                DB.Instance.LastInterface = Interface.IPanels;

                return base.Panels;
            }
        }

        public override IReaders Readers
        {
            get
            {
                DB.Instance.LastInterface = Interface.IReaders;

                return base.Readers;
            }
        }

        public override IReports Reports
        {
            get
            {
                DB.Instance.LastInterface = Interface.IReports;

                return base.Reports;
            }
        }

        public override ISiteCode SiteCode
        {
            get
            {
                DB.Instance.LastInterface = Interface.ISiteCode;

                return base.SiteCode;
            }
        }

        public override ISlot Slot
        {
            get
            {
                DB.Instance.LastInterface = Interface.ISlot;

                return base.Slot;
            }
        }

        /// <summary>
        /// The plural property StatusMaps writes the singular member IStatusMap, following the
        /// interface type.
        /// </summary>
        public override IStatusMap StatusMaps
        {
            get
            {
                DB.Instance.LastInterface = Interface.IStatusMap;

                return base.StatusMaps;
            }
        }

        public override ITimeZone TimeZone
        {
            get
            {
                DB.Instance.LastInterface = Interface.ITimeZone;

                return base.TimeZone;
            }
        }

        public override IBackup Backup
        {
            get
            {
                DB.Instance.LastInterface = Interface.IBackup;

                return base.Backup;
            }
        }

        /// <summary>
        /// The constructor assigns this property twice, both times to DB.Instance, so the stored
        /// value is the same either way.
        /// </summary>
        public override IEmployeeUserField EmployeeUserField
        {
            get
            {
                DB.Instance.LastInterface = Interface.IEmployeeUserField;

                return base.EmployeeUserField;
            }
        }

        public override IColor Color
        {
            get
            {
                DB.Instance.LastInterface = Interface.IColor;

                return base.Color;
            }
        }

        public override ICompanyDetails  CompanyDetails
        {
            get
            {
                DB.Instance.LastInterface = Interface.ICompanyDetails;

                return base.CompanyDetails;
            }
        }


        public override IRun Run
        {
            get
            {
                DB.Instance.LastInterface = Interface.IRun;

                return base.Run;
            }
        }

        public override IUserField UserField
        {
            get
            {
                DB.Instance.LastInterface = Interface.IUserField;

                return base.UserField;
            }
        }

        public override IUserFieldList UserFieldList
        {
            get
            {
                DB.Instance.LastInterface = Interface.IUserFieldList;

                return base.UserFieldList;
            }
        }

        public override IAlarm Alarms
        {
            get
            {
                DB.Instance.LastInterface = Interface.IAlarm;
                return base.Alarms;
            }
        }

        /// <summary>
        /// ViTraxServers and CameraViTraxs below are plural property names stamped with the
        /// singular members IViTraxServer and ICameraViTrax.
        /// </summary>
        public override IViTraxServer  ViTraxServers
        {
            get
            {
                DB.Instance.LastInterface = Interface.IViTraxServer;

                return base.ViTraxServers;
            }
        }

        public override ICameraViTrax CameraViTraxs
        {
            get
            {
                DB.Instance.LastInterface = Interface.ICameraViTrax;

                return base.CameraViTraxs;
            }
        }

        public override ICameraOptions  CameraOptions
        {
            get
            {
                DB.Instance.LastInterface = Interface.ICameraOptions;

                return base.CameraOptions;
            }
        }

        public override ICameraSnapshots  CameraSnapshots
        {
            get
            {
                DB.Instance.LastInterface = Interface.ICameraSnapshots;

                return base.CameraSnapshots;
            }
        }

        public override IReaderAccess  ReaderAccess
        {
            get
            {
                DB.Instance.LastInterface = Interface.IReaderAccess;

                return base.ReaderAccess;
            }
        }

        public override IDoorWarning DoorWarning
        {
            get
            {
                DB.Instance.LastInterface = Interface.IDoorWarning;

                return base.DoorWarning;
            }
        }

        public override IEventFilter EventFilter
        {
            get
            {
                DB.Instance.LastInterface = Interface.IEventFilter;

                return base.EventFilter;
            }
        }

        /// <summary>
        /// The Hlx block that starts here gives each settings area its own Interface member, so
        /// LastInterface records which area was fetched even though every one of them returns
        /// DB.Instance.
        /// </summary>
        public override IHlxPanel HlxPanel
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxPanel;

                return base.HlxPanel;
            }
        }


        public override IHlxAutomationSettings HlxAutomationSettings
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxAutomationSettings;

                return base.HlxAutomationSettings;
            }
        }

        public override IHlxMessage HlxMessage
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxMessage;

                return base.HlxMessage;
            }
        }

        public override IHlxZone HlxZone
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxZone;

                return base.HlxZone;
            }
        }

        public override IHlxEnrollment HlxEnrollment
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxEnrollment;

                return base.HlxEnrollment;
            }
        }

        public override IHlxDelays HlxDelays
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxDelays;

                return base.HlxDelays;
            }
        }

        public override IHlxAutoArming HlxAutoArming
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxAutoArming;

                return base.HlxAutoArming;
            }
        }

        public override IHlxSirens HlxSirens
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxSirens;

                return base.HlxSirens;
            }
        }

        public override IHlxGeneralSecurity HlxGeneralSecurity
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxGeneralSecurity;

                return base.HlxGeneralSecurity;
            }
        }

        public override IHlxExtendedOption HlxExtendedOption
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxExtendedOption;

                return base.HlxExtendedOption;
            }
        }

        public override IHlxCommunication HlxCommunication
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxCommunication;

                return base.HlxCommunication;
            }
        }

        public override IHlxGprs HlxGprs
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxGprs;

                return base.HlxGprs;
            }
        }

        public override IHlxPrivateReporting HlxPrivateReporting
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxPrivateReporting;

                return base.HlxPrivateReporting;
            }
        }

        public override IHlxCentralStation HlxCentralStation
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxCentralStation;

                return base.HlxCentralStation;
            }
        }

        public override IHlxMiscellaneous HlxMiscellaneous
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxMiscellaneous;

                return base.HlxMiscellaneous;
            }
        }

        public override IHlxProtocol HlxProtocol
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxProtocol;

                return base.HlxProtocol;
            }
        }


        public override IHlxSecurity HlxSecurity
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxSecurity;

                return base.HlxSecurity;
            }
        }

        public override IHlxEvent HlxEvent
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHlxEvent;

                return base.HlxEvent;
            }
        }

        /// <summary>
        /// The HLX-prefixed getters from here to HLXReaderRemoteActivation use the upper-case enum
        /// members that match their property names exactly.
        /// </summary>
        public override IHLXACLink HLXACLink
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHLXACLink;

                return base.HLXACLink;
            }
        }
        
        public override IHLXACLinkVideoPopup HLXACLinkVideoPopup
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHLXACLinkVideoPopup;

                return base.HLXACLinkVideoPopup;
            }
        }

        public override IHLXDoorRemoteActivation HLXDoorRemoteActivation
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHLXDoorRemoteActivation;

                return base.HLXDoorRemoteActivation;
            }
        }

        public override IHLXReaderRemoteActivation HLXReaderRemoteActivation
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHLXReaderRemoteActivation;

                return base.HLXReaderRemoteActivation;
            }
        }
        
        public override IUserGroupCarParking UserGroupCarParking
        {
            get
            {
                DB.Instance.LastInterface = Interface.IUserGroupCarParking;

                return base.UserGroupCarParking;
            }
        }

        public override IExtraAction ExtraAction
        {
            get
            {
                DB.Instance.LastInterface = Interface.IExtraAction;

                return base.ExtraAction;
            }
        }

        /// <summary>
        /// Each of the time-attendance getters from TASchedule to TADetails writes its own ITA
        /// member before returning the database object.
        /// </summary>
        public override ITASchedule TASchedule
        {
            get
            {
                DB.Instance.LastInterface = Interface.ITASchedule;

                return base.TASchedule;
            }
        }

        public override ITAPayment TAPayment
        {
            get
            {
                DB.Instance.LastInterface = Interface.ITAPayment;

                return base.TAPayment;
            }
        }

        public override ITABreak TABreak
        {
            get
            {
                DB.Instance.LastInterface = Interface.ITABreak;

                return base.TABreak;
            }
        }

        public override ITATimegroup TATimegroup
        {
            get
            {
                DB.Instance.LastInterface = Interface.ITATimegroup;

                return base.TATimegroup;
            }
        }

        public override ITAReaders TAReaders
        {
            get
            {
                DB.Instance.LastInterface = Interface.ITAReaders;

                return base.TAReaders;
            }
        }

        public override ITAReport TAReport
        {
            get
            {
                DB.Instance.LastInterface = Interface.ITAReport;

                return base.TAReport;
            }
        }

        public override ITAPreview TAPreview
        {
            get
            {
                DB.Instance.LastInterface = Interface.ITAPreview;

                return base.TAPreview;
            }
        }

        public override ITAEvents TAEvents
        {
            get
            {
                DB.Instance.LastInterface = Interface.ITAEvents;

                return base.TAEvents;
            }
        }

        public override ITADetails TADetails
        {
            get
            {
                DB.Instance.LastInterface = Interface.ITADetails;

                return base.TADetails;
            }
        }
        
        public override IReaderFormatRules ReaderFormatRules
        {
            get
            {
                DB.Instance.LastInterface = Interface.IReaderFormatRules;

                return base.ReaderFormatRules;
            }
        }

        public override IReaderFormat ReaderFormat
        {
            get
            {
                DB.Instance.LastInterface = Interface.IReaderFormat;

                return base.ReaderFormat;
            }
        }
        public override IReaderRuleData ReaderRuleData
        {
            get
            {
                DB.Instance.LastInterface = Interface.IReaderRuleData;
                return base.ReaderRuleData;
            }
        }

        public override IUserCardAndCardGroup UserCardAndCardGroup
        {
            get
            {
                DB.Instance.LastInterface = Interface.IUserCardAndCardGroup;
                return base.UserCardAndCardGroup;
            }
        }

        public override ICardAutomations CardAutomations
        {
            get
            {
                DB.Instance.LastInterface = Interface.ICardAutomations;
                return base.CardAutomations;
            }
        }
        /// <summary>
        /// CardClubDesigns writes the singular Interface.ICardClubDesign, which matches the
        /// interface type ICardClubDesign.
        /// </summary>
        public override ICardClubDesign CardClubDesigns
        {
            get
            {
                DB.Instance.LastInterface = Interface.ICardClubDesign;
                return base.CardClubDesigns;
            }
        }
        public override IUserStatus UserStatus
        {
            get
            {
                DB.Instance.LastInterface = Interface.IUserStatus;
                return base.UserStatus;
            }
        }

        public override IHikVisionServer HikVisionServer
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHikVisionServer;
                return base.HikVisionServer;
            }
        }

        public override IHikVisionCamera HikVisionCamera
        {
            get
            {
                DB.Instance.LastInterface = Interface.IHikVisionCamera;
                return base.HikVisionCamera;
            }
        }

        public override IInterlink Interlink
        {
            get
            {
                DB.Instance.LastInterface = Interface.IInterlink;
                return base.Interlink;
            }
        }
        
        public override ITimeKeeper TimeKeeper
        {
            get
            {
                DB.Instance.LastInterface = Interface.ITimeKeeper;
                return base.TimeKeeper;
            }
        }

        public override ISite Site
        {
            get
            {
                DB.Instance.LastInterface = Interface.ISite;
                return base.Site;
            }
        }

        /// <summary>
        /// Unlike most getters here, this one returns the LPRCamera object stored in the
        /// constructor, not DB.Instance, while still stamping Interface.ILpr on the database.
        /// </summary>
        public override ILprCamera Lpr
        {
            get
            {
                DB.Instance.LastInterface = Interface.ILpr;
                return base.Lpr;
            }
        }

        /// <summary>
        /// LprServer writes the same Interface.ILpr value as Lpr, so after either read the marker
        /// is identical and does not show which of the two was fetched.
        /// </summary>
        public override ILprServer LprServer
        {
            get
            {
                DB.Instance.LastInterface = Interface.ILpr;
                return base.LprServer;
            }
        }

        public override IVehicle Vehicle
        {
            get
            {
                DB.Instance.LastInterface = Interface.IVehicle;
                return base.Vehicle;
            }
        }

        public override IVehicleType VehicleType
        {
            get
            {
                DB.Instance.LastInterface = Interface.IVehicleType;
                return base.VehicleType;
            }
        }


        public override IVehicleManufactor VehicleManufactor
        {
            get
            {
                DB.Instance.LastInterface = Interface.IVehicleManufactor;
                return base.VehicleManufactor;
            }
        }

        /// <summary>
        /// This returns the DahuaCamera member object taken from the database in the constructor,
        /// after stamping Interface.IDahuaCamera.
        /// </summary>
        public override IDahuaCamera DahuaCamera
        {
            get
            {
                DB.Instance.LastInterface = Interface.IDahuaCamera;
                return base.DahuaCamera;
            }
        }

        /// <summary>
        /// DahuaServer likewise returns the separate server object stored in the constructor, after
        /// stamping Interface.IDahuaServer.
        /// </summary>
        public override IDahuaServer DahuaServer
        {
            get
            {
                DB.Instance.LastInterface = Interface.IDahuaServer;
                return base.DahuaServer;
            }
        }

        public override IVehicleAccessGroup VehicleAccessGroup
        {
            get
            {
                DB.Instance.LastInterface = Interface.IVehicleAccessGroup;
                return base.VehicleAccessGroup;
            }
        }

        /// <summary>
        /// This is the last override in the class. It stamps IVehicleAccessGrpCameraTZ and returns
        /// DB.Instance, which the constructor stored for this property.
        /// </summary>
        public override IVehicleAccessGrpCameraTZ VehicleAccessGrpCameraTZ
        {
            get
            {
                DB.Instance.LastInterface = Interface.IVehicleAccessGrpCameraTZ;
                return base.VehicleAccessGrpCameraTZ;
            }
        }
    }
}
