using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    /// <summary>Status of a panel (PanelInfo.wStatus).</summary>
    public enum ePanelStatus : byte
    {
        Panel_unknown = 0,
        Enabled = 1, Panel_connected = Enabled,
        Panel_down = 2, Failed = Panel_down, NotAnswer = Panel_down, PANEL_DISCONNECTED = Panel_down,
        Panel_down_redundant = 3,
        Panel_downloading = 4, PANEL_DOWNLOADING = Panel_downloading, IncrementalUpload = Panel_downloading,
        PANEL_FULL_DOWNLOADING = 5,
        Panel_firmware_programming = 6, FirmvareProgramming = Panel_firmware_programming, FirmwareUpdating = Panel_firmware_programming,
        Panel_firmware_upgrade = 7, Boot = Panel_firmware_upgrade, BootOnly = Panel_firmware_upgrade,
        Panel_not_initialazed = 8, WaitInit = Panel_not_initialazed,
        Initializing = 9, PANEL_INITIALIZING = Initializing,
        Disabled = 10,
        NetworkDisabled = 11,
        InitFaulted = 12,
        FirmwareUpdateFaulted = 13,
        Final = 14,
        FinishUpdating = 15,
        ConfigurationDifferences = 16,
    }

    /// <summary>Status of a network (NetworkInfo.wStatus).</summary>
    public enum eNetworkStatus : byte
    {
        Network_unknown = 0,
        Running = 1, Network_connected = Running, STATUS_OK = Running,
        Fault = 2, NetWork_down = Fault, STATUS_FAILED = Fault,
        Disconnected = 3, Network_diconnected = Disconnected, STATUS_OFFLINE = Disconnected,
        MildFault = 4, STATUS_WARNING = MildFault, Network_failover_detected = MildFault,
        Disabled = 5, STATUS_DISABLED = Disabled,
        Network_bussy = 6, STATUS_SERVICE = Network_bussy,
        Network_initializing = 7,
        Network_failover_redundant = 8,
        Network_transport_detected = 9,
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
        OneTime = 5,
        ONEOUTPUT2 = 6,
        ppRemoteRelay = 7,
        ppServerRemoteRelay = 8,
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
}
