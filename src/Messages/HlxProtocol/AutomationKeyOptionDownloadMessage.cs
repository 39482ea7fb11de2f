/*
 * Builds the HLX request that sets the automation key option: the two authorization-code bytes,
 * then 1 if bPanelKeypadPGM is set or 0 if not. It is answered by UnitAcknowledge.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    public sealed class AutomationKeyOptionDownloadMessage : BaseHlxMessage
    {
        public AutomationKeyOptionDownloadMessage(int netid, byte[] authcode, HlxAutomationSettingsInfo info)
            : base(netid, authcode)
        {
            Command = eHlxCommands.AutomationKeyOptionDownload;
            ExpectedResponse = eHlxCommands.UnitAcknowledge;
            Data = new byte[3];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = (byte)(info.bPanelKeypadPGM ? 1 : 0);
        }
    }
}
