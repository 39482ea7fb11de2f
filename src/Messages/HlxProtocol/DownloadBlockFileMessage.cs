/*
 * Builds one block of an HLX file download. The payload is a 2-byte big-endian block number
 * followed by the block's bytes, with no authorization code, and UnitAcknowledge is expected;
 * block 258, for example, starts 01 02.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    internal sealed class DownloadBlockFileMessage : BaseHlxMessage
    {
        internal DownloadBlockFileMessage(int netid, byte[] authcode, HlxDownloadBlockInfo info)
            : base(netid, authcode)
        {
            Command = eHlxCommands.DownloadBlockAxTraxip;
			ExpectedResponse = eHlxCommands.UnitAcknowledge;
            Data = new byte[info.fwdata.Length + 2];
            Data[0] = (byte)((info.iBlockNumber >> 8) & 0xff);
            Data[1] = (byte)((info.iBlockNumber) & 0xff);
            for (int i = 0; i < info.fwdata.Length; i++)
                Data[i + 2] = info.fwdata[i];
        }
    }
}
