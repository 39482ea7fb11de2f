/*
 * Builds the SECURITY_INFO_DOWNLOAD payload from security settings, with one constructor per info
 * layout. The 20-zone form fills 57 bytes with four entry delay bytes, a binary 16-bit duress code
 * and auto-arming records from 0x15. The 40-zone form fills 56 bytes with recent-close and swinger
 * bytes, one entry delay, a four-digit duress code packed as nibbles and auto-arming records from
 * 0x14. Both start with the first two auth code bytes, end with a language byte and share the
 * siren, bypass and extended-option bit packing.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Security Info Download Message
    /// </summary>
    public sealed class SecurityInfoDownloadMessage : BaseHlxMessage
    {
        /// <summary>
        /// Will send a security settings message only for 20 zone to the panel
        /// </summary>
        /// <param name="netid">NET ID</param>
        /// <param name="authcode">auth code of the panel</param>
        /// <param name="info">info that will be sent</param>
        public SecurityInfoDownloadMessage(Int32 netid, Byte[] authcode, HlxSecurityInfo<HlxDelays20Info, HlxGeneralSecurity20Info> info)
            : base(netid, authcode)
        {
            Command = eHlxCommands.SECURITY_INFO_DOWNLOAD;
            ExpectedResponse = eHlxCommands.ACK;
            // 0x39 is 57 bytes, covering offsets 0x00 to 0x38, with the language byte last.
            Data = new Byte[0x00000039];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            // Bits 0-1 hold the panic button, bit 2 siren mode, bit 3 siren relay, 0x10 internal
            // siren, 0x20 wire sounder, 0x40 quick arm and bit 7 backlight. For example, panic 2,
            // mode 1, relay 0, internal siren and quick arm set, and backlight 1 give 2 + 4 + 0x10
            // + 0x40 + 0x80 = 0xD6.
            Data[0x02] = (Byte)((Byte)info.GeneralSecurity.ePanicButton + ((Byte)info.sirens.eSirenMode << 2) + ((Byte)info.sirens.eSirenRelay << 3) //
                + ((info.sirens.bInternalSiren) ? 0x10 : 0) + ((info.GeneralSecurity.bWireSounder) ? 0x20 : 0) + ((info.GeneralSecurity.bQuickArm) ? 0x40 : 0)
                + ((Byte)info.GeneralSecurity.eBacklightTime << 7));
            // The bypass option takes the low two bits, with wired siren, hide display, key beeps
            // and instant arm at 0x04 to 0x20.
            Data[0x03] = (Byte)((Byte)info.GeneralSecurity.eBypassOption + ((info.sirens.bWiredSiren) ? 0x04 : 0) + ((info.GeneralSecurity.bHideDisplay) ? 0x08 : 0) //
                + ((info.GeneralSecurity.bKeyBeeps) ? 0x10 : 0) + ((info.GeneralSecurity.bInstantArm) ? 0x20 : 0));
            // The partition number goes in the high nibble, so trouble beeps 1, medical alert on
            // and partition 3 give 1 + 0x04 + 0x30 = 0x35.
            Data[0x04] = (Byte)((Int32)info.GeneralSecurity.eTroubleBeeps + ((info.GeneralSecurity.bMedicalAlert) ? 0x04 : 0) //
                + ((info.GeneralSecurity.bFireAlert) ? 0x08 : 0) + (Byte)(info.GeneralSecurity.iPartitionNumber << 4));
            // Eight extended-option flags, one per bit, from low battery at bit 0 to access memory
            // at bit 7; the nesting only groups the additions.
            Data[0x05] = (Byte)((info.ExtendedOption.bLowBattery ? 0x01 : 0) + ((info.ExtendedOption.bPowerFail ? 0x02 : 0) + ((info.ExtendedOption.bTamper ? 0x04 : 0)
                + ((info.ExtendedOption.bSupervision ? 0x08 : 0) + ((info.ExtendedOption.bDialerFail ? 0x10 : 0) + ((info.ExtendedOption.bLineFail ? 0x20 : 0)
                + ((info.ExtendedOption.bPanic ? 0x40 : 0) + ((info.ExtendedOption.bAccessMemory ? 0x80 : 0)))))))));
            Data[0x06] = (Byte)((info.ExtendedOption.bAccessSystemStatus ? 0x01 : 0x00) + ((info.ExtendedOption.bAccessArmInstant ? 0x02 : 0x00)
                + ((info.ExtendedOption.bStandardCEN) ? 0x80 : 0x00)));
            Data[0x07] = (Byte)(((info.GeneralSecurity.bAbortAnnunciation) ? 0x01 : 0) + ((info.GeneralSecurity.bCancelAnnunciation) ? 0x02 : 0) //
                + ((info.GeneralSecurity.bFireVerification) ? 0x04 : 0) + ((info.GeneralSecurity.bSilentExitEntry) ? 0x08 : 0) //
                + ((info.GeneralSecurity.bRestartExit) ? 0x10 : 0) + ((info.GeneralSecurity.bUnvacatedPremises) ? 0x20 : 0) //
                + ((info.GeneralSecurity.bSQUAWKbuzzer) ? 0x40 : 0) + ((info.GeneralSecurity.bSQUAWKsiren) ? 0x80 : 0));
            Data[0x08] = (Byte)info.ExtendedOption.iEventFilterCount;
            Data[0x09] = (Byte)((Byte)info.GeneralSecurity.eSupervisionTime + (((Byte)info.GeneralSecurity.eJammingDetection) & 0x0F));
            Data[0x0A] = (Byte)info.GeneralSecurity.eNoActivityTimer;
            Data[0x0B] = info.delaysInfo.wExitDelay;

            // Entry delays fill consecutive bytes from 0x0C, and siren minutes are written to 0x10
            // afterwards, so four entries fit before that slot.
            for (Int32 i = 0; i < info.delaysInfo.arrEntryDelay.Length; i++)
            {
                Data[0x0C + i] = info.delaysInfo.arrEntryDelay[i];
            }

            Data[0x10] = info.sirens.iSirenMinutes;
            Data[0x11] = info.GeneralSecurity.iAlarmCancelMinutes;
            Data[0x12] = info.GeneralSecurity.iAlarmAbortSeconds;
            // The duress code is sent big-endian: 0x1234 becomes 0x12 then 0x34.
            Data[0x13] = (Byte)((info.GeneralSecurity.iDuressCode >> 8) & 0xFF);
            Data[0x14] = (Byte)(info.GeneralSecurity.iDuressCode & 0xFF);

            // Each auto-arming record is five bytes: mode, minute, hour, then duration high and
            // low. Record 2 starts at 0x15 + 10 = 0x1F, and seven records end at 0x37, just before
            // the language byte.
            for (Int32 i = 0, j = 0x15; i < info.autoArming.Length; i++, j += 5)
            {
                Data[j] = (Byte)info.autoArming[i].eArmMode;
                Data[j + 1] = (Byte)info.autoArming[i].dtArmTime.Minute;
                Data[j + 2] = (Byte)info.autoArming[i].dtArmTime.Hour;
                Data[j + 3] = (Byte)((info.autoArming[i].iArmDuration >> 8) & 0xFF);
                Data[j + 4] = (Byte)(info.autoArming[i].iArmDuration & 0xFF);
            }

            Data[0x38] = (Byte)info.GeneralSecurity.eLanguage;
        }

        /// <summary>
        /// Will send a security settings message only for 40 zone to the panel
        /// </summary>
        /// <param name="netid">NET ID</param>
        /// <param name="authcode">auth code of the panel</param>
        /// <param name="info">info that will be sent</param>
        public SecurityInfoDownloadMessage(Int32 netid, Byte[] authcode, HlxSecurityInfo<HlxDelays40Info, HlxGeneralSecurityInfo> info)
            : base(netid, authcode)
        {
            Command = eHlxCommands.SECURITY_INFO_DOWNLOAD;
            // 0x38 is 56 bytes; from 0x07 onward the fields sit at different offsets than in the
            // 20-zone layout.
            Data = new Byte[0x00000038];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[0x02] = (Byte)((Byte)info.GeneralSecurity.ePanicButton + ((Byte)info.sirens.eSirenMode << 2) + ((Byte)info.sirens.eSirenRelay << 3) //
                + ((info.sirens.bInternalSiren) ? 0x10 : 0) + ((info.GeneralSecurity.bPanelTamper) ? 0x20 : 0) + ((info.GeneralSecurity.bQuickArm) ? 0x40 : 0)
                + ((Byte)info.GeneralSecurity.eBacklightTime << 7));
            Data[0x03] = (Byte)((Byte)info.GeneralSecurity.eBypassOption + ((info.sirens.bWiredSiren) ? 0x04 : 0) + ((info.GeneralSecurity.bHideDisplay) ? 0x08 : 0) //
                + ((info.GeneralSecurity.bKeyBeeps) ? 0x10 : 0) + ((info.GeneralSecurity.bInstantArm) ? 0x20 : 0));
            // Only trouble beeps and the CPO1 flag at bit 7 are packed here; the partition,
            // medical and fire fields of the other layout have no place.
            Data[0x04] = (Byte)((Int32)info.GeneralSecurity.eTroubleBeeps + ((info.GeneralSecurity.bStandardCPO1) ? 0x80 : 0));
            Data[0x05] = (Byte)((info.ExtendedOption.bLowBattery ? 0x01 : 0) + ((info.ExtendedOption.bPowerFail ? 0x02 : 0) + ((info.ExtendedOption.bTamper ? 0x04 : 0)
                + ((info.ExtendedOption.bSupervision ? 0x08 : 0) + ((info.ExtendedOption.bDialerFail ? 0x10 : 0) + ((info.ExtendedOption.bLineFail ? 0x20 : 0)
                + ((info.ExtendedOption.bPanic ? 0x40 : 0) + ((info.ExtendedOption.bAccessMemory ? 0x80 : 0)))))))));
            Data[0x06] = (Byte)((info.ExtendedOption.bAccessSystemStatus ? 0x01 : 0x00) + ((info.ExtendedOption.bAccessArmInstant ? 0x02 : 0x00)
                + ((info.ExtendedOption.bStandardCEN) ? 0x80 : 0x00)));
            // Recent-close and swinger shutdown times take 0x07 and 0x08, which moves the
            // annunciation flags to 0x09.
            Data[0x07] = info.GeneralSecurity.wRecentCloseTime;
            Data[0x08] = info.GeneralSecurity.wSwingerShutdownTime;

            // These are the same eight annunciation and squawk flags, one per bit, as byte 0x07 of
            // the other constructor.
            Data[0x09] = (Byte)((info.GeneralSecurity.bAbortAnnunciation ? 0x01 : 0) + ((info.GeneralSecurity.bCancelAnnunciation ? 0x02 : 0) //
                + ((info.GeneralSecurity.bFireVerification ? 0x04 : 0) + ((info.GeneralSecurity.bSilentExitEntry ? 0x08 : 0)
                + ((info.GeneralSecurity.bRestartExit ? 0x10 : 0) + ((info.GeneralSecurity.bUnvacatedPremises ? 0x20 : 0)
                + ((info.GeneralSecurity.bSQUAWKbuzzer ? 0x40 : 0) + ((info.GeneralSecurity.bSQUAWKsiren ? 0x80 : 0)))))))));

            Data[0x0A] = info.ExtendedOption.iEventFilterCount;
            // Multiplying by 0x10 puts jamming detection in the high nibble: supervision 2 with
            // jamming 1 gives 0x12.
            Data[0x0B] = (Byte)((Byte)info.GeneralSecurity.eSupervisionTime + ((Byte)info.GeneralSecurity.eJammingDetection * 0x10));
            Data[0x0C] = (Byte)info.GeneralSecurity.eNoActivityTimer;
            Data[0x0D] = info.delaysInfo.wExitDelay;
            Data[0x0E] = info.delaysInfo.wEntryDelay;

            Data[0x0F] = info.sirens.iSirenMinutes;

            Data[0x10] = info.GeneralSecurity.iAlarmCancelMinutes;
            Data[0x11] = info.GeneralSecurity.iAlarmAbortSeconds;

            // A null or shorter-than-four code is sent as 0xFF 0xFF. Otherwise each digit becomes
            // a nibble with the earlier digit low, so "1234" gives 0x21 then 0x43. A non-digit
            // character makes Int32.Parse throw a FormatException.
            if ((info.GeneralSecurity.tDuressCode == null) || info.GeneralSecurity.tDuressCode.Length < 4)
            {
                Data[0x12] = 0xFF;
                Data[0x13] = 0xFF;
            }
            else
            {
                Data[0x12] = (Byte)((Int32.Parse(info.GeneralSecurity.tDuressCode.Substring(1, 1)) << 4) + Int32.Parse(info.GeneralSecurity.tDuressCode.Substring(0, 1)));
                Data[0x13] = (Byte)((Int32.Parse(info.GeneralSecurity.tDuressCode.Substring(3, 1)) << 4) + Int32.Parse(info.GeneralSecurity.tDuressCode.Substring(2, 1)));
            }

            // These are the same five-byte records, starting at 0x14, so seven records end at 0x36
            // and the language byte follows at 0x37.
            for (Int32 i = 0, j = 0x14; i < info.autoArming.Length; i++, j += 5)
            {
                Data[j] = (Byte)info.autoArming[i].eArmMode;
                Data[j + 1] = (Byte)info.autoArming[i].dtArmTime.Minute;
                Data[j + 2] = (Byte)info.autoArming[i].dtArmTime.Hour;
                Data[j + 3] = (Byte)((info.autoArming[i].iArmDuration >> 8) & 0xFF);
                Data[j + 4] = (Byte)(info.autoArming[i].iArmDuration & 0xFF);
            }

            Data[0x37] = info.GeneralSecurity.GetLanguageByte();
        }
    }
}
