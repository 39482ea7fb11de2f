namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Specify reader manual operation types
    /// </summary>
    public enum ReaderOperation
    {
        /// <summary>
        /// Reader state doesn't change
        /// </summary>
        NoChange = 0x00,

        /// <summary>
        /// Abort current operation and clear  LCD
        /// </summary>
        AbortAndClear = 0x01,

        /// <summary>
        /// Values skip 0x02 and 0x03, so keep the explicit numbers rather than relying on
        /// declaration order.
        /// </summary>
        ChangePermanently = 0x04,
        
        /// <summary>
        /// Change message permanently until transaction changes
        /// </summary>
        ChangeUntilTxChanges = 0x05
    }
}
