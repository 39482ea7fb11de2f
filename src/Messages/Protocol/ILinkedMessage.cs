using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Represents a message that is composed of several messages linked together
    /// </summary>
    internal interface ILinkedMessage<TMessage> where TMessage : BaseAcProtocolMessage
    {
        /// <summary>
        /// Indicates whether the message has linked messages to be processed
        /// </summary>
        bool HasMessages { get; }
        
        /// <summary>
        /// Number of references to message in messages queue
        /// </summary>
        int MessageNumber { get; }
        
        /// <summary>
        /// Array of entities presented in linked message
        /// </summary>
        BaseEntityInfo[] Infos { get; }
        
        /// <summary>
        /// Adds message to the linked messages
        /// </summary>
        /// <param name="msg">message to be added</param>
        /// <remarks>message is stored at bottom of queue</remarks>
        void AddMessage(TMessage msg);
        
        /// <summary>
        /// Adds message to the linked messages
        /// </summary>
        /// <param name="msg">message to be added</param>
        /// <remarks>message is stored at top of queue</remarks>
        void PushToTopLinkedMessage(TMessage msg);
        
        /// <summary>
        /// Pops one linked message out of the linked messages
        /// </summary>
        /// <returns>One linked message</returns>
        TMessage PopLinkedMessage();
    }
}
