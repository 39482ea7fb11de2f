/*
 * Builds a request with no payload that asks a panel for its current date and time. It is queued
 * at priority 90 and answered with a date-time response.
 */
namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class RequestTimeDateMessage : BaseAcProtocolMessage
    {
        public RequestTimeDateMessage(int id, int netid, int pnlid)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C70_AC_GET_DATE_TIME_COMMAND;
            ExpectedResponse = AC215Commands.C70_AC_DATE_TIME_RESPONSE;
            Priority = 90;
            Data = new byte[0];
        }
    }
}
