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
}
