/*
 * Builds the output-group update, in which each group's member outputs 1 to 8 are set as bits in
 * one byte of a 130-byte payload.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
	internal sealed class UpdateOutputsGroupsMessage : BaseAcProtocolMessage
	{
		#region Constructor(s)
		public UpdateOutputsGroupsMessage(int id, int netid, int pnlid, InOutPanelInfo[] grp, int range) : base(id, netid, pnlid)
		{
			Command = AC215Commands.UPDATE_OUTPUT_GROUP;
			ExpectedResponse = AC215Commands.GENERIC_RESPONSE_OK;
			Priority = 130;

			Infos = grp.Cast<BaseEntityInfo>().ToArray();
			Data = new byte[130];

			foreach (InOutPanelInfo info in grp)
			{
				// The byte index is twice the group's position relative to range, minus one. For
				// example, group 65 with range 64 lands in byte 1, and output 3 adds bit value 4
				// there. Outputs outside 1 to 8 are ignored.
				int offset = (info.IdInOutGroup - range) << 1;

				if ((info.IdInOut > 0) && (info.IdInOut <= 8))
					Data[offset - 1] += (byte)(1 << (info.IdInOut - 1));
			}

			Data[129] = (byte)(range == 64 ? 2 : 1);
		}
		#endregion
	}
}
