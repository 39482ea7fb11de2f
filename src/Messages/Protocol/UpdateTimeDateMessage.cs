/*
 * Sets the panel clock. UpdateTimeDateMessage computes a seven-byte date from local time plus an
 * optional offset. UpdateTimeLinkedMessage chains that update with a firmware request.
 */
using System;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
	internal sealed class UpdateTimeDateMessage : BaseAcProtocolMessage, IUpdateTimeDateMessage
	{
		#region Private read-only Fields

		private readonly TimeSpan tsDiff;
		private readonly bool bAutomatic;

		#endregion
		#region Constructor(s)
		public UpdateTimeDateMessage(int id, int netid, int pnlid, TimeSpan ts = default(TimeSpan), bool automatic = true) : base(id, netid, pnlid)
		{
			Command = AC215Commands.SET_TIME_DATE;
			ExpectedResponse = AC215Commands.GENERIC_RESPONSE_OK;
			Priority = 40;
			tsDiff = ts;
			bAutomatic = automatic;
		}
		#endregion

		#region Public Accessors

		public override byte[] Data
		{
			get
			{
				// The timestamp is taken on the first read of Data, not at construction. It is
				// stored through the inherited setter, so later reads reuse the same bytes. The
				// year is sent as an offset from 2000, and DayOfWeek counts Sunday as 0.
				if (base.Data == null)
				{
					DateTime date = (DateTime.Now + tsDiff);
					Data = new byte[] { (byte)(date.Year - 2000), (byte)date.Month, (byte)date.DayOfWeek, (byte)date.Day, (byte)date.Hour, (byte)date.Minute, (byte)date.Second };
				}
				return base.Data;
			}
		}

		public bool Automatic
		{
			get
			{
				return bAutomatic;
			}
		}
		#endregion
	}

	/// <summary>
	/// Sends a clock update to panel 0 of the network, then a firmware request, as one linked
	/// message with priority 10.
	/// </summary>
	public sealed class UpdateTimeLinkedMessage : LinkedMessage
	{
		public UpdateTimeLinkedMessage(int id, int netid, int pnlid)
			: base(id, netid, pnlid, new BaseAcProtocolMessage[]
				{
					new UpdateTimeDateMessage(0, netid, pnlid),
					new RequestFirmwareMessage(0, netid, pnlid, true, false)
				})
		{
			Priority = 10;
		}
	}
}
