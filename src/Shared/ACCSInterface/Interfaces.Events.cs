namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    public interface IEvent : IACComm
    {
    }

    public interface IMessage : IACComm
    {
    }

    public interface IReports : IACComm
    {
    }

    public interface IAlarm : IACComm
    {
    }

    public interface IEventFilter : IACComm
    {
    }

    public interface IReportAuto : IACComm
    {
    }

}
