/*
 * Sends the panel clock as seven bytes built from local time plus a stored offset, and pairs that
 * command with a firmware request in a linked message. The bytes are created on the first read of
 * Data and then kept, so the time sent is the time at that first read, not at construction.
 */
using System;
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateTimeDateMessage : BaseAc825ProtocolMessage, IUpdateTimeDateMessage
    {
        private readonly TimeSpan tsDiff;
        private readonly bool bAutomatic;

        public override byte[] Data
        {
            get
            {
                if (base.Data == null)
                {
                    DateTime dtNow = DateTime.Now + tsDiff;
                    // Assigning through the inherited setter stores the bytes for later reads. The
                    // year is sent as years since 2000, and the day of week counts Sunday as 0.
                    Data = new[]
                    {
                        (byte) (dtNow.Year - 2000),
                        (byte) dtNow.Month,
                        (byte) dtNow.DayOfWeek,
                        (byte) dtNow.Day,
                        (byte) dtNow.Hour,
                        (byte) dtNow.Minute,
                        (byte) dtNow.Second
                    };
                }
                return base.Data;
            }
        }

        public bool Automatic { get { return bAutomatic; } }

        public UpdateTimeDateMessage(int id, int netid, TimeSpan ts = default(TimeSpan), bool automatic=true)
            : base(id, netid)
        {
            Command = AC215Commands.UPDATETIME;
            ExpectedResponse = AC215Commands._RESPONSE;
            Priority = 40;
            tsDiff = ts;
            bAutomatic = automatic;
        }
    }
    
    public sealed class UpdateTimeLinkedMessage : LinkedMessage
    {
        /// <summary>
        /// Both inner messages use id 0, and the time message gets a zero offset and automatic
        /// mode.
        /// </summary>
        public UpdateTimeLinkedMessage(int id, int netid, int pnlid)
            : base(id, netid, pnlid, new BaseAc825ProtocolMessage[]{
                new UpdateTimeDateMessage(0, netid), 
                new RequestFirmwareMessage(0,netid,pnlid, true, false)
            })
        {
            Priority = 10;
        }
    }
}
