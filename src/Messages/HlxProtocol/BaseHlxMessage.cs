/*
 * Base for HLX requests. Each subclass constructor sets Command, Data and, in most cases,
 * ExpectedResponse, and GetMessage frames them through the inherited CreateMessage with the
 * addressing bytes 1, 1, 1 and 81. The constructor passes message id 0 with the panel's network id
 * and keeps the authorization code, which subclasses copy into Data. Equals compares ids, command
 * and Data contents, and CheckResponse tests a reply command against ExpectedResponse.
 */
using System.Linq;
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Base class for all messages of HLX Protocol
    /// </summary>
    public abstract class BaseHlxMessage : BaseProtocolMessage
    {
        /// <summary>
        /// Indicates that is is message for operation repeation
        /// </summary>
        private bool bPooling;

        protected byte[] AuthCode { get; private set; }
        /// <summary>
        /// HLX command type
        /// </summary>
        public eHlxCommands Command { get; protected set; }
        public eHlxCommands ExpectedResponse { get; protected set; }
        /// <summary>
        /// Pooling parameter
        /// </summary>
        public bool Pooling
        {
            get { return bPooling; }
            // Setting Pooling also sets Priority: 100 when true and 1 when false.
            protected set
            {
                bPooling = value;
                Priority = bPooling ? 100 : 1;
            }
        }

        /// <summary>
        /// Construnts message for protocol HLX
        /// </summary>
        /// <param name="netid">Panel Id</param>
        protected BaseHlxMessage(int netid, byte[] authcode)
            : base(0, netid)
        {
            AuthCode = authcode;
        }

        public override byte[] GetMessage(byte ver)
        {
            // Remembers the version so that ToString can rebuild the same frame later.
            bytVersion = ver;
            return CreateMessage(1, 1, 1, 81, ver, (byte)Command);
        }

        public override bool Equals(object obj)
        {
            if (obj is BaseHlxMessage)
            {
                BaseHlxMessage msg = (BaseHlxMessage)obj;
                if (MessageId == msg.MessageId
                    && NetworkId == msg.NetworkId
                    && Command == msg.Command
                    && (Data == msg.Data || (Data != null && msg.Data != null && Data.SequenceEqual(msg.Data))))
                    return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Folds Data's bytes into a hash with a multiplier of 31 and XORs it with the ids and
            // command, so messages that Equals matches by content get equal hashes.
            return MessageId ^ NetworkId ^ (int)Command ^ Data.Aggregate(0, (h, b) => unchecked(h * 31 + b));
        }

        public virtual bool CheckResponse(eHlxCommands response)
        {
            return response == ExpectedResponse;
        }

        public override string ToString()
        {
            return Command + " " + GetMessage(bytVersion).Aggregate("", (current, b) => current + (b.ToString("X2") + " "));
        }

        protected static byte[] Convert2ByteArray(string strInput)
        {
            // Cuts the string to 16 characters and writes each character's low byte into a 16-byte
            // array, so shorter input ends in zero bytes; for example "AB" gives 41 42 followed by
            // fourteen 00.
            if (strInput.Length > 16) strInput = strInput.Substring(0, 16);

            char[] chars = strInput.ToCharArray();
            byte[] res = new byte[16];
            for (int i = 0; i < chars.Length; i++)
                res[i] = (byte)chars[i];
            return res;
        }
    }
}
