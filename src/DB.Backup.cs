/*
 * Exposes backup, restore, import, shrink, event clearing, database copy and server restart to
 * clients, plus camera option lookups, by passing each call to the BackupDB or CameraOptionsDB
 * singleton. Each action method runs the database work first and then raises a matching event, so
 * subscribers hear only about work that returned without throwing. Query methods log any exception
 * and may call themselves once more, depending on two caller names reported by RILCommonDebug,
 * before falling back to null, 0 or an empty string. Each public event stores its handlers in a
 * private delegate field, and the Raise helpers near the end read those same fields.
 */
using System;
using System.Data.SqlClient;

using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class DB :MarshalByRefObject,IAccessGrp, ICards, IDepartment, IDoors, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IReports, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup,
        IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList,
        ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel,
        IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication,
        IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation,
        IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat,
        IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper,
        ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, IInputLprPanel, IGeneralCComm, ILPROutput, IReportAuto, IACComm
    {
        // Custom accessors put handlers on the backup field, which RaiseBackup invokes; the other
        // events below pair with their own fields in the same way.
        public event EventHandler<BackupEventArgs> Backup
        {
            add { backup += value; }
            remove { backup -= value; }
        }

        public event EventHandler<ImportEventArgs> Import
        {
            add { import += value; }
            remove { import -= value; }
        }

        public event EventHandler<EntityEventArgs> Clear
        {
            add { clear += value; }
            remove { clear -= value; }
        }

        public event EventHandler<ClearEventsEventArgs> ClearEvents
        {
            add { clearEvents += value; }
            remove { clearEvents -= value; }
        }

        public event EventHandler<BackupEventArgs> ImportOld
        {
            add { importOld += value; }
            remove { importOld -= value; }
        }

        public event EventHandler<BackupEventArgs> ImportEarlier
        {
            add { importEarlier += value; }
            remove { importEarlier -= value; }
        }

        public event EventHandler Restart
        {
            add { restart += value; }
            remove { restart -= value; }
        }

        public event EventHandler Shrink
        {
            add { shrink += value; }
            remove { shrink -= value; }
        }

        public event EventHandler<CopyDBEventArgs> CopyDB
        {
            add { copyDB += value; }
            remove { copyDB -= value; }
        }
       
        // Sets thread priority and culture first so the data layer runs under the server's
        // settings. On an exception it logs and then calls itself again only when
        // RILCommonDebug.GetCallerFunction() and GetCallerFunction(2) return different names;
        // otherwise it returns null. How often the retry happens therefore depends on what those
        // two calls report for the current stack.
        public BackupInfo GetBackup(eDataBaseAction act)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BackupDB.Instance.GetBackup(act);
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2)) ? GetBackup(act) : null;
            }
        }

        // Internal rather than public; UpdateBackup uses the same BackupDB call to build the list
        // it sends with its event.
        internal BackupInfo[] GetNextDataBaseActions()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BackupDB.Instance.GetNextDataBaseActions();
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2)) ? GetNextDataBaseActions() : null;
            }
        }

        public string GetServerPCName()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BackupDB.Instance.GetServerPCName();
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2)) ? GetServerPCName() : null;
            }
        }

        public String GetServerDirectory()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BackupDB.Instance.GetServerDirectory();
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2)) ? GetServerDirectory() : null;
            }
        }

        public object[] GetFullBackupInfo()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BackupDB.Instance.GetFullBackupInfo();
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2)) ? GetFullBackupInfo() : null;
            }
        }

        // Falls back to 0 rather than null because the result is an int, so callers cannot tell a
        // failed read from a stored version of 0.
        public int GetDataBaseVersion()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BackupDB.Instance.GetDataBaseVersion();
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2)) ? GetDataBaseVersion() : 0;
            }
        }

        // Falls back to an empty string, not null, so callers can use the result without a null
        // check.
        public string GetDBSize()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BackupDB.Instance.GetDBSize();
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2)) ? GetDBSize() : "";
            }
        }

        // Only the BackupDB write is serialized on objUpdateLock. The event is raised after the
        // lock is released and carries the full, freshly read array of next actions, not just the
        // entry that was saved. A failure is logged and swallowed, so the caller gets no error and
        // no event is raised.
        public void UpdateBackup(BackupInfo Backup)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BackupDB.Instance.UpdateBackup(Backup);
                }
                // Reads the schedule again after the write, so subscribers get the state that
                // includes this update.
                RaiseBackupUpdated(this, new EntityEventArgs(BackupDB.Instance.GetNextDataBaseActions()));
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // Unlike ShrinkNow and ClearEventsNow, this rethrows after logging, so a failed backup
        // reaches the caller and the Backup event is not raised.
        public void BackupNow(string tBackupPath, string filepref)
        {
            SetThreadPriorityAndCulture();
            try
            {
                BackupDB.Instance.BackupNow(tBackupPath, filepref);
                RaiseBackup(tBackupPath, filepref);
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                throw;
            }
        }

        // Errors are logged and swallowed, so the Shrink event marks success but its absence is
        // the only sign of a failure.
        public void ShrinkNow()
        {
            SetThreadPriorityAndCulture();
            try
            {
                BackupDB.Instance.ShrinkNow();
                RaiseShrink();
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // The same until and path values go to both the data layer and ClearEventsEventArgs, so
        // subscribers see exactly the cutoff that was applied.
        public void ClearEventsNow(DateTime until, string path)
        {
            SetThreadPriorityAndCulture();
            try
            {
                BackupDB.Instance.ClearEventsNow(until, path);
                RaiseClearEvents(until, path);
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // Rethrows like BackupNow, and forwards all three arguments unchanged to the Import event.
        public void ImportNow(string tBakPath, bool ConfigOnly, bool bNoMessage)
        {
            SetThreadPriorityAndCulture();
            try
            {
                BackupDB.Instance.ImportNow(tBakPath, ConfigOnly, bNoMessage);
                RaiseImport(tBakPath, ConfigOnly, bNoMessage);
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                throw;
            }
        }
        // Unlike most methods here, it does not call SetThreadPriorityAndCulture. When the server
        // is not started, no data is cleared and Clear is not raised. Instead FirstRun is set to
        // "1" and saved, and the server is restarted, which raises Restart if RestartServer
        // succeeds.
        public void ClearNow()
        {
            try
            {
                if (Started) // Server is running
                {
                    BackupDB.Instance.ClearNow();
                    RaiseClear();
                }
                else // Server is NOT running
                {
                    IniFile.SetValue("FirstRun", "1");
                    // Writes the flag to the ini file before RestartServer is called, so the value
                    // is already on disk when the restart begins.
                    IniFile.SaveIniFile();
                    RestartServer();
                }

            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // Raises ImportOld, whereas ImportEarlierDBAxTraxNG raises ImportEarlier. Both build the
        // same BackupEventArgs shape, so subscribers tell the two sources apart by which event
        // fired. Errors are swallowed.
        public void ImportEarlierDBAS525(string path, string photofolder)
        {
            SetThreadPriorityAndCulture();
            try
            {
                BackupDB.Instance.ImportEarlierDBAS525(path, photofolder);
                RaiseImportOld(path, photofolder);
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        public void ImportEarlierDBAxTraxNG(string path, string photofolder)
        {
            SetThreadPriorityAndCulture();
            try
            {
                BackupDB.Instance.ImportEarlierDBAxTraxNG(path, photofolder);
                RaiseImportEarlier(path, photofolder);
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // Also called from ClearNow's not-started branch; any exception is logged and not passed
        // on, including to ClearNow.
        public void RestartServer()
        {
            try
            {
                BackupDB.Instance.RestartServer();
                RaiseRestartServer();
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // The newdb value goes unchanged into CopyDBEventArgs after the copy call returns.
        public void CopyDBNow(string newdb)
        {
            try
            {
                BackupDB.Instance.CopyDBNow(newdb);
                RaiseCopyDB(newdb);
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }
        // Every Raise helper follows one pattern: check the backing field for null so an event
        // with no subscribers is skipped, then invoke it with this as sender and a new args
        // object.
        private void RaiseRestartServer()
        {
            if (restart != null)
            {
                restart(this, new EventArgs());
            }
        }

        private void RaiseCopyDB(string newdb)
        {
            if (copyDB != null)
            {
                copyDB(this, new CopyDBEventArgs(newdb));
            }
        }

        private void RaiseImportOld(string path, string photofolder)
        {
            if (importOld != null)
            {
                // Uses the (string, bool, string) BackupEventArgs constructor with false, while
                // RaiseBackup passes (string, string, false); these are different overloads and
                // the argument order must match each one.
                importOld(this, new BackupEventArgs(path, false, photofolder));
            }
        }

        private void RaiseImportEarlier(string path, string photofolder)
        {
            if (importEarlier != null)
            {
                importEarlier(this, new BackupEventArgs(path, false, photofolder));
            }
        }

        private void RaiseBackup(string tBackupPath, string filepref)
        {
            if (backup != null)
            {
                backup(this, new BackupEventArgs(tBackupPath, filepref, false));
            }
        }

        private void RaiseShrink()
        {
            if (shrink != null)
            {
                shrink(this, new EventArgs());
            }
        }

        private void RaiseClearEvents(DateTime until, string path)
        {
            if (clearEvents != null)
            {
                clearEvents(this, new ClearEventsEventArgs(until, path));
            }
        }

        private void RaiseImport(string tBakPath, bool ConfigOnly, bool bNoMessage)
        {
            if (import != null)
            {
                import(this, new ImportEventArgs(tBakPath, ConfigOnly, bNoMessage));
            }
        }
        private void RaiseClear()
        {
            if (clear != null)
            {
                // Sends EntityEventArgs built from the literal 0, unlike the backup update, which
                // passes the array of next actions.
                clear(this, new EntityEventArgs(0));
            }
        }

        // Camera option lookups use the same pattern of log, possible self-call, then null, but go
        // to CameraOptionsDB.
        public CameraOptionsInfo[] GetCameraOptions()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraOptionsDB.Instance.GetCameraOptions();
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2)) ? GetCameraOptions() : null;
            }
        }

        public CameraOptionsInfo GetCameraOptionsById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraOptionsDB.Instance.GetCameraOptionsById(id);
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2)) ? GetCameraOptionsById(id) : null;
            }
        }

        // The parameter is named eCameraType, the same as its enum type, so inside this method
        // that name refers to the argument value.
        public CameraOptionsInfo[] GetCameraOptionsByCamera(int camid, eCameraType eCameraType)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return CameraOptionsDB.Instance.GetCameraOptionsByCamera(camid, eCameraType);
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return (RILCommonDebug.GetCallerFunction() != RILCommonDebug.GetCallerFunction(2)) ? GetCameraOptionsByCamera(camid, eCameraType) : null;
            }
        }
    }
}
