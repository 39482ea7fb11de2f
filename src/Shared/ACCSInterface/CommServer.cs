/*
 * Defines the object that remote clients call. CommBase makes it a MarshalByRefObject, and its
 * Close detaches the object from remoting. CommServer adds the remote interface properties, which
 * the server fills in, the server's state, and a set of events. Server code reports something by
 * calling a Fire method, which packs its arguments into that event's args type and hands them to
 * Raise. Raise calls each subscribed delegate on its own. When one throws, Drop removes that
 * delegate from every public event of the same handler type.
 */
using System;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    /// <summary>
    /// The object the clients reach over .NET remoting: one property per remote interface (the server sets them to its
    /// database gate), the server's state, and the events the server raises to the subscribed clients through its
    /// Fire* methods. A client whose channel fails is dropped from the event it was subscribed to.
    /// </summary>
    /// <summary>Base of the remoting servers: Close takes the object off the channels.</summary>
    public abstract class CommBase : MarshalByRefObject
    {
        /// <summary>
        /// Close stops remoting from serving this instance. It does not clear the interface
        /// properties or the event subscriptions.
        /// </summary>
        public void Close()
        {
            System.Runtime.Remoting.RemotingServices.Disconnect(this);
        }
    }

    /// <summary>
    /// The class is abstract: the hosting server supplies IsDbReady and may override any of the
    /// virtual interface properties.
    /// </summary>
    public abstract class CommServer : CommBase
    {
        /// <summary>The server runs as a service.</summary>
        public bool IsService { get; set; }

        /// <summary>
        /// FireServerStatusChanged writes this property, but it can also be set directly; a reader
        /// gets whatever value was set last.
        /// </summary>
        public eServerStatus ServerStatus { get; set; }

        /// <summary>
        /// Each concrete server decides when the database counts as ready, and remote clients read
        /// the answer through their proxy.
        /// </summary>
        public abstract bool IsDbReady { get; }

        /// <summary>A call that does nothing: a client checks with it that the server answers.</summary>
        public void DoNothing()
        {
        }

        /// <summary>The server lives as long as it runs.</summary>
        public override object InitializeLifetimeService()
        {
            // Returning null gives the object an unlimited remoting lease, so it is never
            // disconnected for being idle and stays reachable until Close is called.
            return null;
        }

        #region remote interfaces
        /// <summary>
        /// Each of these properties only holds the object the server assigns to it. They are
        /// virtual auto-properties and stay null until set, so a client that asks for one before
        /// the server has filled it in gets null back.
        /// </summary>
        public virtual IAccessArea AccessArea { get; set; }
        public virtual IAccessGrp AccessGrp { get; set; }
        public virtual IAccReaderTZ AccReaderTZ { get; set; }
        public virtual IAntipReader AntipReader { get; set; }
        public virtual IAreaReader AreaRead { get; set; }
        public virtual ICards Cards { get; set; }
        public virtual IDepartment Departments { get; set; }
        public virtual IDoors Doors { get; set; }
        public virtual IDownload Download { get; set; }
        public virtual IEmployees Employees { get; set; }
        public virtual IEvent Events { get; set; }
        public virtual IGlobalAp GlobalAp { get; set; }
        public virtual IHoliday Holiday { get; set; }
        public virtual IInput Input { get; set; }
        public virtual IInputGroup InputGroup { get; set; }
        public virtual IInputPanel InputPanel { get; set; }
        public virtual ILinkAlarmPC LinkAlarmPC { get; set; }
        public virtual ILinksPanel Links { get; set; }
        public virtual IMessage Message { get; set; }
        public virtual IProtocol mProtocol { get; set; }
        public virtual INetworks Networks { get; set; }
        public virtual INetworksDaylight NetworksDaylight { get; set; }
        public virtual IOperator Operators { get; set; }
        public virtual IOutput Output { get; set; }
        public virtual IOutputGroup OutputGroup { get; set; }
        public virtual IOutputPanel OutputPanel { get; set; }
        public virtual IPanelFilter PanelFilter { get; set; }
        public virtual IPanels Panels { get; set; }
        public virtual IReaders Readers { get; set; }
        public virtual IReports Reports { get; set; }
        public virtual ISiteCode SiteCode { get; set; }
        public virtual ISlot Slot { get; set; }
        public virtual IStatusMap StatusMaps { get; set; }
        public virtual ITimeZone TimeZone { get; set; }
        public virtual IBackup Backup { get; set; }
        public virtual IEmployeeUserField EmployeeUserField { get; set; }
        public virtual IColor Color { get; set; }
        public virtual IRun Run { get; set; }
        public virtual IUserField UserField { get; set; }
        public virtual IUserFieldList UserFieldList { get; set; }
        public virtual IAlarm Alarms { get; set; }
        public virtual ICameraViTrax CameraViTraxs { get; set; }
        public virtual IDoorWarning DoorWarning { get; set; }
        public virtual IEventFilter EventFilter { get; set; }
        public virtual IHlxPanel HlxPanel { get; set; }
        public virtual IHlxAutomationSettings HlxAutomationSettings { get; set; }
        public virtual IHlxMessage HlxMessage { get; set; }
        public virtual IHlxZone HlxZone { get; set; }
        public virtual IHlxEnrollment HlxEnrollment { get; set; }
        public virtual IHlxDelays HlxDelays { get; set; }
        public virtual IHlxAutoArming HlxAutoArming { get; set; }
        public virtual IHlxSirens HlxSirens { get; set; }
        public virtual IHlxGeneralSecurity HlxGeneralSecurity { get; set; }
        public virtual IHlxExtendedOption HlxExtendedOption { get; set; }
        public virtual IHlxCommunication HlxCommunication { get; set; }
        public virtual IHlxGprs HlxGprs { get; set; }
        public virtual IHlxPrivateReporting HlxPrivateReporting { get; set; }
        public virtual IHlxCentralStation HlxCentralStation { get; set; }
        public virtual IHlxMiscellaneous HlxMiscellaneous { get; set; }
        public virtual IHlxProtocol HlxProtocol { get; set; }
        public virtual IHlxSecurity HlxSecurity { get; set; }
        public virtual IHlxEvent HlxEvent { get; set; }
        public virtual IHLXACLink HLXACLink { get; set; }
        public virtual IHLXACLinkVideoPopup HLXACLinkVideoPopup { get; set; }
        public virtual IHLXDoorRemoteActivation HLXDoorRemoteActivation { get; set; }
        public virtual IHLXReaderRemoteActivation HLXReaderRemoteActivation { get; set; }
        public virtual IUserGroupCarParking UserGroupCarParking { get; set; }
        public virtual IExtraAction ExtraAction { get; set; }
        public virtual ITASchedule TASchedule { get; set; }
        public virtual ITAPayment TAPayment { get; set; }
        public virtual ITABreak TABreak { get; set; }
        public virtual ITATimegroup TATimegroup { get; set; }
        public virtual ITAReaders TAReaders { get; set; }
        public virtual ITAReport TAReport { get; set; }
        public virtual ITAPreview TAPreview { get; set; }
        public virtual ITAEvents TAEvents { get; set; }
        public virtual ITADetails TADetails { get; set; }
        public virtual IReaderFormatRules ReaderFormatRules { get; set; }
        public virtual IReaderFormat ReaderFormat { get; set; }
        public virtual IReaderRuleData ReaderRuleData { get; set; }
        public virtual IUserCardAndCardGroup UserCardAndCardGroup { get; set; }
        public virtual ICardAutomations CardAutomations { get; set; }
        public virtual ICardClubDesign CardClubDesigns { get; set; }
        public virtual IUserStatus UserStatus { get; set; }
        public virtual IHikVisionServer HikVisionServer { get; set; }
        public virtual IHikVisionCamera HikVisionCamera { get; set; }
        public virtual IInterlink Interlink { get; set; }
        public virtual ITimeKeeper TimeKeeper { get; set; }
        public virtual ISite Site { get; set; }
        public virtual ILprCamera Lpr { get; set; }
        public virtual ILprServer LprServer { get; set; }
        public virtual IVehicle Vehicle { get; set; }
        public virtual IVehicleType VehicleType { get; set; }
        public virtual IVehicleManufactor VehicleManufactor { get; set; }
        public virtual IDahuaCamera DahuaCamera { get; set; }
        public virtual IDahuaServer DahuaServer { get; set; }
        public virtual IVehicleAccessGroup VehicleAccessGroup { get; set; }
        public virtual IVehicleAccessGrpCameraTZ VehicleAccessGrpCameraTZ { get; set; }
        public virtual ICompanyDetails CompanyDetails { get; set; }
        public virtual IViTraxServer ViTraxServers { get; set; }
        public virtual ICameraOptions CameraOptions { get; set; }
        public virtual ICameraSnapshots CameraSnapshots { get; set; }
        public virtual IReaderAccess ReaderAccess { get; set; }
        public virtual ICardDesignField CardDesignField { get; set; }
        public virtual IInputLprPanel InputLprPanel { get; set; }
        public virtual ILPROutput LPROutput { get; set; }
        public virtual IReportAuto ReportAuto { get; set; }
        #endregion

        #region events to the clients
        /// <summary>
        /// Every event from here down to DBEvent uses EventHandler&lt;ServerEventArgs&gt;. When a
        /// client's delegate fails, Drop therefore takes that same delegate off whichever of these
        /// 17 events it is also attached to, not only the one that failed.
        /// </summary>
        public event EventHandler<ServerEventArgs> AccessEvent;
        public event EventHandler<ServerEventArgs> AlarmsEvent;
        public event EventHandler<ServerEventArgs> AlarmsEventUpdated;
        public event EventHandler<ServerEventArgs> AntipassEventUpdated;
        public event EventHandler<ServerEventArgs> PoolingEvent;
        public event EventHandler<ServerEventArgs> DeviceEvent;
        public event EventHandler<ServerEventArgs> PanelStatusEvent;
        public event EventHandler<ServerEventArgs> NetworkStatusEvent;
        public event EventHandler<ServerEventArgs> InputStatusEvent;
        public event EventHandler<ServerEventArgs> OutputStatusEvent;
        public event EventHandler<ServerEventArgs> ReaderStatusEvent;
        public event EventHandler<ServerEventArgs> DoorStatusEvent;
        public event EventHandler<ServerEventArgs> DownloadStatusChanged;
        public event EventHandler<ServerEventArgs> HlxDownloadStatusChanged;
        public event EventHandler<ServerEventArgs> SystemStatus;
        public event EventHandler<ServerEventArgs> ModemCommandStatus;
        public event EventHandler<ServerEventArgs> DBEvent;
        /// <summary>
        /// ErrorAdded and MessageAdded share LogEventArgs, so a delegate dropped from one is also
        /// removed from the other if it is attached there.
        /// </summary>
        public event EventHandler<LogEventArgs> ErrorAdded;
        public event EventHandler<LogEventArgs> MessageAdded;
        /// <summary>
        /// From here down to HlxTimeOutNow, each event has an args type of its own, so Drop only
        /// takes a failing delegate off that one event.
        /// </summary>
        public event EventHandler<ServerStatusChangedEventArgs> ServerStatusChanged;
        public event EventHandler<EntitiesChangedEventArgs> EntitiesChanged;
        public event EventHandler<SystemEventArgs> SystemEvent;
        public event EventHandler<WatchdogMessageEventArgs> WatchdogMessage;
        public event EventHandler<HaspStatusEventArgs> HaspStatusChanged;
        public event EventHandler<ImportOldDBArgs> ImportOldDBStatus;
        public event EventHandler<TKStatusChangedEventArgs> TKStatusChanged;
        public event EventHandler<AutoReportEventArgs> AutoReportNeed;
        public event EventHandler<MotionStatusReceivedEventArgs> MotionStatus;
        public event EventHandler<RecordStatusReceivedEventArgs> RecordStatus;
        public event EventHandler<SnapshotReceivedEventArgs> SnapshotReceived;
        public event EventHandler<HlxCameraLinkEventArgs> HlxCameraLinkReceived;
        public event EventHandler<HlxTimeoutEventArgs> HlxTimeOutNow;
        /// <summary>
        /// HlxStatusChanged shares HLXDeviceEventArgs with every event from
        /// HlxAutomationConfigurationReceived to HlxZoneInformationReceived, so Drop treats all of
        /// them as one group.
        /// </summary>
        public event EventHandler<HLXDeviceEventArgs> HlxStatusChanged;
        public event EventHandler<HlxCommandResponseEventArgs> HlxAcknowledgeReceived;
        public event EventHandler<HlxEventsReceivedEventArgs> HlxEventsReceived;
        public event EventHandler<HlxKeepAliveStatusReceivedEventArgs> HlxKeepAliveStatusReceived;
        public event EventHandler<HlxLinkedMessageFinishedEventArgs> HlxLinkedMessageFinished;
        public event EventHandler<HlxSearchStatusEventArgs> HlxSearchStatusChanged;
        public event EventHandler<HlxSystemBypassStatusReceivedEventArgs> HlxSystemBypassStatusReceived;
        public event EventHandler<HlxWrongNumberEventArgs> HlxWrongBlockReceived;
        public event EventHandler<HLXDeviceEventArgs> HlxAutomationConfigurationReceived;
        public event EventHandler<HLXDeviceEventArgs> HlxAutomationKeyOptionReceived;
        public event EventHandler<HLXDeviceEventArgs> HlxCommunicationNumbersAndCodesReceived;
        public event EventHandler<HLXDeviceEventArgs> HlxEnrollingReceived;
        public event EventHandler<HLXDeviceEventArgs> HlxEraseEndedReceived;
        public event EventHandler<HLXDeviceEventArgs> HlxGPRSSettingsReceived;
        public event EventHandler<HLXDeviceEventArgs> HlxGlobalCommunicationSettingsReceived;
        public event EventHandler<HLXDeviceEventArgs> HlxInstallerCodeReceived;
        public event EventHandler<HLXDeviceEventArgs> HlxMessagesConfigurationReceived;
        public event EventHandler<HLXDeviceEventArgs> HlxPanelInformationReceived;
        public event EventHandler<HLXDeviceEventArgs> HlxRSSIReceived;
        public event EventHandler<HLXDeviceEventArgs> HlxSecurityConfigurationReceived;
        public event EventHandler<HLXDeviceEventArgs> HlxSystemStatusReceived;
        public event EventHandler<HLXDeviceEventArgs> HlxWrongDateReceived;
        public event EventHandler<HLXDeviceEventArgs> HlxWrongTypeDetected;
        public event EventHandler<HLXDeviceEventArgs> HlxZoneInformationReceived;

        /// <summary>
        /// The array is typed BaseEntityInfo[] on purpose; new[] { info } would create an
        /// EventPanelInfo[] here instead.
        /// </summary>
        public void FireAccessEvent(AC215Commands cmd, EventPanelInfo info)
        {
            Raise(AccessEvent, this, new ServerEventArgs { Command = cmd, Entities = new BaseEntityInfo[] { info } });
        }

        public void FireAlarmsEvent(AC215Commands cmd, AlarmInfo info)
        {
            Raise(AlarmsEvent, this, new ServerEventArgs { Command = cmd, Entities = new BaseEntityInfo[] { info } });
        }

        /// <summary>
        /// Only the entity is sent. Unlike the status methods below, no command is set.
        /// </summary>
        public void FireAlarmsEventUpdated(BaseEntityInfo info)
        {
            Raise(AlarmsEventUpdated, this, new ServerEventArgs { Entities = new[] { info } });
        }

        public void FireAntipassEventUpdated(BaseEntityInfo info)
        {
            Raise(AntipassEventUpdated, this, new ServerEventArgs { Entities = new[] { info } });
        }

        public void FirePoolingEvent(AC215Commands cmd, BaseEntityInfo info)
        {
            Raise(PoolingEvent, this, new ServerEventArgs { Command = cmd, Entities = new[] { info } });
        }

        public void FireDeviceEvent(AC215Commands cmd, BaseEntityInfo[] infos, bool received)
        {
            // Unlike the single-entity methods, this passes on the caller's whole array, together
            // with the received flag.
            Raise(DeviceEvent, this, new ServerEventArgs { Command = cmd, Entities = infos, Received = received });
        }

        public void FirePanelStatusEvent(AC215Commands cmd, BaseEntityInfo info)
        {
            Raise(PanelStatusEvent, this, new ServerEventArgs { Command = cmd, Entities = new[] { info } });
        }

        public void FireNetworkStatusEvent(AC215Commands cmd, BaseEntityInfo info)
        {
            Raise(NetworkStatusEvent, this, new ServerEventArgs { Command = cmd, Entities = new[] { info } });
        }

        public void FireInputStatusEvent(AC215Commands cmd, BaseEntityInfo info)
        {
            Raise(InputStatusEvent, this, new ServerEventArgs { Command = cmd, Entities = new[] { info } });
        }

        public void FireOutputStatusEvent(AC215Commands cmd, BaseEntityInfo info)
        {
            Raise(OutputStatusEvent, this, new ServerEventArgs { Command = cmd, Entities = new[] { info } });
        }

        public void FireReaderStatusEvent(AC215Commands cmd, BaseEntityInfo info)
        {
            Raise(ReaderStatusEvent, this, new ServerEventArgs { Command = cmd, Entities = new[] { info } });
        }

        public void FireDoorStatusEvent(AC215Commands cmd, BaseEntityInfo info)
        {
            Raise(DoorStatusEvent, this, new ServerEventArgs { Command = cmd, Entities = new[] { info } });
        }

        public void FireDownloadStatusChanged(long downloads, int upgradepanels, long upgrademessages, long totalupgrademessages)
        {
            // Numbers has a fixed order: downloads, then upgradepanels widened to long, then
            // upgrademessages, then totalupgrademessages. A call with (5, 2, 40, 100) arrives as
            // [5, 2, 40, 100], so subscribers must read by position.
            Raise(DownloadStatusChanged, this, new ServerEventArgs { Numbers = new[] { downloads, upgradepanels, upgrademessages, totalupgrademessages } });
        }

        public void FireHlxDownloadStatusChanged(long downloads, int upgradepanels, long upgrademessages, long totalupgrademessages)
        {
            // Uses the same four-number layout as DownloadStatusChanged but raises it on its own
            // event.
            Raise(HlxDownloadStatusChanged, this, new ServerEventArgs { Numbers = new[] { downloads, upgradepanels, upgrademessages, totalupgrademessages } });
        }

        public void FireSystemStatus(long downloads, int[] networks, int[] panels, int[] hlxpanels)
        {
            // Numbers holds only the download count, and Counts holds the three arrays in the
            // order networks, panels, hlxpanels.
            Raise(SystemStatus, this, new ServerEventArgs { Numbers = new long[] { downloads }, Counts = new[] { networks, panels, hlxpanels } });
        }

        public void FireModemCommandStatus(eModemStatus status, int networkid)
        {
            // The network id travels as the single entry of Numbers, widened to long.
            Raise(ModemCommandStatus, this, new ServerEventArgs { ModemStatus = status, Numbers = new long[] { networkid } });
        }

        public void FireDBEvent(eDataBaseAction action, bool finished)
        {
            // The finished flag travels in Received, the field that DeviceEvent uses for its own
            // flag.
            Raise(DBEvent, this, new ServerEventArgs { DbAction = action, Received = finished });
        }

        /// <summary>A log line to the clients, without its sender: the logger cannot cross remoting.</summary>
        public void FireError(object sender, LogEventArgs args)
        {
            // The signature matches EventHandler<LogEventArgs>, so this method can be attached to
            // such an event directly. Its sender parameter is never used.
            Raise(ErrorAdded, null, args);
        }

        public void FireMessage(object sender, LogEventArgs args)
        {
            // Works like FireError, but raises MessageAdded.
            Raise(MessageAdded, null, args);
        }

        /// <summary>Announces the server's state, which ServerStatus reads from now on.</summary>
        public void FireServerStatusChanged(ServerStatusChangedEventArgs args)
        {
            // The status is stored before the event is raised, so a handler that reads
            // ServerStatus during the call already sees the new state.
            ServerStatus = args.ServerStatus;
            Raise(ServerStatusChanged, this, args);
        }

        public void FireEntitiesChanged(EntitiesChangedEventArgs args)
        {
            // From here on, each Fire method hands the caller's args object on unchanged, so every
            // subscriber receives the same instance.
            Raise(EntitiesChanged, this, args);
        }

        public void FireSystemEvent(SystemEventArgs args)
        {
            Raise(SystemEvent, this, args);
        }

        public void FireWatchdogMessage(WatchdogMessageEventArgs args)
        {
            Raise(WatchdogMessage, this, args);
        }

        public void FireHaspStatusChanged(HaspStatusEventArgs args)
        {
            Raise(HaspStatusChanged, this, args);
        }

        public void FireImportOldDBStatus(ImportOldDBArgs args)
        {
            Raise(ImportOldDBStatus, this, args);
        }

        public void FireTKStatusChanged(TKStatusChangedEventArgs args)
        {
            Raise(TKStatusChanged, this, args);
        }

        public void FireAutoReportNeed(AutoReportEventArgs args)
        {
            Raise(AutoReportNeed, this, args);
        }

        public void FireMotionStatus(MotionStatusReceivedEventArgs args)
        {
            Raise(MotionStatus, this, args);
        }

        public void FireRecordStatus(RecordStatusReceivedEventArgs args)
        {
            Raise(RecordStatus, this, args);
        }

        public void FireSnapshotReceived(SnapshotReceivedEventArgs args)
        {
            Raise(SnapshotReceived, this, args);
        }

        public void FireHlxCameraLinkReceived(HlxCameraLinkEventArgs args)
        {
            Raise(HlxCameraLinkReceived, this, args);
        }

        public void FireHlxTimeOutNow(HlxTimeoutEventArgs args)
        {
            Raise(HlxTimeOutNow, this, args);
        }

        public void FireHlxStatusChanged(HLXDeviceEventArgs args)
        {
            Raise(HlxStatusChanged, this, args);
        }

        public void FireHlxAcknowledgeReceived(HlxCommandResponseEventArgs args)
        {
            Raise(HlxAcknowledgeReceived, this, args);
        }

        public void FireHlxEventsReceived(HlxEventsReceivedEventArgs args)
        {
            Raise(HlxEventsReceived, this, args);
        }

        public void FireHlxKeepAliveStatusReceived(HlxKeepAliveStatusReceivedEventArgs args)
        {
            Raise(HlxKeepAliveStatusReceived, this, args);
        }

        public void FireHlxLinkedMessageFinished(HlxLinkedMessageFinishedEventArgs args)
        {
            Raise(HlxLinkedMessageFinished, this, args);
        }

        public void FireHlxSearchStatusChanged(HlxSearchStatusEventArgs args)
        {
            Raise(HlxSearchStatusChanged, this, args);
        }

        public void FireHlxSystemBypassStatusReceived(HlxSystemBypassStatusReceivedEventArgs args)
        {
            Raise(HlxSystemBypassStatusReceived, this, args);
        }

        public void FireHlxWrongBlockReceived(HlxWrongNumberEventArgs args)
        {
            Raise(HlxWrongBlockReceived, this, args);
        }

        /// <summary>
        /// These Hlx methods differ only in the event they raise. They all take HLXDeviceEventArgs,
        /// so the compiler cannot catch args passed to the wrong method, which would reach the
        /// wrong subscribers.
        /// </summary>
        public void FireHlxAutomationConfigurationReceived(HLXDeviceEventArgs args)
        {
            Raise(HlxAutomationConfigurationReceived, this, args);
        }

        public void FireHlxAutomationKeyOptionReceived(HLXDeviceEventArgs args)
        {
            Raise(HlxAutomationKeyOptionReceived, this, args);
        }

        public void FireHlxCommunicationNumbersAndCodesReceived(HLXDeviceEventArgs args)
        {
            Raise(HlxCommunicationNumbersAndCodesReceived, this, args);
        }

        public void FireHlxEnrollingReceived(HLXDeviceEventArgs args)
        {
            Raise(HlxEnrollingReceived, this, args);
        }

        public void FireHlxEraseEndedReceived(HLXDeviceEventArgs args)
        {
            Raise(HlxEraseEndedReceived, this, args);
        }

        public void FireHlxGPRSSettingsReceived(HLXDeviceEventArgs args)
        {
            Raise(HlxGPRSSettingsReceived, this, args);
        }

        public void FireHlxGlobalCommunicationSettingsReceived(HLXDeviceEventArgs args)
        {
            Raise(HlxGlobalCommunicationSettingsReceived, this, args);
        }

        public void FireHlxInstallerCodeReceived(HLXDeviceEventArgs args)
        {
            Raise(HlxInstallerCodeReceived, this, args);
        }

        public void FireHlxMessagesConfigurationReceived(HLXDeviceEventArgs args)
        {
            Raise(HlxMessagesConfigurationReceived, this, args);
        }

        public void FireHlxPanelInformationReceived(HLXDeviceEventArgs args)
        {
            Raise(HlxPanelInformationReceived, this, args);
        }

        public void FireHlxRSSIReceived(HLXDeviceEventArgs args)
        {
            Raise(HlxRSSIReceived, this, args);
        }

        public void FireHlxSecurityConfigurationReceived(HLXDeviceEventArgs args)
        {
            Raise(HlxSecurityConfigurationReceived, this, args);
        }

        public void FireHlxSystemStatusReceived(HLXDeviceEventArgs args)
        {
            Raise(HlxSystemStatusReceived, this, args);
        }

        public void FireHlxWrongDateReceived(HLXDeviceEventArgs args)
        {
            Raise(HlxWrongDateReceived, this, args);
        }

        public void FireHlxWrongTypeDetected(HLXDeviceEventArgs args)
        {
            Raise(HlxWrongTypeDetected, this, args);
        }

        public void FireHlxZoneInformationReceived(HLXDeviceEventArgs args)
        {
            Raise(HlxZoneInformationReceived, this, args);
        }

        /// <summary>Hands the event to each subscriber in turn; a subscriber that fails (a client gone) is dropped.</summary>
        private void Raise<T>(EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            // An event with no subscribers holds null, and raising it then does nothing.
            if (handler == null)
            {
                return;
            }
            // Delegates are immutable, so this invocation list is a snapshot of the handler passed
            // in. Dropping a handler during the loop does not skip or repeat the others, and a
            // handler added meanwhile first hears the next raise.
            foreach (EventHandler<T> h in handler.GetInvocationList())
            {
                // Subscribers run one after another on the raising thread. Catching each one's
                // exception here lets the later subscribers still be called, and the Fire method's
                // caller never sees a client failure.
                try
                {
                    h(sender, args);
                }
                catch (Exception ex)
                {
                    Drop(h);   // before the log line, which is raised to the clients' handlers too
                    // Only the exception's message is logged, and the exception is not rethrown.
                    RILCommonDebug.DBG("A client's handler failed and is dropped: " + ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Raise passes only the failing delegate, not the event it came from, so this method
        /// searches every event for it.
        /// </summary>
        private void Drop(Delegate h)
        {
            // GetType() gives the runtime type, so public events declared by a derived server are
            // searched too.
            foreach (var f in GetType().GetEvents())
            {
                // Matching on the delegate type limits removal to events that can hold h. For a
                // ServerEventArgs handler, that means all 17 ServerEventArgs events declared
                // above.
                if (f.EventHandlerType == h.GetType())
                {
                    // Removing a delegate that an event does not hold leaves that event unchanged,
                    // so trying every matching event is harmless.
                    f.RemoveEventHandler(this, h);
                }
            }
        }
        #endregion
    }
}
