namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Represents message that can turn Inputs to armed/disarmed state
    /// </summary>
    public interface IInputManualMessage : IMessage
    {
        /// <summary>
        /// Collection of Input operations
        /// </summary>
        InputOperation[] Operations { get; }
    }
}
