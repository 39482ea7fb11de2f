using System;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Full Panel Information Request Message
    /// </summary>
    internal sealed class FullPanelInformationRequestMessage : HlxLinkedMessage
    {
        /// <summary>
        /// Full Panel Information Request Message
        /// </summary>
        /// <param name="netid">NET ID</param>
        /// <param name="authcode">auth code of the panel</param>
        public FullPanelInformationRequestMessage(Int32 netid, Byte[] authcode)
            : base(netid, authcode)
        {
            Command = eHlxCommands.REQUEST_FULL_PANEL_INFORMATION;
            // This linked message has an empty body of its own; the two requests added next carry
            // the queries, installer code first, then panel information.
            Data = new Byte[0x00];
            AddMessage(new InstallerCodeRequestMessage(netid, authcode));
            AddMessage(new PanelInformationRequestMessage(netid, authcode));
        }
    }
}
