namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    public interface ITASchedule : IACComm
    {
    }

    public interface ITAPayment : IACComm
    {
    }

    public interface ITABreak : IACComm
    {
    }

    public interface ITATimegroup : IACComm
    {
    }

    public interface ITAReaders : IACComm
    {
    }

    public interface ITAReport : IACComm
    {
    }

    public interface ITAPreview : IACComm
    {
    }

    public interface ITAEvents : IACComm
    {
    }

    public interface ITADetails : IACComm
    {
    }

    public interface ITimeKeeper : IACComm
    {
    }

}
