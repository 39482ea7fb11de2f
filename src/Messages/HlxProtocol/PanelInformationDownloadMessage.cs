using Brarenix.Musketeer.Shared.ACEntities;
using System;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Panel Information Download Message
    /// </summary>
    public sealed class PanelInformationDownloadMessage : BaseHlxMessage
    {
        /// <summary>
        /// Will send a message that sets the panel information
        /// </summary>
        /// <param name="netid">NET ID</param>
        /// <param name="authcode">auth code of the panel</param>
        /// <param name="info">info that will be sent</param>
        public PanelInformationDownloadMessage(Int32 netid, Byte[] authcode, AbstractHlxPanelInfo info)
            : base(netid, authcode)
        {
            Command = eHlxCommands.PANEL_INFORMATION_DOWNLOAD;
            ExpectedResponse = eHlxCommands.ACK;
            Data = new Byte[0x03];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            // Time format sits in bit 0 and date format starts at bit 1, so the time format value
            // must be 0 or 1 to keep the fields apart.
            Data[2] = (Byte)((Byte)info.eTimeFormat + ((Byte)info.eDateFormat << 1));
        }
    }
}
