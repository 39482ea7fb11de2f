/*
 * Builds the HLX request that replaces a panel's authorization code. The payload is the current
 * code (AuthCode bytes 0 and 1) followed by the first two bytes of newauthcode, so both arrays
 * need at least two bytes; a UnitAcknowledge reply is expected.
 */
namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    public sealed class AuthorizationCodeDownloadMessage : BaseHlxMessage
    {
        public AuthorizationCodeDownloadMessage(int netid, byte[] authcode, byte[] newauthcode)
            : base(netid, authcode)
        {
            Command = eHlxCommands.AuthorizationCodeDownload;
            ExpectedResponse = eHlxCommands.UnitAcknowledge;
            Data = new byte[4];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = newauthcode[0];
            Data[3] = newauthcode[1];
        }
    }
}
