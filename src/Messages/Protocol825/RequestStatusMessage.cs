/*
 * Builds a status request with no payload for an 825-protocol panel, with the panel id defaulting
 * to 238. It is answered by a full-upload response at priority 130.
 */
namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class RequestStatusMessage : BaseAc825ProtocolMessage
    {
        public RequestStatusMessage(int id, int netid, int pnlid = 238)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C825_GET_STATUS;
            ExpectedResponse = AC215Commands.C825_FULL_UPLOAD_RESPONSE;
            Priority = 130;
            Data = new byte[0];
        }
    }
}
