/*
 * Builds the HLX request that ends a file download; it carries only the two authorization-code
 * bytes and expects UnitAcknowledge.
 */
namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    internal sealed class EndDownloadFileMessage : BaseHlxMessage
    {
        internal EndDownloadFileMessage(int netid, byte[] authcode)
            : base(netid, authcode)
        {
            Command = eHlxCommands.EndDownloadAxTraxip;
            ExpectedResponse = eHlxCommands.UnitAcknowledge;
            Data = new byte[2];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
        }
    }
}
