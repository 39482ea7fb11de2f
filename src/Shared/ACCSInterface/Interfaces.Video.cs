namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    public interface IViTraxServer : IACComm
    {
    }

    public interface ICameraViTrax : IACComm
    {
    }

    public interface ICameraOptions : IACComm
    {
    }

    public interface ICameraSnapshots : IACComm
    {
    }

    public interface IHikVisionServer : IACComm
    {
    }

    public interface IHikVisionCamera : IACComm
    {
    }

    public interface IInterlink : IACComm
    {
    }

    public interface ILprServer : IACComm
    {
    }

    public interface IVehicle : IACComm
    {
    }

    public interface IVehicleManufactor : IACComm
    {
    }

    public interface IVehicleType : IACComm
    {
    }

    public interface IVehicleAccessGroup : IACComm
    {
    }

    public interface IVehicleAccessGrpCameraTZ : IACComm
    {
    }

    public interface IInputLprPanel : IACComm
    {
    }

    public interface ILPROutput : IACComm
    {
    }

}
