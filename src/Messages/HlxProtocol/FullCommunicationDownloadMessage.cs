/*
 * Queues three communication downloads for a panel in a fixed order: numbers and codes, GPRS
 * settings, then global communication settings, each built from the panel's commInfo with its own
 * ID and auth code.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    internal sealed class FullCommunicationDownloadMessage : HlxLinkedMessage
    {
        public FullCommunicationDownloadMessage(int netid, byte[] authcode, AbstractHlxPanelInfo pnl)
            : base(netid, authcode)
        {
            Command = eHlxCommands.Communication_D;
            Data = new byte[0];
            // HLX40 panels take the first branch; every other panel is cast to HLX20PanelInfo, so
            // a panel of neither type throws an InvalidCastException here.
            if (pnl is HLX40PanelInfo)
            {
                AddMessage(new CommunicationNumbersAndCodesDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX40PanelInfo)pnl).commInfo));
                AddMessage(new GPRSSettingsDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX40PanelInfo)pnl).commInfo.GPRSSettings));
                AddMessage(new GlobalCommunicationSettingsDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX40PanelInfo)pnl).commInfo));
            }
            else
            {
                AddMessage(new CommunicationNumbersAndCodesDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX20PanelInfo)pnl).commInfo));
                AddMessage(new GPRSSettingsDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX20PanelInfo)pnl).commInfo.GPRSSettings));
                AddMessage(new GlobalCommunicationSettingsDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX20PanelInfo)pnl).commInfo));
            }
        }
    }
}
