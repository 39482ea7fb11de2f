/*
 * Builds a global anti-passback refresh with one eight-byte record per distinct user slot. Each
 * record holds the slot as a big-endian 16-bit value, then four bytes of per-reader blocked
 * states, then two zero bytes. Entries that share a slot are merged into one record.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class RefreshGlobalAntipMessage : BaseAc825ProtocolMessage
    {
        public RefreshGlobalAntipMessage(int id, int netid, int pnlid, GlobalAntipUserSlotInfo[] antips)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C825_REFRESH_GLOBAL_ANTIPASSBACK;
            ExpectedResponse = AC215Commands.C80_AC_ACK_COMMAND;
            Priority = 130;
            Infos = antips.Cast<BaseEntityInfo>().ToArray();

            Dictionary<int, byte[]> dict = new Dictionary<int, byte[]>();
            foreach (var a in antips)
            {
                if (!dict.ContainsKey(a.UserSlot))
                {
                    byte[] slotNumber = BitConverter.GetBytes((ushort)a.UserSlot);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(slotNumber);
                    }
                    dict.Add(a.UserSlot, new byte[6] { slotNumber[0], slotNumber[1], 0, 0, 0, 0 });
                }
                // Two readers share each byte: reader 1 goes in the low nibble and reader 2 in the
                // high nibble of byte 2, readers 3 and 4 go in byte 3, and so on. Blocked states
                // are ORed in.
                dict[a.UserSlot][(a.ReaderNum - 1 >> 1) + 2] |= (byte)(a.Blocked << (((a.ReaderNum & 1) ^ 1) << 2));
            }

            Data = new byte[dict.Count << 3];

            int i = 0;
            foreach (var slotRecord in dict.Values)
            {
                Array.Copy(slotRecord, 0, Data, i, slotRecord.Length);
                i += 8;
            }
        }
    }
}
