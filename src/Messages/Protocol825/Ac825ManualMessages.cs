/*
 * Builds the outgoing command messages for this panel protocol. Each sealed class sets, in its
 * constructor, the command code, the response it waits for, a send priority and a fixed-layout
 * payload in Data, and usually keeps the source entity objects in Infos. Entity numbers arrive
 * 1-based and are mapped to 0-based slots, so ids outside a payload's slot count throw or are
 * dropped. Multi-byte numbers are reversed on little-endian hosts so they go out high byte first.
 * InitPanelMessage chains three of these messages in a fixed order.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
	/// <summary>
	/// Sends three sub-messages in this order: a firmware request with both flags true, the
	/// special-requests message carrying the erase flag and panel type, and a time/date update with
	/// a zero offset. Each sub-message has id 0, and the linked message carries the real id and the
	/// top priority 1.
	/// </summary>
	internal sealed class InitPanelMessage : LinkedMessage, IInitPanelMessage
	{
		public InitPanelMessage(int id, int netid, int pnlid, bool erasealldata, PanelType pnltype)
			: base(id, netid, pnlid, new BaseAc825ProtocolMessage[]
				{
					new RequestFirmwareMessage(0, netid, pnlid, true, true),
					new SendSpecialRequestsMessage(0, netid, pnlid, erasealldata, pnltype),
					new UpdateTimeDateMessage(0, netid, TimeSpan.Zero, true),
				}) { Priority = 1; BaseTicket = true; }
	}

	/// <summary>
	/// Payload is one byte per input, 32 in all. Each id in info.arrId is 1-based: id 5 sets
	/// Data[4] to info.iType. Ids outside 1..32 throw IndexOutOfRangeException. Inputs that are not
	/// listed stay 0.
	/// </summary>
	internal sealed class InputManualMessage : BaseAc825ProtocolMessage, IInputManualMessage
	{
		private const int NUMBER_OF_INPUTS = 32;

		public InputOperation[] Operations { get; private set; }

		public InputManualMessage(int id, int netid, int pnlid, ManualOperaionInfo info)
			: base(id, netid, pnlid)
		{
			Command = AC215Commands.AC215_MANUAL_INPUT; ExpectedResponse = AC215Commands.WRONG_CHECKSUM | AC215Commands.AC215_MESSAGE; Priority = 60; Infos = new BaseEntityInfo[] { info };
			Data = new byte[NUMBER_OF_INPUTS]; Operations = new InputOperation[NUMBER_OF_INPUTS];

			foreach (int index in info.arrId)
			{
				Operations[index - 1] = (InputOperation)info.iType;
			}

			// Operations and Data have the same length, so the double bound never stops the loop
			// early.
			for (int i = 0; i < Operations.Length && i < NUMBER_OF_INPUTS; i++)
			{
				Data[i] = (byte)Operations[i];
			}
		}
	}

	/// <summary>
	/// Payload is 4 bytes per output for 32 outputs: operation type, an unused zero byte, timer
	/// minutes, timer seconds. Only the Minute and Second of dtTime are used, so the hour is
	/// dropped. Example: id 3 with dtTime 00:02:30 gives Data[8]=type, Data[10]=2, Data[11]=30.
	/// </summary>
	internal sealed class OutputManualMessage : BaseAc825ProtocolMessage, IOutputManualMessage
	{
		private const int NUMBER_OF_OUTPUTS = 32;

		public OutputOperation[] Operations { get { return ouoOperations; } }
		private readonly OutputOperation[] ouoOperations;

		public OutputManualMessage(int id, int netid, int pnlid, ManualOperaionInfo info)
			: base(id, netid, pnlid)
		{
			Command = AC215Commands.AC215_MANUAL_OUTPUT; ExpectedResponse = AC215Commands.WRONG_CHECKSUM | AC215Commands.AC215_MESSAGE; Priority = 20; Infos = new BaseEntityInfo[] { info };
			Data = new byte[NUMBER_OF_OUTPUTS * 4]; ouoOperations = new OutputOperation[NUMBER_OF_OUTPUTS];

			foreach (int index in info.arrId)
			{
				ouoOperations[index - 1].OpType = (OutputOperationType)info.iType;
				ouoOperations[index - 1].TimerMinutes = (byte)info.dtTime.Minute;
				ouoOperations[index - 1].TimerSeconds = (byte)info.dtTime.Second;
			}

			for (int i = 0; i < ouoOperations.Length && i < NUMBER_OF_OUTPUTS; i++)
			{
				Data[i * 4] = (byte)ouoOperations[i].OpType;
				Data[i * 4 + 2] = ouoOperations[i].TimerMinutes;
				Data[i * 4 + 3] = ouoOperations[i].TimerSeconds;
			}
		}
	}

	/// <summary>
	/// Eight readers at 2 bytes each: the operation from iType, then the reader selection from
	/// iMode. Both come from the same info and apply to every listed 1-based id. Ids above 8 throw.
	/// </summary>
	internal sealed class ReaderManualMessage : BaseAc825ProtocolMessage, IReaderManualMessage
	{
		public ReaderOperation[] Operations { get { return rdoOperations; } }
		private readonly ReaderOperation[] rdoOperations;

		public ReaderManualMessage(int id, int netid, int pnlid, ManualOperaionInfo info)
			: base(id, netid, pnlid)
		{
			Command = AC215Commands.AC215_MANUAL_READER; ExpectedResponse = AC215Commands.WRONG_CHECKSUM | AC215Commands.AC215_MESSAGE; Priority = 60; Infos = new BaseEntityInfo[] { info };
			Data = new byte[8 * 2]; rdoOperations = new ReaderOperation[8];
			ReaderSelection[] readerSelections = new ReaderSelection[8];

			foreach (int index in info.arrId)
			{
				rdoOperations[index - 1] = (ReaderOperation)info.iType;
				readerSelections[index - 1] = (ReaderSelection)info.iMode;
			}

			for (int i = 0; i < 8 && i < rdoOperations.Length && i < readerSelections.Length; i++)
			{
				Data[i * 2] = (byte)rdoOperations[i];
				Data[i * 2 + 1] = (byte)readerSelections[i];
			}
		}
	}

	/// <summary>
	/// The payload is empty. SaveCounter, AfterFirmwareUpgrade and Manual are not sent to the
	/// panel. They stay on the message only as properties.
	/// </summary>
	internal sealed class RequestFirmwareMessage : BaseAc825ProtocolMessage, IRequestFirmwareMessage
	{
		public bool SaveCounter { get; private set; }
		public bool AfterFirmwareUpgrade { get; private set; }
		public bool Manual { get; private set; }

		public RequestFirmwareMessage(int id, int netid, int pnlid, bool savecounter, bool afterfw, bool manual = false)
			: base(id, netid, pnlid)
		{
			Command = AC215Commands.REQUEST_FIRMWARE; ExpectedResponse = AC215Commands.CURRENT_FIRMWARE; BaseTicket = true;
			SaveCounter = savecounter; AfterFirmwareUpgrade = afterfw; Manual = manual; Priority = 10; Data = new byte[0];
		}
	}

	internal sealed class RequestPanelPasswordMessage : BaseAc825ProtocolMessage
	{
		public RequestPanelPasswordMessage(int id, int netid, int pnlid)
			: base(id, netid, pnlid)
		{
			// The payload is empty, and the panel answers with its current password.
			Command = AC215Commands.REQUEST_PANEL_PASSWORD; ExpectedResponse = AC215Commands.CURRENT_PASSWORD; Priority = 130; Data = new byte[0];
		}
	}

	internal sealed class RequestTimeDateMessage : BaseAc825ProtocolMessage
	{
		public RequestTimeDateMessage(int id, int netid)
			: base(id, netid)
		{
			// Built without a panel id, and the payload is empty.
			Command = AC215Commands.REQUEST_TIME_DATE; ExpectedResponse = AC215Commands.CURRENT_TIME_DATE; Priority = 90; Data = new byte[0];
		}
	}

	internal sealed class RequestUsersStatusMessage : BaseAc825ProtocolMessage
	{
		public bool SaveToDB { get; private set; }

		/// <summary>
		/// Up to eight user numbers, each written as 2 big-endian bytes. Example: user 300 (0x012C)
		/// gives 0x01 then 0x2C at Data[2i]. Extra users are ignored, and a null array leaves all
		/// 16 bytes zero. Numbers above 65535 wrap in the ushort cast.
		/// </summary>
		public RequestUsersStatusMessage(int id, int netid, int[] usrs, bool savetodb)
			: base(id, netid)
		{
			Command = AC215Commands.REQUEST_USER_STATUS; ExpectedResponse = AC215Commands.CURRENT_USER_STATUS; Priority = 70; Data = new byte[8 * 2];
			SaveToDB = savetodb;

			if (usrs != null)
			{
				for (int i = 0; i < 8 && i < usrs.Length; i++)
				{
					byte[] data = BitConverter.GetBytes((ushort)usrs[i]);
					if (BitConverter.IsLittleEndian) Array.Reverse(data);
					Array.ConstrainedCopy(data, 0, Data, i * 2, 2);
				}
			}
		}
	}

	internal sealed class SendSpecialRequestsMessage : BaseAc825ProtocolMessage
	{
		public SendSpecialRequestsMessage(int id, int netid, int pnlid, bool erasealldata, PanelType pnltype)
			: base(id, netid, pnlid)
		{
			// Byte 0 is 0x01 or 0x00 for the erase flag, and byte 1 is the panel type value.
			Command = AC215Commands.SEND_SPECIAL_REQUESTS; ExpectedResponse = AC215Commands.WRONG_CHECKSUM | AC215Commands.AC215_MESSAGE; Priority = 50; Data = new byte[2];
			Data[0] = (byte)(erasealldata ? 0x01 : 0x00); // is the flag that is erasing all the user's data before "initing" the panel
			Data[1] = (byte)pnltype;  //- "PanelType"
		}
	}

	/// <summary>
	/// Creates a message to the panel to: Sound the panel's buzzer (On/Off/Auto-Off)
	/// </summary>
	internal sealed class SounderManualMessage : BaseAc825ProtocolMessage
	{
		private readonly SoundOperationType sotOpType;
		public SoundOperationType OperationType { get { return sotOpType; } }

		private readonly TimeSpan tspTimerSpan;
		public TimeSpan TimerSpan { get { return tspTimerSpan; } }

		/// <summary>
		/// Both constructors produce the same 4-byte layout: [operation, 0, minutes, seconds].
		/// TimeSpan.Minutes is only the 0-59 component, so a 1h05m10s timer goes out as 5 minutes
		/// 10 seconds.
		/// </summary>
		public SounderManualMessage(int id, int netid, SoundOperationType op, TimeSpan tmr)
			: base(id, netid)
		{
			Command = AC215Commands.AC215_MANUAL_SOUND; ExpectedResponse = AC215Commands.WRONG_CHECKSUM | AC215Commands.AC215_MESSAGE; Priority = 60;
			sotOpType = op; tspTimerSpan = tmr;
			Data = new byte[4]; Data[0] = (byte)op; Data[2] = (byte)tmr.Minutes; Data[3] = (byte)tmr.Seconds;
		}

		public SounderManualMessage(int id, int netid, ManualOperaionInfo info)
			: base(id, netid)
		{
			Command = AC215Commands.AC215_MANUAL_SOUND; ExpectedResponse = AC215Commands.WRONG_CHECKSUM | AC215Commands.AC215_MESSAGE; Priority = 60; Infos = new BaseEntityInfo[] { info };
			// The timer is rebuilt from the Minute and Second of dtTime, so any hour part is
			// dropped before packing.
			sotOpType = (SoundOperationType)info.iType; tspTimerSpan = new TimeSpan(0, info.dtTime.Minute, info.dtTime.Second);
			Data = new byte[4]; Data[0] = (byte)sotOpType; Data[2] = (byte)tspTimerSpan.Minutes; Data[3] = (byte)tspTimerSpan.Seconds;
		}
	}

	internal sealed class StartBootloaderProgramMessage : BaseAc825ProtocolMessage
	{
		public StartBootloaderProgramMessage(int id, int netid)
			: base(id, netid)
		{
			// The payload is empty.
			Command = AC215Commands.START_BOOTLOADER_PROGRAM; ExpectedResponse = AC215Commands.WRONG_CHECKSUM | AC215Commands.AC215_MESSAGE; BaseTicket = true; Priority = 30; Data = new byte[0];
		}
	}

	internal sealed class UpdateCustomReaderSettingsMessage : BaseAc825ProtocolMessage
	{
		/// <summary>
		/// A 3-byte header is followed by up to six 10-byte rule slots, which begin at 3, 13, 23
		/// and so on.
		/// </summary>
		public UpdateCustomReaderSettingsMessage(int id, int netid, int pnlid, int rdrnum, int bitnum, eAuxTypeReaderFormat format, ReaderRuleDataInfo[] rules, bool primary)
			: base(id, netid, pnlid)
		{
			Command = AC215Commands.UPDATE_CUSTOM_READER_SETTINGS; ExpectedResponse = AC215Commands.WRONG_CHECKSUM | AC215Commands.AC215_MESSAGE; Priority = 139;
			Data = new byte[3 + 6 * 10];
			// The low 3 bits of the reader number are kept, and 0x10 is added for a non-primary
			// reader. Example: rdrnum 9 with primary false gives (9 & 7) + 0x10 = 0x11.
			Data[0] = (byte)((rdrnum & 0x07) + (primary ? 0x00 : 0x10)); Data[1] = (byte)bitnum; Data[2] = (byte)rules.Length;

			for (int i = 0, j = 0; i < rules.Length; i++, j += 10)
			{
				Data[3 + j] = (byte)rules[i].eRuleType; Data[3 + j + 1] = (byte)format;

				// Rule bytes go after the rule type and format, at slot offset 2. More than 8
				// bytes run into the next slot. More than six rules run past the 63-byte array and
				// throw.
				for (int k = 0; k < rules[i].wByte.Length; k++)
				{
					Data[3 + j + 2 + k] = rules[i].wByte[k];
				}
			}
		}
	}

	internal sealed class UpdateDoorConfigurationsMessage : BaseAc825ProtocolMessage, IUpdateDoorConfigurationsMessage
	{
		private readonly int iDoorNum;
		public int DoorNum { get { return iDoorNum; } }

		/// <summary>
		/// The layout is door number at byte 1, options at byte 3, then minute/second pairs for
		/// strike (4-5), extended strike (6-7), held-open alert (8-9) and forced (12-13). Byte 15
		/// holds the alert flags: 0x01 for held, 0x04 for forced. The other bytes stay zero.
		/// </summary>
		private UpdateDoorConfigurationsMessage(int id, int netid, int pnlid, int doornum, byte options, TimeSpan open, TimeSpan extopen, TimeSpan heldopen, TimeSpan forceopen, bool helden, bool forceden)
			: base(id, netid, pnlid)
		{
			Command = AC215Commands.UPDATE_DOOR_CONFIGURATIONS; ExpectedResponse = AC215Commands.WRONG_CHECKSUM | AC215Commands.AC215_MESSAGE; Priority = 130;
			iDoorNum = doornum;
			Data = new byte[16];
			Data[1] = (byte)doornum; Data[3] = options;
			Data[4] = (byte)open.Minutes; Data[5] = (byte)open.Seconds;
			Data[6] = (byte)extopen.Minutes; Data[7] = (byte)extopen.Seconds;
			Data[8] = (byte)heldopen.Minutes; Data[9] = (byte)heldopen.Seconds;
			Data[12] = (byte)forceopen.Minutes; Data[13] = (byte)forceopen.Seconds;
			Data[15] = (byte)((helden ? 0x01 : 0x00) + (forceden ? 0x04 : 0x00));
		}

		/// <summary>
		/// The door number goes out 0-based. The options byte adds wAutoRelock, 0x04 for first
		/// delay, 0x10 when REX is off and 0x20 for polarity. Example: relock 1, first delay on,
		/// REX on, polarity off gives 0x05. Only the Minute and Second of each time field are used.
		/// </summary>
		public UpdateDoorConfigurationsMessage(int id, int netid, int pnlid, DoorInfo door)
			: this(id, netid, pnlid, door.wDoorNumber - 1, (byte)((byte)door.wAutoRelock + (door.bFirstDelay ? 0x04 : 0x00) + (door.bRex ? 0x00 : 0x10) + (door.bPolarity ? 0x20 : 0x00)),
			new TimeSpan(0, door.dtStrike.Minute, door.dtStrike.Second), new TimeSpan(0, door.dtStrikeExtended.Minute, door.dtStrikeExtended.Second), new TimeSpan(0, door.dtHeldAlert.Minute, door.dtHeldAlert.Second),
			new TimeSpan(0, door.dtForced.Minute, door.dtForced.Second), door.bHeldAlert, door.bForced)
		{ Infos = new BaseEntityInfo[] { door }; }
	}

	internal sealed class UpdateEventFilterMessage : BaseAc825ProtocolMessage
	{
		private static readonly byte[] BIT_FILTERS = new byte[] { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80 };

		/// <summary>
		/// All 120 bytes start at 0xFF, and each info flips one bit. BitFilter 0-7 acts on byte
		/// ByteFilter-1, and 8-11 act on byte ByteFilter using the low 3 bits. Example: ByteFilter
		/// 3 with BitFilter 2 makes Data[2] 0xFB, and BitFilter 10 flips 0x04 in Data[3]. Because
		/// XOR is used, a duplicate entry turns the bit back on. BitFilter 12 and up is ignored.
		/// </summary>
		public UpdateEventFilterMessage(int id, int netid, int pnlid, PanelFilterInfo[] infos)
			: base(id, netid, pnlid)
		{
			Command = AC215Commands.UPDATE_EVENT_FILTER; ExpectedResponse = AC215Commands.WRONG_CHECKSUM | AC215Commands.AC215_MESSAGE; Priority = 130; Data = new byte[15 * 8];
			Infos = infos.Cast<BaseEntityInfo>().ToArray(); for (int i = 0; i < Data.Length; i++) { Data[i] = 0xFF; }

			foreach (PanelFilterInfo info in infos)
			{
				if (info.BitFilter < 8) { Data[info.ByteFilter - 1] ^= BIT_FILTERS[info.BitFilter & 0x07]; }
				else if (info.BitFilter < 12) { Data[info.ByteFilter] ^= BIT_FILTERS[info.BitFilter & 0x07]; }
			}
		}
	}

	internal sealed class UpdateGlobalAntipassbackMessage : BaseAc825ProtocolMessage
	{
		public UpdateGlobalAntipassbackMessage(int id, int netid, int pnlid, GlobalAntipReaderInfo[] infos)
			: base(id, netid, pnlid)
		{
			Command = AC215Commands.UPDATE_GLOBAL_ANTIPASSBACK; ExpectedResponse = AC215Commands.WRONG_CHECKSUM | AC215Commands.AC215_MESSAGE; Priority = 50;
			Infos = infos.Cast<BaseEntityInfo>().ToArray(); Data = new byte[8 * 2];

			// Eight readers at 2 bytes each: 0x02 for soft antipassback, then the time zone made
			// 0-based. A zone id of 0 or less leaves that byte 0. Infos past the eighth stay in
			// Infos but are not packed.
			for (int i = 0; i < 8 && i < infos.Length; i++)
			{
				Data[2 * i] = (byte)(infos[i].bSoft ? 0x02 : 0x00);
				if (infos[i].IdTimeZone > 0) Data[2 * i + 1] = (byte)(infos[i].IdTimeZone - 1);
			}
		}
	}

	internal sealed class UpdateHolidaysMessage : BaseAc825ProtocolMessage
	{
		/// <summary>
		/// 64 slots of 2 bytes each, and unused slots are 0xFF 0xFF. Byte 0 holds the day in its
		/// low 5 bits and byte 1 holds the month in its high nibble.
		/// </summary>
		public UpdateHolidaysMessage(int id, int netid, HolidayInfo[] holidays)
			: base(id, netid)
		{
			Command = AC215Commands.UPDATE_HOLIDAYS; ExpectedResponse = AC215Commands.WRONG_CHECKSUM | AC215Commands.AC215_MESSAGE; Priority = 130;
			Infos = holidays.Cast<BaseEntityInfo>().ToArray(); Data = new byte[64 * 2];

			for (int i = 0; i < 64; i++)
			{
				if (holidays != null && i < holidays.Length)
				{
					Data[2 * i] = (byte)holidays[i].dtDate.Day;
					Data[2 * i + 1] = (byte)(holidays[i].dtDate.Month << 4);
					
					// A yearly holiday sets the top 3 bits to 0xE0. Otherwise the year is stored
					// as an offset from 2000: offset bits 4-6 go into the top of byte 0 and bits
					// 0-3 into the low nibble of byte 1. Example: 2023-12-25 gives offset 23
					// (0x17), byte 0 = 25 | 0x20 = 0x39 and byte 1 = 0xC0 | 0x07 = 0xC7.
					if (holidays[i].bEvery) { Data[2 * i] |= 0xE0; }
					else { Data[2 * i] |= (byte)(((holidays[i].dtDate.Year - 2000) & 0x70) << 1); Data[2 * i + 1] |= (byte)((holidays[i].dtDate.Year - 2000) & 0x0F); }
				}
				else { Data[2 * i] = 0xFF; Data[2 * i + 1] = 0xFF; }
			}
		}
	}

	internal sealed class UpdateIdCodesMessage : BaseAc825ProtocolMessage
	{		
		/// <summary>
		/// At most eight codes, each in 12 bytes: code address (2), user number (2), unique code
		/// (8).
		/// </summary>
		public UpdateIdCodesMessage(int id, int netid, Code[] codes)
			: base(id, netid)
		{
			Command = AC215Commands.UPDATE_ID_CODES; ExpectedResponse = AC215Commands.WRONG_CHECKSUM | AC215Commands.AC215_MESSAGE; Priority = 140;

			if (codes.Length > 8) { codes = codes.Take(8).ToArray(); }

			Infos = codes.Where(c => c.Info != null).Select(c => c.Info).Cast<BaseEntityInfo>().ToArray();
			Data = new byte[codes.Length * 12];

			for (int i = 0, j = 0; i < 8 && i < codes.Length; i++, j += 12)
			{
				// Site codes outside 1..65535 are reset to 0 on the code's info. The site code
				// itself is not written to Data here.
				if (codes[i].Info.iSiteCode <= 0 || codes[i].Info.iSiteCode > UInt16.MaxValue) codes[i].Info.iSiteCode = 0;

				byte[] data = BitConverter.GetBytes(codes[i].CodeAddress);
				if (BitConverter.IsLittleEndian) Array.Reverse(data);
				Array.ConstrainedCopy(data, 0, Data, j, 2);

				data = BitConverter.GetBytes(codes[i].UserNumber);
				if (BitConverter.IsLittleEndian) Array.Reverse(data);
				Array.ConstrainedCopy(data, 0, Data, j + 2, 2);
				
				// When there is no unique code or no positive user number, the 10 bytes from the
				// user number onward are copied from FF, and the message priority becomes 131
				// instead of 140.
				if (codes[i].UniqueCode != null && codes[i].UserNumber > 0)
					Array.ConstrainedCopy(codes[i].UniqueCode, 0, Data, j + 4, 8);
				else
				{
					Priority = 131;
					Array.ConstrainedCopy(FF, 0, Data, j + 2, 10);
				}
			}
		}

		public UpdateIdCodesMessage(int id, int netid, Code code) : this(id, netid, new[] { code }) { }
	}

	internal sealed class UpdateInputsConfigurationsMessage : BaseAc825ProtocolMessage
	{
		/// <summary>
		/// 8 bytes per input, so the first 128 bytes hold up to 16 inputs. Byte 0 is the input
		/// function, bytes 2-5 are settings chosen by the I/O board kind and the input type, and
		/// bytes 6-7 are the delay's Minute and Second. Byte 128 stays zero and byte 129 is the
		/// preset.
		/// </summary>
		public UpdateInputsConfigurationsMessage(int id, int netid, int pnlid, InOutInfo[] infos, Ac825PanelInfo pnl, int preset)
			: base(id, netid, pnlid)
		{
			Command = AC215Commands.UPDATE_INPUTS_CONFIGURATIONS; ExpectedResponse = AC215Commands.WRONG_CHECKSUM | AC215Commands.AC215_MESSAGE; Priority = 130;
			Infos = infos.Cast<BaseEntityInfo>().ToArray(); Data = new byte[128 + 2];

			for (int i = 0; i < infos.Length; i++)
			{
				Data[i * 8] = (byte)infos[i].eType;
				// For a board value not listed here, bytes 2-5 stay zero. For an input type not
				// listed in the inner switch, bytes 2-4 stay zero while byte 5 is still set.
				switch (pnl.wIODOBoardExist)
				{
					case eACIODOBoardExist.NONE: case eACIODOBoardExist.TWO: case eACIODOBoardExist.THREE:
						switch (infos[i].eType)
						{
							case eInputFunction.INFRA_RED_SIMPLE: case eInputFunction.INFRA_RED_NORMAL: Data[i * 8 + 2] = 0x54; Data[i * 8 + 3] = 0xAF; Data[i * 8 + 4] = 0xAF; break;
							case eInputFunction.ULTRA_SONIC: Data[i * 8 + 2] = 0x40; Data[i * 8 + 3] = 0x96; Data[i * 8 + 4] = 0xAF; break;
							case eInputFunction.MICRO_WAVE: Data[i * 8 + 2] = 0x2A; Data[i * 8 + 3] = 0x7E; Data[i * 8 + 4] = 0xAF; break;
							case eInputFunction.GLASS_BREAK_SHOCK_SENSOR: case eInputFunction.GLASS_BREAK_MICROPHONE: Data[i * 8 + 2] = 0x2A; Data[i * 8 + 3] = 0x6F; Data[i * 8 + 4] = 0x99; break;
						}
						Data[i * 8 + 5] = 0xAF; break;
					case eACIODOBoardExist.ONE:
						switch (infos[i].eType)
						{
							case eInputFunction.INFRA_RED_SIMPLE: case eInputFunction.INFRA_RED_NORMAL: Data[i * 8 + 2] = 0x7F; Data[i * 8 + 3] = 0xFF; Data[i * 8 + 4] = 0xFF; break;
							case eInputFunction.ULTRA_SONIC: Data[i * 8 + 2] = 0x64; Data[i * 8 + 3] = 0xE2; Data[i * 8 + 4] = 0xFF; break;
							case eInputFunction.MICRO_WAVE: Data[i * 8 + 2] = 0x3F; Data[i * 8 + 3] = 0x8C; Data[i * 8 + 4] = 0xFF; break;
							case eInputFunction.GLASS_BREAK_SHOCK_SENSOR: case eInputFunction.GLASS_BREAK_MICROPHONE: Data[i * 8 + 2] = 0x3F; Data[i * 8 + 3] = 0xA7; Data[i * 8 + 4] = 0xE7; break;
						}
						Data[i * 8 + 5] = 0xFF; break;
				}
				Data[i * 8 + 6] = (byte)infos[i].dtDelay.Minute; Data[i * 8 + 7] = (byte)infos[i].dtDelay.Second;
			}

			Data[129] = (byte)preset;
		}
	}

	internal sealed class UpdateInputsGroupsMessage : BaseAc825ProtocolMessage
	{
		/// <summary>
		/// Group i owns the 4 bytes starting at i*4, one bit per 1-based input number. Example:
		/// group 2 with IdInOut 11 gives j=10 and k=9, so Data[9] gets 0x04. The last byte carries
		/// range, and byte 144 stays zero.
		/// </summary>
		public UpdateInputsGroupsMessage(int id, int netid, int pnlid, IList<IEnumerable<InOutPanelInfo>> grps, int range)
			: base(id, netid, pnlid)
		{
			Command = AC215Commands.UPDATE_INPUTS_GROUPS; ExpectedResponse = AC215Commands.WRONG_CHECKSUM | AC215Commands.AC215_MESSAGE; Priority = 130;
			
			Infos = grps.Where(g => g != null).SelectMany(g => g.ToArray()).Cast<BaseEntityInfo>().ToArray();
			Data = new byte[(8 + 1) * 8 * 2 + 2];

			for (int i = 0; i < grps.Count(); i++)
			{
				if (grps[i] == null) continue;
				// Bits are added rather than OR-ed, so the same input listed twice in one group
				// carries into the neighbouring bit.
				foreach (InOutPanelInfo inf in grps[i]) { int j = inf.IdInOut - 1; int k = i * 4 + j / 8; Data[k] += (byte)(1 << (j % 8)); }
			}

			Data[(8 + 1) * 8 * 2 + 1] = (byte)range;
		}
	}
}
