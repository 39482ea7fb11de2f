/*
 * Groups the automation configuration into one linked download: the settings for PGM 0 and PGM 1,
 * then the key options, queued in that order and addressed with the panel's own ID and auth code
 * rather than the netid and authcode passed in.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    internal sealed class FullAutomationConfigurationDownloadMessage : HlxLinkedMessage
    {
        public FullAutomationConfigurationDownloadMessage(int netid, byte[] authcode, AbstractHlxPanelInfo pnl)
            : base(netid, authcode)
        {
            Command = eHlxCommands.AutoConfig_D;
            Data = new byte[0];
            AddMessage(new AutomationConfigurationDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(),pnl.autoSettingsInfo.PGM[0],0));
            AddMessage(new AutomationConfigurationDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), pnl.autoSettingsInfo.PGM[1],1));
            AddMessage(new AutomationKeyOptionDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(),pnl.autoSettingsInfo));
        }
    }
}
