namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    /// <summary>
    /// Represents a effect of sound manual operation
    /// </summary>
    internal enum SoundOperationType
    {
        /// <summary>
        /// Siren state doesn't change
        /// </summary>
        NoChange,

        /// <summary>
        /// Abort current manula operation and shut off the siren
        /// </summary>
        AbortManualAndShutOff,

        /// <summary>
        /// Implicit numbering makes this 2; adding a member above it shifts its value.
        /// </summary>
        SirenOpenMomentary,
    }
}
