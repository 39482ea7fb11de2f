/*
 * Builds the HLX request that ends a firmware update; it carries only the two authorization-code
 * bytes and expects UnitAcknowledge.
 */
namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    public sealed class EndFirmwareUpdateMessage : BaseHlxMessage
    {
        public EndFirmwareUpdateMessage(int netid, byte[] authcode)
            : base(netid, authcode)
        {
            Command = eHlxCommands.EndFirmwareUpdate;
            ExpectedResponse = eHlxCommands.UnitAcknowledge;
            Data = new byte[2];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
        }
    }
}
