/*
 * Builds the message that writes one time zone's daily intervals. Each message carries four days:
 * firsthalf of zero covers day values 0 to 3, and any other value covers 4 to 7. Each day has
 * eight four-byte start/end slots, and unused bytes are 255.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
	internal sealed class UpdateTimezonesMessage : BaseAcProtocolMessage
	{
		#region Constructor(s)
		public UpdateTimezonesMessage(int id, int netid, int pnlid, TimezoneInfo tz, int firsthalf) : base(id, netid, pnlid)
		{
			Command = AC215Commands.UPDATE_TIMEZONES;
			ExpectedResponse = AC215Commands.GENERIC_RESPONSE_OK;
			Priority = 130;

			Infos = new BaseEntityInfo[] { tz };

			Data = new byte[130];
			Data[0] = (byte)firsthalf;
			Data[1] = (byte)(tz.ID - 1);

			int add = 0;
			// The day values are shifted down by four for the second half, so every carried day
			// becomes 0 to 3 and entries for the other half are skipped.
			if (firsthalf != 0)
				add = 4;
			else
				add = 0;

			for (int i = 2; i < Data.Length; ++i)
				Data[i] = 255; // Default (empty day interval)

			for (int i = 0, ind = 0; i < tz.arrDays.Count; i++, ind++)
			{
				int day = (int)tz.arrDays[i].eDay - add;

				if ((day >= 0) && (day < 4))
				{
					// The interval index restarts whenever the day differs from the previous
					// entry's day, so entries are expected to be grouped by day. Intervals after
					// the eighth for a day are dropped.
					if ((i > 0) && ((int)tz.arrDays[i - 1].eDay - add) != day)
						ind = 0;
					else if (ind > 7)
						continue;

					// For example, day 1 with interval 2 starts at 32 + 8 + 2 = 42.
					int offsetInMessageMessageData = (day << 5) + (ind << 2) + 2;    // one day (eight intervals) spans through 32 bytes of message data

					Data[offsetInMessageMessageData++] = (byte)tz.arrDays[i].tStart.Hour;
					Data[offsetInMessageMessageData++] = (byte)tz.arrDays[i].tStart.Minute;
					Data[offsetInMessageMessageData++] = (byte)tz.arrDays[i].tEnd.Hour;
					Data[offsetInMessageMessageData] = (byte)tz.arrDays[i].tEnd.Minute;
				}
			}
		}
		#endregion
	}
}
