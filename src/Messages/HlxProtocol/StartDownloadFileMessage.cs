using System;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Download File Initialization + checks if the file is already downloaded message
    /// </summary>
    internal sealed class StartDownloadFileMessage : BaseHlxMessage
    {
        /// <summary>
        /// .Will start the download firmware process
        /// </summary>
        /// <param name="netid">NET ID</param>
        /// <param name="authcode">auth code of the panel</param>
        /// <param name="blocklen">block length that will be used in the firmware transfer</param>
        /// <param name="lastblock">size of the last block</param>
        /// <param name="filenum">number of the downloaded file</param>
        internal StartDownloadFileMessage(Int32 netid, Byte[] authcode, Byte blocklen, Int32 lastblock, Byte filenum)
            : base(netid, authcode)
        {
            Command = eHlxCommands.T_FIRMWARE_DOWNLOAD_COMMAND;
            ExpectedResponse = eHlxCommands.ACK;
            Data = new Byte[0x06];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            // The block length must fit in one byte, so it cannot exceed 255.
            Data[0x02] = blocklen;
            // The last block size is sent big-endian in two bytes, so only its low 16 bits go out,
            // e.g. 300 (0x012C) becomes 0x01, 0x2C.
            Data[0x03] = (Byte)(lastblock >> 8);
            Data[0x04] = (Byte)(lastblock & 0xFF);
            Data[0x05] = filenum;
        }
    }
}
