namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    /// <summary>
    /// Types allowed at panel reader
    /// </summary>
    internal enum ReaderSelection
    {
        /// <summary>
        /// Reader is desabled
        /// </summary>
        Disabled    ,

        /// <summary>
        /// Reader is using just card
        /// </summary>
        CardOnly    ,

        /// <summary>
        /// Reader is using just pin
        /// </summary>
        PinOnly     ,

        /// <summary>
        /// Reader is using card or pin
        /// </summary>
        CardOrPin   ,
        
        /// <summary>
        /// Reader is using desktop credentials
        /// </summary>
        Desktop     ,

        /// <summary>
        /// Reader is using card and pin
        /// </summary>
        CardAndPin  ,
        
        /// <summary>
        /// Reader has no access selection configured
        /// </summary>
        NoAccess    ,

        /// <summary>
        /// Reader requires to present card twice
        /// </summary>
        CardAndCard 
    }
}
