using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Shared.ACEntities;
using System;
using System.Linq;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// GPRS Settings Download Message
    /// </summary>
    public sealed class GPRSSettingsDownloadMessage : BaseHlxMessage
    {
        /// <summary>
        /// Will send a message that sets the GPRS settings
        /// </summary>
        /// <param name="netid">NET ID</param>
        /// <param name="authcode">auth code of the panel</param>
        /// <param name="info">info that will be sent</param>
        public GPRSSettingsDownloadMessage(Int32 netid, Byte[] authcode, HlxGprsInfo info)
            : base(netid, authcode)
        {
            Command = eHlxCommands.GPRS_SETTINGS_DOWNLOAD;
            ExpectedResponse = eHlxCommands.ACK;
            Data = new Byte[0x3A];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            // APN, user name and password each take a 16-byte slot at 0x02, 0x12 and 0x22;
            // BlockCopy throws if a converted string is shorter than 16 bytes.
            Buffer.BlockCopy(Convert2ByteArray(info.tAPN), 0, Data, 0x02, 0x10);
            Buffer.BlockCopy(Convert2ByteArray(info.tUserName), 0, Data, 0x12, 0x10);
            Buffer.BlockCopy(Convert2ByteArray(info.tPassword), 0, Data, 0x22, 0x10);
            Buffer.BlockCopy(info.wIp.ToArray(), 0, Data, 0x32, 4);
            // The IP address takes four bytes at 0x32, and both ports follow big-endian, e.g. 8080
            // (0x1F90) becomes 0x1F, 0x90.
            Data[0x36] = (Byte)((info.iServerPort >> 8) & 0xFF);
            Data[0x37] = (Byte)(info.iServerPort & 0xFF);
            Data[0x38] = (Byte)((info.iListenPort >> 8) & 0xFF);
            Data[0x39] = (Byte)(info.iListenPort & 0xFF);
        }
    }
}
