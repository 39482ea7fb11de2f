/*
 * Builds a full-upload request whose five-byte payload packs a date into its first two bytes. For
 * example, 15 March 2025 (year offset 25) gives 0x6F, 0x19.
 */
using System;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class FullUploadMessage : BaseAc825ProtocolMessage
    {

        public FullUploadMessage(int id, int netid, DateTime dt)
            : base(id, netid)
        {
            Command = AC215Commands.C825_FULL_UPLOAD;
            ExpectedResponse = AC215Commands.C825_FULL_UPLOAD_RESPONSE;
            Priority = 130;
            Data = new byte[5];

            // The day goes in the low five bits, and year-offset bits 3–5 go in the top three
            // bits.
            Data[0] = (byte)(((dt.Year - 2000 & 0x38) << 2) + dt.Day);
            Data[1] = (byte)((dt.Year - 2000 & 0x7) + (dt.Month << 3));
        }
    }
}
