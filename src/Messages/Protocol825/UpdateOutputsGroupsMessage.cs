/*
 * Encodes output groups as bitmasks in a 146-byte payload. Group i owns 4 bytes starting at i*4,
 * which gives 32 outputs per group, and the last byte carries the range value. Null groups are
 * skipped both in Infos and in the bitmap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateOutputsGroupsMessage : BaseAc825ProtocolMessage
    {
        public UpdateOutputsGroupsMessage(int id, int netid, int pnlid, IList<IEnumerable<InOutPanelInfo>> grps, int range)
            : base(id, netid, pnlid)
        {

            Command = AC215Commands.UPDATEOUTPUTGROUP;
            Data = new byte[18*8 + 2];
            ExpectedResponse = AC215Commands._RESPONSE;
            Priority = 130;
            Infos = grps.Where(g => g != null).SelectMany(g => g.ToArray()).Cast<BaseEntityInfo>().ToArray();
            for (int i = 0; i < grps.Count(); i++)
            {
                if (grps[i] == null)
                    continue;

                foreach (var output in grps[i])
                {
                    var bit = output.IdInOut - 1;
                    // Output ids are 1-based, so output 10 of group 2 gives bit 9, byte 8 + 1 = 9
                    // and mask 0x02.
                    var nByte = (i << 2) + (bit >> 3); //which part of the array
                    Data[nByte] += (byte)(1 << (bit & 0x07)); //the bit on that byte from the right.
                }
            }

            Data[Data.Length - 1] = (byte)range;
        }
    }
}
