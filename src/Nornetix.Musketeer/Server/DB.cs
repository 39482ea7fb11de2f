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
        public event EventHandler<BackupEventArgs> Backup
        {
            add { hb += value; }
            remove { hb -= value; }
        }

        public event EventHandler<ImportEventArgs> Import
        {
            add { hc += value; }
            remove { hc -= value; }
        }

        public event EventHandler<EntityEventArgs> Clear
        {
            add { hd += value; }
            remove { hd -= value; }
        }

        public event EventHandler<ClearEventsEventArgs> ClearEvents
        {
            add { he += value; }
            remove { he -= value; }
        }

        public event EventHandler<BackupEventArgs> ImportOld
        {
            add { hf += value; }
            remove { hf -= value; }
        }

        public event EventHandler<BackupEventArgs> ImportEarlier
        {
            add { hg += value; }
            remove { hg -= value; }
        }

        public event EventHandler Restart
        {
            add { hh += value; }
            remove { hh -= value; }
        }

        public event EventHandler Shrink
        {
            add { hi += value; }
            remove { hi -= value; }
        }

        public event EventHandler<CopyDBEventArgs> CopyDB
        {
            add { hj += value; }
            remove { hj -= value; }
        }
       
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

        public void UpdateBackup(BackupInfo Backup)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BackupDB.Instance.UpdateBackup(Backup);
                }
                RaiseBackupUpdated(this, new EntityEventArgs(BackupDB.Instance.GetNextDataBaseActions()));
            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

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
                    IniFile.SaveIniFile();
                    RestartServer();
                }

            }
            catch (System.Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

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
        private void RaiseRestartServer()
        {
            if (hh != null)
            {
                hh(this, new EventArgs());
            }
        }

        private void RaiseCopyDB(string newdb)
        {
            if (hj != null)
            {
                hj(this, new CopyDBEventArgs(newdb));
            }
        }

        private void RaiseImportOld(string path, string photofolder)
        {
            if (hf != null)
            {
                hf(this, new BackupEventArgs(path, false, photofolder));
            }
        }

        private void RaiseImportEarlier(string path, string photofolder)
        {
            if (hg != null)
            {
                hg(this, new BackupEventArgs(path, false, photofolder));
            }
        }

        private void RaiseBackup(string tBackupPath, string filepref)
        {
            if (hb != null)
            {
                hb(this, new BackupEventArgs(tBackupPath, filepref, false));
            }
        }

        private void RaiseShrink()
        {
            if (hi != null)
            {
                hi(this, new EventArgs());
            }
        }

        private void RaiseClearEvents(DateTime until, string path)
        {
            if (he != null)
            {
                he(this, new ClearEventsEventArgs(until, path));
            }
        }

        private void RaiseImport(string tBakPath, bool ConfigOnly, bool bNoMessage)
        {
            if (hc != null)
            {
                hc(this, new ImportEventArgs(tBakPath, ConfigOnly, bNoMessage));
            }
        }
        private void RaiseClear()
        {
            if (hd != null)
            {
                hd(this, new EntityEventArgs(0));
            }
        }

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
