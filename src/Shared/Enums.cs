using System;

namespace Brarenix.Musketeer.Server
{
    // Protocol and device enums that the server's files use from several namespaces. Where the files use several
    // names for one meaning, the names are aliases of one value.

    /// <summary>What happened to an entity; the code names each meaning in several ways.</summary>
    public enum EntityAction
    {
        Insert = 0, ADDED = Insert, NEW = Insert,
        Update = 1, UPD = Update, UPDATED = Update, eaEdit = Update,
        Delete = 2, DELETE = Delete, DELETED = Delete,
    }

    /// <summary>Answer of a panel to one firmware data block.</summary>
    public enum eFirmwareAck : byte
    {
        PositiveRetry = 0, PART_ERASED = PositiveRetry,
        NegativeRetry = 1, PART_FAILED = NegativeRetry,
        OldBuild = 2, PART_REJECTED = OldBuild,
        NotApplicable = 3,
        KeepAlive = 4, PART_FOR_GROUP_ACK = KeepAlive,
    }

    public enum eDownloadFirmwareStatus
    {
        Started = 0, DownloadFirmwareStarted = Started,
        Finished = 1,
        Failed = 2, Failure = Failed,
    }

    public enum eModemStatus
    {
        stopped = 0, Disconnected = stopped,
        start_ok = 1, InitModemInitialized = start_ok,
        InitModemInitializing = 2,
        InitModemInitializeFailed = 3,
        DialerModemConnecting = 4,
        DialerModemConnected = 5,
        DialerModemConnectFailed = 6,
        Disconnecting = 7,
        DisconnectFailed = 8,
    }

    public enum eLinkedMessageName
    {
        InitiateFirmwareProgramming = 238,
    }

    public enum eRemoteActivationType
    {
        BypassZoneMode = 0,
        ForceArmToZoneMode = 1,
    }

    public enum eHlxDefault
    {
        All = 0,
    }

    public enum eHlxNetworkType
    {
        TCPIP = 0,
        COM = 1,
        USB = 2,
    }

    public enum EnrollmentType
    {
        EnrolledUsersDB = 0,
        EnrollingUsersDB = 1,
        EnrollingCardDB = 2,
        Keyfob = 3,
        RemoteSensors = 4,
        Accessories = 5,
        PrintersDB = 6,
        Customization = 7,
    }

    public enum eHlxFirmCancelOptions : byte
    {
        Cancel = 0,
    }

    public enum eHikVisionCommand
    {
        StartRecording = 0,
        StopRecording = 1,
        StartMotion = 2,
        StopMotion = 3,
    }
}
