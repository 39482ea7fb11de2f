/*
 * Builds a door configuration command from a door entity. The public constructor packs the
 * entity's flags into an options byte and turns its DateTime fields into minute/second spans. It
 * then hands everything to the private constructor, which lays out the sixteen-byte payload, and
 * finally keeps the door entity in Infos.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateDoorConfigurationsMessage : BaseAcProtocolMessage, IUpdateDoorConfigurationsMessage
    {
        /// <summary>
        /// This is the door number sent in byte 1; through the public constructor it is zero-based,
        /// one less than wDoorNumber.
        /// </summary>
        readonly int iDoorNum;

        public int DoorNum { get { return iDoorNum; } }
        
        private UpdateDoorConfigurationsMessage(int id, int netid, int pnlid, int doornum, byte options, TimeSpan open, TimeSpan extopen, TimeSpan heldopen, TimeSpan forceopen, bool helden, bool forceden)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C56_AC_CONFIGURE_DOORS_COMMAND;
            ExpectedResponse = AC215Commands.C80_AC_ACK_COMMAND;
            Priority = 130;
            iDoorNum = doornum;

            Data = new byte[16];
            Data[1] = (byte)doornum;
            Data[3] = options;
            // Each time is a minute byte followed by a second byte, and hours are dropped. Bytes
            // 0, 2, 10, 11 and 14 stay zero.
            Data[4] = (byte)open.Minutes;
            Data[5] = (byte)open.Seconds;
            Data[6] = (byte)extopen.Minutes;
            Data[7] = (byte)extopen.Seconds;
            Data[8] = (byte)heldopen.Minutes;
            Data[9] = (byte)heldopen.Seconds;
            Data[12] = (byte)forceopen.Minutes;
            Data[13] = (byte)forceopen.Seconds;
            // Bit 0 enables the held-open alert and bit 2 enables the forced-open alert.
            Data[15] = (byte)((helden ? 1 : 0) + (forceden ? 4 : 0));
        }
        /// <summary>
        /// The options byte adds wAutoRelock in the low bits, 4 for first delay, 0x10 when bRex is
        /// false, 0x20 for polarity and 0x80 for Input425Monitor.
        /// </summary>
        public UpdateDoorConfigurationsMessage(int id, int netid, int pnlid, DoorInfo door)
            : this(id, netid, pnlid, door.wDoorNumber - 1, (byte)((int)door.wAutoRelock + (door.bFirstDelay ? 4 : 0) + (door.bRex ? 0 : 0x10) + (door.bPolarity ? 0x20 : 0) + (door.Input425Monitor ? 0x80 : 0)), new TimeSpan(0, door.dtStrike.Minute, door.dtStrike.Second), new TimeSpan(0, door.dtStrikeExtended.Minute, door.dtStrikeExtended.Second), new TimeSpan(0, door.dtHeldAlert.Minute, door.dtHeldAlert.Second), new TimeSpan(0, door.dtForced.Minute, door.dtForced.Second), door.bHeldAlert, door.bForced)
        {
            Infos = new BaseEntityInfo[1] { door };
        }
    }
}
