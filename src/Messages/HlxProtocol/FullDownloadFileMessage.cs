/*
 * Splits a file into blocks and queues a start message, one numbered block message per block, and
 * an end message. Block messages are also kept in a separate list so a single block can be queued
 * again on request.
 */
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    internal sealed class FullDownloadFileMessage:HlxLinkedMessage
    {
        private readonly List<BaseHlxMessage> lstFirmwareMessages;

        public FullDownloadFileMessage(int netid, byte[] authcode, byte[] file, byte blocklen, byte filenum)
            : base(netid, authcode)
        {
            Command = eHlxCommands.DownloadFile_D;
            Data = new byte[0];
            // The block count rounds up: a 1000-byte file with blocklen 128 gives (1000 + 127) /
            // 128 = 8 blocks, the last holding 104 bytes; a blocklen of 0 divides by zero.
            AddMessage(new StartDownloadFileMessage(netid, authcode, blocklen, (file.Length + blocklen - 1) / blocklen, filenum));
            lstFirmwareMessages = new List<BaseHlxMessage>();
            for (int i = 0, j = 1; i < file.Length; i += blocklen, j++)
            {
                var tmp = new DownloadBlockFileMessage(netid, authcode,
                    new HlxDownloadBlockInfo { iBlockNumber = j, fwdata = file.Skip(i).Take(blocklen).ToArray() });
                AddMessage(tmp);
                lstFirmwareMessages.Add(tmp);
            }
            AddMessage(new EndDownloadFileMessage(netid, authcode));
        }

        public void ReturnMessage(BaseHlxMessage msg)
        {
            lstLinkedMessages.Insert(0, msg);
        }

        public void RepeatMessage(int num)
        {
            // num is a zero-based index into the kept blocks, so num 0 re-sends block number 1;
            // out-of-range values are ignored.
            if (num >= 0 && num < lstFirmwareMessages.Count) { lstLinkedMessages.Insert(0, lstFirmwareMessages[num]); }
        }


    }
}
