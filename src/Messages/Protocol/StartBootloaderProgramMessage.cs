/*
 * Builds a command with no payload that tells the panel to enter its programming bootloader. IsCRC
 * is cleared, the priority is 30, and an acknowledgement is expected.
 */
namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class StartBootloaderProgramMessage : BaseAcProtocolMessage
    {
        public StartBootloaderProgramMessage(int id, int netid, int pnlid)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C66_PAC_ENTER_PROGRAMMING_BOOTLOADER;
            ExpectedResponse = AC215Commands.C80_AC_ACK_COMMAND;
            IsCRC = false;
            Priority = 30;
            Data = new byte[0];
        }
    }
}
