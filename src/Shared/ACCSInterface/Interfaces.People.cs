namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    public interface ICards : IACComm
    {
    }

    public interface IDepartment : IACComm
    {
    }

    public interface IEmployees : IACComm
    {
    }

    public interface IOperator : IACComm
    {
    }

    public interface ISiteCode : IACComm
    {
    }

    public interface IEmployeeUserField : IACComm
    {
    }

    public interface IColor : IACComm
    {
    }

    public interface IUserField : IACComm
    {
    }

    public interface IUserFieldList : IACComm
    {
    }

    public interface ICompanyDetails : IACComm
    {
    }

    public interface IUserCardAndCardGroup : IACComm
    {
    }

    public interface ICardAutomations : IACComm
    {
    }

    public interface ICardClubDesign : IACComm
    {
    }

    public interface IUserStatus : IACComm
    {
    }

    public interface ICardDesignField : IACComm
    {
    }

    public interface ISite : IACComm
    {
    }

}
