/*
 * Builds the panel-configuration command in a 28-byte payload that the constructor fills. Byte 0,
 * the panel type, is the exception: GetMessage writes it from PanelType each time it runs and then
 * hands off to the base encoding. Offsets that are never written stay zero.
 */
using System;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdatePanelConfigurationsMessage : BaseAc825ProtocolMessage
    {
        public UpdatePanelConfigurationsMessage(
            int id, 
            int netid, 
            int pnlid, 
            int interlock, 
            bool nocom, 
            DoorAntip[] readers, 
            int usbstoragelowlevel, 
            int utcDiff, 
            bool daylight,
            TimeSpan nocomtimer)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.UPDATEPANEL;
            Data = new byte[28];
            ExpectedResponse = AC215Commands._RESPONSE;
            Priority = 120;

            Data[1] = (byte)interlock;
            Data[3] = (byte)(nocom ? 0x01 : 0x00); //no com alarm

            // Up to eight readers get two bytes each from offset 4: a mode mask, then the timezone
            // made 0-based. A reader that is disabled, or whose timezone is 1 or less, leaves its
            // pair at zero.
            if (readers != null)
                for (int i = 0; i < 8 && i < readers.Length; i++)
                {
                    if (readers[i].Timezone > 1 && readers[i].Enable)
                    {
                        Data[4 + (i << 1)] = (byte)(readers[i].SoftEnable ? DEnMask.eREnabled : DEnMask.eInput);
                        Data[5 + (i << 1)] = (byte)(readers[i].Timezone - 1);
                    }
                }


            Data[0x14] = (byte)usbstoragelowlevel;

            // Bit 7 carries the sign and the low bits carry the magnitude, so -3 becomes 0x83.
            Data[0x16] = (byte)((utcDiff < 0 ? 0x80 : 0) | Math.Abs(utcDiff));
            Data[0x17] = (byte)(daylight ? 0x01 : 0x00);

            // TimeSpan.Minutes and Seconds are components of the span, so any whole hours are not
            // sent.
            Data[0x1A] = (byte)nocomtimer.Minutes;
            Data[0x1B] = (byte)nocomtimer.Seconds;
        }

        public override byte[] GetMessage(byte ver)
        {
            Data[0] = (byte)PanelType;
            return base.GetMessage(ver);
        }
    }
}
