namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>Marks the message that initialises a panel (AC-215 and AC-825).</summary>
    public interface IInitPanelMessage : IMessage
    {
    }

    /// <summary>Marks the message that asks a panel for its firmware version.</summary>
    public interface IRequestFirmwareMessage : IMessage
    {
    }

    /// <summary>Marks the message that programs a panel's firmware.</summary>
    public interface IFirmwareProgrammingMessage : IMessage
    {
    }
}
