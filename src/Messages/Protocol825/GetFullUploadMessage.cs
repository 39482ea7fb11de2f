/*
 * Builds a request for full-upload data at an index, sent as three little-endian bytes. An index
 * of -1 is sent as three 0xFF bytes.
 */
namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    public sealed class GetFullUploadMessage : BaseAc825ProtocolMessage
    {
        public GetFullUploadMessage(int id, int netid, int indx)
            : base(id, netid)
        {
            Command = AC215Commands.C825_GET_FULL_UPLOAD;
            ExpectedResponse = AC215Commands.C80_AC_ACK_COMMAND;
            Priority = 130;
            if (indx == -1)
            {
                Data = new byte[3] { 0xff, 0xff, 0xff };
            }
            else
            {
                Data = new byte[3];
                for (int i = 0; i < Data.Length; i++)
                {
                    // Byte i takes bits 8i to 8i+7, so 0x012345 becomes 0x45, 0x23, 0x01, and
                    // higher bits are dropped.
                    Data[i] = (byte)(indx >> (i << 3) & 0xff);
                }
            }
        }
    }
}
