namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Represents message that  can activate/deactivate protocol outputs
    /// </summary>
    public interface IOutputManualMessage : IMessage
    {
        /// <summary>
        /// Collection of Output oerations
        /// </summary>
        OutputOperation[] Operations { get; }
    }
}
