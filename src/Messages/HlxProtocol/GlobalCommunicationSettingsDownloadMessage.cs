/*
 * Packs an AbstractHlxCommunicationInfo into the 31-byte payload of a
 * GLOBAL_COMMUNICATION_SETTINGS_DOWNLOAD command that expects an ACK. The first two bytes repeat
 * the first two auth code bytes. The rest are fixed offsets filled from the private, pager and
 * central station reporting settings and from general dialing options. Runtime type checks against
 * the two HlxCommunicationInfo generic variants decide where the miscellaneous fields come from
 * and whether the per-partition bit can be set.
 */
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Shared.ACEntities;
using System;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Global Communication Settings Download Message
    /// </summary>
    public sealed class GlobalCommunicationSettingsDownloadMessage : BaseHlxMessage
    {
        /// <summary>
        /// Will send a message that sets the communication settings
        /// </summary>
        /// <param name="netid">NET ID</param>
        /// <param name="authcode">auth code of the panel</param>
        /// <param name="info">info that will be sent</param>
        public GlobalCommunicationSettingsDownloadMessage(Int32 netid, Byte[] authcode, AbstractHlxCommunicationInfo info)
            : base(netid, authcode)
        {
            Command = eHlxCommands.GLOBAL_COMMUNICATION_SETTINGS_DOWNLOAD;
            ExpectedResponse = eHlxCommands.ACK;
            // Offsets 0x0C, 0x12, 0x1A, 0x1B and 0x1E are never assigned below, so they keep the
            // zero of the fresh array.
            Data = new Byte[0x1F];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            // Private Reporting
            Data[0x02] = (Byte)((Byte)info.PrivateReporting.eAlarms + ((Byte)info.PrivateReporting.eTroubles << 2) + ((Byte)info.PrivateReporting.eAlerts << 4) + ((Byte)info.PrivateReporting.eBypass << 6));
            // Each reporting byte pair gives every event class a two-bit slot: alarms, troubles,
            // alerts and bypass at bits 0, 2, 4 and 6, then arm/disarm and restore at bits 0 and
            // 2. For example, alarms 1, troubles 2, alerts 0 and bypass 3 give 1 + 8 + 0 + 192 =
            // 0xC9.
            Data[0x03] = (Byte)((Byte)info.PrivateReporting.eArmDisarm + ((Byte)info.PrivateReporting.eRestore << 2));
            // Pager Reporting
            Data[0x04] = (Byte)((Byte)info.PagerReporting.eAlarms + ((Byte)info.PagerReporting.eTroubles << 2) + ((Byte)info.PagerReporting.eAlerts << 4) + ((Byte)info.PagerReporting.eBypass << 6));
            Data[0x05] = (Byte)((Byte)info.PagerReporting.eArmDisarm + ((Byte)info.PagerReporting.eRestore << 2));
            // Central Station Primary                   
            Data[0x06] = (Byte)(((info.CentralStation.CSPrimary.bAlarms) ? 0x01 : 0) + ((info.CentralStation.CSPrimary.bTroubles) ? 0x04 : 0)
                + ((info.CentralStation.CSPrimary.bAlerts) ? 0x10 : 0) + ((info.CentralStation.CSPrimary.bBypass) ? 0x40 : 0));
            // Central station flags are on/off, so each true flag sets the low bit of the same
            // two-bit slot: 0x01, 0x04, 0x10 or 0x40.
            Data[0x07] = (Byte)(((info.CentralStation.CSPrimary.bArmDisarm) ? 0x01 : 0) + ((info.CentralStation.CSPrimary.bRestore) ? 0x04 : 0));
            // Central Station Secondary 
            Data[0x08] = (Byte)(((info.CentralStation.CSSecondary.bAlarms) ? 0x01 : 0) + ((info.CentralStation.CSSecondary.bTroubles) ? 0x04 : 0)
                + ((info.CentralStation.CSSecondary.bAlerts) ? 0x10 : 0) + ((info.CentralStation.CSSecondary.bBypass) ? 0x40 : 0));
            Data[0x09] = (Byte)(((info.CentralStation.CSSecondary.bArmDisarm) ? 0x01 : 0) + ((info.CentralStation.CSSecondary.bRestore) ? 0x04 : 0));
            // Attempts                  
            Data[0x0A] = info.PrivateReporting.wDailingAttempts;
            Data[0x0B] = info.CentralStation.wDialingAttempts;
            // Miscellaneous  
            Data[0x0D] = (Byte)info.eVoiceTimeout;
            Data[0x0E] = (Byte)((info.bTwoWayVoice) ? 0x01 : 0);
            // For any info that is neither variant, ring count, fax defeat and country (0x0F,
            // 0x16, 0x1C) stay zero.
            if (info is HlxCommunicationInfo<HlxMiscellaneousInfo>)
            {
                Data[0x0F] = ((HlxCommunicationInfo<HlxMiscellaneousInfo>)info).Miscellaneous.wNumberOfRings;
                Data[0x16] = (Byte)((((HlxCommunicationInfo<HlxMiscellaneousInfo>)info).Miscellaneous.bFaxDefeat) ? 0x01 : 0);
                Data[0x1C] = (Byte)((((HlxCommunicationInfo<HlxMiscellaneousInfo>)info).Miscellaneous.eCountryRegion));
            }
            else if (info is HlxCommunicationInfo<HlxMiscellaneous40Info>)
            {
                Data[0x0F] = ((HlxCommunicationInfo<HlxMiscellaneous40Info>)info).Miscellaneous.wNumberOfRings;
                Data[0x16] = (Byte)((((HlxCommunicationInfo<HlxMiscellaneous40Info>)info).Miscellaneous.bFaxDefeat) ? 0x01 : 0);
                Data[0x1C] = (Byte)((((HlxCommunicationInfo<HlxMiscellaneous40Info>)info).Miscellaneous.eCountryRegion));
            }
            Data[0x10] = (Byte)info.eDialingMethod;
            Data[0x11] = (Byte)(info.CentralStation.eCSConnection);
            Data[0x13] = (Byte)(info.CentralStation.eProtocol);
            // The per-partition bit is set only for the HlxMiscellaneous40Info variant whose
            // two-way mode is eMode1.
            Boolean isPerPartition = (info is HlxCommunicationInfo<HlxMiscellaneous40Info>)
                && ((HlxCommunicationInfo<HlxMiscellaneous40Info>)info).Miscellaneous.eTwoWayMode == eTwoWayMode.eMode1;
            // Bit 0 is per-partition, bit 1 is primary call-wait cancel and bit 2 is secondary;
            // all three true give 0x07.
            Data[0x14] = (Byte)((isPerPartition ? 0x01 : 0) + ((info.CentralStation.CSPrimary.bBitmapCallWaitCancel) ? 0x02 : 0) + ((info.CentralStation.CSSecondary.bBitmapCallWaitCancel) ? 0x04 : 0));
            Data[0x15] = info.CentralStation.wACFailMinutes;
            Data[0x17] = info.CentralStation.wDaysLineTest;
            // Minutes come before hours, so 13:45 is sent as 0x2D at 0x18 and 0x0D at 0x19.
            Data[0x18] = (Byte)info.CentralStation.dtLineTest.Minutes;
            Data[0x19] = (Byte)info.CentralStation.dtLineTest.Hours;
            // Each link type takes one bit (private at bit 0, primary at bit 1, secondary at bit
            // 2), so values 1, 0, 1 give 0x05.
            Data[0x1D] = (Byte)((Byte)info.PrivateReporting.eLinkType + ((Byte)info.CentralStation.CSPrimary.eLinkType << 1) + ((Byte)info.CentralStation.CSSecondary.eLinkType << 2));
        }
    }
}
