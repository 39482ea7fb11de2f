/*
 * Builds a global anti-passback update with a two-byte record for each of up to eight readers.
 * Extra entries are ignored and missing readers stay zero.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System.Linq;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateGlobalAntipassbackMessage : BaseAcProtocolMessage
    {
        public UpdateGlobalAntipassbackMessage(int id, int netid, int pnlid, GlobalAntipReaderInfo[] infos)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C84_AC_UPDATE_GLOBAL_ANTIPASSBACK;
            ExpectedResponse = AC215Commands.C80_AC_ACK_COMMAND;
            Priority = 50;
            Infos = infos.Cast<BaseEntityInfo>().ToArray();

            Data = new byte[2 * 8];

            for (int i = 0; i < 8 && i < infos.Length; i++)
            {
                // The first byte is 0x02 for soft mode. The second holds the time zone id minus
                // one, or stays 0 when the id is not positive.
                Data[i << 1] = (byte)(infos[i].bSoft ? 0x02 : 0x00);
                if (infos[i].IdTimeZone > 0)
                {
                    Data[(i << 1) + 1] = (byte)(infos[i].IdTimeZone - 1);
                }
            }
        }
    }
}
