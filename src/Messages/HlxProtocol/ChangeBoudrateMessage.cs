/*
 * Builds the HLX request that changes a network's baud rate: the two authorization-code bytes, the
 * network type, then a rate code. NetType and Baudrate record what is sent, and no
 * ExpectedResponse is set.
 */
namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    public sealed class ChangeBoudrateMessage : BaseHlxMessage
    {
        public eHlxNetworkType NetType { get; private set; }
        public int Baudrate { get; private set; }

        public ChangeBoudrateMessage(int netid, byte[] authcode, eHlxNetworkType type, int baudrate)
            : base(netid, authcode)
        {
            Command = eHlxCommands.ChangeBoudRate;
            NetType = type;
            Baudrate = baudrate;
            Data = new byte[4];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = (byte)type;
            // Supported rates map to codes 0 to 5. Any other rate falls back to code 0 and
            // Baudrate is reset to 9600, so a request for 4800 is sent and recorded as 9600.
            switch (baudrate)
            {
                case 9600: Data[3] = 0x00; break;
                case 14400: Data[3] = 0x01; break;
                case 19200: Data[3] = 0x02; break;
                case 38400: Data[3] = 0x03; break;
                case 57600: Data[3] = 0x04; break;
                case 115200: Data[3] = 0x05; break;
                default: Baudrate = 9600; Data[3] = 0x00; break;
            }
        }
    }
}
