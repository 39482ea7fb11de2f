namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// Class for the request panel password message.
    internal sealed class RequestPanelPasswordMessage : BaseAcProtocolMessage
    {
        /// Initializes a new instance of the  class.
        public RequestPanelPasswordMessage(int id, int netid, int pnlid)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.PanelPassword;
            this.ExpectedResponse = AC215Commands.PanelPasswordResponse;
            this.Priority = 130;
            // No payload; the command code alone requests the password, answered by
            // PanelPasswordResponse.
            this.Data = new byte[0];
        }
    }
}
