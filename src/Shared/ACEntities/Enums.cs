using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    /// <summary>
    /// Status of a panel (PanelInfo.wStatus). Network.cs, Ac825Network.cs, AcNetworkBase.cs and PanelBase.cs name the
    /// same states differently; the aliases follow where the files do the same thing (a disabled panel is Panel_unknown
    /// in Network and Disabled in Ac825Network; a failed panel is still polled, so Failed is none of the states that
    /// let only firmware requests through).
    /// </summary>
    public enum ePanelStatus : byte
    {
        Panel_unknown = 0, Disabled = Panel_unknown,
        Enabled = 1, Panel_connected = Enabled,
        Panel_down = 2, NotAnswer = Panel_down,
        Panel_down_redundant = 3, ConfigurationDifferences = Panel_down_redundant,
        Panel_downloading = 4, PANEL_DOWNLOADING = Panel_downloading, IncrementalUpload = Panel_downloading,
        PANEL_FULL_DOWNLOADING = 5,
        Panel_firmware_programming = 6, FirmvareProgramming = Panel_firmware_programming, FirmwareUpdating = Panel_firmware_programming,
        Panel_firmware_upgrade = 7, Boot = Panel_firmware_upgrade, BootOnly = Panel_firmware_upgrade,
        Panel_not_initialazed = 8, WaitInit = Panel_not_initialazed,
        Initializing = 9, PANEL_INITIALIZING = Initializing,
        Failed = 10, PANEL_DISCONNECTED = Failed,
        NetworkDisabled = 11,
        InitFaulted = 12,
        FirmwareUpdateFaulted = 13,
        Final = 14,
        FinishUpdating = 15,
    }

    /// <summary>
    /// Status of a panel or a network as the engine reads wStatus of either: the values are those of ePanelStatus and
    /// eNetworkStatus with the same meaning.
    /// </summary>
    public enum eComponentStatus : byte
    {
        eComponentStatus_Unknown = 0,
        eComponentStatus_Pooling = 1,
        eComponentStatus_NotConnected = 2,
        eComponentStatus_NotRespond = 3,
        eComponentStatus_Failed = 10,
    }

    /// <summary>
    /// Status of a network (NetworkInfo.wStatus). The aliases follow where Network.cs, Ac825Network.cs and
    /// AcNetworkBase.cs do the same thing: SetNetworkDisconnected (Network_failover_redundant, STATUS_WARNING), and
    /// AcNetworkBase.StartPooling's literal 4, which the polling loops turn into the connected status; a connection that
    /// keeps failing (NetWork_down, STATUS_OFFLINE); all panels failed (Network_transport_detected, STATUS_FAILED) or
    /// some (Network_failover_detected).
    /// </summary>
    public enum eNetworkStatus : byte
    {
        Network_unknown = 0,
        Running = 1, Network_connected = Running, STATUS_OK = Running,
        Fault = 2, STATUS_FAILED = Fault, Network_transport_detected = Fault,
        NetWork_down = 3, STATUS_OFFLINE = NetWork_down,
        Disconnected = 4, Network_failover_redundant = Disconnected, STATUS_WARNING = Disconnected, Network_diconnected = Disconnected,
        MildFault = 5, Network_failover_detected = MildFault,
        Disabled = 6, STATUS_DISABLED = Disabled,
        Network_bussy = 7, STATUS_SERVICE = Network_bussy,
        Network_initializing = 8,
        Stopped = 10,
        eNetworkStatus_ErrorNetwork = 11,
        eNetworkStatus_ErrorNoCom = 12,
        eNetworkStatus_ErrorRepository = 13,
        eNetworkStatus_ErrorTimeout = 14,
    }

    /// <summary>Kind of a manual operation on a panel.</summary>
    public enum eManual
    {
        Input = 0, MANUAL_INPUT_READER = Input,
        Output = 1, MANUAL_RELAY = Output,
        Reader = 2, MANUAL_READER = Reader,
        Sounder = 3, MANUAL_SOUNDER = Sounder,
        Antipassback = 4, MANUAL_ANTIPASSBACK = Antipassback,
        // the engine's other names for operating outputs (a plate reader's gate, AutoOpen, an HLX link's relay)
        OneTime = Output, ONEOUTPUT2 = Output, ppRemoteRelay = Output, ppServerRemoteRelay = Output,
    }

    /// <summary>Hardware ids an AC-825 network answers for.</summary>
    public enum eIdHardware
    {
        HW_ID_GLOBAL_PANEL = 1,
        HW_ID_RECEIVER = 2,
    }

    public enum TransportResponse
    {
        Connected = 0, TransportOnline = Connected,
        TimeOut = 1, TransportGeneralError = TimeOut,
    }

    public enum eHlxStatus : byte
    {
        Disconnected = 0,
        Connected = 1,
        Disabled = 2,
        NoResponse = 3, eHlxStatus_ErrorTimeout = NoResponse,
        WrongVersion = 4,
        OutOfService = 5,
        eHlxStatus_ErrorAPI = 6,
    }

    public enum eHlxAcknowledgeResponse : byte
    {
        Success = 0, ACK = Success,
        Failure = 1,
    }

    /// <summary>Kind of the source of a panel link (LinksPanelInfo.eSourceType).</summary>
    public enum eLinkSorce : byte
    {
        Input = 0,
        Output = 1, INPUT_GROUP = Output,
        GUARD = 2, BIOMETRIC = GUARD,
        Reader = 3,
        Door = 4,
        Panel = 5,
    }

    public enum eAuxTypeReaderFormat : byte
    {
        None = 0,
    }

    /// <summary>Operation codes of a manual output operation (ManualOperaionInfo.iType, as OutputOperationType reads them).</summary>
    public enum eOutput : byte
    {
        EOUT_SHORT = 0x02,
    }
}
