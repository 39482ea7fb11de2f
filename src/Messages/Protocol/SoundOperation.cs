namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Represents a effect of sound manual operation
    /// </summary>
    internal enum SoundOperationType
    {
        /// <summary>
        /// Siren state doesn't change
        /// </summary>
        NoChange = 0x00,

        /// <summary>
        /// Abort current manula operation and shut off the siren
        /// </summary>
        AbortManualAndShutOff = 0x01,

        /// <summary>
        /// Explicit value 0x02, unlike the Protocol825 enum, whose values come from member order.
        /// </summary>
        SirenOpenMomentary = 0x02,
    }
}
