/*
 * Turns firmware text into a linked sequence: a bootloader start, data blocks of up to eight hex
 * lines each, and an empty DownloadDataBlockMessage that completes programming. TotalMessageCount
 * records how many linked messages were queued.
 */
using System;
using System.Text;
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
	internal sealed class FirmwareProgrammingMessage : LinkedMessage, IFirmwareProgrammingMessage
	{
		#region Private Read-only fields
		private readonly int iMessageCount;

		#endregion

		#region Constructor(s)
		public FirmwareProgrammingMessage(int id, int netid, string data) : base(id, netid, (int)eLinkedMessageName.InitiateFirmwareProgramming)
		{
			Priority = 1;

			BaseTicket = true;

			// StartBootLoader
			this.lstLinkedMessages.Add(new StartBootloaderProgramMessage(0, netid));

			// Download the firmware itself
			StringBuilder builder = new StringBuilder(data.Trim()).Replace("\r", String.Empty).Replace(":", String.Empty);
			String[] lines = builder.ToString().Split('\n');

			// Carriage returns and colons are stripped before the text is split into lines. A
			// final "00000001FF" line is not sent.
			int numberlines = lines.Length - (lines[lines.Length - 1].Equals("00000001FF", System.StringComparison.CurrentCultureIgnoreCase) ? 1 : 0);
			int prefix = 2048;
			bool higherbits = false;

			for (int i = 0; i < numberlines; i += 8)
			{
				// Each row holds one line's hex pairs, up to 21 bytes. Shorter lines leave zeros,
				// and in the last block the rows past the end of the input stay all zero.
				byte[,] blk = new byte[8, 21];
				for (int j = 0; (j < 8) && ((j + i) < numberlines); ++j)
					for (int k = 0; (k < lines[j + i].Length) && ((k >> 1) < blk.GetLength(1)); k += 2)
					{
						blk[j, k >> 1] = Byte.Parse(lines[j + i].Substring(k, 2), System.Globalization.NumberStyles.HexNumber);

						// A line starting with "10FFF0" marks the block, and the block prefix,
						// which starts at 2048, goes up by one after that block is queued.
						if (lines[j + i].StartsWith("10FFF0"))
							higherbits = true;
					}
				this.lstLinkedMessages.Add(new DownloadDataBlockMessage(0, netid, blk, prefix));

				if (higherbits)
				{
					prefix++;
					higherbits = false;
				}
			}

			// Program Completion
			this.lstLinkedMessages.Add(new DownloadDataBlockMessage(0, netid));
			// The count includes the bootloader start and completion messages, so it is two more
			// than the number of data blocks.
			iMessageCount = this.lstLinkedMessages.Count;
		}
		#endregion

		#region Internal Accessors

		internal int TotalMessageCount { get { return iMessageCount; } }
		#endregion
	}
}
