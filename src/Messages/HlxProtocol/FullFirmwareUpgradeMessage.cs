/*
 * Prepares a firmware upgrade as a queue: a start message carrying the block size, block count and
 * a 16-bit checksum of the whole image, one numbered block message per blocklen bytes, an end
 * message, and finally a panel information request. Block messages are kept in their own list so
 * one block can be re-queued by index.
 */
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    internal sealed class FullFirmwareUpgradeMessage:HlxLinkedMessage
    {
        private readonly List<BaseHlxMessage> lstFirmwareMessages;
        private int totalMessageCount;

        public int TotalMessageCount
        {
            get { return totalMessageCount; }
            private set { totalMessageCount = value; }
        }

        public FullFirmwareUpgradeMessage(int netid, byte[] authcode,  byte[] firmware, byte blocklen) : base(netid, authcode)
        {
            Command = eHlxCommands.FirmwareUpgrade_D;
            Data = new byte[0];
            AddMessage(new StartFirmwareUpgradeMessage(netid,authcode,blocklen,(firmware.Length + blocklen - 1)/blocklen,GetDataCRC(firmware)));
            lstFirmwareMessages = new List<BaseHlxMessage>();
            for (int i = 0, j = 1; i < firmware.Length; i += blocklen, j++)
            {
                var tmp = new DownloadBlockFirmwareMessage(netid, authcode,
                    new HlxDownloadBlockInfo {iBlockNumber = j, fwdata = firmware.Skip(i).Take(blocklen).ToArray()});
                AddMessage(tmp);
                lstFirmwareMessages.Add(tmp);
            }
            AddMessage(new EndFirmwareUpdateMessage(netid,authcode));
            AddMessage(new PanelInformationRequestMessage(netid,authcode));
            // Recorded once, so it stays at block count plus three even as messages are popped or
            // repeated; 1000 bytes in 128-byte blocks gives 11.
            TotalMessageCount = lstLinkedMessages.Count;
        }


        static ushort GetDataCRC(IEnumerable<byte> firmware)
        {
            ushort crc = 0;
            int[] wCRCTable = {0, 1, 1, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 1, 1, 0};
            ushort m;
            foreach (var item in firmware)
            {
                // Each byte is combined with the low byte of crc, crc is shifted down 8 bits,
                // 0xC001 is folded in when the table entries for the byte's two nibbles differ,
                // and the byte is folded in shifted left by 6 and by 7; empty input returns 0.
                m = (ushort) (((item ^ crc)) & 0xff);
                crc >>= 8;
                if ((wCRCTable[m & 0x0f] ^ wCRCTable[m >> 4]) > 0)
                {
                    crc ^= 0xC001;
                }
                m <<= 6;
                crc ^= m;
                m <<= 1;
                crc ^= m;
            }
            return crc;
        }

        public void ReturnMessage(BaseHlxMessage msg)
        {
            lstLinkedMessages.Insert(0,msg);
        }

        public void RepeatMessage(int num)
        {
            
            if (num >= 0 && num < lstFirmwareMessages.Count){lstLinkedMessages.Insert(0,lstFirmwareMessages[num]);}
        }
    }
}
