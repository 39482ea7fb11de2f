/*
 * Builds a reader-control message that marks a subgroup's area as full (255) or not full (0) for a
 * set of readers.
 */
namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
	internal sealed class FullAreaMessage : BaseAc825ProtocolMessage
	{
		#region Constructor(s)
		public FullAreaMessage(int id, int netid, int pnlid, byte subgroup, bool[] readers, bool full) : base(id, netid, pnlid)
		{
			Command = AC215Commands.READER_CONTROL;
			ExpectedResponse = AC215Commands.GENERIC_RESPONSE_OK;
			Priority = 130;

			Data = new byte[3];
			Data[0] = subgroup;

			// Reader i sets bit i, up to eight readers, so {true, false, true} gives 5.
			for (int i = 0; i < readers.Length && i < 8; ++i)
				if (readers[i])
					Data[1] |= (byte)(1 << i);

			Data[2] = (byte)(full ? 255 : 0);
		}
		#endregion
	}
}
