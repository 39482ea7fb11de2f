/*
 * Builds a custom reader-format download: a three-byte header followed by ten-byte rule records.
 * The 63-byte payload has room for six rules.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateCustomReaderSettingsMessage : BaseAcProtocolMessage
    {
        public UpdateCustomReaderSettingsMessage(int id, int netid, int pnlid, int rdrnum, int bitnum, eAuxTypeReaderFormat format, ReaderRuleDataInfo[] rules, bool primary)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C91_AC_DOWNLOAD_CUSTOM_FORMAT;
            ExpectedResponse = AC215Commands.C80_AC_ACK_COMMAND;
            Priority = 139;
            Data = new byte[63];
            // The low three bits carry the reader number, and 0x10 is added for a non-primary
            // reader, so a secondary reader 2 gives 0x12.
            Data[0] = (byte)((rdrnum & 7) + (primary ? 0 : 0x10));
            Data[1] = (byte)bitnum;
            Data[2] = (byte)rules.Length;

            for (int i = 0, j = 0; i < rules.Length; i++, j += 10)
            {
                Data[3 + j] = (byte)rules[i].eRuleType;
                Data[3 + j + 1] = (byte)format;
                // Rule bytes fill the record from its offset 2 onward, so eight bytes fill the
                // record exactly.
                for (int k = 0; k < rules[i].wByte.Length; k++)
                {
                    Data[3 + j + 2 + k] = rules[i].wByte[k];
                }
            }
        }
    }
}
