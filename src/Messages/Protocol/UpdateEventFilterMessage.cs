/*
 * Builds a 148-byte event filter mask. It starts with every bit set and toggles one bit per filter
 * entry.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System.Linq;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateEventFilterMessage : BaseAcProtocolMessage
    {
        /// <summary>
        /// These are single-bit masks indexed by bit position 0 to 7.
        /// </summary>
        static readonly byte[] BIT_FILTERS = { 1, 2, 4, 8, 16, 32, 64, 128 };
        public UpdateEventFilterMessage(int id, int netid, int pnlid, PanelFilterInfo[] infos)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C54_AC_EVENT_FILTER_COMMAND;
            ExpectedResponse = AC215Commands.C80_AC_ACK_COMMAND;
            Priority = 0x82;
            Data = new byte[148];
            Infos = infos.Cast<BaseEntityInfo>().ToArray();

            for (int i = 0; i < Data.Length; i++)
            {
                Data[i] = 0xff;
            }

            foreach (var n in infos)
            {
                // Bits 0–7 address byte ByteFilter-1. Bits 8–11 address byte ByteFilter at bit
                // BitFilter-8, so ByteFilter 5 with BitFilter 10 toggles 0x04 in byte 5. Higher
                // bit numbers are skipped, and a repeated entry toggles its bit back.
                if (n.BitFilter < 8)
                {
                    Data[(n.ByteFilter - 1)] ^= BIT_FILTERS[(n.BitFilter & 7)];
                }
                else if (n.BitFilter < 12)
                {
                    Data[(n.ByteFilter)] ^= BIT_FILTERS[(n.BitFilter & 7)];
                }
            }
        }
    }
}
