using System;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
	/// <summary>
	/// One firmware download message. The long constructor carries one block of up to 8 hex-record
	/// rows; the short one sends the empty completion message. Both are always ciphered under the
	/// base key.
	/// </summary>
	internal sealed class DownloadDataBlockMessage : BaseAc825ProtocolMessage
	{
		#region Private Constants
		/// <summary>
		/// MessageFailed reports failure from the tenth call onward.
		/// </summary>
		private const int NUMBER_FAILED_ATEMPTS = 10;
		#endregion

		#region Private Fields
		private int iFailedAtempts = 0;
		private eFirmwareAck _Acknowlege;
		private bool _Failed = false;
		#endregion

		#region Public Accessors
		public eFirmwareAck Acknowlege
		{
			get
			{
				return this._Acknowlege;
			}
			set
			{
				_Acknowlege = value;
			}
		}

		/// <summary>
		/// Gets whether the message has failed
		/// </summary>
		public Boolean Failed
		{
			get
			{
				return this._Failed;
			}
			private set
			{
				this._Failed = value;
			}
		}

		#endregion

		#region Constructor(s) & Init

		/// <summary>
		/// Data layout (141 bytes = 5 + 8 + 128): byte 0 is 0x80, bytes 1-2 hold prefix big-endian,
		/// bytes 3-4 hold the address of the first row, bytes 5-12 hold one checksum per row, and
		/// bytes 13-140 hold 16 data bytes per row.
		/// </summary>
		internal DownloadDataBlockMessage(int id, int netid, byte[,] data, int prefix)
			: base(id, netid)
		{
			Command = AC215Commands.DOWNLOAD_FIRMWARE_BLOCK;    // The download firmware block command
			ExpectedResponse = AC215Commands.GENERIC_RESPONSE_OK;   // The download firmware block command always replies with GENERIC_RESPONSE_OK response
			AlternativeExpectedResponse = AC215Commands.ERROR_RESPONSE;
			BaseTicket = true;
			Priority = 30;

			Data = new byte[17 * 8 + 5];
			Data[0] = 0x80;
			Data[1] = (byte)((prefix >> 8) & 0xff);
			Data[2] = (byte)(prefix & 0xff);

			// In an Intel HEX row, column 0 is the byte count, columns 1-2 are the address, column
			// 3 is the record type and the data starts at column 4; only row 0's address is sent.
			Data[3] = data[0, 1];
			Data[4] = data[0, 2];

			// Rows that do not exist in data, and the all-zero rows a short block is filled with,
			// leave zero data and a zero checksum.
			for (int i = 0; (i < 8) && (i < data.GetLength(0)); ++i)
			{
				int sum = 0;
				// The last column of each row holds the record's own checksum and is not copied:
				// with 21 columns, j + 4 stops at 19, so 16 data bytes are copied.
				for (int j = 0; j < 16 && ((j + 4) < data.GetLength(1) - 1); ++j)
				{
					sum += data[i, j + 4];
					Data[13 + (i << 4) + j] = data[i, j + 4];
				}
				// Only the low 8 bits of the row's data sum are kept.
				Data[5 + i] = (byte)sum;
			}
		}

		public DownloadDataBlockMessage(int id, int netid)
			: base(id, netid)
		{
			Command = AC215Commands.DOWNLOAD_FIRMWARE_BLOCK;    // The download firmware block command
			ExpectedResponse = AC215Commands.GENERIC_RESPONSE_OK;   // The download firmware block command always replies with GENERIC_RESPONSE_OK response
			AlternativeExpectedResponse = AC215Commands.ERROR_RESPONSE;
			BaseTicket = true;
			Priority = 30;

			// The completion message is 12 zero bytes with no block content.
			Data = new byte[12];
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Is triggered from the FirmwareProcessor in the case the command has failed an Acknowledgment failed
		/// </summary>
		public Boolean MessageFailed()
		{
			// Failed latches once the count reaches NUMBER_FAILED_ATEMPTS; later calls keep
			// returning true.
			this.iFailedAtempts++;

			if (iFailedAtempts >= NUMBER_FAILED_ATEMPTS)
				this.Failed = true;

			return this.Failed;
		}

		#endregion
	}
}
