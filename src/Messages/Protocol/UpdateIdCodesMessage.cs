/*
 * Builds an id-code update that carries up to eight card codes as twelve-byte records: slot
 * address and user number as big-endian 16-bit values, then an eight-byte code. Code derives these
 * fields from a card entity and a reader format, sending the card number either raw or assembled
 * from the format's data and facility rules. The message constructor lays the records out and
 * lowers the priority when an entry lacks a code or user.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System;
using System.Linq;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateIdCodesMessage : BaseAcProtocolMessage
    {
        public UpdateIdCodesMessage(int id, int netid, int pnlid, Code[] codes)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.C50_AC_ID_CODE_UPDATE_COMMAND;
            ExpectedResponse = AC215Commands.C80_AC_ACK_COMMAND;
            Priority = 140;
            // Codes past the eighth are dropped, so the payload never exceeds 96 bytes.
            if (codes.Length > 8)
            {
                codes = codes.Take(8).ToArray();
            }
            Infos = codes.Where(c => c.Info != null).Select(c => c.Info).Cast<BaseEntityInfo>().ToArray();
            Data = new byte[codes.Length * (2 + 2 + 8)];

            for (int i = 0, j = 0; i < 8 && i < codes.Length; i++, j += (2 + 2 + 8))
            {
                // Site codes outside 1 to 65535 are reset to 0 on the caller's card entity itself.
                if (codes[i].Info.iSiteCode <= 0 || codes[i].Info.iSiteCode > 0xFFFF)
                {
                    codes[i].Info.iSiteCode = 0;
                }

                byte[] fcc = BitConverter.GetBytes(codes[i].CodeAddress);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(fcc);
                }

                Array.ConstrainedCopy(fcc, 0, Data, j, 2);

                fcc = BitConverter.GetBytes(codes[i].UserNumber);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(fcc);
                }

                Array.ConstrainedCopy(fcc, 0, Data, j + 2, 2);

                if (codes[i].UniqueCode != null && codes[i].UserNumber > 0)
                {
                    Array.ConstrainedCopy(codes[i].UniqueCode, 0, Data, j + 4, 8);
                }
                else
                {
                    // Such an entry gets ten bytes of FF copied over its user number and code, and
                    // the whole message drops to priority 131.
                    Priority = 131;
                    Array.ConstrainedCopy(FF, 0, Data, j + 2, 10);
                }
            }
        }

        public UpdateIdCodesMessage(int id, int netid, int pnlid, Code code)
            : this(id, netid, pnlid, new Code[] { code }) { }
    }

    internal sealed class Code
    {
        internal readonly UInt16 CodeAddress;
        internal readonly UInt16 UserNumber;
        internal readonly byte[] UniqueCode;
        internal readonly CardInfo Info;

        internal Code(CardInfo info, bool delete, ReaderFormatInfo formatInfo)
        {
            Info = info;
            // The casts truncate both slots to 16 bits.
            CodeAddress = (UInt16)info.IdCardSlot;
            UserNumber = (UInt16)info.IdUserSlot;

            if (!delete)
            {
                ulong a = 0;
                switch (info.eCardType)
                {
                    // The unique card and unique PIN types send the card code unchanged.
                    case 0x02: //UNIQUE_CARD
                    case 0x0c: //UNIQUE_PIN
                        a = info.iCardCode;
                        break;
                    default:
                        Rule r = new Rule(formatInfo, Rule.DATA_CHARS);
                        Rule f = new Rule(formatInfo, Rule.FACILITY_CHARS);
                        // Shifts are taken relative to the lower of the two, so the lowest field
                        // lands at bit 0. With data shift 8 and facility shift 24, the facility
                        // moves up 16 and the data sits at bit 0. Without a facility field, the
                        // data shift alone is removed.
                        int m = Math.Min(r.Shift, f.Shift);
                        bool bcd = r.CharType == 'B';
                        if (f.Length > 0)
                        {
                            a = GetDataSegment((ulong)info.iSiteCode, f.Mask, f.Shift - m, bcd);
                        }
                        else
                        {
                            m = r.Shift;
                        }
                        a += GetDataSegment(info.iCardCode, r.Mask, r.Shift - m, bcd);
                        break;
                }
                UniqueCode = BitConverter.GetBytes(a);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(UniqueCode);
                }
            }
            else
            {
                // A deleted code is eight 0xFF bytes.
                UniqueCode = new byte[8] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            }
        }

        /// <summary>
        /// Optionally turns decimal digits into BCD nibbles (1234 becomes 0x1234), then masks the
        /// result and shifts it into place. A zero code gives 0.
        /// </summary>
        static ulong GetDataSegment(ulong code, ulong mask, int shift, bool bcd)
        {
            ulong res;
            if (bcd)
            {
                res = 0;
                for (int val = 0; code > 0; code /= 10, val += 4)
                {
                    res += (ulong)((code % 10) << val);
                }
            }
            else
            {
                res = code;
            }
            return (res & mask) << shift;
        }

        public Code(CardInfo info, ReaderFormatInfo formatInfo)
            : this(info, false, formatInfo)
        { }
    }
}
