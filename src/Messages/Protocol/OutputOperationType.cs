namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Specifies outputs manual operations
    /// </summary>
    public enum OutputOperationType
    {
        /// <summary>
        /// Output state doesn't change
        /// </summary>
        NoChange = 0x00,

        /// <summary>
        /// Close output current operation and return output to default state
        /// </summary>
        CloseAndReturnToDefault = 0x01,

        /// <summary>
        /// Open output for certain time and close
        /// </summary>
        OpenMomentarily = 0x02,

        /// <summary>
        /// Open output and leave in open state until this operations repeats
        /// </summary>
        OpenPermanently = 0x03
    }

}
