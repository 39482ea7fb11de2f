namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    public interface IProtocol : IACComm
    {
    }

    public interface IBackup : IACComm
    {
    }

    public interface IRun : IACComm
    {
    }

    public interface IGeneralCComm : IACComm
    {
    }

    /// <summary>Base of the interfaces through which the clients reach the server over remoting.</summary>
    public interface IACComm
    {
    }

    // the Dahua and LPR camera tables that RemotingServer hands out (DB.DahuaCamera, DB.DahuaServer, DB.LPRCamera)
    public interface IDahuaCamera : IACComm
    {
    }

    public interface IDahuaServer : IACComm
    {
    }

    public interface ILprCamera : IACComm
    {
    }
}
