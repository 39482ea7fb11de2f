/*
 * Builds the update-links command as a 72-byte payload: bytes 0 and 1 hold the source and group
 * id, and each enabled link fills an 8-byte slot chosen by its priority. Disabled links get no
 * slot but still appear in Infos, and the whole payload is built in the constructor.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateLinksConfigurationsMessage : BaseAc825ProtocolMessage
    {
        public UpdateLinksConfigurationsMessage(int id, int netid, int pnlid, LinksPanelInfo[] infos, byte source, byte grpid)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.UPDATELINKS;
            Data = new byte[72];
            ExpectedResponse = AC215Commands._RESPONSE;
            Priority = 130;
            Infos = infos.Cast<BaseEntityInfo>().ToArray();
            Data[0] = source;
            Data[1] = grpid;
            foreach (var info in infos.Where(t => t.bEnabled))
            {
                // Priority selects the slot, so priority 3 gives offset 24 and the link fills
                // bytes 24 to 31.
                int iLinkOffset = info.iPriority << 3;
                Data[iLinkOffset + 0] = (byte)info.eEvent;
                // Global outputs leave the destination type, destination and operation bytes at
                // zero, except when the operation is global antipassback.
                if (!info.bGlobalOutput || info.eOperation == eOperationLink.eInputGlobalAntipassback)
                {
                    Data[iLinkOffset + 1] = (byte)info.eDestinationType;
                    Data[iLinkOffset + 2] = info.wDestination;
                    Data[iLinkOffset + 3] = (byte)info.eOperation;
                }
                // Time zone ids are 1-based and are sent 0-based, so id 1 becomes 0.
                Data[iLinkOffset + 4] = (byte)(info.IdTimeZone - 1);
                Data[iLinkOffset + 5] = (byte)(info.bAlarm ? 1 : 0);
                // Two different enum types are compared through their integer values; a PTZ preset
                // puts its position in byte 7 instead of a time.
                if ((int)info.eDestinationType == (int)eDestinationPtzType.ePTZPreset)
                {
                    Data[iLinkOffset + 7] = info.wPTZPresetPozition;
                }
                else if (info.wDestination > 0)
                {
                    Data[iLinkOffset + 6] = (byte)info.dtTime.Minute;
                    Data[iLinkOffset + 7] = (byte)info.dtTime.Second;
                }
            }
        }
    }
}
