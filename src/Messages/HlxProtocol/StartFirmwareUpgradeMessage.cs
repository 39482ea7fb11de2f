using System;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Will start the firmware upgrade process
    /// </summary>
    public sealed class StartFirmwareUpgradeMessage : BaseHlxMessage
    {
        /// <summary>
        /// .Will start the download firmware process
        /// </summary>
        /// <param name="netid">NET ID</param>
        /// <param name="authcode">auth code of the panel</param>
        /// <param name="blocklen">block length that will be used in the firmware transfer</param>
        /// <param name="lastblock">size of the last block</param>
        /// <param name="crc">crc sum of the file</param>
        public StartFirmwareUpgradeMessage(Int32 netid, Byte[] authcode, Byte blocklen, Int32 lastblock, UInt16 crc)
            : base(netid, authcode)
        {
            Command = eHlxCommands.T_FIRMWARE_UPGRADE_COMMAND;
            ExpectedResponse = eHlxCommands.T_START_FIRMWARE_UPGRADE_ACK;
            Data = new Byte[0x07];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[0x02] = blocklen;
            // As in the file download start, only the low 16 bits of the last block size are sent.
            // The CRC follows big-endian, e.g. 0xBEEF becomes 0xBE, 0xEF.
            Data[0x03] = (Byte)(lastblock >> 8);
            Data[0x04] = (Byte)(lastblock & 0xFF);
            Data[0x05] = (Byte)(crc >> 8);
            Data[0x06] = (Byte)(crc & 0xFF);
        }
    }
}
