using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Properties;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.VitraxLib;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// The members that hold DB together and that no piece declares: the singleton, the start of the database,
    /// the connection strings, the locks, the run settings, and the backing fields of the pieces' events.
    /// </summary>
    internal sealed partial class DB
    {
        /// <summary>Name of the INI file beside the program (key "database": the database's name).</summary>
        internal const string INI_FILE = "Brarenix.Musketeer.Server.ini";
        private static readonly TimeSpan RESTART_DELAY = TimeSpan.FromMinutes(1);

        private static readonly DB instance = new DB();

        private CultureInfo ciCulture = CultureInfo.CurrentCulture;
        private CultureInfo ciUICulture = CultureInfo.CurrentUICulture;
        private bool bUseEventBuffer;
        private bool bSaveSuccessDownload;
        private string strSnapshotFolder;

        internal readonly object objUpdateLock = new object();
        internal readonly object objTKUpdateLock = new object();

        private EventHandler<LanguageChangedEventArgs> languageChanged;
        private EventHandler<ServerStatusChangedEventArgs> dbStatusChanged;
        private EventHandler<EntityEventArgs> backupUpdated, clear, snapshotAdded, camerasUpdated, doorsUpdated, downloadInserted, inputsUpdated, startedFindPanel, stoppedFindPanel, modemInitialize, modemConnect, modemDisconnect, outputsUpdated, panelManualOperation, panelTest, requestUserStatus, requestTimeDate, massManualOperation, resetCounter, vitraxServerDeleted, vitraxServerInserted;
        private EventHandler<WatchdogMessageEventArgs> watchdogMessage;
        private EventHandler<BackupEventArgs> backup, importOld, importEarlier;
        private EventHandler<ImportEventArgs> import;
        private EventHandler<ClearEventsEventArgs> clearEvents;
        private EventHandler restart, shrink, iniSettingsChanged, restartSynchronization;
        private EventHandler<CopyDBEventArgs> copyDB;
        private EventHandler<HlxRequestEventArgs> hlxRequest;
        private EventHandler<HlxUpdateEventArgs> hlxUpdate;
        private EventHandler<DeviceIdEventArgs> startSearchHlx, startReceiveEventsHlx;
        private EventHandler<LinkChangedEventArgs> linkChanged;
        private EventHandler<SystemEventArgs> messageInserted;
        private EventHandler<FullUploadEventArgs> fullUploadInitialized;
        private EventHandler<FirmwareUpdateEventArgs> firmwareUpdate;
        private EventHandler<UpdateTimeDateEventArgs> updateTimeDate;
        private EventHandler<RecordStatusEventArgs> recordStatus;
        private EventHandler<EntitiesChangedEventArgs> entitiesChanged;

        internal static DB Instance
        {
            get { return instance; }
        }

        /// <summary>Folder of the database files (the INI file and the program stay beside the program).</summary>
        internal static string DataFolder { get; set; }

        /// <summary>Clients are kept out of the database while a database job runs.</summary>
        internal static bool DbBlocked { get; set; }

        /// <summary>The database is opened again (connection strings and InitDB) before the engine starts again.</summary>
        internal static bool RestartDb { get; set; }

        /// <summary>The database is open and of this server's version.</summary>
        internal bool Started { get; private set; }

        /// <summary>When the timer tries again to start a database that did not start.</summary>
        internal DateTime AutoRestartTime { get; private set; }

        internal int CurLanguage { get; private set; }

        /// <summary>The remote interface through which the last client call came (RemotingServer sets it).</summary>
        internal Interface LastInterface { get; set; }

        internal bool SavePanelFailedMessage { get; set; }

        internal bool PopupOnCommunicationLost { get; set; }

        public event EventHandler<LanguageChangedEventArgs> LanguageChanged
        {
            add { languageChanged += value; }
            remove { languageChanged -= value; }
        }

        static DB()
        {
            DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            IniFile.Init(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, INI_FILE));
        }

        private DB()
        {
            LanguageChanged += (s, e) =>
            {
                ciCulture = e.CurrentCulture;
                ciUICulture = e.CurrentUICulture;
            };
        }

        /// <summary>
        /// Opens the database named by the INI file (else by the settings): a new database gets the schema and its Run
        /// row, an existing one is checked against this server's version.
        /// </summary>
        internal void InitDB()
        {
            try
            {
                Directory.CreateDirectory(DataFolder);
                RenewConnectionStrings();
                string file = Path.Combine(DataFolder, DatabaseName + ".sqlite");
                if (!File.Exists(file))
                {
                    BaseDB.CreateSchema(BaseDB.MyConnectionString);
                    RunDB.Instance.InsertRun(new RunInfo
                    {
                        iVersionDB = RunInfo.iVersionDBCurrent,
                        iVersionServer = RunInfo.iVersionServerCurrent,
                        tPCName = Environment.MachineName
                    });
                }
                RunInfo run = GetRunWithoutDBChecking();
                Started = CheckDBVersion(run);
                if (Started)
                {
                    SetCurrentLanguage(run);
                    bUseEventBuffer = run.bUseEventBuffer;
                    bSaveSuccessDownload = run.bShowdownloadSucceed;
                    SavePanelFailedMessage = run.bSavePanelFailedMessages;
                    PopupOnCommunicationLost = run.bPopupOnCommunicationLost;
                    EmployeesDB.Instance.bExternalFiles = run.bExternalPhotos;
                    strSnapshotFolder = Path.Combine(DataFolder, "Snapshots") + Path.DirectorySeparatorChar;
                    Directory.CreateDirectory(strSnapshotFolder);
                    CameraSnapshotsDB.Instance.SnapshotFolder = strSnapshotFolder;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                Started = false;
            }
            if (!Started)
            {
                AutoRestartTime = DateTime.Now + RESTART_DELAY;
            }
        }

        /// <summary>Name of the server's database: the INI key "database", else the setting.</summary>
        internal static string DatabaseName
        {
            get { return IniFile.GetValue("database", Settings.Default.database); }
        }

        internal static string GetConnectionString()
        {
            return GetConnectionString(DatabaseName);
        }

        /// <summary>Connection string of the SQLite database <paramref name="name"/> in the data folder.</summary>
        internal static string GetConnectionString(string name)
        {
            return "Data Source=" + Path.Combine(DataFolder, name + ".sqlite") + ";Version=3;";
        }

        /// <summary>The data folder's master database, through which databases are created, copied and dropped.</summary>
        internal static string GetMasterConnectionString()
        {
            return GetConnectionString("master");
        }

        /// <summary>A client's call runs below the engine's priority, in the server's language.</summary>
        internal void SetThreadPriorityAndCulture()
        {
            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
            Thread.CurrentThread.CurrentCulture = ciCulture;
            Thread.CurrentThread.CurrentUICulture = ciUICulture;
        }

        /// <summary>The gate that the clients reach over remoting lives as long as the server.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>Whether panel events are buffered and written by the timer (Run.bUseEventBuffer).</summary>
        internal bool GetEventBuffer()
        {
            RunInfo run = GetRunWithoutDBChecking();
            return run != null && run.bUseEventBuffer;
        }
    }
}
