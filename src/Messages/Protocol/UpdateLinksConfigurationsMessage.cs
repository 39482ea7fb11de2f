/*
 * Builds the panel message that rewrites the linked-event table from an array of link records. The
 * source and group bytes go first. Each enabled link is then packed into a fixed-size slot whose
 * position comes from its priority. Disabled links are left out of the buffer but still appear in
 * Infos.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
	#region Link Configurations

	internal sealed class UpdateLinksConfigurationsMessage : BaseAcProtocolMessage
	{
		#region Constructor(s)
		public UpdateLinksConfigurationsMessage(int id, int netid, int pnlid, LinksPanelInfo[] infos, byte source, byte grpid) : base(id, netid, pnlid)
		{
			Command = AC215Commands.UPDATE_LINKED_EVENTS;
			ExpectedResponse = AC215Commands.SET_LINKED_EVENTS;
			Priority = (byte)((byte)Priorities.GET_REQUEST | (byte)Priorities.REQUEST);

			Infos = infos.Cast<BaseEntityInfo>().ToArray();
			Data = new byte[LinkedEventsAddresses.LINKS_BUFFER_LENGTH];
			Data[0] = source;
			Data[1] = grpid;

			// The slot for each link starts at its priority shifted left by LINK_EVENT_LENGTH_POW,
			// so two enabled links with the same priority write into the same bytes and the later
			// one wins.
			foreach (LinksPanelInfo info in infos.Where(t => t.bEnabled))
			{
				int offset = info.iPriority << LinksPanelAddresses.LINK_EVENT_LENGTH_POW;

				Data[offset] = (byte)info.eEvent;

				// Destination type, destination and operation are written only for non-global
				// outputs or for the latch operation; otherwise those three bytes stay zero.
				if ((!info.bGlobalOutput) || (info.eOperation == eOperationLink.LATCH_OUTPUT_CITIZEN_INTRUSION))
				{
					Data[offset + 1] = (byte)info.eDestinationType;
					Data[offset + 2] = info.wDestination;
					Data[offset + 3] = (byte)info.eOperation;
				}

				Data[offset + 4] = (byte)(info.IdTimeZone - 1);
				Data[offset + 5] = (byte)(info.bAlarm ? 1 : 0);

				// Byte 7 is shared. For cameras it holds the PTZ preset. For other links with a
				// nonzero destination, bytes 6 and 7 hold the minute and second of dtTime.
				if (info.eDestinationType == eLinksDestinationType.CAMERA)
					Data[offset + 7] = info.wPTZPresetPozition;

				else if (info.wDestination > 0)
				{
					Data[offset + 6] = (byte)info.dtTime.Minute;
					Data[offset + 7] = (byte)info.dtTime.Second;
				}
			}
		}
		#endregion
	}

	#endregion
}
