/*
 * Builds the reader property message. The public constructor turns a ReaderInfo into packed option
 * values and passes them to the private constructor, which lays them into a 34-byte payload.
 * NeedRules records whether the reader uses a rule type, so that FullUpdateReaderMessage knows
 * whether to follow up with custom reader settings.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
	internal sealed class UpdateReaderConfigurationsMessage : BaseAcProtocolMessage
	{
		#region Constructor(s)

		private UpdateReaderConfigurationsMessage(int id, int netid, int pnlid, int readernum, byte rdrt, int keyt, int rdrkeyop, int rdroptz, int rdrkeytz, int rdrkeyprop, SiteCodeInfo[] sitecode, int antipopt, int antiptz, int antipdelay, bool isrule, bool bCheckSite, int cacus) : base(id, netid, pnlid)
		{
			Command = AC215Commands.UPDATE_READER_PROPERTIES;
			ExpectedResponse = AC215Commands.GENERIC_RESPONSE_OK;
			Priority = 130;

			Data = new byte[34];
			Data[0] = (byte)readernum;
			// Rule-type readers send 255 as the reader type in place of rdrt.
			Data[2] = (byte)(isrule ? 255 : rdrt);
			NeedRules = isrule;
			Data[3] = (byte)keyt;
			Data[5] = (byte)rdrkeyop;
			Data[7] = (byte)rdroptz;
			Data[9] = (byte)rdrkeytz;
			Data[11] = (byte)rdrkeyprop;

			byte siteCodesMask = 0;
			if (bCheckSite)
			{
				// When bCheckSite is set, up to four site codes are written as big-endian 16-bit
				// values at bytes 14 to 21. Each one sets one bit of the mask in byte 13, so two
				// codes give a mask of 3.
				for (int i = 0; ((i < 4) && (i < sitecode.Length)); i++)
				{
					byte[] code = BitConverter.GetBytes((short)sitecode[i].IdSiteCode);
					if (BitConverter.IsLittleEndian)
						Array.Reverse(code);

					Array.ConstrainedCopy(code, 0, Data, 14 + (i << 1), 2);
					siteCodesMask |= (byte)(1 << i);
				}
			}
			Data[13] = siteCodesMask;

			Data[28] = (byte)0;
			Data[29] = (byte)antipopt;
			Data[31] = (byte)antiptz;
			// The delay is split into remainder and quotient by 60: 125 gives 5 in byte 32 and 2
			// in byte 33.
			Data[32] = (byte)(antipdelay % 60);
			Data[33] = (byte)(antipdelay / 60);
		}

		/// <summary>
		/// The reader number and time zones are made zero-based. The key time zone gains 32 in
		/// REPEAT_REVERSE_INPUT mode. The property byte adds 2 for a reader output or 1 otherwise,
		/// plus 4 for open door and 8 for the counter. The antipassback option adds 16 when its
		/// time zone is above 1 and 32 for soft mode.
		/// </summary>
		public UpdateReaderConfigurationsMessage(int id, int netid, int pnlid, ReaderInfo rdr) : this(id, netid, pnlid, rdr.wReader - 1, (byte)rdr.eReader, (int)rdr.eKeypad, (int)rdr.eOperation, (int)rdr.eOperationTZ, (rdr.eOperationTZ == eOperationMode.REPEAT_REVERSE_INPUT) ? rdr.IdTimezone - 1 + 32 : rdr.IdTimezone - 1, (rdr.bReaderOut ? 2 : 1) + (rdr.bOpenDoor ? 4 : 0) + (rdr.bCounter ? 8 : 0), rdr.SiteCodes.ToArray(), (rdr.IdTimezoneAntipass > 1 ? 16 : 0) + (rdr.bAntipassSoft ? 32 : 0), rdr.IdTimezoneAntipass - 1, (int)rdr.iTimeAntipassMinutes, rdr.IsRuleType, rdr.bCheckSite, (int)rdr.eCardAndCardUser)
		{
			Infos = new BaseEntityInfo[] { rdr };
		}

		#endregion

		public bool NeedRules { get; private set; }
	}
}
