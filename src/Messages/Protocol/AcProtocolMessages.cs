#region SYSTEM

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
#endregion

#region MUSKETEER

using Brarenix.Musketeer.Shared.ACEntities;

#endregion

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    #region BASE
    /// <summary>
    /// Class of Musketeer messages
    /// </summary>
    public abstract class BaseAcProtocolMessage : BaseProtocolMessage
    {
        #region PROPERTIES
        /// <summary>
        /// Panel number
        /// </summary>
        internal int PanelId { get; private set; }
        /// <summary>
        /// Panel type
        /// </summary>
        internal PanelType PanelType { get; set; }
        /// <summary>
        /// Command
        /// </summary>
        public AC215Commands Command { get; protected set; }
        /// <summary>
        /// Expected response command
        /// </summary>
        public AC215Commands ExpectedResponse { get; protected set; }
        /// <summary>
        /// Alternative expected response command
        /// </summary>
        public AC215Commands AlternativeExpectedResponse { get; protected set; }
        /// <summary>
        /// Entities infos that was changed during message main part execution
        /// </summary>
        public virtual BaseEntityInfo[] Infos { get; protected set; }
        #endregion

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="netid"></param>
        /// <param name="pnlid"></param>
        protected BaseAcProtocolMessage(int id, int netid, int pnlid)
            : base(id, netid)
        {
            // Defaults are a single-door panel type and CRC on; the firmware block messages turn
            // CRC off.
            PanelId = pnlid;
            PanelType = PanelType.SingleDoor;
            AlternativeExpectedResponse = 0;
            IsCRC = true;
        }

        /// <summary>
        /// Returns the byte array which represents the message itself
        /// </summary>
        /// <returns></returns>
        public override byte[] GetMessage(byte ver)
        {
            bytVersion = ver;
            // Panel type and panel id form the first two header bytes. The version is stored so
            // ToString reproduces the same bytes.
            return CreateMessage((byte)PanelType, (byte)PanelId, 1, 1, ver, (byte)Command);
        }

        /// <summary>
        /// Compare two message objects
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj is BaseAcProtocolMessage)
            {
                BaseAcProtocolMessage tmp = (BaseAcProtocolMessage)obj;
                // object.Equals on arrays compares references, so messages whose equal bytes sit
                // in separate arrays are not equal. GetHashCode follows the same reference rule.
                if (MessageId == tmp.MessageId && NetworkId == tmp.NetworkId &&
                    Command == tmp.Command && Equals(Data, tmp.Data))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Base getHashCode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // A null payload hashes as 1.
            return MessageId ^ NetworkId ^ (int)Command ^ (Data == null ? 1 : Data.GetHashCode());
        }

        /// <summary>
        /// Object to string method - return hex string of command and data
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            byte[] buffer = GetMessage(bytVersion);
            return Command + " " + buffer.Aggregate("", (current, b) => current + b.ToString("X2") + " ");
        }

        #region HELPERS
        /// <summary>
        /// Converts 2 digits from date value to BCD
        /// </summary>
        /// <example>
        /// for 20 will be returned 0x20
        /// for 82 will be returned 0x82
        /// for 0 will be returned 0x00
        /// </example>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <returns>BCD representation of 2 char values</returns>
        protected static byte ConvertToBCD(char b1, char b2)
        {
            // Each char is read as one hex digit, so '8','2' gives 0x82 and 'A' to 'F' are
            // accepted too. Any other char throws FormatException.
            return (byte)((byte.Parse(b1.ToString(CultureInfo.InvariantCulture), System.Globalization.NumberStyles.HexNumber) << 4) +
                           byte.Parse(b2.ToString(CultureInfo.InvariantCulture), System.Globalization.NumberStyles.HexNumber));
        }
        #endregion

        /// <summary>
        /// Data field inialized to 0xFF
        /// </summary>
        /// <remarks>due to another data initialization mode ( by reference ) field has to be acceptable within inherited classes</remarks> 
        protected static readonly byte[] FF = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
                                                           0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
                                                           0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF};
    }
    #endregion

    #region FIRMWARE
    /// <summary>
    /// Message of Download DataBlock command
    /// </summary>
    internal sealed class DownloadDataBlockMessage : BaseAcProtocolMessage
    {
        #region DEFINES
        private const int NUMBER_FAILED_ATEMPTS = 10;
        #endregion

        #region PROPERTIES

        /// <summary>
        /// Acknowlege code for DownloadDataBlock message
        /// </summary>
        public eFirmwareAck Acknowlege { get; set; }

        /// <summary>
        /// Indicates that programming was failed
        /// </summary>
        public bool Failed { get; private set; }
        #endregion

        #region PRIVATE FIELDS
        /// <summary>
        /// Counts calls to MessageFailed and is never reset.
        /// </summary>
        private int iFailedAtempts;
        #endregion

        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="id"></param>
        /// <param name="netid"></param>
        /// <param name="pnlid"></param>
        /// <param name="data">data block for encoding</param>
        internal DownloadDataBlockMessage(int id, int netid, int pnlid, byte[,] data)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.FirmwareDownloadData;
            ExpectedResponse = AC215Commands.Ack;
            AlternativeExpectedResponse = AC215Commands.NackMaybeBadCRC;
            IsCRC = false;
            Priority = 30;
            // Payload layout: byte 0 is the keep-alive code and byte 1 stays 0. Bytes 2-3 come
            // from columns 1-2 of the first row, and bytes 4-11 hold one checksum per row. Bytes
            // 12-139 hold up to 8 rows of 16 bytes, and byte 140 stays 0.
            Data = new byte[141];
            Data[0] = (byte)eFirmwareAck.KeepAlive;
            Data[2] = data[0, 1];
            Data[3] = data[0, 2];
            //create data block
            for (int i = 0; i < data.GetLength(0) && i < 8; i++)
            {
                int aSum = 0;
                // Payload runs from column 4 up to, but not including, the last column: with 21
                // columns, columns 4-19 are copied. Rows beyond 8 are ignored, and missing rows
                // leave their bytes and checksum at 0.
                for (int j = 0; j < 16 && j + 4 < data.GetLength(1) - 1; j++)
                {
                    aSum += data[i, j + 4];
                    Data[12 + (i << 4) + j] = data[i, j + 4];
                }
                // The checksum is the byte sum truncated to 8 bits; a sum of 0x1F3 is stored as
                // 0xF3.
                Data[4 + i] = (byte)aSum;
            }
        }

        /// <summary>
        /// Ctor for KEEP_ALIVE message
        /// </summary>
        /// <param name="id"></param>
        /// <param name="netid"></param>
        /// <param name="pnlid"></param>
        public DownloadDataBlockMessage(int id, int netid, int pnlid)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.FirmwareDownloadData;
            ExpectedResponse = AC215Commands.Ack;
            AlternativeExpectedResponse = AC215Commands.NackMaybeBadCRC;
            IsCRC = false;
            Priority = 30;
            // The payload is 12 zero bytes with no rows. FirmwareProgrammingMessage sends this
            // form as its terminating message.
            Data = new byte[12];
        }

        #region PUBLIC METHODS

        public bool MessageFailed()
        {
            // Failed becomes true on the tenth call and then stays true.
            iFailedAtempts++;
            if (iFailedAtempts >= NUMBER_FAILED_ATEMPTS)
                Failed = true;
            return Failed;
        }
        #endregion
    }
    #endregion

    #region LINKED
    public abstract class LinkedMessage : BaseAcProtocolMessage, ILinkedMessage<BaseAcProtocolMessage>
    {
        #region PROPERTIES
        /// <summary>
        /// Both reflect only messages not yet popped.
        /// </summary>
        public bool HasMessages { get { return this.lstLinkedMessages.Count > 0; } }

        public int MessageNumber { get { return this.lstLinkedMessages.Count; } }
        #endregion

        /// <summary>
        /// List of linked messages
        /// </summary>
        /// <remarks>Access must be protected due to possibility of direct messages modification by inherited classes</remarks>
        protected readonly List<BaseAcProtocolMessage> lstLinkedMessages;

        /// <summary>
        /// Entities infos that was changed by one of linked messasges parts execution
        /// </summary>
        public override BaseEntityInfo[] Infos
        {
            // Built fresh on each read from the messages still queued, so popped messages no
            // longer contribute.
            get
            {
                List<BaseEntityInfo> lstInfos = new List<BaseEntityInfo>();
                foreach (BaseAcProtocolMessage msg in lstLinkedMessages.Where(msg=>msg.Infos != null))
                {
                    lstInfos.AddRange(msg.Infos);
                }
                BaseEntityInfo[] ifs = lstInfos.ToArray();
                return ifs;
            }
        }

        /// <summary>
        /// List of linked messages initialization from message array
        /// </summary>
        /// <remarks>Access must be protected due to possibility of direct messages modification by inherited classes</remarks>
        protected LinkedMessage(int id, int netid, int pnlid, IEnumerable<BaseAcProtocolMessage> arr)
            : base(id, netid, pnlid)
        {
            // The sequence is copied, so later changes to the caller's collection do not reach the
            // queue.
            lstLinkedMessages = new List<BaseAcProtocolMessage>(arr);
        }

        /// <summary>
        /// Ctor
        /// </summary>
        protected LinkedMessage(int id, int netid, int pnlid)
            : base(id, netid, pnlid)
        {
            lstLinkedMessages = new List<BaseAcProtocolMessage>();
        }

        public void AddMessage(BaseAcProtocolMessage msg)
        {
            lstLinkedMessages.Add(msg);
        }

        /// <summary>
        /// Returns the head of the queue, or null when it is empty.
        /// </summary>
        public BaseAcProtocolMessage PopLinkedMessage()
        {
            if (lstLinkedMessages == null || lstLinkedMessages.Count == 0)
                return null;
            BaseAcProtocolMessage ret = lstLinkedMessages[0];
            lstLinkedMessages.RemoveAt(0);
            return ret;
        }

        /// <summary>
        /// Puts the message at the head, so the next pop returns it.
        /// </summary>
        public void PushToTopLinkedMessage(BaseAcProtocolMessage msg)
        {
            lstLinkedMessages.Insert(0,msg);
        }
    }
    #endregion

    #region FIRMWARE
    /// <summary>
    /// Message of Firmware programming - sequence of off commands (address length total data and others)
    /// </summary>
    internal sealed class FirmwareProgrammingMessage : LinkedMessage, IFirmwareProgrammingMessage
    {
        #region PRIVATE FIELDS
        private readonly int iMessageCount;
        #endregion

        #region PROPERTIES
        internal int TotalMessageCount { get { return iMessageCount; } }
        #endregion

        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="id"></param>
        /// <param name="netid"></param>
        /// <param name="pnlid"></param>
        /// <param name="data">string with firmware preliminary formatted according to text file specific of EMS firmware</param>
        public FirmwareProgrammingMessage(int id, int netid, int pnlid, string data)
            : base(id, netid, pnlid)
        {
            Priority = 1;
            IsCRC = false;
            // Order is the bootloader start, then the data blocks, then the terminating message.
            // Trim drops trailing line breaks, so the last split element is the real last line.
            lstLinkedMessages.Add(new StartBootloaderProgramMessage(0, netid, pnlid));
            //preliminary formatting of a text string
            StringBuilder sb = new StringBuilder(data.Trim()).Replace("\r", "").Replace(":", "");
            //split to strings - every string contains data for one DownloadDataBlock message
            string[] arr = sb.ToString().Split('\n');
            //if last string equals to "00000001FF" - firmware ends with it so "length - 1"
            for (int i = 0, len = arr.Length - (arr[arr.Length - 1].Equals("00000001FF", StringComparison.CurrentCultureIgnoreCase) ? 1 : 0);
                i < len;
                i += 8) //one message - 8 blocks of 22 byte
            {
                // Each line is read as hex pairs into one row of up to 21 bytes. Extra chars are
                // dropped, and short lines leave zeros. Lines must have even length, or Substring
                // throws on the last char. Eight lines fill one message, so 20 lines give messages
                // of 8, 8 and 4 rows.
                byte[,] msgdata = new byte[8, 21];
                for (int j = 0; j < 8 && j + i < len; j++)
                {
                    for (int k = 0; (k < arr[j + i].Length) && ((k >> 1) < msgdata.GetLength(1)); k += 2)
                    {
                        msgdata[j, k >> 1] = byte.Parse(arr[j + i].Substring(k, 2), NumberStyles.HexNumber);
                    }
                }                
                lstLinkedMessages.Add(new DownloadDataBlockMessage(0, netid, pnlid, msgdata));
            }
            //Terminate Download message            
            lstLinkedMessages.Add(new DownloadDataBlockMessage(0, netid, pnlid));
            // Counted once with the start and terminating messages included, so 20 data lines give
            // 5.
            iMessageCount = lstLinkedMessages.Count;
        }
    }

    #endregion

    #region FORGIVE_ALL_ATP
    /// <summary>
    /// Forgive ATP message for specific reader or for all users
    /// </summary>
    internal sealed class ForgiveAntipassbackMessage : BaseAcProtocolMessage, IForgiveAntipassbackMessage
    {
        #region PROPERTIES

        public byte Reader { get { return this.bytReader; } }

        public ushort UserSelection { get { return this.shtUserSelection; } }

        #endregion

        #region PRIVATE FIELDS

        private readonly byte bytReader;
        private readonly ushort shtUserSelection;

        #endregion

        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="id"></param>
        /// <param name="netid"></param>
        /// <param name="pnlid"></param>
        /// <param name="fat">Forgive all ATP (0xFF) or single reader (0x01,0x02)</param>
        /// <param name="rdr">Specific reader to forgive ATP if "fat" == single reader and we have advanced mode</param>
        /// <param name="sel">Selection parameter for pressing.
        /// <p>In normal mode: 1-8 to forgive ATP for readers 1-8 accordingly and then 16 to forgive ATP for all readers if "fat" == single reader. "fat" == 0xFF - other values are irrelevant.</p>
        /// <p>In advanced mode: seloffset = 0 to forgive both readers if "fat" == 0xFF, seloffset = 2 to forgive ATP for reader 3 if "fat" == 0xFF.</p>
        /// <p>N/A if "fat" == single reader and we have advanced mode - use 0 for selection value.</p></param>
        public ForgiveAntipassbackMessage(int id, int netid, int pnlid, int fat, int rdr, int sel)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.ForgiveAllAntiPassback;
            ExpectedResponse = AC215Commands.Ack;
            Priority = 50;
            // Data keeps only the low byte of fat and rdr.
            bytReader = (byte)rdr;
            shtUserSelection = (ushort)sel;
            Data = new byte[4];
            Data[0] = (byte)fat;
            Data[1] = (byte)rdr;
            // The selection is sent big-endian in bytes 2-3 regardless of host byte order, so 16
            // gives 0x00, 0x10. Only its low 16 bits are kept.
            byte[] bytSel = BitConverter.GetBytes((short)sel);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytSel);
            Array.ConstrainedCopy(bytSel, 0, Data, 2, 2);
        }
    }
    #endregion

    #region FULL_AREA
    /// <summary>
    /// Full Area message
    /// </summary>
    internal sealed class FullAreaMessage : BaseAcProtocolMessage
    {
        #region CTOR
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="id"></param>
        /// <param name="netid"></param>
        /// <param name="pnlid"></param>
        /// <param name="subgroup">Sub group 0-16</param>
        /// <param name="readers">Specifies which readers need handling</param>
        /// <param name="full">"Full area" on readers according to "readers" parameters - <c>true</c>, "Regular area" on readers according to "readers" parameters - <c>false</c></param>
        public FullAreaMessage(int id, int netid, int pnlid, byte subgroup, bool[] readers, bool full)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AreaFullAreaReader;
            ExpectedResponse = AC215Commands.Ack;
            Priority = 130;
            Data = new byte[3];
            Data[0] = subgroup;
            // Bit i marks reader i + 1, and only the first 8 entries count, so {true, false, true}
            // gives 0x05.
            for (int i = 0; i < readers.Length && i < 8; i++)
            {
                if (readers[i])
                    Data[1] |= (byte)(1 << i);
            }
            Data[2] = full ? (byte)0xFF : (byte)0;
        }
        #endregion
    }
    #endregion

    #region FULL_UDPATE_READER
    internal sealed class FullUpdateReaderMessage : LinkedMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="id"></param>
        /// <param name="netid"></param>
        /// <param name="pnlid"></param>
        public FullUpdateReaderMessage(int id, int netid, int pnlid, ReaderInfo rdr)
            :base(id, netid, pnlid)
        {
            Priority = 130;
            var msg = new UpdateReaderConfigurationsMessage(id, netid, pnlid, rdr);
            lstLinkedMessages.Add(msg);
            // Rule messages follow only when the configuration message asks for them, one group
            // per format in format order.
            if (msg.NeedRules)
            {
                for (int i = 0; i < rdr.ReaderFormats.Length; i++)
                {
                    if (rdr.ReaderFormats[i].Rules != null && rdr.ReaderFormats[i].Rules.Length > 0)
                    {
                        // Rules go in chunks of at most 6, so 14 rules give messages of 6, 6 and
                        // 2.
                        for (int j = 0; j < rdr.ReaderFormats[i].Rules.Length; j += 6)
                        {
                            // The reader number is passed zero-based, and the last flag is true
                            // only for the first format.
                            lstLinkedMessages.Add(new UpdateCustomReaderSettingsMessage(0, netid, pnlid, rdr.wReader - 1, rdr.ReaderFormats[i].wNumberOfBytes, rdr.ReaderFormats[i].eAuxType,
                                                                                        rdr.ReaderFormats[i].Rules.Skip(j).Take(j + 6 <= rdr.ReaderFormats[i].Rules.Length ? 6 : rdr.ReaderFormats[i].Rules.Length - j).ToArray(), 
                                                                                        i == 0));
                        }
                    }
                    else
                    {
                        // A format with null or empty rules still gets a message with zero byte
                        // count and no rules, so every format is sent.
                        lstLinkedMessages.Add(new UpdateCustomReaderSettingsMessage(0, netid, pnlid, rdr.wReader - 1, 0, 0,
                                                                                    new ReaderRuleDataInfo[0],
                                                                                    i == 0));
                    }
                }
            }
        }
    }
    #endregion

    #region INIT_PANEL
    /// <summary>
    /// Init panel message - every time after panel was added
    /// </summary>
    internal sealed class InitPanelMessage : LinkedMessage, IInitPanelMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="id"></param>
        /// <param name="netid"></param>
        /// <param name="pnlid"></param>
        /// <param name="erasealldata"></param>
        public InitPanelMessage(int id, int netid, int pnlid, bool erasealldata)
            : base(id, netid, pnlid, new BaseAcProtocolMessage[] { new RequestFirmwareMessage(0, netid,pnlid, true, true), new SendSpecialRequestsMessage(0, netid, pnlid, erasealldata), new UpdateTimeDateMessage(0, netid, pnlid, new TimeSpan(),true) })
        {
            // Parts are queued in order: firmware request, special requests, then time and date.
            Priority = 1;
        }
    }
    #endregion

    #region INPUT_MANUAL_COMMAND
    /// <summary>
    /// Input manual command message
    /// </summary>
    internal sealed class InputManualMessage : BaseAcProtocolMessage, IInputManualMessage
    {
        #region DEFINES
        private const int NUMBER_OF_INPUTS = 16;
        #endregion

        #region PROPERTIES

        public InputOperation[] Operations { get; private set; }

        #endregion

        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="id"></param>
        /// <param name="netid"></param>
        /// <param name="pnlid"></param>
        /// <param name="info">manual operation info to perform</param>
        public InputManualMessage(int id, int netid, int pnlid, ManualOperaionInfo info)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AreaAntiPassback;
            ExpectedResponse = AC215Commands.Ack;
            Priority = 60;
            Infos = new BaseEntityInfo[] { info };

            // One byte per input. Inputs not listed in arrId keep operation value 0.
            Data = new byte[NUMBER_OF_INPUTS];
            Operations = new InputOperation[NUMBER_OF_INPUTS];
            
            // Ids are one-based input numbers from 1 to 16, and any other value throws
            // IndexOutOfRangeException. A repeated id sets the same operation again.
            foreach (int i in info.arrId)
            {
                Operations[i-1] = (InputOperation) info.iType; 
            }

            for (int i = 0; i < NUMBER_OF_INPUTS && i < Operations.Length; i++)
            {
                Data[i] = (byte)Operations[i];
            }
        }
    }
    #endregion
}
