/*
 * Builds the panel-wide configuration message. It covers interlock, communication loss, per-reader
 * door antipassback, USB storage level, UTC offset, daylight saving, camera numbers and the
 * no-communication timer. Byte 0, the panel type, is filled in only when GetMessage is called.
 */
using System;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
	internal sealed class UpdatePanelConfigurationsMessage : BaseAcProtocolMessage
	{
		#region Constructor(s)
		public UpdatePanelConfigurationsMessage(int id, int netid, int pnlid, int interlock, bool nocom, DoorAntip[] readers, int usbstoragelowlevel, int utcDiff, bool daylight, int camera1, int camera2, TimeSpan nocomtimer)
			: base(id, netid, pnlid)
		{
			Command = AC215Commands.CONFIGURATION_BD02_BD08;
			ExpectedResponse = AC215Commands.GENERIC_RESPONSE_OK;
			Priority = 120;

			Data = new byte[28];

			Data[2] = (byte)interlock;
			if (nocom)
				Data[3] = 1;

			if (readers != null)
				for (int i = 0; (i < 8) && (i < readers.Length); i++)
				{
					// Each of up to eight readers owns two bytes starting at byte 4. A reader is
					// written only when it is enabled and its time zone is above 1; otherwise both
					// bytes stay zero. The mode byte is 3 when SoftEnable is set and 1 otherwise,
					// followed by the time zone minus one.
					if ((readers[i].Timezone > 1) && readers[i].Enable)
					{
						Data[4 + (i << 1)] = (byte)(readers[i].SoftEnable ? 3 : 1);
						Data[4 + (i << 1) + 1] = (byte)(readers[i].Timezone - 1);
					}
				}

			Data[20] = (byte)usbstoragelowlevel;

			// The sign goes in bit 7 and the magnitude in the low bits, so -3 gives 131 and 5
			// gives 5.
			Data[22] = (byte)((utcDiff < 0 ? 128 : 0) | Math.Abs(utcDiff));

			if (daylight)
				Data[23] = 1;

			Data[24] = (byte)camera1;
			Data[25] = (byte)camera2;

			// These are the Minutes and Seconds components, not totals: 90 seconds gives 1 and 30,
			// and any whole hours are dropped.
			Data[26] = (byte)nocomtimer.Minutes;
			Data[27] = (byte)nocomtimer.Seconds;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// PanelType is read at send time rather than in the constructor and written into byte 0
		/// before the base class builds the frame.
		/// </summary>
		public override Byte[] GetMessage(Byte ver)
		{
			Data[0] = (byte)PanelType;
			return base.GetMessage(ver);
		}

		#endregion
	}

	/// <summary>
	/// Holds one reader's antipassback setting as passed to the panel configuration message; the
	/// time zone is truncated to a byte.
	/// </summary>
	internal struct DoorAntip
	{
		public readonly bool Enable;
		public readonly bool SoftEnable;
		public readonly byte Timezone;

		public DoorAntip(bool enbl, bool senbl, int tz)
		{
			Enable = enbl;
			SoftEnable = senbl;
			Timezone = (byte)tz;
		}
	}
}
