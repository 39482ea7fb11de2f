using Brarenix.Musketeer.Shared.ACCSInterface;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Cameras of the plate-recognition server (LprCameraInfo); DB.LPRCamera hands this class to the plate agents.</summary>
    public sealed class LprCameraDB : BaseDB<LprCameraDB>, ILprCamera
    {
    }
}
