/*
 * Builds a 64-slot holiday table with two bytes per slot. Slots past the given holidays are filled
 * with 0xFF, and holidays beyond 64 are not sent.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System.Linq;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateHolidaysMessage : BaseAcProtocolMessage
    {
        public UpdateHolidaysMessage(int id, int netid, int pnlid, HolidayInfo[] holidays)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C62_AC_HOLIDAYS_COMMAND;
            ExpectedResponse = AC215Commands.C80_AC_ACK_COMMAND;
            Priority = 130;
            Infos = holidays.Cast<BaseEntityInfo>().ToArray();

            Data = new byte[128];

            for (int i = 0; i < 64; i++)
            {
                if (holidays != null && i < holidays.Length)
                {
                    // Byte 0 keeps the day in its low five bits, and byte 1 keeps the month in its
                    // high nibble.
                    Data[i << 1] = (byte)holidays[i].dtDate.Day;
                    Data[(i << 1) + 1] = (byte)(holidays[i].dtDate.Month << 4);
                    if (holidays[i].bEvery)
                    {
                        Data[i << 1] |= 0xe0;
                    }
                    else
                    {
                        // The year offset from 2000 is split: its bits 4–6 go to bits 5–7 of byte
                        // 0, and its bits 0–3 go to the low nibble of byte 1. For example, 15
                        // March 2025 (offset 25) gives 0x2F, 0x39. A recurring holiday instead
                        // sets all three top bits of byte 0.
                        Data[i << 1] |= (byte)((((holidays[i].dtDate.Year - 2000) & 0x70) << 1));
                        Data[(i << 1) + 1] |= (byte)(((holidays[i].dtDate.Year - 2000) & 0xf));
                    }
                }
                else
                {
                    Data[i << 1] = 0xff;
                    Data[(i << 1) + 1] = 0xff;
                }
            }
        }
    }
}
