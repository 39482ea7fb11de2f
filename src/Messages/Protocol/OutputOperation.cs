using System;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Represent a effect of output manual operation
    /// </summary>
    public struct OutputOperation
    {
        /// <summary>
        /// Type of operation
        /// </summary>
        public OutputOperationType OpType;
        
        /// <summary>
        /// Minutes for timer operations
        /// </summary>
        public byte TimerMinutes;
        
        /// <summary>
        /// Seconds for timer operations
        /// </summary>
        public byte TimerSeconds;
    }

}
