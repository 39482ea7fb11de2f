namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    public interface IHlxPanel : IACComm
    {
    }

    public interface IHlxAutomationSettings : IACComm
    {
    }

    public interface IHlxMessage : IACComm
    {
    }

    public interface IHlxZone : IACComm
    {
    }

    public interface IHlxEnrollment : IACComm
    {
    }

    public interface IHlxDelays : IACComm
    {
    }

    public interface IHlxAutoArming : IACComm
    {
    }

    public interface IHlxSirens : IACComm
    {
    }

    public interface IHlxGeneralSecurity : IACComm
    {
    }

    public interface IHlxExtendedOption : IACComm
    {
    }

    public interface IHlxCommunication : IACComm
    {
    }

    public interface IHlxGprs : IACComm
    {
    }

    public interface IHlxPrivateReporting : IACComm
    {
    }

    public interface IHlxCentralStation : IACComm
    {
    }

    public interface IHlxMiscellaneous : IACComm
    {
    }

    public interface IHlxProtocol : IACComm
    {
    }

    public interface IHlxSecurity : IACComm
    {
    }

    public interface IHlxEvent : IACComm
    {
    }

    public interface IHLXACLink : IACComm
    {
    }

    public interface IHLXACLinkVideoPopup : IACComm
    {
    }

    public interface IHLXDoorRemoteActivation : IACComm
    {
    }

    public interface IHLXReaderRemoteActivation : IACComm
    {
    }

}
