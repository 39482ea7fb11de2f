/*
 * Builds the Ethernet settings message, which carries an ASCII password in a 45-byte payload.
 */
using System.Text;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
	internal sealed class UpdateNetworkModemMessage : BaseAcProtocolMessage
	{
		#region Constructor(s)
		public UpdateNetworkModemMessage(int id, int netid, int pnlid, string password) : base(id, netid, pnlid)
		{
			Command = AC215Commands.ETHERNET_SETTINGS;
			ExpectedResponse = AC215Commands.GENERIC_RESPONSE_OK;
			Priority = 110;

			byte[] pass = Encoding.ASCII.GetBytes(password);
			Data = new byte[45];

			// Only the first eight password bytes are used and shorter passwords are padded with
			// 0xFF, so "abc" becomes its 3 bytes followed by five 0xFF; bytes 8 to 44 stay zero.
			for(int i = 0; i < 8; i++)
			{
				if(i < pass.Length)
					Data[i] = pass[i];
				else
					Data[i] = 0xff;
			}
		}
		#endregion
	}
}
