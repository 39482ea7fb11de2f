/*
 * Builds the HLX request that writes the configuration of one automation output. The 60-byte
 * payload starts with the two authorization-code bytes, then the output number and its settings,
 * and a UnitAcknowledge reply is expected.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    public sealed class AutomationConfigurationDownloadMessage : BaseHlxMessage
    {
        public AutomationConfigurationDownloadMessage(int netid, byte[] authcode, HlxPGMInfo info, int pgmid)
            : base(netid, authcode)
        {
            Command = eHlxCommands.AutomationConfigurationDownload;
            ExpectedResponse = eHlxCommands.UnitAcknowledge;
            Data = new byte[60];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = (byte)pgmid;
            Data[3] = (byte)info.iPulseTime;
            Data[4] = (byte)info.eArmAway;
            Data[5] = (byte)info.eArmHome;
            Data[6] = (byte)info.eDisarm;
            Data[7] = (byte)(info.bAlarm ? 1 : 0);
            Data[8] = (byte)info.ePanic;
            Data[9] = (byte)info.eTrouble;
            Data[10] = (byte)(info.bAcLoss ? 1 : 0);
            Data[11] = info.wExitEntryAnnunciation;
            // Remote-control values occupy offsets 12 to 19 and zone values offsets 20 to 59, so
            // the layout holds 8 and 40 entries; bytes past an array's length stay 0.
            for (int i = 0; i < info.eRemoteControl.Length; i++)
                Data[12 + i] = (byte)info.eRemoteControl[i];
            for (int i = 0; i < info.eZone.Length; i++)
                Data[20 + i] = (byte)info.eZone[i];
        }
    }
}
