namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Represents one protocol message
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// Code of command for message
        /// </summary>
        AC215Commands Command { get; }
    }
}
