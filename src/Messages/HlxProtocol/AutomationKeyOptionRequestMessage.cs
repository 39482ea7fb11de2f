using System;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Automation Key Option Request Message
    /// </summary>
    public sealed class AutomationKeyOptionRequestMessage : BaseHlxMessage
    {
        /// <summary>
        /// Automation Key Option Request Message
        /// </summary>
        /// <param name="netid">NET ID</param>
        /// <param name="authcode">auth code of the panel</param>
        public AutomationKeyOptionRequestMessage(Int32 netid, Byte[] authcode)
            : base(netid, authcode)
        {
            Command = eHlxCommands.KEY_OPTION_REQUEST;
            ExpectedResponse = eHlxCommands.KEY_OPTION;
            // The auth code is the whole body, so the payload length is the auth code length and
            // no other fields are sent.
            Data = AuthCode;
        }
    }
}
