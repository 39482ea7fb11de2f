namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Types allowed at panel reader
    /// </summary>
    internal enum ReaderSelection
    {
        /// <summary>
        /// Reader is desabled
        /// </summary>
        Disabled    = 0x00,

        /// <summary>
        /// Reader is using just card
        /// </summary>
        CardOnly    = 0x01,

        /// <summary>
        /// Reader is using just pin
        /// </summary>
        PinOnly     = 0x02,

        /// <summary>
        /// Reader is using card or pin
        /// </summary>
        CardOrPin   = 0x03,
        
        /// <summary>
        /// Reader is using desktop credentials
        /// </summary>
        Desktop     = 0x04,

        /// <summary>
        /// Reader is using card and pin
        /// </summary>
        CardAndPin  = 0x05,
        
        /// <summary>
        /// Reader has no access selection configured
        /// </summary>
        NoAccess    = 0x06,

        /// <summary>
        /// Reader requires to present card twice
        /// </summary>
        CardAndCard = 0x07
    }
}
