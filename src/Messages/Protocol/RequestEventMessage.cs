namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brarenix.Musketeer.Server.Messages.Protocol;
    using Brarenix.Musketeer.Shared.ACEntities;

    /// The set of parameters for the request event message.
    /// This part of the message tells the panel which readers are 
    /// blocked in terms of access per user slot.
    /// Where the upper nibble refers to even readers and the lower nibble refers to odd readers.
    internal sealed class RequestEventMessage : BaseAcProtocolMessage
    {
        /// Initializes a new instance of the  class.
        public RequestEventMessage(
            int id,
            int netid,
            int pnlid,
            int eventnum,
            GlobalAntipUserSlotInfo[] antips)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.DoorEvent;
            this.ExpectedResponse = AC215Commands.DoorEventResponse;
            // A null antips array gives an empty Infos rather than null.
            this.Infos = (antips ?? new GlobalAntipUserSlotInfo[0]).Cast<BaseEntityInfo>().ToArray();

            int i;
            byte[] idBytes;
            var blockings = new Dictionary<int, byte[]>();
            if (antips != null && antips.Length > 0)
            {
                // create dictionary to hold <userslot, blocked readers>
                foreach (GlobalAntipUserSlotInfo antip in antips)
                {
                    // Entries sharing a user slot merge into one 6-byte record, their blocked bits
                    // OR-ed together.
                    if (!blockings.ContainsKey(antip.UserSlot))
                    {
                        // The slot is cut to 16 bits and stored big-endian; slot 300 gives 0x01,
                        // 0x2C.
                        idBytes = BitConverter.GetBytes((short)antip.UserSlot);
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(idBytes);
                        }

                        blockings.Add(
                            antip.UserSlot, 
                            new byte[] { idBytes[0], idBytes[1], 0, 0, 0, 0 });
                    }

                    // Readers 1–2 share byte 2, 3–4 byte 3, up to 7–8 in byte 5; odd readers use
                    // the low nibble, even ones the high. Reader 8 gives index 5, shift 4, so
                    // Blocked must fit in four bits and ReaderNum in 1..8.
                    blockings[antip.UserSlot][((antip.ReaderNum - 1) >> 1) + 2] |=
                        (byte)(antip.Blocked << (((antip.ReaderNum & 1) ^ 1) << 2));
                }
            }

            // create message data containing desired settings
            this.Data = new byte[2 + (blockings.Count * 6)];
            // The event number goes out one higher and big-endian; eventnum 4 gives 0x00, 0x05.
            idBytes = BitConverter.GetBytes((short)(eventnum + 1));
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(idBytes);
            }

            Array.ConstrainedCopy(idBytes, 0, this.Data, 0, 2);
            i = 2;
            // Data holds 2 header bytes plus 6 per slot, so three slots give 20 bytes.
            foreach (byte[] blockdata in blockings.Values)
            {
                Array.Copy(blockdata, 0, this.Data, i, blockdata.Length);
                i += 6;
            }
        }
    }
}
