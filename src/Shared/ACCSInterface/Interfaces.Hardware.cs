namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    public interface IDoors : IACComm
    {
    }

    public interface INetworks : IACComm
    {
    }

    public interface IPanels : IACComm
    {
    }

    public interface IReaders : IACComm
    {
    }

    public interface IStatusMap : IACComm
    {
    }

    public interface IInput : IACComm
    {
    }

    public interface IOutput : IACComm
    {
    }

    public interface IInputGroup : IACComm
    {
    }

    public interface IOutputGroup : IACComm
    {
    }

    public interface IInputPanel : IACComm
    {
    }

    public interface IOutputPanel : IACComm
    {
    }

    public interface ILinksPanel : IACComm
    {
    }

    public interface ILinkAlarmPC : IACComm
    {
    }

    public interface IDownload : IACComm
    {
    }

    public interface IPanelFilter : IACComm
    {
    }

    public interface INetworksDaylight : IACComm
    {
    }

}
