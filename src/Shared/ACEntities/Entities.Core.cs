using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    /// <summary>Row of the Run table: the database and server versions and the settings the server runs with.</summary>
    [Serializable]
    public class RunInfo : BaseEntityInfo
    {
        /// <summary>Version of the schema this server writes (ACDAL/Schema.sql).</summary>
        public const int iVersionDBCurrent = 1;
        /// <summary>Version of this server.</summary>
        public const int iVersionServerCurrent = 1;

        public int iVersionDB;
        public int iVersionServer;
        public int iLanguage = 1033;
        public string Culture = "en-US";
        public string NeitralCulture = "en";
        public string tPCName;
        public bool bExternalPhotos;
        public bool bShowdownloadSucceed;
        public bool bSavePanelFailedMessages;
        public bool bPopupOnCommunicationLost;
        public bool bTimeKeeper;
        public bool bUseEventBuffer;
    }

    /// <summary>A database job and its schedule: backup, clearing events or export every iPeriodDays days (0: never).</summary>
    [Serializable]
    public class BackupInfo : BaseEntityInfo
    {
        public Brarenix.Musketeer.Shared.ACCSInterface.eDataBaseAction eDataBaseAction;
        public int iPeriodDays;
        public DateTime dtDataBaseAction;
        public DateTime dtLastAction;
        public string tBackUpFolder;
        public string tFilePrefix;
        public string tExportDBName;
        public bool bExportAccDenied;
        public bool bExportAccGrant;
        public bool bExportAccRecord;
    }

    /// <summary>The licence limits read from the HASP dongle; bEnabled when a valid dongle was read.</summary>
    [Serializable]
    public class HASPInfo : BaseEntityInfo
    {
        public bool bEnabled;
        public int iACPanels;
        public bool bAxTime;
        public bool bInterlink;
        public bool bHikvision;
        public int iHikvisionDVRs;
        public int iHikvisionChannels;
        public bool bDahua;
        public int iDahuaDVRs;
        public int iDahuaChannels;
        public string tOrderNumber;
        public string tIndex;
    }
}
