/*
 * Sends a reader's properties and, for rule-type readers, its custom format rules as one linked
 * sequence. Each reader format gets its rules in chunks of up to six, and a format with no rules
 * gets one empty settings message. The flag rf == 0 marks messages for the first format.
 */
using System.Linq;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
	internal sealed class FullUpdateReaderMessage : LinkedMessage
	{
		#region Constructor(s)
		public FullUpdateReaderMessage(int id, int netid, int pnlid, ReaderInfo rdr) : base(id, netid, pnlid)
		{
			Priority = 130;

			UpdateReaderConfigurationsMessage msg = new UpdateReaderConfigurationsMessage(id, netid, pnlid, rdr);

			lstLinkedMessages.Add(msg);

			// NeedRules is set by the reader message only when the reader is a rule type;
			// otherwise the linked message contains just the property update.
			if(msg.NeedRules)
				for(int rf = 0; rf < rdr.ReaderFormats.Length; rf++)
					if(rdr.ReaderFormats[rf].Rules != null && rdr.ReaderFormats[rf].Rules.Length > 0)
						for(int rulesi = 0; rulesi < rdr.ReaderFormats[rf].Rules.Length; rulesi += 6)
							lstLinkedMessages.Add(new UpdateCustomReaderSettingsMessage(0, netid, pnlid, rdr.wReader - 1, rdr.ReaderFormats[rf].wNumberOfBytes, rdr.ReaderFormats[rf].eAuxType, rdr.ReaderFormats[rf].Rules.Skip(rulesi).Take(rulesi + 6 <= rdr.ReaderFormats[rf].Rules.Length ? 6 : rdr.ReaderFormats[rf].Rules.Length - rulesi).ToArray(), rf == 0));
					else
						lstLinkedMessages.Add(new UpdateCustomReaderSettingsMessage(0, netid, pnlid, rdr.wReader - 1, 0, default(eAuxTypeReaderFormat), new ReaderRuleDataInfo[0], rf == 0));
		}
		#endregion
	}
}
