using System;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Communication Numbers and Codes Request Message
    /// </summary>
    public sealed class CommunicationNumbersAndCodesRequestMessage : BaseHlxMessage
    {
        /// <summary>
        /// Communication Numbers and Codes Request Message
        /// </summary>
        /// <param name="netid">NET ID</param>
        /// <param name="authcode">auth code of the panel</param>
        public CommunicationNumbersAndCodesRequestMessage(Int32 netid, Byte[] authcode)
            : base(netid, authcode)
        {
            Command = eHlxCommands.COMMUNICATION_NUMBERS_AND_CODES_REQUEST;
            ExpectedResponse = eHlxCommands.COMMUNICATION_NUMBERS_AND_CODES;
            // This request carries nothing beyond the auth code, so the auth code length sets the
            // payload length.
            Data = AuthCode;
        }
    }
}
