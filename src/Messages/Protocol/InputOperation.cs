namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Specifies inputs arm/disarm operations
    /// </summary>
    public enum InputOperation
    {
        /// <summary>
        /// Input state doesn't change
        /// </summary>
        NoChange = 0x00,

        /// <summary>
        /// Input is armed, current operation can be interupted
        /// </summary>
        ArmAndAbort = 0x01,

        /// <summary>
        /// Input is armed permanently
        /// </summary>
        ArmPermanenly = 0x03,
    }

}
