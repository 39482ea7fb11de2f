/*
 * Splits a full set of input-group memberships into linked sub-messages of up to 36 groups each.
 * Entries are first bucketed by group number into a 144-slot table. Each 36-group slice, up to the
 * highest group present, becomes an UpdateInputsGroupsMessage whose range is the slice's first
 * group number.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using System.Linq;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class FullInputGroupMessage : LinkedMessage
    {
        private const int GROUPS_PER_MESSAGE = 36;

        public FullInputGroupMessage(int id, int netid, int pnlid, InOutPanelInfo[] outs)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C59_AC_IN_GROUP_COMMAND;
            ExpectedResponse = AC215Commands.C80_AC_ACK_COMMAND;
            Priority = 130;

            Infos = outs.Cast<BaseEntityInfo>().ToArray();
            var gr = outs.GroupBy(o => o.IdInOutGroup).ToArray();
            var rr = new InOutPanelInfo[144][]; //the index of group is zero-based!
            foreach (var g in gr)
            {
                rr[g.Key - 1] = g.ToArray();
            }

            // A highest group of 40 yields slices starting at groups 1 and 37, and no entries
            // yields none.
            for (int i = 0; i < gr.Select(g => g.Key).DefaultIfEmpty().Max(); i += GROUPS_PER_MESSAGE)
            {
                AddMessage(new UpdateInputsGroupsMessage(id, netid, pnlid, rr.Skip(i).Take(GROUPS_PER_MESSAGE).ToList<System.Collections.Generic.IEnumerable<InOutPanelInfo>>(), i + 1));
            }
        }
    }
}
