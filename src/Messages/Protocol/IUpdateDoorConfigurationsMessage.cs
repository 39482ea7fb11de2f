namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Messages that requests door configuration setup
    /// </summary>
    public interface IUpdateDoorConfigurationsMessage : IMessage
    {
        /// <summary>
        /// Number of door
        /// </summary>
        int DoorNum { get; }

    }
}
