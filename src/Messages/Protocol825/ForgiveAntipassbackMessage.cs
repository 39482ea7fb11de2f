/*
 * Builds the command that forgives antipassback on one reader for a selected user. Reader and
 * selection are also exposed as properties.
 */
using System;
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
	internal sealed class ForgiveAntipassbackMessage : BaseAc825ProtocolMessage, IForgiveAntipassbackMessage
	{
		#region Private read-only Fields

		private readonly byte bytReader;
		private readonly ushort shtUserSelection;

		#endregion

		#region Public Accessors

		public byte Reader
		{
			get
			{
				return bytReader;
			}
		}

		public ushort UserSelection
		{
			get
			{
				return shtUserSelection;
			}
		}

		#endregion

		#region Constructor(s)
		public ForgiveAntipassbackMessage(int id, int netid, int pnlid, int fat, int rdr, int sel) : base(id, netid, pnlid)
		{
			Command = AC215Commands.FORGIVE_ANTIPASSBACK;
			ExpectedResponse = AC215Commands.GENERIC_RESPONSE_OK;
			Priority = 50;

			bytReader = (byte)rdr;
			shtUserSelection = (ushort)sel;

			Data = new byte[4];
			Data[0] = (byte)fat;
			Data[1] = (byte)rdr;
			// The selection is cut to 16 bits and sent big-endian in bytes 2 and 3; for example,
			// 300 becomes 0x01, 0x2C.
			byte[] s = BitConverter.GetBytes((Int16)sel);

			if(BitConverter.IsLittleEndian)
				Array.Reverse(s);

			Array.ConstrainedCopy(s, 0, Data, 2, 2);
		}
		#endregion
	}
}
