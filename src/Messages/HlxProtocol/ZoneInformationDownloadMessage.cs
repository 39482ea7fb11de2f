using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Zone Information Download Message
    /// </summary>
    public sealed class ZoneInformationDownloadMessage : BaseHlxMessage
    {
        /// <summary>
        /// Will send a message that sets the zones descriptions for 20 zones
        /// </summary>
        /// <param name="netid">NET ID</param>
        /// <param name="authcode">auth code of the panel</param>
        /// <param name="infos">array of info that will be sent</param>
        public ZoneInformationDownloadMessage(Int32 netid, Byte[] authcode, HlxZone20Info[] infos)
            : base(netid, authcode)
        {
            Command = eHlxCommands.ZONE_INFORMATION_DOWNLOAD;
            ExpectedResponse = eHlxCommands.ACK;
            Data = new Byte[0xCA];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];

            // Each 20-zone entry takes three bytes from 0x02: chime in bits 6-7, activity at 0x20,
            // zone type in bits 0-4. The rest of the 202-byte body stays zero.
            for (Int32 i = 0, j = 0; i < infos.Length; i++, j += 3)
            {
                Data[0x02 + j] = (Byte)((((Byte)infos[i].eChimeType & 0x03) << 6) + ((infos[i].bActivity) ? 0x20 : 0) + ((Byte)infos[i].eZoneType & 0x1F));
                Byte currByte = 0;

                // Partition flags set bits from 0 upward, so only four partitions fit below the
                // common (0x10) and camera (0x20) flags.
                for (Int32 k = 0; k < infos[i].bPartition.Length; k++)
                {
                    if (infos[i].bPartition[k])
                    {
                        currByte += (Byte)(1 << k);
                    }
                }

                Data[0x03 + j] = (Byte)(currByte + (infos[i].bCamera ? 0x20 : 0) + (infos[i].bCommon ? 0x10 : 0));
                Data[0x04 + j] = (Byte)infos[i].eZoneDesc;
            }
        }

        /// <summary>
        /// Will send a message that sets the zones descriptions for 40 zones
        /// </summary>
        /// <param name="netid">NET ID</param>
        /// <param name="authcode">auth code of the panel</param>
        /// <param name="infos">array of info that will be sent</param>
        public ZoneInformationDownloadMessage(Int32 netid, Byte[] authcode, HlxZone40Info[] infos)
            : base(netid, authcode)
        {
            Command = eHlxCommands.ZONE_INFORMATION_DOWNLOAD;
            Data = new Byte[0xCA];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];

            // The 40-zone layout runs in columns: two bytes per zone from 0x02, then descriptions
            // at 0x52, cross zones at 0x7A and cross times at 0xA2. Each column is 40 bytes, and
            // 0xA2 + 40 = 0xCA fills the body exactly.
            for (Int32 i = 0; i < infos.Length; i++)
            {
                Data[0x02 + (i * 2)] = (Byte)(((Byte)infos[i].eChimeType << 5) + ((infos[i].bActivity) ? 0x10 : 0) + (Byte)infos[i].eZoneType);
                // Swinger trips take the low nibble, with the abort window flag added at 0x10.
                Data[0x02 + (i * 2) + 1] = (Byte)((infos[i].bAbortWindow) ? infos[i].wSwingerTrips + 0x10 : infos[i].wSwingerTrips);
                Data[0x52 + i] = (Byte)infos[i].eZoneDesc;
                Data[0x7A + i] = infos[i].wCrossZone;
                Data[0xA2 + i] = infos[i].wCrossTime;
            }
        }
    }
}
