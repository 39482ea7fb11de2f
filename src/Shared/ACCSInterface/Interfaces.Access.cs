namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    public interface IAccessGrp : IACComm
    {
    }

    public interface IHoliday : IACComm
    {
    }

    public interface ITimeZone : IACComm
    {
    }

    public interface IAccReaderTZ : IACComm
    {
    }

    public interface IAreaReader : IACComm
    {
    }

    public interface IAccessArea : IACComm
    {
    }

    public interface IAntipReader : IACComm
    {
    }

    public interface IGlobalAp : IACComm
    {
    }

    public interface ISlot : IACComm
    {
    }

    public interface IReaderAccess : IACComm
    {
    }

    public interface IDoorWarning : IACComm
    {
    }

    public interface IUserGroupCarParking : IACComm
    {
    }

    public interface IExtraAction : IACComm
    {
    }

    public interface IReaderRuleData : IACComm
    {
    }

    public interface IReaderFormat : IACComm
    {
    }

    public interface IReaderFormatRules : IACComm
    {
    }

}
