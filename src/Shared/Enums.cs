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

    /// <summary>
    /// Answer of a panel to one firmware data block (DATA_BLOCK_RESPONSE, first data byte), as Network and Ac825Network
    /// act on it: a retry sends the block again (a negative one counts towards failing), OldBuild and NotApplicable fail
    /// the update, and any other code goes on with the next block. Accepted is that code, and the default that an ACK 0x80
    /// answer leaves in DownloadDataBlockMessage.Acknowlege. KeepAlive is the first byte of an AC-215 block request,
    /// 0x80 as in the AC-825 block.
    /// </summary>
    public enum eFirmwareAck : byte
    {
        Accepted = 0,
        NegativeRetry = 1, PART_FAILED = NegativeRetry,
        PositiveRetry = 2, PART_ERASED = PositiveRetry,
        OldBuild = 3, PART_REJECTED = OldBuild,
        NotApplicable = 4, PART_FOR_GROUP_ACK = NotApplicable,
        KeepAlive = 0x80,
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
