/*
 * Builds the 81-byte HLX payload that writes the reporting phone numbers, the panel phone, the
 * account codes, the acknowledge timeouts and the signal gains. Phone2Data packs each number two
 * digits per byte over a background of 0xFF.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    public sealed class CommunicationNumbersAndCodesDownloadMessage : BaseHlxMessage
    {
        public CommunicationNumbersAndCodesDownloadMessage(int netid, byte[] authcode, AbstractHlxCommunicationInfo info)
            : base(netid, authcode)
        {
            Command = eHlxCommands.CommunicationNumbersAndCodesDownload;
            ExpectedResponse = eHlxCommands.UnitAcknowledge;
            Data = new byte[81];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            // init
            for (int i = 2; i < Data.Length; i++)
                Data[i] = 0xFF;
            // data
            for (int i = 0; i < 3; i++)
                Phone2Data(info.PrivateReporting.arrPhoneNumber[i], 10 + (i << 3), 16);

            Phone2Data(info.CentralStation.CSPrimary.tPhoneNumber, 42, 16);
            Phone2Data(info.CentralStation.CSSecondary.tPhoneNumber, 42 + 8, 16);
            Phone2Data(info.tPanelPhone, 42 + 8 + 8, 16);
            Phone2Data(info.CentralStation.CSPrimary.tAccountCode, 69, 6);
            Phone2Data(info.CentralStation.CSSecondary.tAccountCode, 69 + 3, 6);
            // Signal gains are written low byte first, so 0x0123 becomes 23 01.
            Data[75] = (byte)(info.CentralStation.CSPrimary.iAcknowlegeTimeout);
            Data[76] = (byte)(info.CentralStation.CSPrimary.iSignalGain & 0xff);
            Data[77] = (byte)((info.CentralStation.CSPrimary.iSignalGain >> 8) & 0xff);
            Data[78] = (byte)(info.CentralStation.CSSecondary.iAcknowlegeTimeout);
            Data[79] = (byte)(info.CentralStation.CSSecondary.iSignalGain & 0xff);
            Data[80] = (byte)((info.CentralStation.CSSecondary.iSignalGain >> 8) & 0xff);
        }

        /// <summary>
        /// Maps '*' and ',' to hex digit A and '#' to C, pads with F up to length, and parses each
        /// character pair as a hex byte passed through FlipNibbels into Data from start. For
        /// example, "12#" pads to "12CF…" and gives 0x12 and 0xCF before that call. Characters past
        /// length are ignored, and a non-hex character makes byte.Parse throw.
        /// </summary>
        private void Phone2Data(string phone, int start, int length)
        {
            // length has to be even
            phone = phone.Replace('*', 'A').Replace(',', 'A').Replace('#', 'C').PadRight(length, 'F');
            for (int i = 0; i < length; i += 2)
            {
                Data[start + (i >> 1)] =
                    AbstractHlxPanelInfo.FlipNibbels(byte.Parse(phone.Substring(i, 2), System.Globalization.NumberStyles.HexNumber));
            }
        }

    }
}
