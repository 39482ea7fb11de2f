namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Represents message that can change state of protocol readers
    /// </summary>
    public interface IReaderManualMessage : IMessage
    {
        /// <summary>
        /// Collection of reader oerations
        /// </summary>
        ReaderOperation[] Operations { get; }
    }
}
