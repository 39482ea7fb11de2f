/*
 * Checks the bytes of request frames built by the message classes of three panel protocols. The
 * AC-215 frames carry a header, a length, a command and a CRC-16 or an 8-bit sum. The AC-825 body
 * is ciphered in 16-byte blocks under the key set through Ticket, or under the base key. The HLX
 * request carries code bytes and a sum. Each test builds a message, calls GetMessage with a
 * message number and recomputes the checksum over the span it covers, using Sum8 for the sum form.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Xunit;
using P825 = Brarenix.Musketeer.Server.Messages.Protocol825;

namespace Brarenix.Musketeer.Server.Tests
{
    public class ProtocolMessagesTests
    {
        /// <summary>
        /// Adds the bytes from index from through index to, both ends included, and keeps the low
        /// byte: bytes 0x80 and 0x90 sum to 0x110, which gives 0x10.
        /// </summary>
        private static int Sum8(byte[] frame, int from, int to)
        {
            int sum = 0;
            for (int i = from; i <= to; i++) sum += frame[i];
            return sum & 0xFF;
        }

        [Fact]
        public void Ac215FrameCarriesHeaderLengthAndCrc16()
        {
            var msg = new RequestTimeDateMessage(1, 1, 5);
            // The 7 passed to GetMessage is the message number, expected at index 8 of the frame.
            byte[] frame = msg.GetMessage(7);

            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0x55, 2, 5, 1, 1, 7 }, frame.Take(9).ToArray());
            // The length byte at index 9 counts the data plus the command byte at index 10.
            Assert.Equal(msg.Data.Length + 1, frame[9]);
            Assert.Equal((byte)AC215Commands.C70_AC_GET_DATE_TIME_COMMAND, frame[10]);
            // 13 bytes around the data: nine leading bytes, the length, the command and two CRC
            // bytes.
            Assert.Equal(msg.Data.Length + 13, frame.Length);
            // GetCRC takes a start index and a byte count; from index 4 it runs for frame.Length -
            // 6 bytes and stops just before the two CRC bytes, which hold it high byte first.
            ushort crc = BaseProtocolMessage.GetCRC(frame, 4, frame.Length - 6);
            Assert.Equal((byte)(crc >> 8), frame[frame.Length - 2]);
            Assert.Equal((byte)crc, frame[frame.Length - 1]);
        }

        [Fact]
        public void Crc16IsXmodem()
        {
            // an ACK of panel 1, single door, message number 5: FF FF FF 55 01 01 02 01 05 01 80 86 BF
            byte[] ack = { 0xFF, 0xFF, 0xFF, 0x55, 1, 1, 2, 1, 5, 1, 0x80 };
            // Seven bytes from index 4 cover everything after the four header bytes.
            Assert.Equal(0x86BF, BaseProtocolMessage.GetCRC(ack, 4, 7));
        }

        [Fact]
        public void Ac215FirmwareRequestUsesSum8()
        {
            var msg = new RequestFirmwareMessage(1, 1, 3, true, false);
            byte[] frame = msg.GetMessage(9);

            // With IsCRC false the frame ends in one sum byte instead of two CRC bytes, so it is
            // one byte shorter than the time request: data plus 12.
            Assert.False(msg.IsCRC);
            Assert.Equal((byte)AC215Commands.FIRMWARE_VERSION, (byte)msg.ExpectedResponse);
            Assert.Equal(msg.Data.Length + 12, frame.Length);
            Assert.Equal(Sum8(frame, 4, frame.Length - 2), frame[frame.Length - 1]);
        }

        [Fact]
        public void Ac825FrameIsCipheredUnderTheRunKeyAndComesBack()
        {
            // A run key of 16 bytes: 7, 14, 21 … 112.
            byte[] key = Enumerable.Range(1, 16).Select(i => (byte)(i * 7)).ToArray();
            var msg = new P825.RequestUsersStatusMessage(3, 1, new[] { 1, 2 }, false) { Ticket = key };
            byte[] frame = msg.GetMessage(11);

            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0x55 }, frame.Take(4).ToArray());
            // FillToFrameLen turns the length byte plus 6 into the ciphered body length, which
            // must be whole 16-byte blocks; the frame is header, length byte, body and two CRC
            // bytes.
            int len = P825.BaseAc825ProtocolMessage.FillToFrameLen(frame[4] + 6);
            Assert.Equal(0, len % 16);
            Assert.Equal(5 + len + 2, frame.Length);
            // The CRC covers the length byte and the ciphered body, len + 1 bytes from index 4.
            ushort crc = BaseProtocolMessage.GetCRC(frame, 4, len + 1);
            Assert.Equal(crc, (ushort)((frame[frame.Length - 2] << 8) | frame[frame.Length - 1]));

            byte[] plain = new byte[len];
            // Each 16-byte block is deciphered on its own under the same key, so the blocks can be
            // handled independently.
            for (int i = 0; i < len; i += 16)
                Array.Copy(P825.BaseAc825ProtocolMessage.DecipherBlock(frame.Skip(5 + i).Take(16).ToArray(), key), 0, plain, i, 16);
            // The plain body opens with the panel type, the panel id, 1, 1, the message number 11
            // and the command; the data follows.
            Assert.Equal(new byte[] { (byte)msg.PanelType, (byte)msg.PanelId, 1, 1, 11, (byte)AC215Commands.REQUEST_USER_STATUS }, plain.Take(6).ToArray());
            Assert.Equal(msg.Data, plain.Skip(6).Take(msg.Data.Length).ToArray());

            // under the base key the same frame does not read back
            byte[] wrong = P825.BaseAc825ProtocolMessage.DecipherBlock(frame.Skip(5).Take(16).ToArray(), null);
            Assert.NotEqual(plain.Take(16).ToArray(), wrong);
        }

        [Fact]
        public void Ac825FirmwareRequestGoesUnderTheBaseKey()
        {
            var msg = new P825.RequestFirmwareMessage(1, 1, 1, true, false) { Ticket = Enumerable.Repeat((byte)9, 16).ToArray() };
            byte[] frame = msg.GetMessage(1);
            // Although Ticket is set, the firmware request's first block reads back under the base
            // key (null), with the command at index 5 of the block.
            byte[] head = P825.BaseAc825ProtocolMessage.DecipherBlock(frame.Skip(5).Take(16).ToArray(), null);
            Assert.Equal((byte)AC215Commands.REQUEST_FIRMWARE, head[5]);
        }

        [Fact]
        public void HlxRequestFrameCarriesAuthCodeAndSum8()
        {
            var msg = new PanelInformationRequestMessage(4, new byte[] { 0x12, 0x34 });
            byte[] frame = msg.GetMessage(2);

            // Message number 2 from GetMessage sits at index 8, the command at index 10 and the
            // two code bytes given to the constructor at 11 and 12.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0x55, 1, 1, 1, 0x51, 2, 3, (byte)eHlxCommands.PanelInformationRequest, 0x12, 0x34 },
                frame.Take(13).ToArray());
            Assert.Equal(14, frame.Length);
            // A single sum byte at index 13 over indexes 4 to 12 ends the 14-byte frame.
            Assert.Equal(Sum8(frame, 4, 12), frame[13]);
            Assert.True(msg.CheckResponse(eHlxCommands.PanelInfoUpload));
        }

        [Fact]
        public void AUserMessageCarriesEachUserItHolds()
        {
            var users = Enumerable.Range(1, 7).Select(n => new UserInfo((ushort)n)).ToList();
            foreach (byte[] data in new[] { new UpdateUserPropertiesMessage(1, 1, 1, users).Data, new P825.UpdateUserPropertiesMessage(1, 1, users).Data })
                Assert.Equal(Enumerable.Range(1, 7), Enumerable.Range(0, data.Length / 34).Select(i => (data[i * 34] << 8) + data[i * 34 + 1]));
        }
    }
}
