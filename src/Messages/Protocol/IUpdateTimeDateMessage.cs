namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Requests a time and date update, in the mode given by Automatic.
    /// </summary>
    public interface IUpdateTimeDateMessage : IMessage
    {
        /// <summary>
        /// Indicates wether time update is automatic
        /// </summary>
        bool Automatic { get; }
    }
}
