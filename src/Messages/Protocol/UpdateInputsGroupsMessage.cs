/*
 * Builds one input-group block as a 130-byte payload. Each group, numbered from range, owns two
 * bytes of input bits. Byte 129 is set to 2 when range is 64 and to 1 otherwise.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System.Linq;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateInputsGroupsMessage : BaseAcProtocolMessage
    {
        public UpdateInputsGroupsMessage(int id, int netid, int pnlid, InOutPanelInfo[] grp, int range)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C59_AC_IN_GROUP_COMMAND;
            ExpectedResponse = AC215Commands.C80_AC_ACK_COMMAND;
            Priority = 130;
            Infos = grp.Cast<BaseEntityInfo>().ToArray();

            Data = new byte[130];
            foreach (var g in grp)
            {
                // With range 1, group 3 gives n = 4, so inputs 1–8 set bits of byte 3 and inputs
                // 9–16 set bits of byte 2.
                int n = (g.IdInOutGroup - range) << 1;
                if (g.IdInOut > 0 && g.IdInOut <= 8)
                {
                    Data[n - 1] += (byte)(1 << (g.IdInOut - 1));
                }
                else if (g.IdInOut > 8)
                {
                    Data[n - 2] += (byte)(1 << (g.IdInOut - 9));
                }
            }
            Data[129] = (byte)(range == 64 ? 2 : 1);
        }
    }
}
