using System;
using System.Linq;
using System.Security.Cryptography;
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    /// <summary>
    /// Base of the AC-825 messages. The frame is
    /// FF FF FF 55 | LEN | E(destSys destId srcSys srcId ver cmd data, zero padded) | CRC16 or SUM8,
    /// where E ciphers each 16-byte block with AES-128 under the run key (ticket) that the panel sends in its firmware
    /// answer, or under the base key for the messages that are sent before a run key is known (BaseTicket), and the
    /// check covers LEN and the ciphered bytes.
    /// </summary>
    public abstract class BaseAc825ProtocolMessage : BaseAcProtocolMessage
    {
        /// <summary>
        /// AES block size and key length in bytes; the ciphered part of every frame is a whole
        /// number of these blocks.
        /// </summary>
        private const int BLOCK = 16;

        /// <summary>Key of the messages sent without a run key, and of a panel's answers to them.</summary>
        private static readonly byte[] BaseKey = { 0x3A, 0x13, 0x4E, 0x4F, 0x76, 0x25, 0x0F, 0x2C, 0x34, 0x60, 0x7D, 0x3D, 0x18, 0x34, 0x5F, 0x4F };

        /// <summary>The message is ciphered under the base key, not the run key.</summary>
        public bool BaseTicket { get; protected set; }

        /// <summary>Run key of the panel; null or all zeros means none.</summary>
        public byte[] Ticket { get; set; }

        /// <summary>How many time-outs the panel may give before the message counts as failed.</summary>
        public int PossibleTimeouts { get; set; }

        protected BaseAc825ProtocolMessage(int id, int netid)
            : this(id, netid, (int)Shared.ACEntities.eIdHardware.HW_ID_GLOBAL_PANEL)
        {
        }

        protected BaseAc825ProtocolMessage(int id, int netid, int pnlid)
            : base(id, netid, pnlid)
        {
            // By default one time-out is allowed before the message counts as failed; subclasses
            // may raise it.
            PossibleTimeouts = 1;
        }

        /// <summary>
        /// Builds the full frame. Example: DataLength 5 gives 6 + 5 = 11 plain bytes, padded to 16,
        /// so the frame is 5 header bytes + 16 ciphered bytes + 2 CRC bytes = 23 bytes (22 with
        /// SUM8).
        /// </summary>
        public override byte[] GetMessage(byte ver)
        {
            bytVersion = ver;
            // The 6 header bytes plus the data are rounded up to whole blocks; the zero fill stays
            // in the last block. DataLength 12 gives 18, which becomes 32.
            byte[] plain = new byte[FillToFrameLen(DataLength + 6)];
            plain[0] = (byte)PanelType;
            plain[1] = (byte)PanelId;
            // Source system and source id are always sent as 1.
            plain[2] = 1;
            plain[3] = 1;
            plain[4] = ver;
            plain[5] = (byte)Command;
            // Copies Data.Length, not DataLength, so Data must fit in the padded buffer after the
            // 6 header bytes or Array.Copy throws.
            Array.Copy(Data, 0, plain, 6, Data.Length);

            // A null key makes CreateAes fall back to the base key, so BaseTicket messages ignore
            // any run key the panel has sent.
            byte[] key = BaseTicket ? null : Ticket;
            byte[] frame = new byte[5 + plain.Length + (IsCRC ? 2 : 1)];
            frame[0] = frame[1] = frame[2] = 0xFF;
            frame[3] = 0x55;
            // LEN holds the unpadded data length so the zero fill can be told apart; only its low
            // byte is sent.
            frame[4] = (byte)DataLength;
            for (int i = 0; i < plain.Length; i += BLOCK)
            {
                // Each block is ciphered on its own (ECB) and written at 5 + i, right after the
                // header bytes FF FF FF 55 LEN.
                Array.Copy(EncipherBlock(plain.Skip(i).Take(BLOCK).ToArray(), key), 0, frame, 5 + i, BLOCK);
            }
            // Index of the last ciphered byte: with 16 ciphered bytes, end is 20 and the check
            // bytes go at 21 and 22.
            int end = 4 + plain.Length;
            if (IsCRC)
            {
                // The range starts at LEN (index 4) and spans plain.Length + 1 bytes, i.e. LEN
                // plus every ciphered byte; the CRC is written high byte first.
                ushort crc = GetCRC(frame, 4, end - 3);
                frame[end + 1] = (byte)(crc >> 8);
                frame[end + 2] = (byte)crc;
            }
            else
            {
                // SUM8: the sum of LEN and all ciphered bytes, keeping only the low 8 bits.
                int sum = 0;
                for (int i = 4; i <= end; i++)
                {
                    sum += frame[i];
                }
                frame[end + 1] = (byte)sum;
            }
            return frame;
        }

        /// <summary>
        /// Length of the ciphered part of a frame whose LEN byte plus 6 is <paramref name="len"/>: whole 16-byte blocks.
        /// </summary>
        public static int FillToFrameLen(int len)
        {
            // Rounds up to a multiple of 16: 11 gives 16, 16 stays 16, 17 gives 32, 0 gives 0.
            return (len + BLOCK - 1) / BLOCK * BLOCK;
        }

        /// <summary>Deciphers one 16-byte block under the ticket (the base key when the ticket is null or empty).</summary>
        public static byte[] DecipherBlock(byte[] block, byte[] ticket)
        {
            // With no padding, TransformFinalBlock throws unless the input length is a multiple of
            // 16.
            using (ICryptoTransform t = CreateAes(ticket).CreateDecryptor())
            {
                return t.TransformFinalBlock(block, 0, block.Length);
            }
        }

        /// <summary>Ciphers one 16-byte block under the ticket (the base key when the ticket is null or empty).</summary>
        public static byte[] EncipherBlock(byte[] block, byte[] ticket)
        {
            using (ICryptoTransform t = CreateAes(ticket).CreateEncryptor())
            {
                return t.TransformFinalBlock(block, 0, block.Length);
            }
        }

        private static Aes CreateAes(byte[] ticket)
        {
            Aes aes = Aes.Create();
            // ECB with no padding: no IV is used, and each 16-byte block maps the same way under
            // the same key.
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            // Any ticket that is null, is not exactly 16 bytes long, or is all zeros falls back to
            // BaseKey, so only 16-byte keys are ever used.
            aes.Key = ticket == null || ticket.Length != BLOCK || ticket.All(b => b == 0) ? BaseKey : ticket;
            return aes;
        }
    }
}
