/*
 * Builds the 103-byte enrolling payload for one enrollment group: two auth-code bytes, the group
 * type, then twenty five-byte slots from byte 3, all preset to 0xff. The chosen EnrollmentType
 * decides what fills the slots: detectors 1-20, detectors 21-40 plus a state flag, the wired
 * sirens, keypads, repeaters and remote controls, or the remote-control button settings. The
 * message expects an Enrolling_U reply.
 */
namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    using Shared.ACEntities;

    public sealed class EnrollingDownloadMessage:BaseHlxMessage
    {
        public EnrollingDownloadMessage(int netid, byte[] authcode, HlxEnrollmentInfo info, EnrollmentType type)
            : base(netid, authcode)
        {
            Command = eHlxCommands.Enrolling_D;
            ExpectedResponse = eHlxCommands.Enrolling_U;
            Data = new byte[103];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = (byte)type;
            // Presetting bytes 3 to 102 to 0xff leaves every unused slot, and the last two bytes
            // of each filled slot, at 0xff.
            int i = 3;
            for (; i < Data.Length; i++)
            {
                Data[i] = 0xff;
            }
            int n;
            switch (type)
            {
                case EnrollmentType.Keyfob:
                    //detector 1-20
                    for (i = 0, n = 3; i < 20; i++, n += 5)
                    {
                        // Each slot holds the RFID high byte and low byte, each passed through
                        // FlipNibbels, then the detector type; a negative iRFID writes 0xff for
                        // both. For example iRFID 0x1234 puts FlipNibbels(0x12) at byte 3 and
                        // FlipNibbels(0x34) at byte 4 for the first detector. This loop does not
                        // check the array length, so Detectors must hold at least 20 entries, each
                        // an HlxRFIDInfo.
                        Data[n] = ((HlxRFIDInfo)info.Detectors[i]).iRFID >= 0 ? HlxRFIDInfo.FlipNibbels((byte)((((HlxRFIDInfo)info.Detectors[i]).iRFID >> 8) & 0xff)) : (byte)0xff;
                        Data[n + 1] = ((HlxRFIDInfo)info.Detectors[i]).iRFID >= 0 ? HlxRFIDInfo.FlipNibbels((byte)(((HlxRFIDInfo)info.Detectors[i]).iRFID & 0xff)) : (byte)0xff;
                        Data[n + 2] = AbstractHlxPanelInfo.FlipNibbels((byte)info.Detectors[i].eDetectorType);
                    }
                    break;
                case EnrollmentType.RemoteSensors:
                    //no detector 1-20
                    //detector 21-40
                    for (i = 0, n = 3; i < 20 && i + 20 < info.Detectors.Length; i++, n += 5)
                    {
                        // Slot i takes detector i + 20, so the first slot holds detector 21; the
                        // length check stops early when fewer than 40 detectors exist, leaving the
                        // remaining slots at 0xff.
                        Data[n] = ((HlxRFIDInfo)info.Detectors[i + 20]).iRFID >= 0 ? HlxRFIDInfo.FlipNibbels((byte)((((HlxRFIDInfo)info.Detectors[i + 20]).iRFID >> 8) & 0xff)) : (byte)0xff;
                        Data[n + 1] = ((HlxRFIDInfo)info.Detectors[i + 20]).iRFID >= 0 ? HlxRFIDInfo.FlipNibbels((byte)(((HlxRFIDInfo)info.Detectors[i + 20]).iRFID & 0xff)) : (byte)0xff;
                        Data[n + 2] = AbstractHlxPanelInfo.FlipNibbels((byte)info.Detectors[i + 20].eDetectorType);
                    }
                    // This runs after the loop, so bytes 98 to 101 hold the state flag (0x00 when
                    // bDetectorState is true, else 0xff) in place of whatever the twentieth slot
                    // wrote there.
                    for (i = 98; i < 102; i++)
                    {
                        Data[i] = info.bDetectorState ? (byte)0x00 : (byte)0xff;
                    }
                    break;
                case EnrollmentType.Accessories:
                    //detector wire sirens
                    for (i = 0, n = 3; i < info.WireSirens.Length; i++, n += 5)
                    {
                        // Each accessory group starts 20 bytes after the previous one (3, 23, 43,
                        // 63), and a slot's third byte is a fixed device code instead of a
                        // detector type: 0x6 here, 0xc for keypads, 0xe for repeaters, 0x4 for
                        // remote controls.
                        Data[n] = info.WireSirens[i].iRFID >= 0 ? HlxRFIDInfo.FlipNibbels((byte)((info.WireSirens[i].iRFID >> 8) & 0xff)) : (byte)0xff;
                        Data[n + 1] = info.WireSirens[i].iRFID >= 0 ? HlxRFIDInfo.FlipNibbels((byte)(info.WireSirens[i].iRFID & 0xff)) : (byte)0xff;
                        Data[n + 2] = 0x6;
                    }
                    //remote keypads
                    for (i = 0, n = 23; i < info.RemoteKeypad.Length; i++, n += 5)
                    {
                        Data[n] = info.RemoteKeypad[i].iRFID >= 0 ? HlxRFIDInfo.FlipNibbels((byte)((info.RemoteKeypad[i].iRFID >> 8) & 0xff)) : (byte)0xff;
                        Data[n + 1] = info.RemoteKeypad[i].iRFID >= 0 ? HlxRFIDInfo.FlipNibbels((byte)(info.RemoteKeypad[i].iRFID & 0xff)) : (byte)0xff;
                        Data[n + 2] = 0xc;
                    }
                    //repeaters
                    for (i = 0, n = 43; i < info.Repeaters.Length; i++, n += 5)
                    {
                        Data[n] = info.Repeaters[i].iRFID >= 0 ? HlxRFIDInfo.FlipNibbels((byte)((info.Repeaters[i].iRFID >> 8) & 0xff)) : (byte)0xff;
                        Data[n + 1] = info.Repeaters[i].iRFID >= 0 ? HlxRFIDInfo.FlipNibbels((byte)(info.Repeaters[i].iRFID & 0xff)) : (byte)0xff;
                        Data[n + 2] = 0xe;
                    }
                    //remote controls
                    for (i = 0, n = 63; i < info.RemoteControls.Length; i++, n += 5)
                    {
                        Data[n] = ((HlxRFIDInfo)info.RemoteControls[i]).iRFID >= 0 ? HlxRFIDInfo.FlipNibbels((byte)((((HlxRFIDInfo)info.RemoteControls[i]).iRFID >> 8) & 0xff)) : (byte)0xff;
                        Data[n + 1] = ((HlxRFIDInfo)info.RemoteControls[i]).iRFID >= 0 ? HlxRFIDInfo.FlipNibbels((byte)(((HlxRFIDInfo)info.RemoteControls[i]).iRFID & 0xff)) : (byte)0xff;
                        Data[n + 2] = 0x4;
                    }
                    break;
                case EnrollmentType.Customization://Real HLX Enrolling Buttons
                    //remote controls
                    for (i = 0, n = 0; i < info.RemoteControls.Length; i++, n += 5)
                    {
                        // Each remote control's five button values go into consecutive bytes from
                        // 43, so control 1 (zero-based) fills bytes 48 to 52; unlike the other
                        // cases nothing is nibble-flipped.
                        Data[43 + n] = (byte)info.RemoteControls[i].ePanicButton;
                        Data[44 + n] = (byte)info.RemoteControls[i].eOnButton;
                        Data[45 + n] = (byte)info.RemoteControls[i].eOffButton;
                        Data[46 + n] = (byte)info.RemoteControls[i].eHomeButton;
                        Data[47 + n] = (byte)info.RemoteControls[i].eStatusButton;
                    }
                    break;
            }
        }
    }
}
