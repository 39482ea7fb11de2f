/*
 * Builds the HLX request that cancels a firmware update: the two authorization-code bytes, then
 * the cancel option as one byte, expecting UnitAcknowledge.
 */
namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    public sealed class CancelFirmwareUpdateMessage : BaseHlxMessage
    {
        public CancelFirmwareUpdateMessage(int netid, byte[] authcode, eHlxFirmCancelOptions opt)
            : base(netid, authcode)
        {
            Command = eHlxCommands.CancelFirmwareUpdate;
            ExpectedResponse = eHlxCommands.UnitAcknowledge;
            Data = new byte[3];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = (byte)opt;
        }
    }
}
