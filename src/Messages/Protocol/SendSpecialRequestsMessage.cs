/*
 * Builds a one-byte special-command request that the panel acknowledges. The byte is 1 to erase
 * all data and 0 otherwise, and the priority is 50.
 */
namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class SendSpecialRequestsMessage : BaseAcProtocolMessage
    {
        public SendSpecialRequestsMessage(int id, int netid, int pnlid, bool erasealldata)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C64_AC_SPECIAL_COMMANDS_COMMAND;
            ExpectedResponse = AC215Commands.C80_AC_ACK_COMMAND;
            Priority = 50;
            Data = new byte[1];
            Data[0] = (byte)(erasealldata ? 1 : 0);
        }
    }
}
