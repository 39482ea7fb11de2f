/*
 * Builds the user-record message. UserInfo snapshots an employee's PIN, validity dates, output
 * group, flags, reader time zones, counter, duress PIN and group bytes, or marks a slot for
 * erasure. UpdateUserPropertiesMessage then packs each UserInfo into its own 34-byte block, in
 * list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
	#region Structure UserInfo

	internal struct UserInfo
	{
		public readonly UInt16 UserNum;
		public readonly Int32 Pin;
		public readonly Int32 PinLength;
		public DateTime StartDate;
		public DateTime ExpirationDate;
		public readonly byte OutGroup;
		public readonly byte Flags;
		public readonly byte[] Timezones;
		public readonly bool NewCounter;
		public readonly Int16 Counter;
		public readonly bool Erase;
		public readonly bool ValidDate;
		public readonly EmployeeInfo Info;
		public readonly Int32 DuressPinCode;
		public readonly Int32 DuressLength;
		public readonly byte ParkingSubGroup;
		public readonly byte GroupCardAndCard;
		public readonly byte AntipImmunity;

		/// <summary>
		/// Creates an erase entry for a slot. Only the slot number matters, because erased blocks
		/// are filled with 0xFF after the user number.
		/// </summary>
		public UserInfo(UInt16 usrnum)
		{
			Info = null;
			UserNum = usrnum;
			Pin = 0;
			PinLength = 0;
			StartDate = new DateTime(0);
			ExpirationDate = new DateTime(0);
			OutGroup = 0;
			Flags = 0;
			Timezones = new byte[0];
			NewCounter = false;
			Counter = 0;

			Erase = true;
			ValidDate = false;
			DuressPinCode = 0;
			DuressLength = 0;
			ParkingSubGroup = 0;
			GroupCardAndCard = 0;
			AntipImmunity = 0;
		}

		/// <summary>
		/// Copies the employee's settings for one panel. pnlid picks that panel's counter when
		/// counting is enabled and the panel has its own entry.
		/// </summary>
		public UserInfo(EmployeeInfo info, int pnlid)
		{
			Info = info;

			UserNum = (UInt16)(info.iEmpSlot);
			// An empty PIN is replaced by "0" on the EmployeeInfo itself, which gives PIN 0 and
			// length 1.
			if (string.IsNullOrEmpty(info.tCodePIN))
				info.tCodePIN = "0";

			PinLength = info.tCodePIN.Length;
			// PINs are parsed as hexadecimal. The original length is kept so that leading zeros
			// can be restored when packing.
			Pin = Int32.Parse(info.tCodePIN, System.Globalization.NumberStyles.HexNumber);

			StartDate = info.dtStartDate;
			ExpirationDate = info.dtStopDate;

			OutGroup = (byte)info.IdOutputsGroup;

			// Flag bits: 2 extended, 8 handicap, 16 access denied, 32 when an output group is set,
			// 64 master user, 128 counting enabled.
			Flags = (byte)(
				(info.bExtended ? 2 : 0) +
				(info.bHandicap ? 8 : 0) +
				(info.bAccessDenied ? 16 : 0) +
				(info.IdOutputsGroup > 0 ? 32 : 0) +
				(info.bMasterUser ? 64 : 0) +
				(info.bEnabledCount ? 128 : 0));

			Timezones = info.IdTZReader;
			NewCounter = info.bNewCounter;
			if (info.bEnabledCount && info.Counters.ContainsKey(pnlid))
				Counter = (Int16)(info.Counters[pnlid]);
			else
				Counter = (Int16)(info.iCounter);
			Erase = false;
			ValidDate = info.bValidDate;

			DuressLength = info.tCodePINDuress != null ? info.tCodePINDuress.Length : 0;
			DuressPinCode = !string.IsNullOrEmpty(info.tCodePINDuress) ? Int32.Parse(info.tCodePINDuress, System.Globalization.NumberStyles.HexNumber) : 0;

			ParkingSubGroup = info.wParkingSubGroup;
			GroupCardAndCard = info.wCardAndCardGroup;
			// The immunity value is stored zero-based.
			AntipImmunity = (byte)(info.iAntipassbackImmunity - 1);
		}
	}

	#endregion

	internal sealed class UpdateUserPropertiesMessage : BaseAcProtocolMessage
	{
		#region Constructor(s)
		public UpdateUserPropertiesMessage(int id, int netid, int pnlid, List<UserInfo> usrs) : base(id, netid, pnlid)
		{
			Command = AC215Commands.SET_USERS;
			ExpectedResponse = AC215Commands.GENERIC_RESPONSE_OK;
			Priority = 139;

			if (usrs.Count > 8)
				usrs = new List<UserInfo>(usrs.Take(4));
			// Each user takes 34 bytes. The user number comes first as a big-endian 16-bit value,
			// followed by the PIN in bytes 2 to 5, packed dates in 6 to 9, output group 10, flags
			// 11, time zones 12 to 19, counter 20 to 21, start time 22 to 23, expiry time 24 to
			// 25, parking and card groups 26 to 27, duress PIN 28 to 31, and immunity 32.
			Data = new byte[usrs.Count*34];
			Infos = usrs.Where(u => u.Info != null).Select(u => u.Info).Cast<BaseEntityInfo>().ToArray();

			for (int i = 0; i < usrs.Count; ++i)
			{
				int offset = i * 34;
				if (i < usrs.Count)
				{
					byte[] idusr = BitConverter.GetBytes(usrs[i].UserNum);
					if (BitConverter.IsLittleEndian)
						Array.Reverse(idusr);

					Array.ConstrainedCopy(idusr, 0, Data, offset, 2);

					if (!usrs[i].Erase)
					{
						if (usrs[i].Pin != 0)
						{
							// The PIN is rebuilt from hex, left-padded to its length, has zeros
							// changed to 'A', and is right-padded to eight characters, then packed
							// in pairs. For example, "1023" becomes "1A230000", giving pairs 1A,
							// 23, 00, 00. A pair that ConvertToBCD rejects becomes 0, and a PIN of
							// zero copies four bytes from FF instead.
							string pin = (usrs[i].Pin).ToString("X").PadLeft(usrs[i].PinLength, '0').Replace("0", "A");
							pin = pin.PadRight(8, '0');

							for (int j = 0; j < (8 >> 1); ++j)
							{
								try
								{
									Data[2 + j + offset] = ConvertToBCD(pin[j << 1], pin[(j << 1) + 1]);
								}
								catch
								{
									Data[2 + j + offset] = 0;
								}
							}
						}
						else
							Array.ConstrainedCopy(FF, 0, Data, 2 + offset, (8 >> 1));

						byte year = (byte)(usrs[i].StartDate.Year % 100);

						// The two-digit year is split across two bytes: bits 4 to 6 go into the
						// top three bits of the day byte, and the low nibble goes under the month.
						// For example, 14 March 2025 (year 25, 0x19) gives 0x2E and 0x39.
						Data[6+offset] = (byte)(((year & 0x70) << 1) | (byte)usrs[i].StartDate.Day);
						Data[7+offset] = (byte)((usrs[i].StartDate.Month << 4) | (year & 0x0f));
						Data[22+offset] = (byte)(usrs[i].StartDate.Hour);
						Data[23+offset] = (byte)(usrs[i].StartDate.Minute);

						if (usrs[i].ValidDate)
						{
							year = (byte)(usrs[i].ExpirationDate.Year % 100);
							Data[8+offset] = (byte)(((year & 0x70) << 1) | (byte)usrs[i].ExpirationDate.Day);
							Data[9+offset] = (byte)((usrs[i].ExpirationDate.Month << 4) | (year & 0x0f));
							Data[24+offset] = (byte)(usrs[i].ExpirationDate.Hour);
							Data[25+offset] = (byte)(usrs[i].ExpirationDate.Minute);
						}
						else
						{
							Array.ConstrainedCopy(FF, 0, Data, 8+offset, 2);
							Array.ConstrainedCopy(FF, 0, Data, 20+offset, 2);
						}

						Data[10 + offset] = usrs[i].OutGroup;
						Data[11 + offset] = usrs[i].Flags;

						for (int tind = 0; (tind < 8) && (tind < usrs[i].Timezones.Length); ++tind)
							Data[12 + tind + offset] = usrs[i].Timezones[tind];

						idusr = BitConverter.GetBytes(usrs[i].Counter);
						if (BitConverter.IsLittleEndian)
							Array.Reverse(idusr);

						// Bit 7 of the big-endian counter's high byte carries NewCounter, so only
						// 15 bits of the count are kept.
						if (usrs[i].NewCounter)
							idusr[0] |= 0x80;
						else
							idusr[0] &= 0x7f;

						Array.ConstrainedCopy(idusr, 0, Data, 20 + offset, 2);

						Data[26 + offset] = usrs[i].ParkingSubGroup;
						Data[27 + offset] = usrs[i].GroupCardAndCard;

						if (usrs[i].DuressPinCode != 0)
						{
							string pin = (usrs[i].DuressPinCode).ToString("X").PadLeft(usrs[i].DuressLength, '0').Replace("0", "A");
							pin = pin.PadRight(8, '0');

							for (int j = 0; j < (8 >> 1); ++j)
							{
								try
								{
									Data[28 + j + offset] = ConvertToBCD(pin[j << 1], pin[(j << 1) + 1]);
								}
								catch
								{
									Data[28 + j + offset] = 0;
								}
							}
						}
						else
							Array.ConstrainedCopy(FF, 0, Data, 28 + offset, (8 >> 1));

						Data[32 + offset] = usrs[i].AntipImmunity;
					}
					else // this is for deletion only
					{
						// Any erase entry lowers the whole message's priority to 130, and its
						// block is set to 0xFF after the user number.
						Priority = 130;

						for (int k = 2; k < 34; ++k)
							Data[i * 34 + k] = 0xff;
					}
				}
			}
		}

		public UpdateUserPropertiesMessage(int id, int netid, int pnlid, UserInfo usr) : this(id, netid, pnlid, new List<UserInfo>(new UserInfo[] { usr }))
		{
		}
		#endregion
	}
}
