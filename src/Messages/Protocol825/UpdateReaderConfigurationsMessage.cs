/*
 * Builds the update-reader command. The public constructor turns a ReaderInfo into plain numbers
 * and flags, and the private constructor packs those into a 34-byte payload. Rule-type readers
 * send 0xff as the reader type and set NeedRules. Infos is assigned only after the packing
 * constructor has run.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;


namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateReaderConfigurationsMessage : BaseAc825ProtocolMessage
    {
        public bool NeedRules { get; private set; }

        private UpdateReaderConfigurationsMessage(int id, int netid, int pnlid, int readernum, byte rdrt, int keyt, int rdrkeyop, int rdroptz, int rdrkeytz, int rdrkeyprop, SiteCodeInfo[] sitecode, int antipopt, int antiptz, int antipdelay, bool isrule, bool bCheckSite, bool brled, int cacus)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.UPDATEREADER;
            Data = new byte[34];
            ExpectedResponse = AC215Commands._RESPONSE;
            Priority = 130;
            Data[0] = (byte)readernum;
            Data[2] = (byte)(isrule ? 0xff : rdrt);
            NeedRules = isrule;
            Data[3] = (byte)keyt;
            Data[5] = (byte)rdrkeyop;
            Data[7] = (byte)rdroptz;
            Data[9] = (byte)rdrkeytz;
            Data[0x0B] = (byte)rdrkeyprop;
            byte bSC = 0x00;
            // Up to four site codes are written big-endian at 0x0E plus two bytes per index. Bit i
            // of byte 0x0D marks slot i as used, so two codes give 0x03. sitecode is read only
            // when bCheckSite is true.
            if (bCheckSite)
            {
                for (int i = 0; i < 4 && i < sitecode.Length; i++)
                {
                    var el = BitConverter.GetBytes((ushort)sitecode[i].IdSiteCode);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(el); //need to convert to big-endian
                    }
                    Array.ConstrainedCopy(el, 0, Data, (i << 1) + 0x0E, 2);
                    bSC |= (byte)(1 << i);
                }
            }

            Data[0x0d] = bSC;

            Data[0x1C] = (byte)cacus;
            Data[0x1D] = (byte)antipopt;
            Data[0x1E] = (byte)antiptz;
            // The delay is split by 60, so 135 gives 15 in byte 0x1F and 2 in byte 0x20.
            Data[0x1F] = (byte)(antipdelay % 60);
            Data[0x20] = (byte)(antipdelay / 60);
            Data[0x21] = (byte)(brled ? 0x01 : 0x00);
        }

        /// <summary>
        /// Reader numbers become 0-based. In timezone mode the key timezone is offset by 32, so
        /// IdTimezone 3 gives 34. The properties byte is 0x01 or 0x02 for the reader direction,
        /// plus 0x04 for open door and 0x08 for counter. The antipass option sets 0x10 when its
        /// timezone is above 1 and 0x20 for soft antipass.
        /// </summary>
        public UpdateReaderConfigurationsMessage(
            int id,
            int netid,
            int pnlid,
            ReaderInfo rdr)
            : this(
            id,
            netid,
            pnlid,
            rdr.wReader - 1,
            (byte)rdr.eReader,
            (int)rdr.eKeypad,
            (int)rdr.eOperation,
            (int)rdr.eOperationTZ,
            (rdr.eOperationTZ == eOperationMode.eTimezone) ? (rdr.IdTimezone - 1 + 32) : (rdr.IdTimezone - 1),
            (rdr.bReaderOut ? 0x02 : 0x01) + (rdr.bOpenDoor ? 0x04 : 0x00) + (rdr.bCounter ? 0x08 : 0x00),
            rdr.SiteCodes.ToArray(),
            ((rdr.IdTimezoneAntipass > 1 ? 0x10 : 0x00) | (rdr.bAntipassSoft ? 0x20 : 0x00)),
            rdr.IdTimezoneAntipass - 1,
            (int)rdr.iTimeAntipassMinutes,
            rdr.IsRuleType,
            rdr.bCheckSite,
            rdr.bRLed,
            (int)rdr.eCardAndCardUser)
        {
            Infos = new BaseEntityInfo[] { rdr };
        }
    }
}
