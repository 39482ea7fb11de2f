using System;
using System.Linq;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Base class for all messages got from Serial Port
    /// </summary>
    public abstract class BaseProtocolMessage : BaseMessage
    {
        protected byte bytVersion;

        public abstract byte[] GetMessage(byte ver);

        /// <summary>
        /// Data is compared with object.Equals, which for arrays compares references. Two messages
        /// holding equal bytes in separate arrays are therefore not equal. GetHashCode uses the
        /// array's reference hash the same way.
        /// </summary>
        protected bool Equals(BaseProtocolMessage other)
        {
            return bytVersion == other.bytVersion && NetworkId == other.NetworkId && Equals(Data, other.Data);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 can overflow, and unchecked lets it wrap instead of throwing.
            unchecked
            {
                int hashCode = bytVersion.GetHashCode();
                hashCode = (hashCode * 397) ^ NetworkId;
                hashCode = (hashCode * 397) ^ (Data != null ? Data.GetHashCode() : 0);
                return hashCode;
            }
        }

        protected virtual int DataLength
        {
            get { return Data.Length + 1; }
        }

        /// <summary>
        /// Id of panel
        /// </summary>
        protected internal int NetworkId { get; protected set; }
        /// <summary>
        /// Panel response part of message
        /// </summary>
        public virtual byte[] Data { get; protected set; }
        /// <summary>
        /// Gets unique Id of a message.
        /// </summary>
        public int MessageId { get; protected set; }
        /// <summary>
        /// Indicates, if message body contains CRC or checksum
        /// </summary>
        public bool IsCRC { get; protected set; }

        /// <summary>
        /// Builds message and constructs object of class BaseProtocolMessage
        /// </summary>
        /// <param name="id">Id of message</param>
        /// <param name="netid">Id of system</param>
        protected BaseProtocolMessage(int id, int netid)
        {
            MessageId = id;
            NetworkId = netid;
            // Messages default to the one-byte checksum trailer. A derived class sets IsCRC to get
            // the two-byte CRC instead.
            IsCRC = false;
        }

        /// <summary>
        /// Check if message is equal to other message
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so a derived message never equals its base type
            // even with the same fields.
            return obj.GetType() == GetType() && Equals((BaseProtocolMessage)obj);
        }

        /// <summary>
        /// Returns Data in string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Each byte becomes two hex digits plus a space, e.g. {0x0A, 0xFF} gives "0A FF ".
            // Empty data gives an empty string.
            return Data.Aggregate("", (current, b) => current + (b.ToString("X2") + " "));
        }

        /// <summary>
        /// Returns CRC of array of bytes
        /// </summary>
        /// <param name="arr">Array of bytes</param>
        /// <param name="start">Start position to calculate CRC</param>
        /// <param name="count">Number of bytes to calculate CRC for</param>
        /// <returns>CRC</returns>
        public static ushort GetCRC(byte[] arr, int start, int count)
        {
            // The CRC uses polynomial 0x1021, starts from zero and works most significant bit
            // first. Each byte enters the high 8 bits, since 8 & 0xff is 8.
            ushort crcVal = 0;
            for (int i = 0; i < count; i++)
            {
                crcVal = (ushort)(crcVal ^ (arr[start + i] << (8 & 0xff)));
                for (int j = 0; j < 8; j++)
                    crcVal = (ushort)((crcVal & 0x8000) > 0 ? ((crcVal << 1) ^ 0x1021) : (crcVal << 1));
            }

            return (ushort)(crcVal & 0xffff);
        }

        protected virtual byte[] CreateMessage(byte destSys, byte destId, byte srcSys, byte srcId, byte ver, byte cmd)
        {
            // Frame layout: four fixed header bytes, addresses at 4-7, version at 8, length at 9,
            // command at 10, data from 11, then one checksum byte or two CRC bytes.
            byte[] bytOut = new byte[Data.Length + (IsCRC ? 13 : 12)];
            bytOut[0] = 255;
            bytOut[1] = 255;
            bytOut[2] = 255;
            bytOut[3] = 85;
            bytOut[4] = destSys;
            bytOut[5] = destId;
            bytOut[6] = srcSys;
            bytOut[7] = srcId;
            bytOut[8] = ver;
            bytOut[10] = cmd;
            bytOut[9] = (byte)DataLength;
            // The length byte keeps only the low 8 bits. A larger length is logged but the frame
            // is still built, e.g. 300 is written as 44.
            if (DataLength > 255)
                RILCommonDebug.ErrorLog(new Exception("Invalid message size: " + DataLength + " " + (AC215Commands)cmd));

            Array.ConstrainedCopy(Data, 0, bytOut, 11, Data.Length);
            if (IsCRC)
            {
                // The CRC covers bytes 4 to 10 plus the data, skipping the fixed header. It is
                // stored high byte first in the last two bytes.
                ushort crc = GetCRC(bytOut, 4, Data.Length + 7);
                bytOut[bytOut.Length - 2] = (byte)((crc >> 8) & 0xff);
                bytOut[bytOut.Length - 1] = (byte)((crc) & 0xff);
            }
            else
            {
                // This must run after the data copy, since it sums the buffer as filled.
                int chkSum = GetChecksum(bytOut);
                bytOut[bytOut.Length - 1] = (byte)(chkSum & 0xff);
            }
            return bytOut;
        }

        /// <summary>
        /// Sums every byte from index 4 up to but not including the last one. The caller keeps only
        /// the low byte, e.g. a sum of 0x1F3 gives 0xF3.
        /// </summary>
        protected static int GetChecksum(byte[] bytOut)
        {
            int sum = 0;
            for (int i = 4; i < bytOut.Length - 1; i++)
            {
                sum += bytOut[i];
            }
            return sum;
        }
    }
}
