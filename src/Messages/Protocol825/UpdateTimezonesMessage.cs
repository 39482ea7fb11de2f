/*
 * Sends half of a timezone's weekly schedule. Byte 0 flags the half, byte 1 holds the 0-based
 * timezone id, and 128 bytes hold 4 days of 8 intervals, each a start and end hour and minute.
 * Unused slots stay at 0xff. A nonzero firsthalf shifts day numbers down by 4, so that message
 * carries days 4 to 7.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateTimezonesMessage : BaseAc825ProtocolMessage
    {
        public UpdateTimezonesMessage(int id, int netid, TimezoneInfo tz, int firsthalf)
            : base(id, netid)
        {
            Command = AC215Commands.UPDATETZ;
            Data = new byte[130];
            ExpectedResponse = AC215Commands._RESPONSE;
            Priority = 130;
            Infos = new BaseEntityInfo[] { tz };
            Data[0] = (byte)firsthalf;
            Data[1] = (byte)(tz.ID - 1);

            int nFixForFirstHalf = 0;
            if (firsthalf != 0)
            {
                nFixForFirstHalf = 4;
            }

            for (int i = 2; i < Data.Length; i++)
                Data[i] = 0xff;

            // j counts intervals within a day and resets when the day differs from the previous
            // entry's, so entries are expected grouped by day. A ninth interval for a day is
            // dropped.
            int j = 0;
            for (int i = 0; i < tz.arrDays.Count; i++, j++)
            {
                int day = (int)tz.arrDays[i].eDay - nFixForFirstHalf;
                if (day >= 0 && day < 4)
                {
                    if (i > 0 && (int)tz.arrDays[i - 1].eDay - nFixForFirstHalf != day)
                        j = 0;

                    if (j > 7)
                        continue;

                    // Day 1, interval 1 gives offset 32 + 4 + 2 = 38.
                    int offset = (day << 5) + (j << 2) + 2;
                    Data[offset] = (byte)tz.arrDays[i].tStart.Hour;
                    Data[offset + 1] = (byte)tz.arrDays[i].tStart.Minute;
                    Data[offset + 2] = (byte)tz.arrDays[i].tEnd.Hour;
                    Data[offset + 3] = (byte)tz.arrDays[i].tEnd.Minute;
                }
            }
        }
    }
}
