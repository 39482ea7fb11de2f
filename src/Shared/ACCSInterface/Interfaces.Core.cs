using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    /// <summary>The panel requests of DB: panel time, users status, mass manual operation, car-park counter, HASP figures.</summary>
    public interface IProtocol : IACComm
    {
        void SendUpdateTimeDate(BasePanelInfo[] pnls, DateTime dt);
        void SendUpdateTimeDate(BasePanelInfo[] pnls);
        void SendRequestTimeDate(BasePanelInfo[] pnls);
        void SendRequestUserStatus(BasePanelInfo[] pnls, int usr);
        void SendMassManualOperation(ManualOperaionInfo[] ops);
        void DoResetCounter(BaseEntityInfo info);
        HASPInfo GetHASPInfo();
        int CanAddPanels();
        int CanAddDahuaCameras();
        int CanAddDahuaServers();
        DateTime GetServerTime();
    }

    /// <summary>The database jobs a client asks for (each run by the engine while it is stopped) and their schedules.</summary>
    public interface IBackup : IACComm
    {
        BackupInfo GetBackup(eDataBaseAction act);
        BackupInfo[] GetBackups();
        void UpdateBackup(BackupInfo Backup);
        string GetServerPCName();
        string GetServerDirectory();
        int GetDataBaseVersion();
        string GetDBSize();
        void BackupNow(string tBackupPath, string filepref);
        void ShrinkNow();
        void ClearEventsNow(DateTime until, string path);
        void ImportNow(string tBakPath, bool ConfigOnly, bool bNoMessage);
        void ClearNow();
        void ImportEarlierDBAS525(string path, string photofolder);
        void ImportEarlierDBAxTraxNG(string path, string photofolder);
        void RestartServer();
        void CopyDBNow(string newdb);
    }

    /// <summary>The server's run settings.</summary>
    public interface IRun : IACComm
    {
        RunInfo GetRun();
        RunInfo GetRun(string pcname);
        void UpdateRun(RunInfo info, string pcname);
    }

    public interface IGeneralCComm : IACComm
    {
    }

    /// <summary>Base of the interfaces through which the clients reach the server over remoting.</summary>
    public interface IACComm
    {
    }
}
