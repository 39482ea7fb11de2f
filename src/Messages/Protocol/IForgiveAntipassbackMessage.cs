namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Represent a message meant to remove Antipass state for one or more users
    /// </summary>
    public interface IForgiveAntipassbackMessage : IMessage
    {
        /// <summary>
        /// Reader number
        /// </summary>
        byte Reader { get; }

        /// <summary>
        /// Mask that indicates what users should be included in operation
        /// </summary>
        ushort UserSelection { get; }
    }
}
