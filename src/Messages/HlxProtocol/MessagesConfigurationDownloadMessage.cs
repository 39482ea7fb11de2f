using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Shared.ACEntities;
using System;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// All Messages Configuration Download Message
    /// </summary>
    public sealed class MessagesConfigurationDownloadMessage : BaseHlxMessage
    {
        /// <summary>
        /// Will send a message that sets the all messages configurations
        /// </summary>
        /// <param name="netid">NET ID</param>
        /// <param name="authcode">auth code of the panel</param>
        /// <param name="info">info that will be sent</param>
        public MessagesConfigurationDownloadMessage(Int32 netid, Byte[] authcode, HlxMessageInfo info)
            : base(netid, authcode)
        {
            Command = eHlxCommands.ALL_MESSAGES_CONFIGURATION_DOWNLOAD;
            ExpectedResponse = eHlxCommands.ACK;
            Data = new Byte[99];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = (Byte)(((info.bPanelKeypadMute) ? 0x01 : 0x00) + ((info.bVoiceMute) ? 0x02 : 0x00));
            // The house name is upper-cased and padded to 16 characters, filling bytes 3 to 18;
            // only the first 16 bytes are copied.
            Buffer.BlockCopy(Convert2ByteArray(info.HouseName.ToUpper().PadRight(16, ' ')), 0, Data, 3, 0x10);

            for (Int32 i = 0; i < info.CustomDescription.Length; i++)
            {
                // Descriptions follow in 16-byte slots from offset 19. The 99-byte body holds
                // exactly five (19 + 5 × 16 = 99), so a sixth would make BlockCopy throw.
                Buffer.BlockCopy(Convert2ByteArray(info.CustomDescription[i].PadRight(16, ' ')), 0, Data, 19 + (i * 0x10), 0x10);
            }
        }
    }
}
