using System;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Automation Configuration Request Message
    /// </summary>
    public sealed class AutomationConfigurationRequestMessage : BaseHlxMessage
    {
        /// <summary>
        /// Automation Configuration Request Message
        /// </summary>
        /// <param name="netid">NET ID</param>
        /// <param name="authcode">auth code of the panel</param>
        /// <param name="device">index of device number</param>
        public AutomationConfigurationRequestMessage(Int32 netid, Byte[] authcode, Byte device)
            : base(netid, authcode)
        {
            Command = eHlxCommands.AUTOMATION_CONFIGURATION_REQUEST;
            ExpectedResponse = eHlxCommands.AUTOMATION_CONFIGURATION;
            Data = new Byte[3];
            // The body is three bytes: the first two auth code bytes, then the device index.
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = device;
        }
    }
}
